/*
 * Runs the Create-a-Sim genetics screen, where two adult household members are chosen as parents
 * and a descendant is generated and previewed in three 3D scene windows. Load builds the layout
 * and singleton, and Init wires the controls. Init also fills the father and mother thumbnail
 * buttons, which picks default parents, and then queues InitSceneWindowsTask on the simulator.
 * Parent clicks store the parent, re-run CheckSpecies and queue a preview task; age, gender and
 * create-baby clicks go through CreateChild, which builds or reuses a cached offspring and queues
 * the offspring preview. While any preview is being rebuilt, temporary icons drive an hourglass
 * flag that makes every click handler return early. Accept loads the offspring into the household;
 * cancel may first restore the previous preview sim and wait for the builder before leaving the
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	/// <summary>
	/// Implements ICASUINode through SetState, Activate and the UINodeShutdown event, and keeps its
	/// shared state in instance fields that the handlers and queued tasks all read and write.
	/// </summary>
	public class CASGenetics : Window, ICASUINode
	{
		/// <summary>
		/// Child window IDs looked up in the loaded layout. Two groups are reached by arithmetic
		/// rather than by name, so their values must stay contiguous.
		/// </summary>
		public enum ControlIDs : uint
		{
			SceneWindow1			= 0x00001000,
			SceneWindow2			= 0x00001001,
			SceneWindow3			= 0x00001002,
			TempIcon1				= 0x00001003,
			TempIcon2				= 0x00001004,
			TempIcon3				= 0x00001005,
			/// <summary>
			/// PopulateThumbnailImages finds these as 0x00002100 + i for i from 0 to 7, so they
			/// must stay consecutive.
			/// </summary>
			FathersButton1			= 0x00002100,
			FathersButton2			= 0x00002101,
			FathersButton3			= 0x00002102,
			FathersButton4			= 0x00002103,
			FathersButton5			= 0x00002104,
			FathersButton6			= 0x00002105,
			FathersButton7			= 0x00002106,
			FathersButton8			= 0x00002107,
			/// <summary>
			/// Found as 0x00002200 + i for i from 0 to 7, so they must stay consecutive as well.
			/// </summary>
			MothersButton1			= 0x00002200,
			MothersButton2			= 0x00002201,
			MothersButton3			= 0x00002202,
			MothersButton4			= 0x00002203,
			MothersButton5			= 0x00002204,
			MothersButton6			= 0x00002205,
			MothersButton7			= 0x00002206,
			MothersButton8			= 0x00002207,
			/// <summary>
			/// Only one father panel and one mother panel are shown, chosen by
			/// GameUtils.IsInstalled(ProductVersion.EP5).
			/// </summary>
			NoPetFatherPanel		= 0x00003100,
			PetFatherPanel			= 0x00003101,
			NoPetMotherPanel		= 0x00003102,
			PetMotherPanel			= 0x00003103,
			GenderMaleButton		= 0x05DB9703,
			GenderFemaleButton		= 0x05DB9704,
			AgeHumanPanel			= 0x0C60DD60,
			AgeDogPanel				= 0x0C60DD61,
			AgeCatPanel				= 0x0C60DD62,
			AgeHorsePanel			= 0x0C60DD63,
			/// <summary>
			/// InitializeAgePanel walks every numeric ID from AgeToddlerButton to AgeElderButton
			/// inclusive. From 0x05DB9705 to 0x05DB9710 that is 12 IDs, of which only these six
			/// exist; lookups for the other six return null and are skipped.
			/// </summary>
			AgeToddlerButton		= 0x05DB9705, 
			AgeChildButton			= 0x05DB9706, 
			AgeTeenButton			= 0x05DB9707, 
			AgeYoungAdultButton		= 0x05DB9708, 
			AgeAdultButton			= 0x05DB9709, 
			AgeElderButton			= 0x05DB9710, 
			AcceptButton			= 0x05DA4900,
			CancelButton			= 0x05DA4901,
			CloseButton				= 0x05DA97FF,
			CreateBabyButton		= 0x05DA4902,
			ChildCover				= 0x0C130E50,
		}

	    /// <summary>
	    /// OnAcceptButtonClick and OnCancelButtonClick overwrite this value, choosing PetSummary or
	    /// Summary from whether the relevant sim is a pet.
	    /// </summary>
	    public CASState ReturnState
	    {
            get { return mReturnState; }
            set { mReturnState = value; }
	    }

	    /// <summary>
	    /// Created in InitSceneWindowsTask. Its SimGuids array holds the preview object currently
	    /// shown in each scene window, using the same indices as mSceneWindows.
	    /// </summary>
	    private CASGeneticsTask mCASGeneticsTask;
	    /// <summary>
	    /// Recomputed by UpdateHourglass. It is true while any of the three temp icons is visible,
	    /// and the click handlers ignore input while it is set.
	    /// </summary>
	    private bool mHourglassVisible = false;
	    private Button mGenderMaleButton;
	    private Button mGenderFemaleButton;
	    private Window mAgeHumanPanel;
	    private Window mAgeDogPanel;
	    private Window mAgeCatPanel;
	    private Window mAgeHorsePanel;
	    private Button mCreateBabyButton;
	    private Button mAcceptButton;
	    /// <summary>
	    /// Shown over the offspring window whenever the child preview is missing or no longer
	    /// matches the selected parents.
	    /// </summary>
	    private WindowBase mChildCover;
	    private bool mAddSimToHousehold = false;
	    /// <summary>
	    /// Set only by a cancel that has asked for the old preview sim back. OnSimPreviewChange
	    /// consumes it once.
	    /// </summary>
	    private bool mCancelingSim = false;
	    /// <summary>
	    /// Index 0 shows the father, 1 the mother and 2 the offspring, matching the indices used by
	    /// the update tasks.
	    /// </summary>
	    private Sims3.SimIFace.CAS.BabyMakerSceneWindow[] mSceneWindows = new Sims3.SimIFace.CAS.BabyMakerSceneWindow[3];
	    /// <summary>
	    /// Parallel to mSceneWindows. A visible icon marks that window's preview as still being
	    /// rebuilt.
	    /// </summary>
	    private WindowBase[] mTempIcons = new WindowBase[3];
        /// <summary>
        /// The array lengths cap how many father and mother thumbnail buttons are looked up.
        /// </summary>
        private Button[] mFathersButtons = new Button[8];
        private Button[] mMothersButtons = new Button[8];

		#region Children Cache

		/// <summary>
		/// Offspring already generated for the current seed and parents, keyed by
		/// age|gender|species. Switching back to an earlier age or gender reuses the same sim
		/// instead of generating a new one.
		/// </summary>
		private Dictionary<CASAgeGenderFlags, ISimDescription> mCachedSims = new Dictionary<CASAgeGenderFlags, ISimDescription>();

		#endregion

		#region Genetic Parameters

		/// <summary>
		/// Starts at Toddler. UpdateGeneticPanel forces it to Adult for non-human species unless it
		/// is already Adult or Elder.
		/// </summary>
		private CASAgeGenderFlags mAge = Sims3.SimIFace.CAS.CASAgeGenderFlags.Toddler;
		/// <summary>
		/// Shared by every MakeDescendant call until a create-baby click replaces it. Each call
		/// builds a fresh Random from this same seed.
		/// </summary>
		private int mLastRandomSeed = 0;
		private CASAgeGenderFlags mGender = Sims3.SimIFace.CAS.CASAgeGenderFlags.Female;
		/// <summary>
		/// Set by CheckSpecies from the father. Every dog species is folded into Dog.
		/// </summary>
		private CASAgeGenderFlags mSpecies = CASAgeGenderFlags.Human;

		#endregion

		#region Genetic Results

		private ISimDescription mSelectedOffspring = null;
		/// <summary>
		/// Index 0 is the father and index 1 the mother, as assigned by the thumbnail click
		/// handlers.
		/// </summary>
		private ISimDescription[] mSelectedParents = new ISimDescription[2] {null, null};
		/// <summary>
		/// The parents used by the last CreateChild call. CheckSpecies compares against them to
		/// tell whether the shown child is stale.
		/// </summary>
		private ISimDescription mOldFather = null;
		private ISimDescription mOldMother = null;
        private CASState mReturnState = CASState.Summary;

		#endregion

        #region Fade Methods

        /// <summary>
        /// The first FadeEffect in EffectList. mFadeTime keeps its authored duration so a fast
        /// transition can set the duration to 0 and a later fade can restore it.
        /// </summary>
        private FadeEffect mFadeEffect;
        private float mFadeTime;

		#endregion 

		#region Initialization Methods

        private static Layout sGeneticsLayout;
        internal static CASGenetics gSingleton;

        /// <summary>
        /// Loads the layout into the CAS UI category and takes the window exported with ID 1 as the
        /// singleton.
        /// </summary>
        internal static void Load()
        {
            ResourceKey genetics = ResourceKey.CreateUILayoutKey("CASGenetics", 0);

            sGeneticsLayout = UIManager.LoadLayoutAndAddToWindow(genetics, UICategory.CAS);
            gSingleton = sGeneticsLayout.GetWindowByExportID(1) as CASGenetics;
        }

        /// <summary>
        /// Clears the singleton and shuts down and disposes the layout. SetState calls it directly,
        /// and OnFadeFinished queues it as a one-shot task.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if (sGeneticsLayout != null)
            {
                sGeneticsLayout.Shutdown();
                sGeneticsLayout.Dispose();
                sGeneticsLayout = null;
            }
        }

        public CASGenetics(uint winHandle)
			: base(winHandle)
		{
		}

		/// <summary>
		/// Caches controls and hooks handlers. PopulateThumbnailImages runs before
		/// InitSceneWindowsTask is queued at the end, so the default parents are already chosen
		/// when that task runs CheckSpecies and builds the previews.
		/// </summary>
		public override void Init()
		{

			// Stops at the first FadeEffect found. If there is none, mFadeEffect stays null, and
			// Activate checks for that before touching it.
			foreach (EffectBase o in EffectList)
			{
				mFadeEffect = o as FadeEffect;
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;

            mSceneWindows[0] = GetChildByID((uint)ControlIDs.SceneWindow1, true) as Sims3.SimIFace.CAS.BabyMakerSceneWindow;
            mSceneWindows[1] = GetChildByID((uint)ControlIDs.SceneWindow2, true) as Sims3.SimIFace.CAS.BabyMakerSceneWindow;
            mSceneWindows[2] = GetChildByID((uint)ControlIDs.SceneWindow3, true) as Sims3.SimIFace.CAS.BabyMakerSceneWindow;

            mTempIcons[0] = GetChildByID((uint)ControlIDs.TempIcon1, true);
            mTempIcons[1] = GetChildByID((uint)ControlIDs.TempIcon2, true);
            mTempIcons[2] = GetChildByID((uint)ControlIDs.TempIcon3, true);

            // Also resets both selected parents and picks compatible default ones.
            PopulateThumbnailImages();

            mAgeHumanPanel = GetChildByID((uint)ControlIDs.AgeHumanPanel, true) as Window;
            InitializeAgePanel(mAgeHumanPanel);

            mAgeDogPanel = GetChildByID((uint)ControlIDs.AgeDogPanel, true) as Window;
            InitializeAgePanel(mAgeDogPanel);

            mAgeCatPanel = GetChildByID((uint)ControlIDs.AgeCatPanel, true) as Window;
            InitializeAgePanel(mAgeCatPanel);

            mAgeHorsePanel = GetChildByID((uint)ControlIDs.AgeHorsePanel, true) as Window;
            InitializeAgePanel(mAgeHorsePanel);

            Button genderMale = GetChildByID((uint)ControlIDs.GenderMaleButton, true) as Button;
            Button genderFemale = GetChildByID((uint)ControlIDs.GenderFemaleButton, true) as Button;
            mGenderMaleButton = genderMale;
            mGenderFemaleButton = genderFemale;
            genderMale.Click += OnGenderButtonClick;
            genderFemale.Click += OnGenderButtonClick;
            genderMale.MouseDown += OnButtonMouseDown;
            genderFemale.MouseDown += OnButtonMouseDown;

            Button acceptBtn = GetChildByID((uint)ControlIDs.AcceptButton, true) as Button;
            mAcceptButton = acceptBtn;
            // Stays disabled until CheckSpecies or a built child preview enables it.
            mAcceptButton.Enabled = false;
            acceptBtn.Click += OnAcceptButtonClick;

            Button cancelBtn = GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
			cancelBtn.Click += OnCancelButtonClick;
            
            Button closeBtn = GetChildByID((uint)ControlIDs.CloseButton, true) as Button;
			// The close button shares the cancel path.
			closeBtn.Click += OnCancelButtonClick;

            Button createBabyBtn = GetChildByID((uint)ControlIDs.CreateBabyButton, true) as Button;
            mCreateBabyButton = createBabyBtn;
            createBabyBtn.Click += OnCreateBabyButtonClick;

            WindowBase childCover = GetChildByID((uint)ControlIDs.ChildCover, true) as Window;
            mChildCover = childCover;

			// Register for callbacks
			Responder.Instance.CASModel.OnSimLoaded += OnSimLoaded;
			// Both handlers are removed again in Dispose.
			Responder.Instance.CASModel.OnSimPreviewChange += OnSimPreviewChange;

            // Run inits on a task
            Simulator.AddObject(new OneShotFunctionTask(InitSceneWindowsTask));
        }

        /// <summary>
        /// Reverses Init: unregisters the model callbacks, destroys the genetics task's simulator
        /// object and disposes it, then disposes the window.
        /// </summary>
        public override void Dispose()
        {
            // Unregister callbacks
            Responder.Instance.CASModel.OnSimLoaded -= OnSimLoaded;
            Responder.Instance.CASModel.OnSimPreviewChange -= OnSimPreviewChange;

            Simulator.DestroyObject(mCASGeneticsTask.ObjectId);
            mCASGeneticsTask.Dispose();

            base.Dispose();
        }
        #endregion 

		#region Event Handlers

		private void OnSimLoaded(ResourceKey key)
		{
			if (mAddSimToHousehold == true)
			{
				Responder.Instance.CASModel.RequestAddSimToHousehold(false);
			}
		}

		/// <summary>
		/// Runs on any preview change but acts only after a cancel asked for one. The flag is
		/// cleared first so that a later change does not queue a second wait task.
		/// </summary>
		void OnSimPreviewChange(int index)
		{
			if (mCancelingSim == true)
			{
				mCancelingSim = false;

				Simulator.AddObject(new OneShotFunctionTask(CancelGeneticsWaitForSimBuilderTask));
			}
		}

        /// <summary>
        /// Acts only when an offspring exists. The input blocker goes up first, then the sim is
        /// loaded, added to the household and the stack cleared, and only then does the controller
        /// switch to the summary state.
        /// </summary>
        void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mHourglassVisible)
                return;

            args.Handled = true;
            if (mSelectedOffspring != null)
            {
                mReturnState = (mSelectedOffspring.IsPet == true) ? CASState.PetSummary : CASState.Summary;
                CASPuck.Instance.AttemptingToAdd = true;
                CASPuck.ShowInputBlocker();
                Responder.Instance.CASModel.RequestLoadSim(mSelectedOffspring, false);
                Responder.Instance.CASModel.RequestAddSimToHousehold(false);
                Responder.Instance.CASModel.RequestClearStack();

                CASController.Singleton.SetCurrentState(mReturnState);
            }
        }

        /// <summary>
        /// If a child was generated and the puck has a preview sim (index not -1), that preview is
        /// requested again. The state switch is then deferred until OnSimPreviewChange and
        /// CancelGeneticsWaitForSimBuilderTask run. Otherwise the state switches at once.
        /// </summary>
        void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mHourglassVisible)
                return;

            args.Handled = true;
            mReturnState = (Responder.Instance.CASModel.CurrentSimDescription.IsPet == true) ? CASState.PetSummary : CASState.Summary;

            if (mSelectedOffspring != null)
            {
                int index = CASPuck.gSingleton.CurrentPreviewSim;
                if (index != -1)
                {
                    mCancelingSim = true;
                    Responder.Instance.CASModel.RequestSetPreviewSim(index);
                    return;
                }
            }

            CASController.Singleton.SetCurrentState(mReturnState);
        }

        /// <summary>
        /// The button Tag carries the household sim, and disabled empty slots have a null Tag. The
        /// preview rebuild is queued rather than run inside the handler.
        /// </summary>
        void OnFatherThumbnailClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mHourglassVisible)
                return;

            ISimDescription sim = sender.Tag as ISimDescription;
            mSelectedParents[0] = sim;
            CheckSpecies();

            Simulator.AddObject(new OneShotFunctionTask(UpdateFatherPreviewTask));
        }

        void OnMotherThumbnailClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mHourglassVisible)
                return;

            ISimDescription sim = sender.Tag as ISimDescription;
            mSelectedParents[1] = sim;
            CheckSpecies();

            Simulator.AddObject(new OneShotFunctionTask(UpdateMotherPreviewTask));
        }

        /// <summary>
        /// Passing true draws a new seed and clears the cache, giving a different child for the
        /// same parents.
        /// </summary>
        void OnCreateBabyButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mHourglassVisible)
                return;

            CreateChild(true);
        }

		/// <summary>
		/// Maps the clicked button's ID to an age flag. The child is recreated with the existing
		/// seed, so a cached sim may be returned.
		/// </summary>
		void OnAgeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mHourglassVisible)
				return;

			CASAgeGenderFlags age = (CASAgeGenderFlags)0;

			switch ((ControlIDs)sender.ID)
			{
				case ControlIDs.AgeToddlerButton:
					age = CASAgeGenderFlags.Toddler;
					break;
				case ControlIDs.AgeChildButton:
					age = CASAgeGenderFlags.Child;
					break;
				case ControlIDs.AgeTeenButton:
					age = CASAgeGenderFlags.Teen;
					break;
				case ControlIDs.AgeYoungAdultButton:
					age = CASAgeGenderFlags.YoungAdult;
					break;
				case ControlIDs.AgeAdultButton:
					age = CASAgeGenderFlags.Adult;
					break;
				case ControlIDs.AgeElderButton:
					age = CASAgeGenderFlags.Elder;
					break;				
			}

			if (mAge != age)
			{
				mAge = age;
				CreateChild(false);
			}
		}

		/// <summary>
		/// Any sender other than the male button is treated as the female button. A click on the
		/// already selected gender does nothing.
		/// </summary>
		void OnGenderButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mHourglassVisible)
                return;

            if (sender.ID == (uint)ControlIDs.GenderMaleButton)
            {
                if (mGender != CASAgeGenderFlags.Male)
                {
                    mGender = CASAgeGenderFlags.Male;
                    CreateChild(false);
                }
            }
            else
            {
                if (mGender != CASAgeGenderFlags.Female)
                {
                    mGender = CASAgeGenderFlags.Female;
                    CreateChild(false);
                }
            }
        }

        /// <summary>
        /// Marks the press as handled while previews are rebuilding, so the gender and age buttons
        /// do not react mid-update.
        /// </summary>
        void OnButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mHourglassVisible == true)
            {
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// After a fade out, deactivates the controller and queues Unload. After a fade in,
        /// restores the authored duration that Activate may have set to 0.
        /// </summary>
        void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                CASController.Singleton.Activate(false);
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

		#endregion 


		#region Helper Methods

		/// <summary>
		/// Enables the genetic controls only when both parents are set and compatible. For example,
		/// a big-dog father with a little-dog mother gives Dog, while a cat father with a dog
		/// mother disables the panel and leaves mSpecies unchanged. If the parents equal those
		/// behind the current child, the child stays valid; otherwise it is covered and Accept
		/// waits for Create Baby.
		/// </summary>
		private void CheckSpecies()
		{
			// Check if parents are compatible for babies
			ISimDescription father = mSelectedParents[0];
			ISimDescription mother = mSelectedParents[1];

			bool enable = IsCompatibleSpecies(mother, father);
			if (enable)
			{
				// Folding every dog species into Dog keeps the dog age panel and the cache key on
				// a single value.
				if (father.IsADogSpecies)
				{
					mSpecies = CASAgeGenderFlags.Dog;
				}
				else
				{
					mSpecies = father.Species;
				}
			}

			UpdateGeneticPanel(enable, mSpecies);

			// Check if we need to recreate the child
			if ((father == mOldFather) && (mother == mOldMother))
			{
                mChildCover.Visible = false;

                EnableAcceptButton();
			}
			else
			{
                mChildCover.Visible = true;

                DisableAcceptButton();
			}
		}

    /// <summary>
    /// Applies the household capacity for the offspring's kind: pets are checked against
    /// kMaxPetsPerHousehold, and humans against kMaxSimsPerHousehold. For example, when
    /// NumSimsInHousehold already equals kMaxSimsPerHousehold, Accept is disabled with the
    /// AtSimCapacity tooltip.
    /// </summary>
    private void EnableAcceptButton()
    {
      if (mSpecies != Sims3.SimIFace.CAS.CASAgeGenderFlags.Human)
      {
        bool enabled = (Responder.Instance.CASModel.NumPetsInHousehold < CASPuck.kMaxPetsPerHousehold);
        mAcceptButton.Enabled = enabled;
        if (!enabled)
        {
          mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:AtPetCapacity");
        }
        else
        {
          mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Accept");
        }
      }
      else
      {
        bool enabled = (Responder.Instance.CASModel.NumSimsInHousehold < CASPuck.kMaxSimsPerHousehold);
        mAcceptButton.Enabled = enabled;
        if (!enabled)
        {
          mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:AtSimCapacity");
        }
        else
        {
          mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Accept");
        }
      }
    }

    /// <summary>
    /// Also resets the tooltip, so no stale capacity message remains on the disabled button.
    /// </summary>
    private void DisableAcceptButton()
    {
      mAcceptButton.Enabled = false;
      mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Accept");
    }

		/// <summary>
		/// The null check skips the IDs inside the numeric range that have no button on this panel.
		/// </summary>
		private void InitializeAgePanel(Window panel)
		{
			for (uint i = (uint)ControlIDs.AgeToddlerButton; i <= (uint)ControlIDs.AgeElderButton; i++)
			{
				Button ageButton = panel.GetChildByID(i, true) as Button;
			    if (ageButton != null)
                {
                    ageButton.Click += OnAgeButtonClick;
                    ageButton.MouseDown += OnButtonMouseDown;
                }
			}
		}

		/// <summary>
		/// Hides all four age panels and returns the one for the species. It returns null when the
		/// panel is disabled or the species matches no case, and the caller is responsible for
		/// showing the returned panel.
		/// </summary>
		private void UpdateAgePanel(bool enable, CASAgeGenderFlags species, out Window currentPanel)
		{
			mAgeHumanPanel.Visible = false;
			mAgeDogPanel.Visible = false;
			mAgeCatPanel.Visible = false;
			mAgeHorsePanel.Visible = false;
			currentPanel = null;

			if (!enable)
			{
				return;
			}

			switch (species)
			{
				case CASAgeGenderFlags.Human:
					currentPanel = mAgeHumanPanel;
					break;

				case CASAgeGenderFlags.Dog:
				case CASAgeGenderFlags.LittleDog:
					currentPanel = mAgeDogPanel;
					break;

				case CASAgeGenderFlags.Cat:
					currentPanel = mAgeCatPanel;
					break;

				case CASAgeGenderFlags.Horse:
					currentPanel = mAgeHorsePanel;
					break;
			}
		}

		/// <summary>
		/// For pets, an age that is not Adult or Elder is forced to Adult and the Adult button is
		/// selected. For example, a Toddler setting carried over from a human becomes Adult when a
		/// cat pair is chosen. The human panel keeps whatever age is set.
		/// </summary>
		private void UpdateGeneticPanel(bool enable, CASAgeGenderFlags species)
		{
			mCreateBabyButton.Enabled = enable;

            mGenderMaleButton.Enabled = enable;
            mGenderFemaleButton.Enabled = enable;

			Window currentPanel = null;
			UpdateAgePanel(enable, species, out currentPanel);
			if (currentPanel != null)
			{
				currentPanel.Visible = true;

				if ((enable) && (species != Sims3.SimIFace.CAS.CASAgeGenderFlags.Human) && (mAge != CASAgeGenderFlags.Adult) && (mAge != CASAgeGenderFlags.Elder))
				{
					mAge = CASAgeGenderFlags.Adult;
					Button mAgeButton = currentPanel.GetChildByID((uint)ControlIDs.AgeAdultButton, true) as Button;
					mAgeButton.Selected = true;
				}
			}
		}

		/// <summary>
		/// Produces mSelectedOffspring for the current parents, age, gender and species, either
		/// from the cache or from MakeDescendant. It then syncs the Accept button and queues the
		/// offspring preview.
		/// </summary>
		private void CreateChild(bool useNewSeed)
		{
			ICASModel casModel = Responder.Instance.CASModel;

            if (useNewSeed == true)
			{
				mCachedSims.Clear();
                // DateTime.Now.Ticks is truncated to int to form the seed.
                mLastRandomSeed = (int)DateTime.Now.Ticks;
            }

			// A change of parents makes every cached child invalid, even when the seed is kept.
			if ((mSelectedParents[0] != mOldFather) || (mSelectedParents[1] != mOldMother))
			{
				mCachedSims.Clear();
			}

			mOldFather = mSelectedParents[0];
			mOldMother = mSelectedParents[1];

			// For example, Teen, Male and Human combine into one key, and each combination has its
			// own cached child.
			CASAgeGenderFlags flags = mAge;
			flags |= mGender;
			flags |= mSpecies;

            if (mCachedSims.ContainsKey(flags) == true)
            {
                mSelectedOffspring = mCachedSims[flags];
            }
            else
            {
                // A null result is not cached, so the same request tries again next time.
                mSelectedOffspring = casModel.MakeDescendant(mOldFather, mOldMother, mAge, mGender, 0.5F, new Random(mLastRandomSeed), false, false, false);

                if (mSelectedOffspring != null)
                {
                    mCachedSims[flags] = mSelectedOffspring;
                }
            }

            // The create-baby button's enabled state reflects parent compatibility, so Accept
            // follows it.
            if (mCreateBabyButton.Enabled == true)
            {
                EnableAcceptButton();
            }
            else
            {
                DisableAcceptButton();
            }

            Simulator.AddObject(new OneShotFunctionTask(UpdateBabyPreviewTask));
        }

		/// <summary>
		/// Shows the busy icon, reframes the camera and asks the model for a preview object. If the
		/// returned guid differs from the stored one, the old object is removed from the scene and
		/// destroyed (when valid) and the new one is added. The guid is stored and the icon hidden,
		/// which ends the busy state if no other window is busy.
		/// </summary>
		private void UpdatePreviewWindow(int index, ISimDescription sim)
		{
			mTempIcons[index].Visible = true;
			UpdateHourglass();

			//Putting the camera back at its home position
			mSceneWindows[index].FrameHead();

			ICASModel casModel = Responder.Instance.CASModel;
			
			// Create new ghost
			ObjectGuid newGuid = casModel.CreateGeneticsPreviewSim(sim);
			ObjectGuid oldGuid = mCASGeneticsTask.SimGuids[index];

			// Remove if necessary
			if (oldGuid != newGuid)
			{
				if (oldGuid.IsValid)
				{
					mSceneWindows[index].RemoveObject(oldGuid);
					Simulator.DestroyObject(oldGuid);
				}

				// Add new ghost
				mSceneWindows[index].AddObject(newGuid);
			}

			mCASGeneticsTask.SimGuids[index] = newGuid;

			mTempIcons[index].Visible = false;
			UpdateHourglass();
		}

		/// <summary>
		/// Uses scene window 2. A null offspring leaves the cover up and Accept disabled. Otherwise
		/// the preview object is swapped in the same way as for a parent, with the camera reframed
		/// between the Sleep(0) calls after adding it, and the cover is removed once the new guid
		/// is stored.
		/// </summary>
		private void UpdateOffspringPreviewWindow(ISimDescription sim)
		{
			int index = 2;
			mTempIcons[index].Visible = true;
			UpdateHourglass();

			//Putting the camera back at its home position
			mSceneWindows[index].FrameHead();

			if (sim == null)
			{
				mChildCover.Visible = true;
                DisableAcceptButton();
			}
			else
			{
				ICASModel casModel = Responder.Instance.CASModel;
				
				// Create new ghost
				ObjectGuid newGuid = casModel.CreateGeneticsOffspringPreviewSim(sim);
				ObjectGuid oldGuid = mCASGeneticsTask.SimGuids[index];

				// Remove if necessary
				if (oldGuid != newGuid)
				{
					if (oldGuid.IsValid)
					{
						mSceneWindows[index].RemoveObject(oldGuid);
						Simulator.DestroyObject(oldGuid);
					}
					mChildCover.Visible = true;

					// Add new ghost
					mSceneWindows[index].AddObject(newGuid);
					Simulator.Sleep(0);
					mSceneWindows[index].FrameHead();
					Simulator.Sleep(0);
				}
				
				mCASGeneticsTask.SimGuids[index] = newGuid;

				mChildCover.Visible = false;
                EnableAcceptButton();
			}

			mTempIcons[index].Visible = false;
			UpdateHourglass();
		}

		/// <summary>
		/// Busy means any of the three temp icons is visible. The override cursor is set while busy
		/// and reset to 0 otherwise.
		/// </summary>
		private void UpdateHourglass()
		{
			mHourglassVisible = ((mTempIcons[0].Visible == true) || (mTempIcons[1].Visible == true) || (mTempIcons[2].Visible == true));
			UIManager.SetOverrideCursor((mHourglassVisible == true) ? 4099u : 0u);
		}

		#endregion

		#region Helper Tasks

		/// <summary>
		/// Runs once after Init. It applies species rules to the default parents, creates the
		/// genetics task and adds it to the simulator before initializing the scenes, and previews
		/// each parent that is set. The offspring window starts covered while mSelectedOffspring is
		/// still null, and CreateChild(true) then generates the first child with a new seed.
		/// </summary>
		private void InitSceneWindowsTask()
		{
			CheckSpecies();

			ICASModel casModel = Responder.Instance.CASModel;
			ISimDescription sim = casModel.CurrentSimDescription;

            mCASGeneticsTask = new CASGeneticsTask(mSceneWindows);
            Simulator.AddObject(mCASGeneticsTask);

			for (int index = 0; index < 3; index++)
			{
                    mSceneWindows[index].InitScene();
			}

           for (int index = 0; index < 2; index++)
            {
                if (mSelectedParents[index] != null)
                    UpdatePreviewWindow(index, mSelectedParents[index]);
            }

            UpdateOffspringPreviewWindow(mSelectedOffspring);
            mCASGeneticsTask.SetSceneCameras();
            CreateChild(true);
        }

		private void UpdateFatherPreviewTask()
		{
			UpdatePreviewWindow(0, mSelectedParents[0]);
		}

        private void UpdateMotherPreviewTask()
        {
            UpdatePreviewWindow(1, mSelectedParents[1]);
        }

        private void UpdateBabyPreviewTask()
        {
            UpdateOffspringPreviewWindow(mSelectedOffspring);
        }

		#endregion

		#region Parent & Icons Methods

		/// <summary>
		/// Draws into the ImageDrawable of the button's first child window. The y offset is 0
		/// unless the sim is a ghost, in which case it is derived from DeathStyleVal. Without an
		/// Everyday outfit at index 0, the image is left unchanged.
		/// </summary>
		private void SetThumbnailImage(Button b, ISimDescription sim)
		{
			Window draw = b.GetChildByIndex(0) as Window;

			ImageDrawable bit = draw.Drawable as ImageDrawable;

			SimOutfit outfit = sim.GetOutfit(OutfitCategories.Everyday, 0);
			if (outfit != null)
			{
				int yOffset = 0;
				// Add in death style.
				if (sim.IsGhost)
				{
					yOffset = sim.DeathStyleVal + 5;
				}

				ThumbnailKey thumbnailKey = new ThumbnailKey(outfit, yOffset, ThumbnailSize.Unscaled, ThumbnailCamera.Regular);
                bit.Image = UIManager.GetThumbnailImage(thumbnailKey);

				draw.Invalidate();
			}
		}

		/// <summary>
		/// Splits young-adult-or-older household sims by gender, with every non-male going to the
		/// mothers, and fills the buttons in list order. Empty slots get a null Tag and are
		/// disabled. The default father is the first man with any compatible woman, and the default
		/// mother is the first woman compatible with him. For example, with a cat man, a human man
		/// and a human woman, the human man and the human woman are selected.
		/// </summary>
		private void PopulateThumbnailImages()
		{
			mSelectedParents[0] = null;
			mSelectedParents[1] = null;

			List<ISimDescription> simsInHousehold = Responder.Instance.CASModel.GetSimsInHousehold();
			ArrayList men = new ArrayList();
			ArrayList women = new ArrayList();
			
			foreach (ISimDescription sim in simsInHousehold)
			{
                if (sim.YoungAdultOrAbove)
                {
                    if (sim.Gender == Sims3.SimIFace.CAS.CASAgeGenderFlags.Male)
                    {
                        men.Add(sim);
                    }
                    else
                    {
                        women.Add(sim);
                    }
                }
			}

			ICASModel casModel = Responder.Instance.CASModel;

            {
                WindowBase petFatherPanel = null;
                // The same choice of product check is applied to the mother panel below.
                if (GameUtils.IsInstalled(ProductVersion.EP5))
                {
                    petFatherPanel = GetChildByID((uint)ControlIDs.PetFatherPanel, true);
                }
                else
                {
                    petFatherPanel = GetChildByID((uint)ControlIDs.NoPetFatherPanel, true);
                }
                petFatherPanel.Visible = true;

                int i;
                for (i = 0; i < mFathersButtons.Length; i++)
                {
                    // Filling stops at the first missing button.
                    Button b = petFatherPanel.GetChildByID((uint)(0x00002100 + i), true) as Button;
                    if (b == null)
                        break;

                    mFathersButtons[i] = b;
                    b.Click += OnFatherThumbnailClick;

                    if (i < men.Count)
                    {
                        ISimDescription sim = men[i] as ISimDescription;
                        b.Tag = sim;
                        if (casModel.HasValidName(sim))
                        {
                            b.TooltipText = sim.FullName;
                        }
                        else
                        {
                            b.TooltipText = CASController.Singleton.NoNameString;
                        }

                        SetThumbnailImage(b, sim);

                        if (mSelectedParents[0] == null)
                        {
                            foreach (ISimDescription sim2 in women)
                            {
                                if (IsCompatibleSpecies(sim2, sim) == true)
                                {
                                    b.Selected = true;
                                    mSelectedParents[0] = sim;
                                }
                            }
                        }
                    }
                    else
                    {
                        b.Tag = null;
                        b.Enabled = false;
                    }
                }

                if (GameUtils.IsInstalled(ProductVersion.EP5))
                {
                    petFatherPanel = GetChildByID((uint)ControlIDs.PetMotherPanel, true);
                }
                else
                {
                    petFatherPanel = GetChildByID((uint)ControlIDs.NoPetMotherPanel, true);
                }
                petFatherPanel.Visible = true;

                for (i = 0; i < mMothersButtons.Length; i++)
                {
                    Button b = petFatherPanel.GetChildByID((uint)(0x00002200 + i), true) as Button;
                    if (b == null)
                        return;

                    mMothersButtons[i] = b;
                    b.Click += OnMotherThumbnailClick;

                    if (i < women.Count)
                    {
                        ISimDescription sim = women[i] as ISimDescription;
                        b.Tag = sim;
                        if (casModel.HasValidName(sim))
                        {
                            b.TooltipText = sim.FullName;
                        }
                        else
                        {
                            b.TooltipText = CASController.Singleton.NoNameString;
                        }

                        SetThumbnailImage(b, sim);

                        if ((mSelectedParents[1] == null) && (IsCompatibleSpecies(sim, mSelectedParents[0]) == true))
                        {
                            b.Selected = true;
                            mSelectedParents[1] = sim;
                        }
                    }
                    else
                    {
                        b.Tag = null;
                        b.Enabled = false;
                    }
                }
            }
		}

		/// <summary>
		/// Returns false if either parent is missing. Otherwise it returns true for any two dog
		/// species, such as big dog with little dog, or for exactly equal species.
		/// </summary>
		private bool IsCompatibleSpecies(ISimDescription mother, ISimDescription father)
		{
			if (father == null)
			{
				return false;
			}

			if (mother == null)
			{
				return false;
			}

			return (((father.IsADogSpecies) && (mother.IsADogSpecies)) || (father.Species == mother.Species));
		}

		/// <summary>
		/// Polls the model until it stops processing, then yields five more frames before switching
		/// to mReturnState.
		/// </summary>
		private void CancelGeneticsWaitForSimBuilderTask()
		{
			ICASModel casModel = Responder.Instance.CASModel;
			while (casModel.IsProcessing())
			{
				Simulator.Sleep(0);
			}

            // Wait a few frames
            for (int i = 0; i < 5; ++i)
                Simulator.Sleep(0);

			CASController.Singleton.SetCurrentState(mReturnState);
		}

		#endregion

		/// <summary>
		/// Entering the Genetics top state makes this the controller's current node and hides the
		/// CAS sims and the skewer. Any other state releases mouse capture and the cursor override,
		/// shows the sims, raises UINodeShutdown, deactivates the controller and unloads the
		/// layout.
		/// </summary>
		public void SetState(CASState state)
		{
			CASTopState topState = state.mTopState;
			if (topState == CASTopState.Genetics)
			{
				// Switching to this view from another sub-state
				CASController.Singleton.mCurrUINode = this;
				Responder.Instance.CASModel.SimsVisible(false);
				CASPuck.Instance.ShowSkewer(false, false);
			}
			else
			{
				// Switching to another view
				WindowBase captureTarget = UIManager.GetCaptureTarget(InputContext.kICMouse);
				if (captureTarget != null)
				{
					UIManager.ReleaseCapture(InputContext.kICMouse, captureTarget);
					UIManager.SetOverrideCursor(0);
				}
				Responder.Instance.CASModel.SimsVisible(true);
                if (UINodeShutdown != null)
                    UINodeShutdown(state);

				CASController.Singleton.Activate(false);
                Unload();
			}
		}

		/// <summary>
		/// A fast transition zeroes the fade duration before the window is shown; OnFadeFinished
		/// restores it afterwards.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				if (fastTransition)
				{
					mFadeEffect.Duration = 0f;
				}
				else
				{
					mFadeEffect.Duration = mFadeTime;
				}
			}
			this.Visible = true;
		}

		/// <summary>
		/// Raised from SetState with the target state when leaving this screen.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown;
	}
}
