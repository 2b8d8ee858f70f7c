/*
 * Shows a modal options menu that pauses the simulator and lists named entries from a static list,
 * each bound to a no-argument callback. The constructor gives the grid one row per entry and keeps
 * the container's bottom anchored to the screen bottom. It also wires entry clicks, background
 * clicks, the cancel button and game-state changes. Clicking an entry stores it and hides the
 * container, while the other events end the dialog. OnEnd removes the game-state handler.
 */
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;



using Sims3.Gameplay.UI;

namespace Sims3.UI
{
    public class OptionsMenu : ModalDialog
    {
        /// <summary>
        /// Pairs a caption with its callback; equality and hashing use the name alone.
        /// </summary>
        internal class MenuItem
        {
            public MenuItem(string name, OptionsItemSelect callback)
            {
                mName = name;
                mCallback = callback;
            }
            public void TriggerCallback()
            {
                if (mCallback != null)
                {
                    mCallback();
                }
            }
            public override bool Equals(object obj)
            {
                // Two items with the same name are equal, so list lookups such as Contains or
                // Remove match by name regardless of callback.
                return mName == ((MenuItem)obj).mName;
            }
            public override int GetHashCode()
            {
                return mName.GetHashCode();
            }
            public string mName;
            public OptionsItemSelect mCallback;
        }







        private const string kLayoutName = "OptionsMenu";
        private const int kWinExportID = 0x00001001; // Export ID for modal dialog

        /// <summary>
        /// A non-null sReplacementList replaces sItemList as a whole; the two lists are never
        /// merged.
        /// </summary>
        private static List<MenuItem> ItemList
        {
            get { return (sReplacementList == null) ? sItemList : sReplacementList; }
        }

        private static List<MenuItem> sItemList = new List<MenuItem>();
        private static List<MenuItem> sReplacementList = null;

        private enum ControlIDs
        {
            Container = 0x5de87d00, // Must match control ID in UILayout.prj
            Grid = 0x5de87d01, // Must match control ID in UILayout.prj
            Okay = 0x5de87d03,
            Cancel = 0x5de87d04,
        }

        private const int kItemHeight = 33; // Height per item, in pixels

        private IOptionsModel mOptionsModel = null;

        private ItemGrid mMenuGrid = null;

        private MenuItem mItemSelected = null;
        public delegate void OptionsItemSelect();

        public OptionsMenu() : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, "optionsmenu")
        {
            mOptionsModel = Responder.Instance.OptionsModel;
            mEnableBackgroundDarkening = false;

            if (mModalDialogWindow != null)
            {
                // Mouse-up on the dialog background closes the menu and marks the event handled.
                mModalDialogWindow.MouseUp += OnBGMouseDown;

                mMenuGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.Grid, true) as ItemGrid;
                mMenuGrid.ItemClicked += OnMenuSelect;
                mMenuGrid.SelectedItem = -1;


                // The grid gets exactly one visible row per entry, and its area changes by 33
                // pixels per row of difference. A layout with 5 rows and 7 entries grows by 66
                // pixels, while 3 entries give -66 and shrink it.
                int iVisibleRows = (int)mMenuGrid.VisibleRows;
                int iNumRows = ItemList.Count;
                int iDiffHeight = (iNumRows - iVisibleRows) * kItemHeight;
                mMenuGrid.VisibleRows = (uint)(iNumRows);
                Rect cArea = mMenuGrid.Area;
                cArea.BottomRight = new Vector2(cArea.BottomRight.x, cArea.BottomRight.y + iDiffHeight);
                mMenuGrid.Area = cArea;

                Window pContainer = mModalDialogWindow.GetChildByID((uint)ControlIDs.Container, true) as Window;
                Rect cScreenArea = UIManager.ScreenArea;
                Rect cContainerRect = pContainer.Area;
                // height is the container top's distance from the bottom of a 768-pixel screen,
                // and measuring it against the real screen height keeps the bottom anchored.
                // Example: top 500, height 200, iDiffHeight 66 on a 1080 screen give height 268, a
                // new top of 1080 - 268 - 66 = 746 and a new bottom of 1080 - 268 + 200 = 1012.
                // The extra rows therefore extend the container upward.
                float height = 768f - cContainerRect.TopLeft.y;
                float y = cContainerRect.Height;
                cContainerRect = new Rect(
                    cContainerRect.TopLeft.x,
                    cScreenArea.Height - height - iDiffHeight,
                    cContainerRect.BottomRight.x,
                    cScreenArea.Height - height + y);
                pContainer.Area = cContainerRect;

                // The button fetched here is the Cancel control, and its click ends the dialog.
                Button OkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.Cancel, true) as Button;
                OkayButton.Click += OnCancel;

