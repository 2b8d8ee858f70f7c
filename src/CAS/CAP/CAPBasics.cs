/*
 * Binds a pet's first name, gender and age to the CAS model in both directions. Load builds the
 * layout and sets gSingleton, and Init wires the controls, fills them from the model and
 * subscribes to model events. A UI edit writes the model and then NotifyNameChanged reports the
 * full name, age and gender to the controller. Model events (preview switch, load, randomize,
 * undo, redo) copy values back into the controls. SetState keeps the panel as the current node in
 * the Basics mid state; any other state closes it, at once or after the fade-out, which ends in
 * Unload.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS.CAB;

namespace Sims3.UI.CAS.CAP
{
	// Basics panel of Create-a-Pet: the pet's name, gender and age. The controls carry the IDs of
	// the human basics panel (CASBasics), as the robot one does (CABBasicsSheet).
	public class CAPBasics : Window, ICASUINode
	{
		/// <summary>
		/// Init finds each control by these values, and the gender and age handlers compare
		/// sender.ID against them, so each value must match the layout.
		/// </summary>
		private enum ControlIDs : uint
		{
			InvalidCharacterWindow = 0x10,
			DoneButton = 0x5DB9700,
			NameTextEdit = 0x5DB9701,
			GenderMaleButton = 0x5DB9703,
			GenderFemaleButton = 0x5DB9704,
			AgeChildButton = 0x5DB9706,
			AgeAdultButton = 0x5DB9709,
			AgeElderButton = 0x5DB970A,
			RandomizeNameButton = 0x5DB970B
		}

		/// <summary>
		/// Lives from Load to Unload; Unload shuts it down, disposes it and nulls it, so a second
		/// Unload leaves it alone.
		/// </summary>
		private static Layout sBasicsLayout = null;
		/// <summary>
		/// Null when the window with export ID 1 is not a CAPBasics, and cleared first thing in
		/// Unload.
		/// </summary>
		internal static CAPBasics gSingleton = null;

		private WindowBase mInvalidCharacterWindow;
		private TextEdit mNameTextEdit;
		private Button mGenderMaleButton;
		private Button mGenderFemaleButton;
		private Button mAgeChildButton;
		private Button mAgeAdultButton;
		private Button mAgeElderButton;
		private FadeEffect mFadeEffect;
		/// <summary>
		/// The layout's own fade duration, captured in Init. Activate sets the duration to 0 for a
		/// fast transition, and OnFadeFinished puts this value back.
		/// </summary>
		private float mFadeTime;
		/// <summary>
		/// Kept from SetState until the fade-out ends, so OnFadeFinished can pass it to
		/// UINodeShutdown.
		/// </summary>
		private CASState mTargetState;

		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CAPBasics", 0);
			sBasicsLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			gSingleton = sBasicsLayout.GetWindowByExportID(1) as CAPBasics;
		}

		private static void Unload()
		{
			gSingleton = null;
			if (sBasicsLayout != null)
			{
				sBasicsLayout.Shutdown();
				sBasicsLayout.Dispose();
				sBasicsLayout = null;
			}
		}

		public CAPBasics(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			// The first FadeEffect wins; with none, mFadeEffect ends null and SetState closes
			// without fading.
			foreach (EffectBase effect in EffectList)
			{
				mFadeEffect = effect as FadeEffect;
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;

			ICASModel model = Responder.Instance.CASModel;

			mInvalidCharacterWindow = GetChildByID((uint)ControlIDs.InvalidCharacterWindow, true);

			Button doneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
			doneButton.Click += OnDoneButtonClick;

			mNameTextEdit = GetChildByID((uint)ControlIDs.NameTextEdit, true) as TextEdit;
			// The length limit is set before SetupTextEdit puts the model's name in.
			mNameTextEdit.MaxTextLength = (uint)CASBasics.GetMaxNameLength();
			CABBasicsSheet.SetupTextEdit(mNameTextEdit, model.FirstName);
			mNameTextEdit.TextChange += OnNameTextEditChange;
			mNameTextEdit.TextAccept += OnNameTextEditAccept;
			mNameTextEdit.TextValidate += OnNameTextEditValidate;

			Button randomizeNameButton = GetChildByID((uint)ControlIDs.RandomizeNameButton, true) as Button;
			randomizeNameButton.Click += OnRandomizeNameClick;

			mGenderMaleButton = GetChildByID((uint)ControlIDs.GenderMaleButton, true) as Button;
			mGenderMaleButton.Click += OnGenderButtonClick;
			mGenderFemaleButton = GetChildByID((uint)ControlIDs.GenderFemaleButton, true) as Button;
			mGenderFemaleButton.Click += OnGenderButtonClick;

			mAgeChildButton = GetChildByID((uint)ControlIDs.AgeChildButton, true) as Button;
			mAgeChildButton.Click += OnAgeButtonClick;
			mAgeAdultButton = GetChildByID((uint)ControlIDs.AgeAdultButton, true) as Button;
			mAgeAdultButton.Click += OnAgeButtonClick;
			mAgeElderButton = GetChildByID((uint)ControlIDs.AgeElderButton, true) as Button;
			mAgeElderButton.Click += OnAgeButtonClick;

			// Runs after every button above is fetched, since it sets each one's Selected state.
			SetupControlValues();

			model.OnSimPreviewChange += OnSimPreviewChange;
			model.OnSimLoaded += OnSimLoaded;
			model.OnSimRandomized += OnSimRandomized;
			model.OnSimAgeGenderChanged += OnSimAgeGenderChanged;
		}

		public override void Dispose()
		{
			ICASModel model = Responder.Instance.CASModel;
			model.OnSimPreviewChange -= OnSimPreviewChange;
			model.OnSimLoaded -= OnSimLoaded;
			model.OnSimRandomized -= OnSimRandomized;
			model.OnSimAgeGenderChanged -= OnSimAgeGenderChanged;
			// SetState adds the undo and redo handlers while in Basics, so they are removed here
			// as well as on leaving.
			model.UndoSelected -= OnUndoRedo;
			model.RedoSelected -= OnUndoRedo;
			base.Dispose();
		}

		/// <summary>
		/// Each button is selected only when the model equals its value exactly; if the model's
		/// value matches no button, that whole group shows nothing selected.
		/// </summary>
		private void SetupControlValues()
		{
			ICASModel model = Responder.Instance.CASModel;
			mGenderMaleButton.Selected = (model.Gender == CASAgeGenderFlags.Male);
			mGenderFemaleButton.Selected = (model.Gender == CASAgeGenderFlags.Female);
			mAgeChildButton.Selected = (model.Age == CASAgeGenderFlags.Child);
			mAgeAdultButton.Selected = (model.Age == CASAgeGenderFlags.Adult);
			mAgeElderButton.Selected = (model.Age == CASAgeGenderFlags.Elder);
		}

		/// <summary>
		/// Used for whole-sim changes, where the name may differ too; an age or gender change
		/// refreshes only the buttons.
		/// </summary>
		private void UpdateFromModel()
		{
			mNameTextEdit.Caption = Responder.Instance.CASModel.FirstName;
			SetupControlValues();
		}

		/// <summary>
		/// Called after every name, gender or age change, so listeners always get the current model
		/// values.
		/// </summary>
		private void NotifyNameChanged()
		{
			ICASModel model = Responder.Instance.CASModel;
			CASController controller = CASController.Singleton;
			if (controller.OnSimFirstNameChanged != null)
			{
				controller.OnSimFirstNameChanged(model.FirstName, model.LastName, model.Age, model.Gender, model.Zodiac.ToString());
			}
		}

		#region UI events

		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CASController.Singleton.SetCurrentState(CASState.PetSummary);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// The raw caption, spaces included, goes to the model on every keystroke.
		/// </summary>
		private void OnNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			Responder.Instance.CASModel.FirstName = sender.Caption;
			NotifyNameChanged();
		}

		// Spaces are trimmed on accept only, so the player can still type them between words.
		private void OnNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			sender.Caption = sender.Caption.Trim();
			Responder.Instance.CASModel.FirstName = sender.Caption;
			NotifyNameChanged();
		}

		private void OnNameTextEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			// The proposed change, not the whole caption, is checked; a rejected change shows the
			// invalid-character window, and the next valid one hides it again.
			eventArgs.TextValidated = CASController.IsNameValid(eventArgs.TextChange);
			eventArgs.Handled = true;
			mInvalidCharacterWindow.Visible = !eventArgs.TextValidated;
		}

		private void OnRandomizeNameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The new name comes back through OnSimFirstNameChanged; the handler removes itself.
			CASController.Singleton.OnSimFirstNameChanged += OnSimNameChanged;
			Responder.Instance.CASModel.RequestRandomizeName();
			eventArgs.Handled = true;
		}

		private void OnSimNameChanged(string firstName, string lastName, CASAgeGenderFlags age, CASAgeGenderFlags gender, string astrologySign)
		{
			// Removing itself first makes this a one-shot handler; UpdateFromModel then copies the
			// new name into the text edit.
			CASController.Singleton.OnSimFirstNameChanged -= OnSimNameChanged;
			UpdateFromModel();
		}

		private void OnGenderButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Any sender other than the male button counts as female; only the two gender buttons
			// are wired to this handler.
			CASAgeGenderFlags gender = (sender.ID == (uint)ControlIDs.GenderMaleButton) ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
			ICASModel model = Responder.Instance.CASModel;
			if (model.Gender != gender)
			{
				// OnSimAgeGenderChanged takes the blocker down once the pet is rebuilt.
				CASPuck.ShowInputBlocker();
				model.Gender = gender;
				NotifyNameChanged();
			}
			// Runs even when the gender did not change, so both buttons again show the model's
			// gender.
			SetupControlValues();
			eventArgs.Handled = true;
		}

		private void OnAgeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Adult is the fallback and covers the adult button; for example, the elder button's
			// ID gives Elder.
			CASAgeGenderFlags age = CASAgeGenderFlags.Adult;
			switch ((ControlIDs)sender.ID)
			{
				case ControlIDs.AgeChildButton:
					age = CASAgeGenderFlags.Child;
					break;
				case ControlIDs.AgeElderButton:
					age = CASAgeGenderFlags.Elder;
					break;
			}

			ICASModel model = Responder.Instance.CASModel;
			if (model.Age != age)
			{
				CASPuck.ShowInputBlocker();
				model.Age = age;
				NotifyNameChanged();
				// Only an age change refits the camera, and it does so quickly.
				CASController.Singleton.RefreshCamera(CASCameraLerp.LERP_FAST);
			}
			SetupControlValues();
			eventArgs.Handled = true;
		}

		#endregion

		#region Model events

		private void OnSimPreviewChange(int simIndex)
		{
			UpdateFromModel();
		}

		private void OnSimLoaded(ResourceKey key)
		{
			UpdateFromModel();
		}

		private void OnSimRandomized()
		{
			UpdateFromModel();
		}

		private void OnSimAgeGenderChanged(CASAgeGenderFlags age, CASAgeGenderFlags gender)
		{
			SetupControlValues();
			// Waits for the model to stop processing before hiding the blocker a gender or age
			// click showed.
			CASPuck.HideInputBlockerWhenReady();
		}

		private void OnUndoRedo()
		{
			UpdateFromModel();
		}

		#endregion

		// Fading out finishes the shutdown SetState began; fading in puts back the duration a
		// fast Activate zeroed.
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				if (UINodeShutdown != null)
				{
					UINodeShutdown(mTargetState);
				}
				CASController.Singleton.Activate(false);
				// Unload runs later as a task instead of inside this window's own fade event,
				// since it disposes the layout holding this window.
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				mFadeEffect.Duration = mFadeTime;
			}
		}

		#region ICASUINode

		public void SetState(CASState state)
		{
			ICASModel model = Responder.Instance.CASModel;
			if (state.mMidState == CASMidState.Basics)
			{
				// Removed before added, so entering Basics again never subscribes twice.
				model.UndoSelected -= OnUndoRedo;
				model.RedoSelected -= OnUndoRedo;
				model.UndoSelected += OnUndoRedo;
				model.RedoSelected += OnUndoRedo;
				CASController.Singleton.mCurrUINode = this;
				CASController.Singleton.SetFullbodyCam(true);
				return;
			}

			Audio.StartSound("ui_hardwindow_close");
			model.UndoSelected -= OnUndoRedo;
			model.RedoSelected -= OnUndoRedo;
			mTargetState = state;
			// Without a fade, or while hidden, no fade end would come to finish the shutdown.
			if (mFadeEffect == null || !Visible)
			{
				if (UINodeShutdown != null)
				{
					UINodeShutdown(state);
				}
				CASController.Singleton.Activate(false);
				// Here Unload is called directly, since there is no fade event to defer it to.
				Unload();
			}
			else
			{
				// Hiding starts the fade-out; OnFadeFinished then raises the shutdown and unloads.
				Visible = false;
			}
		}

		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				// OnFadeFinished puts the stored duration back once the fade-in ends.
				mFadeEffect.Duration = fastTransition ? 0f : mFadeTime;
			}
			Visible = true;
			Audio.StartSound("ui_hardwindow_open");
		}

		/// <summary>
		/// Raised once per close, with the target state, either at once in SetState or at the end
		/// of the fade.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown;

		#endregion
	}
}
