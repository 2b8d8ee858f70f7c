/*
 * Displays the edit-town clipboard as a grid of thumbnails, one per entry in the edit-town model's
 * game bin list, rebuilt whenever the model raises GameBinChanged. Load adds the layout to the
 * game entry UI. The window's Init then records it as the static instance, wires the grid and
 * subscribes to the model, and both Unload and Dispose clear that instance. Pressing a thumbnail
 * switches to the default edit-town tool and selects that bin with Clipboard as the source. A
 * selection from any other source clears the grid's highlight.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.GameEntry
{
    class EditTownClipboard : Window
    {
        private enum ControlIDs : uint
        {
            Base = 3140403712,
            Grid = 3140403713
        }

        /// <summary>
        /// Instance stays null until the created window's Init runs.
        /// </summary>
        internal static void Load()
        {
            ResourceKey winKey = ResourceKey.CreateUILayoutKey("EditTownClipboard", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(winKey, UICategory.GameEntry);
        }

        internal static void Unload()
        {
            // The instance is cleared before teardown, so ToggleVisibility does nothing from here
            // on.
            sInstance = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        internal static void ToggleVisibility()
        {
            // Does nothing before Init or after Unload.
            if (sInstance != null)
            {
                sInstance.Visible = !sInstance.Visible;
            }
        }

        internal static EditTownClipboard Instance
        {
            get
            {
                return sInstance;
            }
        }

        public EditTownClipboard(uint winHandle) : base(winHandle)
        {
            // The model is taken here because Init and Dispose both use it, to subscribe and to
            // unsubscribe.
            mModel = Responder.Instance.EditTownModel;
        }

        public override void Init()
        {
            sInstance = this;
            base.Init();
            mGrid = this.GetChildByID((uint)ControlIDs.Grid, true) as ItemGrid;
            // Both the grid and its inner grid ignore the mouse, so selection comes only from the
            // thumbnails' MouseDown handlers.
            mGrid.IgnoreMouse = true;
            mGrid.InternalGrid.IgnoreMouse = true;
            PopulateGrid();
            // Subscribed after the first fill; Dispose removes both handlers.
            mModel.GameBinChanged += OnGameBinChanged;
            mModel.ItemSelected += OnItemSelected;
        }

        public override void Dispose()
        {
            sInstance = null;
            mModel.GameBinChanged -= OnGameBinChanged;
            mModel.ItemSelected -= OnItemSelected;
            base.Dispose();
        }

        private void OnItemSelected(UIBinInfo info, InfoSource source)
        {
            // A selection made elsewhere clears the highlight; -1 means no item is selected.
            if (source != InfoSource.Clipboard)
            {
                mGrid.SelectedItem = -1;
            }
        }

        private void OnGridItemMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // The tag holds the bin stored by PopulateGrid; any other tag is ignored.
            UIBinInfo bin = sender.Tag as UIBinInfo;
            if (bin != null)
            {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                mModel.SetCurrentSelection(bin, InfoSource.Clipboard);
            }
        }

        public void OnGameBinChanged(object sender, System.EventArgs args)
        {
            PopulateGrid();
        }

        private void PopulateGrid()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("ClipboardGridItem", 0);
            // The grid is rebuilt from scratch, with a fresh cell per bin, so handlers attach only
            // to new thumbnails.
            mGrid.Clear();
            List<UIBinInfo> bins = mModel.GetGameBinInfoList();
            foreach (UIBinInfo bin in bins)
            {
                Window cellWindow = UIManager.LoadLayout(key).GetWindowByExportID(1) as Window;
                if (cellWindow != null)
                {
                    // The cell's own tag is null; the bin is stored on the thumbnail child, where
                    // the mouse handler reads it.
                    mGrid.AddItem(new ItemGridCellItem(cellWindow, null));
                    Window imageThumb = cellWindow.GetChildByID(2, false) as Window;
                    if (imageThumb != null)
                    {
                        SetThumbnail(imageThumb, bin);
                        imageThumb.MouseDown += OnGridItemMouseDown;
                        imageThumb.Tag = bin;
                    }
                }
            }
        }

        private void SetThumbnail(Window thumbnail, UIBinInfo info)
        {
            ImageDrawable thumbnailImageDrawable = thumbnail.Drawable as ImageDrawable;
            if (thumbnailImageDrawable != null)
            {
                // MaxValue marks a missing id. A household id wins and shows its thumbnail, with
                // the lot icon shown only if a lot id is also set. A lot id alone shows the lot
                // thumbnail, and with neither the image is cleared.
                if (info.HouseholdId != UInt64.MaxValue)
                {
                    ResourceKey hhKey = new ResourceKey(info.HouseholdId, 188367198u, 0);
                    ThumbnailKey tumbKey = new ThumbnailKey(hhKey, ThumbnailSize.Large);
                    thumbnailImageDrawable.Image = UIManager.GetThumbnailImage(tumbKey);
                    Window lotIcon = thumbnail.GetChildByID(3, true) as Window;
                    if (lotIcon != null)
                    {
                        lotIcon.Visible = info.LotId != UInt64.MaxValue;
                    }
                }
                else if (info.LotId != UInt64.MaxValue)
                {
                    ResourceKey lotKey = new ResourceKey(info.LotId, 1131408972u, 0);
                    ThumbnailKey tumbKey = new ThumbnailKey(lotKey, ThumbnailSize.Large);
                    thumbnailImageDrawable.Image = UIManager.GetThumbnailImage(tumbKey);
                }
                else
                {
                    thumbnailImageDrawable.Image = null;
                }
            }
        }

        private static Layout sLayout;
        private static EditTownClipboard sInstance;
        private IEditTownModel mModel;
        private ItemGrid mGrid;
    }
}
