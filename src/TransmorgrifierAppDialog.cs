/*
 * Runs a smartphone app dialog in which the player picks a source sim, a target sim and a
 * relationship type, then applies the change through ITransmorgrifierAppModel. Portrait clicks
 * queue tasks that ask the model to set up a sim and return a portrait image. The combo box is
 * repopulated by the model after each portrait change. The confirm button is shown only once the
 * model reports IsFullySetup. Show returns true unless the dialog was closed through its cancel
 * handler.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;

    public class TransmorgrifierAppDialog : SmartphoneDialogBase
    {
        private const string sLocalizationKey = "UI/Caption/TransmorgrifierApp";

        private static string kLayoutName = "RelationshipChanger";

        private Button mCancelButton;

        private Window mCrackedOverlay;

        private Button mConfirmButton;

        private ComboBox mRelationshipCombo;

        /// <summary>
        /// Every choice made in the dialog is passed to this model, which also decides when the
        /// setup is complete.
        /// </summary>
        ITransmorgrifierAppModel mAppModel;

        private Sims3.SimIFace.ObjectGuid mSimId;

        private Button mSourceSimIcon;

        private Button mTargetSimIcon;

        /// <summary>
        /// Set only by OnCloseClicked; Show turns it into its return value.
        /// </summary>
        private bool mWasCanceled;

        /// <summary>
        /// Order matters here. The model is initialised for the sim first. Controls are looked up
        /// before the combo box and confirm button are refreshed from them. The cracked-screen
        /// overlay is then shown when the model reports this sim's phone as broken.
        /// </summary>
        public TransmorgrifierAppDialog(Sims3.SimIFace.ObjectGuid simId)
            : base(simId, Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/TransmorgrifierApp:AppTitle", new object[] {}), kLayoutName)
        {
            this.mSimId = simId;
            this.mAppModel = Responder.Instance.TransmorgrifierAppModel;
            if (this.mAppModel != null) {
                this.mAppModel.InitApp(this.mSimId);
            }
            SetupControls();
            UpdateComboBox();
            UpdateConfirmButton();
            this.mCrackedOverlay.Visible = this.mAppModel.IsSmartPhoneBroken(this.mSimId);
        }

        private enum ControlIDs
        {
            SourceSimIcon = 246547811,
            TargetSimIcon = 246547820,
            RelationshipCombobox = 244030960,
            ConfirmButton = 244030976,
            CancelButton = 244032816,
            CrackedOverlay = 1
        }

        private void SetupControls()
        {
            this.mSourceSimIcon = this.mModalDialogWindow.GetChildByID((uint) ControlIDs.SourceSimIcon, true) as Button;
            this.mSourceSimIcon.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSourcePortraitClicked);
            this.mSourceSimIcon.Visible = true;
            this.mTargetSimIcon = this.mModalDialogWindow.GetChildByID((uint) ControlIDs.TargetSimIcon, true) as Button;
            this.mTargetSimIcon.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTargetPortraitClicked);
            this.mTargetSimIcon.Visible = true;
            this.mConfirmButton = this.mModalDialogWindow.GetChildByID((uint) ControlIDs.ConfirmButton, true) as Button;
            this.mConfirmButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnConfirmButtonClicked);
            this.mCancelButton = this.mModalDialogWindow.GetChildByID((uint) ControlIDs.CancelButton, true) as Button;
            this.mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCloseClicked);
            this.mRelationshipCombo = this.mModalDialogWindow.GetChildByID((uint) ControlIDs.RelationshipCombobox, true) as ComboBox;
            this.mRelationshipCombo.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnRelationChanged);
            this.mCrackedOverlay = this.mModalDialogWindow.GetChildByID((uint) ControlIDs.CrackedOverlay, true) as Window;
        }

        private void UpdateComboBox()
        {
            this.mAppModel.PopulateComboBox(this.mSimId, ref this.mRelationshipCombo);
        }

        /// <summary>
        /// Confirm is hidden and disabled together until the model reports the setup as complete.
        /// </summary>
        private void UpdateConfirmButton()
        {
            if (this.mAppModel.IsFullySetup())
            {
                this.mConfirmButton.Visible = true;
                this.mConfirmButton.Enabled = true;
            }
            else
            {
                this.mConfirmButton.Visible = false;
                this.mConfirmButton.Enabled = false;
            }
        }

        /// <summary>
        /// Layer 1 of the portrait's MultiDrawable receives the image returned by SetupSourceSim,
        /// and Invalidate makes the button redraw with it. When that image is null the portrait
        /// stays as it was, but the combo box and confirm button are still refreshed.
        /// </summary>
        private void ChangeSourceSimIcon()
        {
            MultiDrawable drawable = this.mSourceSimIcon.Drawable as MultiDrawable;
            ImageDrawable drawable2 = drawable[1u] as ImageDrawable;
            UIImage image = this.mAppModel.SetupSourceSim(this.mSimId);
            UpdateComboBox();
            if (image != null)
            {
                drawable2.Image = image;
                this.mSourceSimIcon.Invalidate();
            }
            UpdateConfirmButton();
        }

        /// <summary>
        /// Mirrors the source version for the target portrait, using SetupTargetSim.
        /// </summary>
        private void ChangeTargetSimIcon()
        {
            MultiDrawable drawable = this.mTargetSimIcon.Drawable as MultiDrawable;
            ImageDrawable drawable2 = drawable[1u] as ImageDrawable;
            UIImage image = this.mAppModel.SetupTargetSim(this.mSimId);
            UpdateComboBox();
            if (image != null)
            {
                drawable2.Image = image;
                this.mTargetSimIcon.Invalidate();
            }
            UpdateConfirmButton();
        }

        /// <summary>
        /// The sim setup runs as a one-shot simulator task rather than inside the click handler,
        /// and the click is marked handled at once.
        /// </summary>
        private void OnSourcePortraitClicked(WindowBase sender, UIButtonClickEventArgs args)
        {
            Simulator.AddObject(new OneShotFunctionTask(new Function(this.ChangeSourceSimIcon)));
            args.Handled = true;
        }

        private void OnTargetPortraitClicked(WindowBase sender, UIButtonClickEventArgs args)
        {
            Simulator.AddObject(new OneShotFunctionTask(new Function(this.ChangeTargetSimIcon)));
            args.Handled = true;
        }

        /// <summary>
        /// The combo's current selection index picks the entry tag, which is cast to int and given
        /// to the model as the relationship; for selection 2, the tag at index 2 is sent. Confirm
        /// visibility is then rechecked.
        /// </summary>
        private void OnRelationChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            this.mAppModel.SetupRelationShip((int)this.mRelationshipCombo.EntryTags[(int)this.mRelationshipCombo.CurrentSelection]);
            UpdateConfirmButton();
            eventArgs.Handled = true;
        }

        /// <summary>
        /// The relationship is sent again from the current selection before ChangeRelationship
        /// runs, and then the dialog ends. mWasCanceled stays false, so Show reports true.
        /// </summary>
        private void OnConfirmButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mAppModel.SetupRelationShip((int)this.mRelationshipCombo.EntryTags[(int)this.mRelationshipCombo.CurrentSelection]);
            this.mAppModel.ChangeRelationship(this.mSimId);
            EndDialog(CancelID);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Ends the dialog with the cancel button's ID and records the cancel, so Show returns
        /// false.
        /// </summary>
        public override void OnCloseClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            base.EndDialog((uint) ControlIDs.CancelButton);
            eventArgs.Handled = true;
            this.mWasCanceled = true;
        }

        /// <summary>
        /// okEnabled starts true, so during a screen grab Show returns true without opening the
        /// dialog.
        /// </summary>
        public static bool Show(Sims3.SimIFace.ObjectGuid simGuid)
        {
            bool okEnabled = true;
            if (ScreenGrabController.InProgress)
            {
                return okEnabled;
            }
            using (TransmorgrifierAppDialog dialog = new TransmorgrifierAppDialog(simGuid))
            {
                dialog.mWasCanceled = false;
                dialog.StartModal();
                okEnabled = !dialog.mWasCanceled;
            }
            return okEnabled;
        }

        /// <summary>
        /// Prefixes the app's key table, so "AppTitle" becomes
        /// "UI/Caption/TransmorgrifierApp:AppTitle", the same key the constructor builds inline for
        /// the title.
        /// </summary>
        protected static string LocalizeString(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/TransmorgrifierApp:" + name, parameters);
        }
    }
}