                // Leaving the current game state closes the menu.
                Responder.Instance.GameStateChanging += OnGameStateChanging;

                ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("OptionsMenuItem", 0);

                // Entries are added in list order.
                foreach (MenuItem menuItem in ItemList)
                {
                    AddMenuItem(menuItem, resourceKey);
                }
                mModalDialogWindow.Visible = true;
            }
        }

        protected override bool OnEnd(uint endID)
        {
            // Unsubscribes before the base ends the dialog, so the Responder instance's event
            // stops calling this closed menu.
            Responder.Instance.GameStateChanging -= OnGameStateChanging;

            return base.OnEnd(endID);
        }

        private void AddMenuItem(MenuItem item, ResourceKey itemKey)
        {
            Layout layout = UIManager.LoadLayout(itemKey);
            Window window = layout.GetWindowByExportID(1) as Window;

            if (window != null)
            {
                // The caption goes into child 2 of the item layout. A missing window leaves the
                // entry out, and a missing label adds it without a caption.
                Text label = window.GetChildByID(2, false) as Text;

                if (label != null)
                {
                    label.Caption = item.mName;
                }

                // The MenuItem becomes the cell tag, which OnMenuSelect reads back.
                mMenuGrid.AddItem(new ItemGridCellItem(window, item));
            }
        }

        private MenuItem ItemSelected
        {
            get { return mItemSelected; }
        }

        protected override void StartModal()
        {
            // Notifies the options model before the base class starts the modal dialog.
            Responder.Instance.OptionsModel.OptionsOpened();

            base.StartModal();
        }

        private void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
        {
            StopModal();
        }

        private void OnMenuSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // Cells without a MenuItem tag are ignored. A valid click plays a sound, records the
            // item for ItemSelected and hides the container; it neither runs the callback nor ends
            // the dialog.
            MenuItem item = itemClicked.mTag as MenuItem;
            if (item != null)
            {
                Audio.StartSound("ui_secondary_button");
                mItemSelected = item;
                Window pWinInside = mModalDialogWindow.GetChildByID((uint)ControlIDs.Container, true) as Window;
                pWinInside.Visible = false;
            }
        }

        private void OnBGMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            StopModal();
            eventArgs.Handled = true;
        }

        private void OnCancel(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            StopModal();
        }





        internal static void OnSave()
        {
            Responder.Instance.OptionsModel.SaveGame();
        }

        internal static void OnTutorialette()
        {
            TutorialetteDialog.Show();
        }




        private static void OnEditTown()
        {
            Responder.Instance.OptionsModel.EditTown();
        }

        private static void OnOptions()
        {
            Responder.Instance.OptionsModel.DisplayOptions();
        }

        private static void OnQuit()
        {
            Responder.Instance.OptionsModel.QuitToMainMenu();
        }

        private static void OnQuitToWindowsAndSave()
        {
            Responder.Instance.OptionsModel.QuitToWindowsAndSave();
        }

        private static void OnQuitToWindows()
        {
            Responder.Instance.OptionsModel.QuitToWindows();
        }

        private static void OnQuitToLauncher()
        {
            Responder.Instance.OptionsModel.QuitToLauncher();
        }

        private static void OnCAS()
        {
            Responder.Instance.HudModel.TransitionToCASMode();
        }
    }
}
