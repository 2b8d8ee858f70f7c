/*
 * Shows a modal list of named objects and returns the object behind the selected row, or null when
 * the dialog is cancelled or nothing is selected. Each Show overload fills in localized Ok and
 * Cancel text where none is given, builds the dialog, runs StartModal and reads Result, which
 * OnEnd sets as the dialog closes. The constructor loads one entry layout per item, sets its
 * caption and makes the row taller when the text wraps past the template height.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
namespace Sims3.UI
{
    /// <summary>
    /// Pairs the caption shown in a row with the object that Show returns when that row is picked.
    /// </summary>
    public struct ObjectListPickerInfo
    {
        public string mName;
        public object mObject;
        public ObjectListPickerInfo( string name, object nObject)
        {
            mName = name;
            mObject = nObject;
        }
    }
    public class ObjectListPickerDialog : ModalDialog
    {
        /// <summary>
        /// These values match the literal IDs 1, 2 and 3 used for lookups, EndDialog and OnEnd
        /// below.
        /// </summary>
        private enum ControlIDs
        {
            ITEM_GRID = 1,
            OKAY_BUTTON,
            CANCEL_BUTTON
        }
        private const string kLayoutName = "ObjectListPicker";
        private const int kWinExportID = 1;

        List<ObjectListPickerInfo> mItems;
        object mResult;

        ItemGrid mItemGrid;
        Button mOkayButton;
        Button mCloseButton;

        public static object Show(List<ObjectListPickerInfo> listObjs)
        {
            return Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Ok", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Cancel", new object[0]), listObjs);
        }

        public static object Show(string trueText, List<ObjectListPickerInfo> listObjs)
        {
            return Show(trueText, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Cancel", new object[0]), listObjs);
        }
        public static object Show(List<ObjectListPickerInfo> listObjs, string falseText)
        {
            return Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Ok", new object[0]), falseText, listObjs);
        }
        /// <summary>
        /// The dialog is disposed by the using block only after StartModal returns and Result has
        /// been read.
        /// </summary>
        public static object Show(string trueText, string falseText, List<ObjectListPickerInfo> listObjs)
        {
            using (ObjectListPickerDialog objectListPickerDialog = new ObjectListPickerDialog(trueText, falseText, listObjs))
            {
                objectListPickerDialog.StartModal();
                if (objectListPickerDialog.Result == null)
                    return null;
                return objectListPickerDialog.Result;
            }
        }

        public object Result
        {
            get
            {
                return mResult;
            }
        }

        public ObjectListPickerDialog( string trueText, string falseText, List<ObjectListPickerInfo> listObjs )
            : base("ObjectListPicker", 1, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // If the layout window is missing, nothing is wired up, and Show returns null because
            // Result is never set.
            if (mModalDialogWindow != null)
            {
                mModalDialogWindow.CenterInParent();

                mItemGrid = mModalDialogWindow.GetChildByID(1, false) as ItemGrid;
                mOkayButton = mModalDialogWindow.GetChildByID(2, false) as Button;
                mCloseButton = mModalDialogWindow.GetChildByID(3, false) as Button;
                if (mItemGrid == null || mOkayButton == null || mCloseButton == null)
                {
                    throw new NullReferenceException("Error hooking up the Object Picker!");
                }

                mItemGrid.ItemClicked += OnItemClick;

                // The two button strings are used as tooltips, not captions.
                mCloseButton.TooltipText = falseText;
                mCloseButton.Click += OnCloseButtonClick;

                mOkayButton.TooltipText = trueText;
                mOkayButton.Click += OnOkayButtonClick;
                mItems = listObjs;
                ResourceKey key = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("ObjectListPickerEntry", 0u);
                int nRow = -1;

                foreach (ObjectListPickerInfo obj in mItems)
                {
                    // Each item loads its own copy of the entry layout; items whose root is
                    // missing or is not a Text are skipped, and nRow counts only added rows, so
                    // SetRowHeight indexes match the grid. Example: if the second of three items
                    // is skipped, the third item's row is index 1.
                    WindowBase item = UIManager.LoadLayout(key).GetWindowByExportID(1);
                    if (item != null)
                    {
                        Text t = item as Text;
                        if (t != null)
                        {
                            mItemGrid.AddItem(new ItemGridCellItem(item, obj.mObject));
                            nRow++;
                            Rect oldArea = t.Area;
                            t.Caption = obj.mName;
                            t.AutoSize(true);
                            // Rows only ever grow; a shorter caption gets the template area back.
                            if (t.Area.Height > oldArea.Height)
                            {
                                mItemGrid.InternalGrid.SetRowHeight(nRow, t.Area.Height);
                            }
                            else
                                t.Area = oldArea;
                        }
                    }
                }

                // A single item is preselected and OK is enabled; with more items, OK waits for a
                // left click on a row.
                if (mItemGrid.Count == 1)
                {
                    mItemGrid.InternalGrid.SetSelection(0, 0);
                    mOkayButton.Enabled = true;
                }

                // Registers the same button IDs that the click handlers pass to EndDialog.
                OkayID = 2;
                SelectedID = 2;
                CancelID = 3;
            }
        }

        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(3);
        }

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(2);
        }

        private void OnItemClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // Only left clicks enable OK, and OK is never disabled again.
            if (itemClicked.mButton == MouseKeys.kMouseLeft &&
                (!mOkayButton.Enabled))
            {
                mOkayButton.Enabled = true;
            }
        }

        /// <summary>
        /// Only the OK ID with a selected row stores a result; any other end leaves it null.
        /// Returning true lets the dialog close.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            mResult = null;
            if (endID == 2u &&
                mItemGrid.SelectedTag != null)
            {
                mResult = mItemGrid.SelectedTag;
            }
            return true;
        }
    }
}
