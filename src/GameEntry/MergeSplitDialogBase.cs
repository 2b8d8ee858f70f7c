/*
 * Drives a game-entry move dialog with a source side and a target side, built on MoveDialogBase.
 * Button clicks only queue one-shot simulator tasks. Those tasks ask for confirmation when changes
 * are pending (mDirty) or when a side would lose the active household, then either end the modal
 * loop with a result or reset the target lot. mBlockInput is shared between the OK path and Apply,
 * so a second OK press is ignored until Apply finishes or is declined.
 */
namespace Sims3.UI.GameEntry
{
    using Sims3.SimIFace;

    public class MergeSplitDialogBase : MoveDialogBase
    {
        public MergeSplitDialogBase(IMovingModel model, ModalDialog.PauseMode pauseMode)
            : base(model, pauseMode)
        {
            if (mAcceptButton != null)
            {
                mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOKClick);
            }
        }

        /// <summary>
        /// The first press sets mBlockInput and queues Apply as a simulator task; further presses
        /// do nothing until Apply clears the flag. eventArgs may be null because OnTriggerOk calls
        /// this method directly.
        /// </summary>
        private void OnOKClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mBlockInput)
            {
                mBlockInput = true;
                if (eventArgs != null)
                {
                    eventArgs.Handled = true;
                }
                Simulator.AddObject(new OneShotFunctionTask(Apply));
            }
        }

        /// <summary>
        /// Runs the OK path only while the accept button is enabled, so a triggered OK follows the
        /// same rule as a click.
        /// </summary>
        public override void OnTriggerOk()
        {
            if (mAcceptButton.Enabled)
            {
                OnOKClick(null, null);
            }
        }

        protected override bool IsGameEntry
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Sets fixed defaults for one side: sell furniture on, pack furniture off, sell house
        /// selected and locked, the active-household button hidden and disabled, and the picker
        /// panel hidden.
        /// </summary>
        protected override void InitSideInfo(Side side, SideInfo info)
        {
            bool source = IsSource(side);
            ILocalizationModel model = Responder.Instance.LocalizationModel;
            UpdateLotName(side, info);
            Button button = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSelectLot, side), true) as Button;
            button.Caption = model.LocalizeString("Ui/Caption/MovingDialog:ToHousehold", new object[0]);
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSelectLotAndHouse);
            info.mBinButton.Caption = model.LocalizeString("Ui/Caption/MovingDialog:ToBin", new object[0]);
            info.mBinButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSelectClipboard);
            info.mPackFurnitureButton.Selected = false;
            info.mSellFurnitureButton.Enabled = true;
            info.mSellFurnitureButton.Selected = true;
            info.mSellHouseButton.Selected = true;
            info.mSellHouseButton.Enabled = false;
            info.mActiveButton.Visible = false;
            info.mActiveButton.Enabled = false;
            info.mNoneSelected.Caption = model.LocalizeString("Ui/Caption/MovingDialog:NoLot", new object[0]);
            info.mPickerPanel.Visible = false;
        }

        /// <summary>
        /// Handles three cases. A non-empty lot name is shown with the bin button on. A null name
        /// on the target side shows the game-bin caption and turns the bin button off. Anything
        /// else, such as an empty name or a null source name, clears the caption and leaves the bin
        /// button on.
        /// </summary>
        protected override void UpdateLotName(Side side, SideInfo info)
        {
            bool isSource = IsSource(side);
            string lotName = mModel.GetLotName(isSource);
            if ((lotName != null) && (lotName.Length > 0))
            {
                info.mLotName.Caption = lotName;
                info.mBinButton.Enabled = true;
            }
            else if ((lotName == null) && !isSource)
            {
                info.mLotName.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:ToGameBin", new object[0]);
                info.mBinButton.Enabled = false;
            }
            else
            {
                info.mLotName.Caption = "";
                info.mBinButton.Enabled = true;
            }
        }

        private void OnSelectLotAndHouse(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(SelectLotTask));
        }

        /// <summary>
        /// Cancelling the confirmation leaves the dialog open; otherwise the modal loop ends with
        /// Result.LotSelect, and the model is not changed here.
        /// </summary>
        protected void SelectLotTask()
        {
            if (mDirty && !AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:ChangeTarget", new object[0])))
            {
                return;
            }
            mResult = Result.LotSelect;
            StopModal();
        }

        private void OnSelectClipboard(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(SelectClipboardTask));
        }

        /// <summary>
        /// After confirmation, or at once when nothing is pending, target lot 0 is set on the
        /// model. Target and source are then redrawn from it, followed by the grids, and mDirty is
        /// cleared.
        /// </summary>
        protected void SelectClipboardTask()
        {
            if (!mDirty || AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:ChangeTarget", new object[0])))
            {
                mModel.SetTargetLot(0);
                UpdateSide(Side.Target);
                UpdateSide(Side.Source);
                PopulateGrids();
                mDirty = false;
            }
        }

        /// <summary>
        /// If either side would be left with no sims while it is the active household, the player
        /// must confirm. Declining only clears mBlockInput, so OK can be pressed again.
        /// </summary>
        private void Apply()
        {
            SideInfo info = mSideInfo[Side.Source];
            SideInfo info2 = mSideInfo[Side.Target];
            if ((((info.mSims.Count == 0) && mModel.SourceIsActiveHousehold()) || ((info2.mSims.Count == 0) && mModel.TargetIsActiveHousehold())) && !AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LoseWPWarning", new object[0])))
            {
                mBlockInput = false;
            }
            else
            {
                // Sell-home and move-away are turned off on the model when neither side shows the
                // matching panel.
                if (!info.mSellPanel.Visible && !info2.mSellPanel.Visible)
                {
                    mModel.SetSellHome(false);
                }
                if (!info.mMovePanel.Visible && !info2.mMovePanel.Visible)
                {
                    mModel.SetMoveAway(false);
                }
                // Hides the window and shows a progress dialog around mModel.Apply, then sets the
                // Accepted result and stops the modal loop.
                mModalDialogWindow.Visible = false;
                mBlockInput = false;
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing", new object[0]));
                mModel.Apply();
                mResult = Result.Accepted;
                ProgressDialog.Close();
                StopModal();
            }
        }
    }
}
