/*
 * Runs a modal dialog that lists user collections in a grid and reports the chosen collection's ID
 * to a callback when the player confirms. Show does not open the dialog itself. It registers a
 * one-shot simulator task that builds the dialog, runs it modally with the simulator paused and
 * disposes it. The grid is filled from the buy model's collection data, skipping entries with a
 * room-type flag, and it reselects the static last-selected ID. That ID is preferred from the buy
 * or build controller's current collection. The New button opens a single-collection editor, whose
 * accept and cancel callbacks refresh the grid.
 */
using System;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.UI.Controller
{
	public class EditCollectionsDialog : ModalDialog
	{
		private enum ControlIDs : int
		{
			ITEM_GRID = 1,
			OKAY_BUTTON,
			CANCEL_BUTTON,
			EDIT_BUTTON,
			DELETE_BUTTON,
			NEW_BUTTON
		}

		private enum CollectionGridControlIDs : int
		{
			ICON_ID = 1,
			TEXT_ID
		}

		public delegate void EditCallback(ulong collectionId);

		/// <summary>
		/// The constructor registers a one-shot task that runs ShowDialog. The using block disposes
		/// the dialog after StartModal returns, and the finally block destroys the task object even
		/// if the dialog throws.
		/// </summary>
		private class ShowHelper
		{
			private OneShotFunctionTask mOneShot;

			private bool mShowCancelButton;

			private EditCollectionsDialog.EditCallback mEditAcceptedCallback;

			public ShowHelper(EditCollectionsDialog.EditCallback editAcceptedCallback, bool showCancelButton)
			{
				mOneShot = new OneShotFunctionTask(ShowDialog);
				mShowCancelButton = showCancelButton;
				mEditAcceptedCallback = editAcceptedCallback;
				Simulator.AddObject(mOneShot);
			}

			public void ShowDialog()
			{
				try
				{
					using (EditCollectionsDialog dialog = new EditCollectionsDialog(mEditAcceptedCallback, mShowCancelButton))
					{
						dialog.StartModal();
					}
				}
				finally
				{
					Simulator.DestroyObject(mOneShot.ObjectId);
					mOneShot = null;
				}
			}
		}

		private EditCollectionsDialog.EditCallback mEditAcceptedCallback;

		private const string kLayoutName = "EditCollections";

		private const int kWinExportID = 1;

		private ItemGrid mItemGrid;

		private Button mOkayButton;

		private Button mCloseButton;

		private Button mNewButton;

		private static ulong sPreviousSelectedId;

		/// <summary>
		/// Returns before the dialog appears, because the dialog opens only when the simulator runs
		/// the helper's task.
		/// </summary>
		public static void Show(EditCollectionsDialog.EditCallback editAcceptedCallback, bool showCancelButton)
		{
			EditCollectionsDialog.ShowHelper showHelper = new EditCollectionsDialog.ShowHelper(editAcceptedCallback, showCancelButton);
		}

		/// <summary>
		/// The base call loads the "EditCollections" layout's export 1 and pauses the simulator.
		/// When no window was created nothing is wired, and when any required control is missing
		/// the constructor throws.
		/// </summary>
		public EditCollectionsDialog(EditCollectionsDialog.EditCallback editAcceptedCallback, bool showCancelButton)
			: base("EditCollections", 1, true, ModalDialog.PauseMode.PauseSimulator, (string)null)
		{
			if (mModalDialogWindow != null)
			{
				mModalDialogWindow.CenterInParent();
				mEditAcceptedCallback = editAcceptedCallback;
				mItemGrid = (mModalDialogWindow.GetChildByID(1u, recurse: false) as ItemGrid);
				mOkayButton = (mModalDialogWindow.GetChildByID(2u, recurse: false) as Button);
				mCloseButton = (mModalDialogWindow.GetChildByID(3u, recurse: false) as Button);
				mNewButton = (mModalDialogWindow.GetChildByID(6u, recurse: false) as Button);
				if (mItemGrid == null || mOkayButton == null || mCloseButton == null || mNewButton == null)
				{
					throw new NullReferenceException("Error hooking up the Edit Collections!");
				}
				mItemGrid.ItemClicked += OnItemClick;
				mCloseButton.Click += OnCloseButtonClick;
				mOkayButton.Click += OnOkayButtonClick;
				mNewButton.Click += OnNewButtonClick;
				mItemGrid.ItemClicked += ItemGrid_ItemClicked;
				// A current buy collection ID wins over a build one. Zero means none, in which
				// case the ID from the dialog's last use is kept.
				ulong collectionId = BuyController.CollectionID();
				if (collectionId == 0)
				{
					collectionId = BuildController.CollectionID();
				}
				if (collectionId != 0)
				{
					sPreviousSelectedId = collectionId;
				}
				PopulateItemGrid();
				mCloseButton.Visible = showCancelButton;
				// OK and Cancel are mapped to the button IDs 2 and 3 that OnEnd compares against,
				// and OK (ID 2) is selected by default.
				OkayID = 2u;
				SelectedID = 2u;
				CancelID = 3u;
			}
		}

		/// <summary>
		/// The clicked collection's ID is stored in a static field, so it is reselected when the
		/// grid is refilled or the dialog reopens.
		/// </summary>
		private void ItemGrid_ItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			IBBCollectionData iBBCollectionData = itemClicked.mTag as IBBCollectionData;
			if (iBBCollectionData != null)
			{
				sPreviousSelectedId = iBBCollectionData.CollectionId;
			}
		}

		/// <summary>
		/// The grid is cleared, collection data is reloaded and each collection gets its own
		/// freshly loaded entry layout. Child 1 shows the icon, the name becomes the tooltip and
		/// the data object is the cell tag that OnEnd reads back.
		/// </summary>
		private void PopulateItemGrid()
		{
			if (mItemGrid.InternalGrid != null)
			{
				mItemGrid.Clear();
			}
			ResourceKey resKey = ResourceKey.CreateUILayoutKey("CollectionsPickerEntry", 0u);
			Responder.Instance.BuyModel.CollectionInfo.LoadCollectionsInfo();
			foreach (IBBCollectionData item in Responder.Instance.BuyModel.CollectionInfo.CollectionData)
			{
				if (item.RoomTypeFlag != 0u)
				{
					continue;
				}
				WindowBase windowByExportID = UIManager.LoadLayout(resKey).GetWindowByExportID(1);
				if (windowByExportID != null)
				{
					Window window = windowByExportID.GetChildByID(1u, recurse: false) as Window;
					if (window != null)
					{
						window.SetImage(item.IconKey);
					}
					windowByExportID.TooltipText = item.CollectionName;
					mItemGrid.AddItem(new ItemGridCellItem(windowByExportID, item));
					if (item.CollectionId == sPreviousSelectedId)
					{
						// The entry was just added, so its index is Count - 1. For example, a
						// match on the third added entry selects index 2.
						mItemGrid.SelectedItem = mItemGrid.Count - 1;
					}
				}
			}
		}

		private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(mCloseButton.ID);
		}

		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(mOkayButton.ID);
		}

		private void OnNewButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			// Accepting selects the new collection and refills the grid. Cancelling deletes the
			// collection with the returned ID and refills the grid.
			EditCollectionDialog.Show(0uL, OnNewSingleCollectionAccepted, OnNewSingleCollectionCanceled);
		}

		private void OnNewSingleCollectionAccepted(ulong collectionId)
		{
			sPreviousSelectedId = collectionId;
			PopulateItemGrid();
		}

		private void OnNewSingleCollectionCanceled(ulong collectionId)
		{
			UserToolUtils.DeleteCollection(collectionId, false);
			PopulateItemGrid();
		}

		/// <summary>
		/// A left click on any cell enables the OK button.
		/// </summary>
		private void OnItemClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (itemClicked.mButton == MouseKeys.kMouseLeft && !mOkayButton.Enabled)
			{
				mOkayButton.Enabled = true;
			}
		}

		/// <summary>
		/// The callback runs only when OK ended the dialog, a callback exists and the selected
		/// index lies inside the grid. The selected cell's tag gives the collection ID. Returning
		/// true lets every end ID close the dialog.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			if (endID == OkayID && mEditAcceptedCallback != null && mItemGrid.SelectedItem >= 0 && mItemGrid.SelectedItem < mItemGrid.Items.Count)
			{
				ItemGridCellItem itemGridCellItem = mItemGrid.Items[mItemGrid.SelectedItem];
				IBBCollectionData iBBCollectionData = itemGridCellItem.mTag as IBBCollectionData;
				mEditAcceptedCallback(iBBCollectionData.CollectionId);
			}
			return true;
		}
	}
}
