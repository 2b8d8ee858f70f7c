/*
 * Drives the create-a-family screen where the player names a household and confirms it. Init wires
 * the buttons and the name box, proposes a name from the most common last name, and loads the
 * family portrait on a simulator task behind a progress dialog. Accept either asks first through a
 * deferred two-button dialog, or saves the household, sets default relationships and shows the
 * exit load screen. Cancel moves the controller back to a summary state, and a completed fade-out
 * or a non-family SetState deactivates the controller and unloads the layout, along with any
 * family screen that is open.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Sims3.Gameplay.UI;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

using Sims3.UI;

using ResourceKey = Sims3.SimIFace.ResourceKey;
using Vector2 = Sims3.SimIFace.Vector2;
using Color = Sims3.SimIFace.Color;


namespace Sims3.UI.CAS
{
    public class CAF : Window, ICASUINode
    {
        #region ControlIDs
        /// <summary>
        /// These values are the child IDs looked up with GetChildByID; CancelButton and
        /// EditRelationshipsButton take the next values after AcceptButton.
        /// </summary>
        enum ControlIDs : uint
        {
            AcceptButton = 0x100, 
            CancelButton,
            EditRelationshipsButton,

            HouseholdNameTextEdit = 0x110,

            PuckWindow = 0x150,

            Portrait = 0x200,
        };
        #endregion

        #region Members
        private Button mAcceptButton;
        private Button mCancelButton;
        private Button mEditRelationshipsButton;

        private TextEdit mHouseholdNameTextEdit;

        /// <summary>
        /// First FadeEffect found in EffectList, or null if there is none, in which case Activate
        /// and OnFadeFinished leave fade timing alone.
        /// </summary>
        private FadeEffect mFadeEffect;
        /// <summary>
        /// Layout-defined fade duration, kept so it can be restored after a fast transition sets
        /// the duration to zero.
        /// </summary>
        private float mFadeTime;

        /// <summary>
        /// Kept so Dispose can invalidate the household thumbnail it fetched.
        /// </summary>
        private ThumbnailKey mHouseholdKey;

        /// <summary>
        /// Non-null only while the relationships confirmation task is pending; OnAcceptButtonClick
        /// ignores clicks during that time.
        /// </summary>
        private OneShotFunctionTask mOneShotTask;
        #endregion


        #region Load and Unload
        private static Layout sLayout;
        internal static CAF gSingleton = null;
        /// <summary>
        /// The layout is added to the CAS UI category, and the window exported as ID 1 becomes the
        /// singleton.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAF", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

            gSingleton = sLayout.GetWindowByExportID(1) as CAF;
        }

        /// <summary>
        /// Closes the family screen first if it is loaded, then clears the singleton and shuts down
        /// and disposes the layout; safe to call when nothing is loaded.
        /// </summary>
        private static void Unload()
        {
            if (CASFamilyScreen.gSingleton != null)
                CASFamilyScreen.Unload();

            gSingleton = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }
        #endregion


        public CAF(uint winHandle)
            : base(winHandle)
        {
        }

        #region Event Handlers
        /// <summary>
        /// Order matters here: the model's household name must be set before the text edit is
        /// seeded, and the controls must exist before RefreshAcceptEnabled reads them.
        /// </summary>
        public override void Init()
        {
            foreach (EffectBase effectBase in EffectList)
            {
                mFadeEffect = effectBase as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // Fires for both fade-in and fade-out; OnFadeFinished tells them apart by Visible.
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);


            ICASModel model = Responder.Instance.CASModel;

            //Accept Button
            mAcceptButton = GetChildByID((uint)ControlIDs.AcceptButton, true) as Button;
            mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptButtonClick);

            //Cancel Button
            mCancelButton = GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);

            //Edit Relationships
            mEditRelationshipsButton = GetChildByID((uint)ControlIDs.EditRelationshipsButton, true) as Button;
            mEditRelationshipsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEditRelationshipsButtonClick);
            // Enabled only when the household holds two sims of the same species group, as
            // computed by CanEditRelationships.
            mEditRelationshipsButton.Enabled = CanEditRelationships();
            mEditRelationshipsButton.AutoSize();


            //Household Name Text Edit
            mHouseholdNameTextEdit = GetChildByID((uint)ControlIDs.HouseholdNameTextEdit, true) as TextEdit;
            mHouseholdNameTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnHouseholdNameTextEditAccept);
            mHouseholdNameTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnHouseholdNameTextEditChange);
            mHouseholdNameTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnHouseholdNameTextEditValidate);


            // Writes the proposed name into the model, which SetupTextEdit reads on the next line.
            SetHouseholdName();
            SetupTextEdit(mHouseholdNameTextEdit, model.HouseholdName);

            // Removed in Dispose so the model does not keep calling into a disposed window.
            model.OnHouseholdSaved += new HouseholdSavedDelegate(OnHouseholdSaved);


            SetFamilyPortrait();

            RefreshAcceptEnabled();
            InvalidateSimThumbnails();
        }

        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // A confirmation dialog is already queued or showing, so a second click does nothing.
            if (mOneShotTask != null)
                return;


            ICASModel casModel = Responder.Instance.CASModel;

            // The player is asked to confirm only if the relationships panel was never opened and
            // there are relationships to edit; otherwise the household is accepted at once.
            if (!CASController.Singleton.RelationshipsVisited && CanEditRelationships())
            {
                ConfirmRelationshipsVisited();
            }
            else 
            {
                AcceptHousehold();
            }

            eventArgs.Handled = true;
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Humans return to the Summary state and every other species returns to PetSummary.
            if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Human)
            {
				CASController.Singleton.SetCurrentState(CASState.Summary);
            }
            else
            {
                CASController.Singleton.SetCurrentState(CASState.PetSummary);
            }

            eventArgs.Handled = true;
        }

        private void OnEditRelationshipsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ShowRelationshipsPanel();

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Once the model reports a successful save, CAS moves to the None state.
        /// </summary>
        private void OnHouseholdSaved(string householdName)
        {
            CASController.Singleton.SetCurrentState(CASState.None);
        }

        
        /// <summary>
        /// Runs on the first click into an empty name box to clear its placeholder caption.
        /// SetupTextEdit also calls it with null arguments, which only enables and clears the box.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit textEdit = sender as TextEdit;
            if (textEdit != null)
            {
                textEdit.Enabled = true;
                textEdit.Caption = string.Empty;

                // Focus and unsubscribing happen only for a real mouse event, so the handler
                // clears the box just once per subscription.
                if (eventArgs != null)
                {
                    UIManager.SetFocus(InputContext.kICKeyboard, textEdit);

                    textEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
                }
            }
        }

        private void OnHouseholdNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            Responder.Instance.CASModel.HouseholdName = sender.Caption;
        }

        /// <summary>
        /// Each edit is copied into the model right away so the Accept button tracks an empty or
        /// filled name.
        /// </summary>
        private void OnHouseholdNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            Responder.Instance.CASModel.HouseholdName = sender.Caption;
            RefreshAcceptEnabled();
        }

        /// <summary>
        /// Every proposed change is checked with CASController.IsNameValid; a rejected change is
        /// reported through TextValidated.
        /// </summary>
        private void OnHouseholdNameTextEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            eventArgs.TextValidated = CASController.IsNameValid(eventArgs.TextChange);
            eventArgs.Handled = true;
        }
        

        /// <summary>
        /// Not visible means a fade-out just ended, so the controller is deactivated and Unload is
        /// queued as a simulator task. Otherwise a fade-in ended, and the duration that Activate
        /// may have zeroed is restored.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                CASController.Singleton.Activate(false);
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else if (mFadeEffect != null)
                mFadeEffect.Duration = mFadeTime;
        }
        #endregion


        #region Set / Refresh Controls
        /// <summary>
        /// Returns true as soon as a second sim of an already seen species group appears; Dog and
        /// LittleDog count as one group. Example: human, cat gives false; human, cat, human gives
        /// true at the third sim; dog plus little dog gives true. Other species are ignored.
        /// </summary>
        private bool CanEditRelationships()
        {
            bool foundDog = false;
            bool foundHorse = false;
            bool foundCat = false;
            bool foundHuman = false;

            List<ISimDescription> sims = Responder.Instance.CASModel.GetSimsInHousehold();
            foreach (ISimDescription sim in sims)
            {
                switch (sim.Species)
                {
                    case CASAgeGenderFlags.Human:
                        if (foundHuman)
                            return true;
                        foundHuman = true;
                        break;
                    case CASAgeGenderFlags.Horse:
                        if (foundHorse)
                            return true;
                        foundHorse = true;
                        break;
                    case CASAgeGenderFlags.Cat:
                        if (foundCat)
                            return true;
                        foundCat = true;
                        break;
                    case CASAgeGenderFlags.Dog:
                    case CASAgeGenderFlags.LittleDog:
                        if (foundDog)
                            return true;
                        foundDog = true;
                        break;
                    default:
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the last name that first reaches the highest count, because the comparison is
        /// strict. Example: Smith, Jones, Jones gives Smith at count 1, then Jones at count 2, so
        /// Jones wins. Smith, Jones keeps Smith. An empty household gives an empty string.
        /// </summary>
        private void SetHouseholdName()
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            List<ISimDescription> sims = Responder.Instance.CASModel.GetSimsInHousehold();
            string str = "";
            int count = 0;
            foreach (ISimDescription sim in sims)
            {
                string last = sim.LastName;
                if (counts.ContainsKey(last))
                    counts[last]++;
                else
                    counts.Add(last, 1);
                if (counts[last] > count)
                {
                    count = counts[last];
                    str = last;
                }
            }
            Responder.Instance.CASModel.HouseholdName = str;
        }

        /// <summary>
        /// Accept needs a non-null model name, a non-empty caption and at least one sim.
        /// </summary>
        private void RefreshAcceptEnabled()
        {
            List<ISimDescription> sims = Responder.Instance.CASModel.GetSimsInHousehold();

            mAcceptButton.Enabled = Responder.Instance.CASModel.HouseholdName != null &&
                                    mHouseholdNameTextEdit.Caption != string.Empty &&
                                    sims != null &&
                                    sims.Count > 0;
        }

        /// <summary>
        /// Caps the name at 24 characters. A non-empty starting value is shown at once; otherwise
        /// the placeholder caption stays until the first click clears it.
        /// </summary>
        private void SetupTextEdit(TextEdit textEdit, string startingValue)
        {
            textEdit.MaxTextLength = 24;
            if (startingValue != string.Empty && startingValue != null)
            {
                OnTextEditFirstMouseDown(textEdit, null);
                textEdit.Caption = startingValue;
            }
            else
            {
                textEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            }
        }

        /// <summary>
        /// Sets default liking for each ordered pair of distinct household sims, forces Friend for
        /// blood relatives, then overrides each sim's link to a recorded partner by partner type.
        /// </summary>
        private void SetLTROnHouseholdSims()
        {
            ICASModel model = Responder.Instance.CASModel;
            List<ISimDescription> sims = model.GetSimsInHousehold();

            foreach (ISimDescription sim1 in sims)
            {            
                foreach (ISimDescription sim2 in sims)
                {
                    if (sim1 != sim2)
                    {
                        model.LTRSetDefaultLiking(sim1, sim2);
                    }

                    if (sim1.IsBloodRelated(sim2))
                    {
                        model.LTRForceChangeState(sim1, sim2, Controller.LongTermRelationshipTypes.Friend);
                    }
                }
            }
            // BGFriend becomes Partner, Fiance becomes Fiancee, and any other partner type becomes
            // Spouse.
            foreach (ISimDescription sim in sims)
            {
                if (sim.CASGenealogy.ISpouse != null)
                {
                    switch (sim.CASGenealogy.PartnerType)
                    {
                        case PartnerType.BGFriend:
                            model.LTRForceChangeState(sim, (sim.CASGenealogy.ISpouse.IMiniSimDescription as ISimDescription), Controller.LongTermRelationshipTypes.Partner);
                            break;
                        case PartnerType.Fiance:
                            model.LTRForceChangeState(sim, (sim.CASGenealogy.ISpouse.IMiniSimDescription as ISimDescription), Controller.LongTermRelationshipTypes.Fiancee);
                            break;
                        default:
                            model.LTRForceChangeState(sim, (sim.CASGenealogy.ISpouse.IMiniSimDescription as ISimDescription), Controller.LongTermRelationshipTypes.Spouse);
                            break;
                    }
                }
            }
		}

        /// <summary>
        /// The dialog runs inside a simulator task instead of the click handler. A true result
        /// accepts the household; any other result opens the relationships panel.
        /// </summary>
        private void ConfirmRelationshipsVisited()
        {
            mOneShotTask = new OneShotFunctionTask(delegate()
            { 
                ILocalizationModel LocModel = Responder.Instance.LocalizationModel;

                if (TwoButtonDialog.Show(LocModel.LocalizeString("Ui/Caption/CAF/Misc:ConfirmNoRelationships", new object[0]), LocModel.LocalizeString("Ui/Caption/CAF/Misc:Continue", new object[0]), LocModel.LocalizeString("Ui/Caption/CAF/Misc:EditRelationships", new object[0]), true))
                {
                    AcceptHousehold();
                }
                else
                {
                    ShowRelationshipsPanel();
                }

                // Clears the guard so Accept responds to clicks again after the dialog closes.
                mOneShotTask = null;
            });

            Simulator.AddObject(mOneShotTask);
        }

        /// <summary>
        /// Acts as a toggle: it loads the family screen if none is open and unloads it otherwise.
        /// </summary>
        private void ShowRelationshipsPanel()
        {
            if (CASFamilyScreen.gSingleton == null)
                CASFamilyScreen.Load();
            else
                CASFamilyScreen.Unload();
        }

        private void AcceptHousehold()
        {
            ICASModel casModel = Responder.Instance.CASModel;

            WindowBase puckWindow = GetChildByID((uint)ControlIDs.PuckWindow, true);
            
            // The puck window is hidden before validation, so it stays hidden even when the save
            // below is skipped.
            puckWindow.Visible = false;

            List<ISimDescription> sims = Responder.Instance.CASModel.GetSimsInHousehold();
            // Saving requires a name the model accepts and at least one sim. Relationships are set
            // after the save request, then the exit sound and load screen follow.
            if (casModel.IsValidHouseholdName() && sims != null && sims.Count > 0)
            {
                casModel.RequestSaveHousehold();
                SetLTROnHouseholdSims();

                Audio.StartSound("ui_cas_exit");
                CASExitLoadScreen.Show(false);
            }
        }

        /// <summary>
        /// The progress dialog stays open until SetFamilyPortraitTask closes it on the simulator.
        /// </summary>
        private void SetFamilyPortrait()
        {
            ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing", new object[0]));
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(SetFamilyPortraitTask));
        }

        /// <summary>
        /// The image is applied only if the portrait uses an ImageDrawable. The progress dialog is
        /// closed either way.
        /// </summary>
        private void SetFamilyPortraitTask()
        {
            mHouseholdKey = Responder.Instance.CASModel.GetHouseholdThumbnailKey();
            Window householdPortrait = GetChildByID((uint)ControlIDs.Portrait, true) as Window;
            ImageDrawable imageDrawable = householdPortrait.Drawable as ImageDrawable;
            if (imageDrawable != null)
            {
                imageDrawable.Image = UIManager.GetThumbnailImage(mHouseholdKey);
                householdPortrait.Invalidate();
            }
            ProgressDialog.Close();
        }

        /// <summary>
        /// Drops each sim's cached large thumbnail of its first Everyday outfit, so the images are
        /// rebuilt from current data.
        /// </summary>
        private void InvalidateSimThumbnails()
        {
            List<ISimDescription> sims = Responder.Instance.CASModel.GetSimsInHousehold();
            foreach (ISimDescription sim in sims)
            {
                SimOutfit outfit = sim.GetOutfit(OutfitCategories.Everyday, 0);
                ThumbnailKey thumbnailKey = new ThumbnailKey(outfit, 0, ThumbnailSize.Large, ThumbnailCamera.Default);
                ThumbnailManager.InvalidateThumbnail(thumbnailKey);
            }
        }

        public override void Dispose()
        {
            // A new delegate for the same method and target removes the subscription made in Init.
            Responder.Instance.CASModel.OnHouseholdSaved -= new HouseholdSavedDelegate(OnHouseholdSaved);
            ThumbnailManager.InvalidateThumbnail(mHouseholdKey);
            base.Dispose();
        }
        #endregion

        #region Interface Handlers
        /// <summary>
        /// On the family screen state this window becomes the current UI node and the puck is
        /// hidden. For any other state, shutdown listeners get the state, the controller is
        /// deactivated and the layout is unloaded.
        /// </summary>
        public void SetState(CASState state)
        {
            CASTopState topState = state.mTopState;

            switch (topState)
            {
                case CASTopState.FamilyScreen:
                    CASPuck.Instance.Visible = false;
                    CASController.Singleton.mCurrUINode = this;
                    break;
                default:
                    // mm holds the handlers added through the UINodeShutdown event.
                    if (mm != null)
                    {
                        mm(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                    break;
            }
        }

        /// <summary>
        /// A fast transition zeroes the fade duration so the window appears at once; OnFadeFinished
        /// later restores the stored duration.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                    mFadeEffect.Duration = 0;
                else
                    mFadeEffect.Duration = mFadeTime;
            }

            Visible = true;
        }
        #endregion


        #region OnNamespaceScoped events, UINodeShutdown
        /// <summary>
        /// Add and remove are synchronized and combine handlers into mm.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mm += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mm -= value;
            }
        }

        UINodeShutdownCallback mm;
        #endregion
    }
}
