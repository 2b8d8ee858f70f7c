/*
 * Drives the move-household dialog through one static instance. Show creates it when none exists,
 * Run shows it modally and returns the Result a handler recorded, RunWithPickedLot restarts it
 * with a chosen lot, and Shutdown disposes it. The lot, house and port buttons only record a
 * Result and stop the modal loop, so the caller can act and then run the dialog again. Accept
 * queues DialogTask on the simulator, which asks MoveConfirmDialog for confirmation and applies
 * the move on yes. Meanwhile mBlockInput makes OK and Cancel clicks do nothing until that task
 * finishes.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	public class MoveDialog : MoveDialogBase
	{
		/// <summary>
		/// Non-null from Show until OnEnd or Shutdown clears it; InProgress reports exactly this.
		/// </summary>
		static MoveDialog sDialog;

		public static bool InProgress()
		{
			return (sDialog != null);
		}

		public static bool Show(IMovingModel model)
		{
			return Show(model, PauseMode.PauseSimulator);
		}

		/// <summary>
		/// Returns false without creating anything when modal dialogs are disabled or a dialog
		/// already exists.
		/// </summary>
		public static bool Show(IMovingModel model, PauseMode pausemode)
		{
			if (EnableModalDialogs && (sDialog == null))
			{
				sDialog = new MoveDialog(model, pausemode);
				return true;
			}
			else
			{
				return false;
			}
		}

		public static MoveDialogBase.Result Run()
		{
			if (sDialog != null)
			{
				sDialog.StartModal();
				// Checked again because OnEnd clears sDialog; if the dialog ended during
				// StartModal, Run returns Cancelled instead of its recorded result.
				if (sDialog != null)
				{
					return sDialog.mResult;
				}
			}

			return MoveDialogBase.Result.Cancelled;
		}

		/// <summary>
		/// There is no null check, so Show must have created the dialog first.
		/// </summary>
		public static MoveDialogBase.Result RunWithPickedLot(ulong lotId, HouseboatSize houseboatSize)
		{
			sDialog.SetHouseboatSize(houseboatSize);
			sDialog.Restart(lotId);
			return sDialog.mResult;
		}

		public static void Shutdown()
		{
			if (sDialog != null)
			{
				sDialog.Dispose();
				sDialog = null;
			}
		}

		public MoveDialog(IMovingModel model, PauseMode pauseMode)
			: base(model, pauseMode)
		{
			Button cancelButton = mModalDialogWindow.GetChildByID(2u, true) as Button;
			if (cancelButton != null)
			{
				// When the model forbids cancelling, the button is disabled and never wired.
				if (model.AllowCancel())
				{
					cancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick);
				}
				else
				{
					cancelButton.Enabled = false;
				}
			}

			if (mAcceptButton != null)
			{
				mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOKClick);
			}

		}

		protected override bool IsGameEntry
		{
			get { return false; }
		}

		protected override bool OnEnd(uint controlID)
		{
			sDialog = null;
			return true;
		}

		protected override void InitSideInfo(MoveDialogBase.Side side, MoveDialogBase.SideInfo info)
		{
			UpdateLotName(side, info);

			Button selectLotButton = mModalDialogWindow.GetChildByID(
				GetSidedID(MoveDialogBase.ControlID.kSelectLot, side), true)
				as Button;
			selectLotButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSelectLot);

			if ((side == MoveDialogBase.Side.Source) && !mModel.AlwaysShowActiveButton())
			{
				// The active button is hidden only when this key's mDescKey differs from that of a
				// default ThumbnailKey.
				ThumbnailKey key = mModel.GetLotImage(false);

				// when moving, source is the current lot, but possibly no picture yet
				if (key.mDescKey != new ThumbnailKey().mDescKey)
				{
					// don't want the portrait to show through behind the active button
					info.mActiveButton.Visible = false;
				}
			}

			info.mBinButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSelectHouse);
			info.mSelectPortButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSelectPort);
		}


		protected override void UpdateLotName(MoveDialogBase.Side side, MoveDialogBase.SideInfo info)
		{
			bool isSource = IsSource(side);
			string name = mModel.GetLotName(isSource);
			// Null and empty names both give an empty caption.
			if ((name != null) && (name.Length > 0))
			{
				info.mLotName.Caption = name;
			}
			else
			{
				info.mLotName.Caption = "";
			}
		}


		private void OnSelectPort(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mResult = MoveDialogBase.Result.PortSelect;
			StopModal();
		}

		private void OnSelectLot(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mResult = MoveDialogBase.Result.LotSelect;
			StopModal();
		}

		private void OnSelectHouse(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mResult = MoveDialogBase.Result.HouseSelect;
			StopModal();
		}

		private void OnSelectLotAndHouse(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mResult = MoveDialogBase.Result.LotAndHouseSelect;
			StopModal();
		}

		public override void OnTriggerOk()
		{
			// Only apply if the accept button is enabled.
			if (mAcceptButton.Enabled)
			{
				// Passes null arguments; OnOKClick skips setting Handled when eventArgs is null.
				OnOKClick(null, null);
			}
		}

		private void OnOKClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mBlockInput)
				return;

			mBlockInput = true;

			if (eventArgs != null)
			{
				eventArgs.Handled = true;
			}

			// Check what kind of boxes are currently selected.
			MoveDialogBase.SideInfo info1 = mSideInfo[MoveDialogBase.Side.Source];
			MoveDialogBase.SideInfo info2 = mSideInfo[MoveDialogBase.Side.Target];

			// The sell options are cleared only when neither side's sell panel is visible, and
			// move-away only when neither move panel is visible.
			if (!info1.mSellPanel.Visible && !info2.mSellPanel.Visible)
			{
				mModel.SetSellHome(false);
				mModel.SetFurnitureHandling(false);
			}

			if (!info1.mMovePanel.Visible && !info2.mMovePanel.Visible)
			{
				mModel.SetMoveAway(false);
			}

			ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing", new object[0]));
			// The confirmation runs later as a simulator task; the modal loop keeps running, and
			// mBlockInput stays set until DialogTask resets it.
			Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(DialogTask));
		}

		private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mBlockInput)
				return;

			mModel.OnDialogCancelled();

			mBlockInput = true;
			eventArgs.Handled = true;
			mResult = MoveDialogBase.Result.Cancelled;
			StopModal();
		}

		private void DialogTask()
		{
			ProgressDialog.Close();

			// show a confirmation dialog
			string target = mSideInfo[MoveDialogBase.Side.Source].mHouseholdText.Caption;
			// The prompt names the source household when the source's active button is selected,
			// and the target's otherwise.
			if (!mSideInfo[MoveDialogBase.Side.Source].mActiveButton.Selected)
				target = mSideInfo[MoveDialogBase.Side.Target].mHouseholdText.Caption;

			if (MoveConfirmDialog.Show(target, mModel))
			{
				// do the move
				mModel.Apply();

				mResult = MoveDialogBase.Result.Accepted;
				StopModal();
			}
			else
			{
				// A declined confirmation, or one refused because modal dialogs are disabled,
				// tells the model it was cancelled and leaves this dialog open.
				mModel.OnCanceled();
			}

			mBlockInput = false;
		}
	}
}
