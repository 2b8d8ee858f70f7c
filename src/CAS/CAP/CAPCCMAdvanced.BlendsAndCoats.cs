/*
 * Drives part of a pet coat editor: dragging to rotate a marking, choosing a body region or
 * marking mode, mixing fur blends by weight, and listing, saving, sharing and deleting coats.
 * Mouse-down handlers record a start position and capture the mouse, move handlers apply live
 * changes, and mouse-up handlers commit them, release the capture and call ClearClickEvent. Fur
 * blend weights live in mFurBlendInfos as fractions that sum to one, with a separate snapshot in
 * mOldFurBlendInfos; the length slider scales all of them together. Any committed marking edit
 * adds a placeholder cell to the coat grid, because the worn coat no longer matches a saved one.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.CAS.CAP
{
    public partial class CAPCCMAdvanced : Window, ICASUINode
    {
        /// <summary>
        /// Ends a plain map-square drag. The preset is committed only if a move actually happened,
        /// so a simple click changes nothing.
        /// </summary>
        private void OnMapSquareMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (mMarkDragging)
                    UpdatePresetFromMapSquare(true);

                // Capture and click state are cleared even when no drag happened, so the next
                // press starts fresh.
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                ClearClickEvent();
            }
        }

        /// <summary>
        /// Starts a rotation drag. The click point is stored in screen space, because later moves
        /// are measured against the marking square's centre in screen space. The starting angle is
        /// kept so each move sets an absolute angle and does not accumulate rounding.
        /// </summary>
        private void OnMapSquareRotateMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
                mLastMousePos = mMouseClickPos;
                mMarkingDraggingWindow = sender;
                mMarkingDraggingWindow.CursorID = 0x0BEB301D; 
                mInitialAngle = GetRotation();
                mRotatingDrag = true;
                // Capturing the mouse keeps move and up events coming to this window after the
                // cursor leaves it.
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
            }
        }

        /// <summary>
        /// Tracks a rotation drag only while a press is active and no layer drag is in progress.
        /// </summary>
        private void OnMapSquareRotateMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mMouseClickPos != kInvalidMousePos)
            {
                if (!mLayerDragging)
                {
                    Vector2 mc = sender.WindowToScreen(eventArgs.MousePosition);
                    {
                        if (mc != mLastMousePos)
                        {
                            mLastMousePos = mc;

                            // The angle is measured between two unit vectors from the square's
                            // centre: one to the press point and one to the current point.
                            Vector2 center = mMarkingPeltLimitsWin.WindowToScreen(mMarkingSquare.Area.Center());
                            Vector2 a = mc - center;
                            Vector2 b = mMouseClickPos - center;
                            b.Normalize();
                            a.Normalize();

                            // Atan2 takes (x, y) here, so angles are measured from the y axis.
                            // Only their difference is used, which gives the swept angle. Example:
                            // press at b=(1,0) gives atan2(1,0)=π/2; current a=(0,1) gives
                            // atan2(0,1)=0; the result is π/2, which becomes 90 degrees.
                            float radian = (float)(Math.Atan2((double)(b.x), (double)(b.y)) - Math.Atan2((double)(a.x), (double)(a.y)));
                            radian = MathUtils.Radian2Degree(radian);

                            ComparableCASPart cas = mLayerGrid.SelectedTag as ComparableCASPart;
                            // A blank or missing selected layer is not rotated, but the drag is
                            // still flagged so mouse-up runs its commit path.
                            if (cas != null && !cas.Blank)
                                SetRotation(cas.CASPart, mInitialAngle + radian, false);

                            mMarkDragging = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Commits a rotation. The angle already applied during moves is read back and set again
        /// with the final flag true. The coat grid then gets a placeholder cell, since the edited
        /// coat is unsaved.
        /// </summary>
        private void OnMapSquareRotateMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (mMarkDragging)
                {
                    ComparableCASPart cas = mLayerGrid.SelectedTag as ComparableCASPart;
                    if (cas != null && !cas.Blank)
                        SetRotation(cas.CASPart, GetRotation(), true);
                    AddTempItem();
                }

                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                ClearClickEvent();
            }
        }

        /// <summary>
        /// When no panel instance exists, the choice is only stored in the static fields for later
        /// use. None turns on marking mode and leaves sRegion as it was. Any other region is
        /// recorded but does not reset sIsMarking.
        /// </summary>
        public static void SetRegion(eCASPeltLayerRegionFlags region)
        {
            if (gSingleton != null)
            {
                gSingleton.SetRegion(region, false);
            }
            else
            {
                if (region == eCASPeltLayerRegionFlags.None)
                {
                    sIsMarking = true;
                }
                else
                {
                    sRegion = region;
                }
            }
        }

        /// <summary>
        /// Refreshes the UI only when marking mode or the region really changes, or when
        /// forceUpdate is true. Example: marking off with Head selected, then Tail: the first test
        /// fails, the second sets sRegion to Tail. Passing None turns marking on but keeps sRegion,
        /// so the region button still shows the last region.
        /// </summary>
        public void SetRegion(eCASPeltLayerRegionFlags region, bool forceUpdate)
        {
            bool kNeedsUpdate = forceUpdate;
            // The first test flips marking mode whenever "region is None" disagrees with the
            // current mode.
            if (sIsMarking != (region == eCASPeltLayerRegionFlags.None))
            {
                kNeedsUpdate = true;
                sIsMarking = (region == eCASPeltLayerRegionFlags.None);
                if (sIsMarking == false)
                {
                    sRegion = region;
                }
            }
            if (sRegion != region && region != eCASPeltLayerRegionFlags.None)
            {
                kNeedsUpdate = true;
                sRegion = region;
                sIsMarking = false;
            }
            if (kNeedsUpdate)
            {
                Button bTarget = null;
                // Region button IDs equal the region flag values. The matching button is selected
                // and its tooltip becomes the region caption; all others are deselected.
                foreach (Button b in mRegionButtons)
                {
                    b.Selected = false;
                    if (b.ID == (uint)sRegion)
                    {
                        bTarget = b;
                        mRegionText.Caption = bTarget.TooltipText;
                    }
                }
                if (bTarget != null)
                    bTarget.Selected = true;

                this.mRegionMap.Visible = !sIsMarking;
                this.mMarkingMap.Visible = sIsMarking;

                if (!sIsMarking)
                {
                    // Each region picks a camera and, for most, a facing for the sim. Each Moved
                    // and NonMoved leg pair turns the sim by angles of opposite sign, so the
                    // selected leg faces the camera.
                    switch (sRegion)
                    {
                        case eCASPeltLayerRegionFlags.Head:
                            CASController.Singleton.SetFaceCam(true);
                            CASPuck.TryRotateSimTowards(0.0f);
                            break;
                        case eCASPeltLayerRegionFlags.Torso:
                            CASController.Singleton.SetFullbodyCam(true);
                            CASPuck.TryRotateSimTowards(0.0f);
                            break;
                        case eCASPeltLayerRegionFlags.MovedLegs:
                            CASController.Singleton.SetLegsCam(true);
                            CASPuck.TryRotateSimTowards(2.3561945f);
                            break;
                        case eCASPeltLayerRegionFlags.NonMovedLegs:
                            CASController.Singleton.SetLegsCam(true);
                            CASPuck.TryRotateSimTowards(-2.3561945f);
                            break;
                        case eCASPeltLayerRegionFlags.MovedLegsVariant1:
                            CASController.Singleton.SetLegsCam(true);
                            CASPuck.TryRotateSimTowards(-0.7853982f);
                            break;
                        case eCASPeltLayerRegionFlags.NonMovedLegsVariant1:
                            CASController.Singleton.SetLegsCam(true);
                            CASPuck.TryRotateSimTowards(0.7853982f);
                            break;
                        case eCASPeltLayerRegionFlags.Tail:
                            CASController.Singleton.SetFullbodyCam(true);
                            CASPuck.TryRotateSimTowards(3.1415927f);
                            break;
                        case eCASPeltLayerRegionFlags.BodyShape:
                        case eCASPeltLayerRegionFlags.WholeBody:
                        case eCASPeltLayerRegionFlags.Variant2:
                            CASController.Singleton.SetFullbodyCam(true);
                            break;
                    }
                }
                else
                {
                    CASController.Singleton.SetFullbodyCam(true);                   
                }

                // Only the first button of each tab group is toggled, to match the current mode.
                mMarkingsButtons[0].Selected = sIsMarking;
                mRegionsButtons[0].Selected = !sIsMarking;

                // The bin grid is rebuilt because its contents depend on the region or marking
                // mode.
                PopulateBinGrid();
            }
        }

        /// <summary>
        /// The length slider handlers must be wired before the panel is filled, because
        /// PopulateBlendsPanel sets the slider's value.
        /// </summary>
        private void InitBlendsPanel()
        {
            // Get the blends panel
            mBlendsItemGrid = GetChildByID((uint)eCASWindowID.BlendsGrid, true) as ItemGrid;

            // Get the top slider
            mBlendLengthSlider = GetChildByID((uint)eCASWindowID.AdvancedBlendLengthSlider, true) as Slider;
            mBlendLengthSlider.SliderValueChange += OnBlendLengthSliderValueChange;
            mBlendLengthSlider.MouseUp += OnBlendLengthSliderMouseUp;

            PopulateBlendsPanel(true);

            UpdateSliders();
        }

        /// <summary>
        /// Rebuilds the blend rows from the model. The sum of all blend amounts is treated as the
        /// fur length, and each amount becomes its fraction of that sum. Selection is cleared
        /// before the grid is cleared, so no stale index remains.
        /// </summary>
        private void PopulateBlendsPanel(bool refreshRange)
        {
            mBlendsItemGrid.SelectedItem = -1;
            mFurBlendInfos.Clear();
            mBlendsItemGrid.Clear();

            ICASModel node = Responder.Instance.CASModel;
            // Horses and humans have no fur blends, so the panel is left empty for them.
            switch (node.Species)
            {
                case CASAgeGenderFlags.Horse:
                case CASAgeGenderFlags.Human:
                    return;
            }

            var fBlends = node.GetFurBlends();
            float total = 0f;
            foreach (FacialBlend blend in fBlends)
            {
                float val = node.GetBlendAmount(blend);
                total += val;
                mFurBlendInfos.Add(blend, new FurBlendInfo(val, null));
            }

            // On a full refresh the range starts from the constants and widens to include the
            // current total. Otherwise the existing range only grows, never shrinks.
            if (refreshRange)
            {
                mMinFurBlendLength = Math.Min(total, kMinHairLength);
                mMaxFurBlendLength = Math.Max(total, kMaxHairLength);
            }
            else
            {
                mMinFurBlendLength = Math.Min(total, mMinFurBlendLength);
                mMaxFurBlendLength = Math.Max(total, mMaxFurBlendLength);
            }

            // The total is mapped linearly onto the slider. Example: range 0 to 2, total 0.5,
            // MaxValue 100 gives (0.5-0)/(2-0)*100 = 25.
            mBlendLengthSlider.Value = (int)(((MathUtils.Clamp(total, mMinFurBlendLength, mMaxFurBlendLength) - mMinFurBlendLength) / (mMaxFurBlendLength - mMinFurBlendLength)) * mBlendLengthSlider.MaxValue);

            mDefaultBlend = null;

            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPFurBlendItem", 0u);
                foreach (KeyValuePair<FacialBlend, FurBlendInfo> pair in mFurBlendInfos)
                {
                    FurBlendInfo info = pair.Value;
                    // Weights become fractions. Example: amounts 0.2 and 0.3 give a total of 0.5,
                    // so the weights become 0.4 and 0.6. A zero total leaves every weight at zero.
                    if (total != 0.0f)
                    {
                        info.Value /= total;
                    }
                    // The "deltaOld" blend is the default. It gets no slider row and takes up or
                    // gives back weight when other blends change. With a zero total it gets all
                    // the weight, so the weights still sum to one.
                    if (pair.Key.Name == "deltaOld")
                    {
                        mDefaultBlend = pair.Key;
                        if (total == 0f)
                        {
                            info.Value = 1f;
                        }
                    }
                    else
                    {
                        AddFurBlendInfo(layoutKey, pair.Key, info);
                    }
                }

                // The snapshot is taken after normalising, so later edits are measured against
                // fractions.
                BackupBlends();
                // This clamp runs after the slider position is set. It only affects later
                // conversions from the slider position back to a length.
                mMaxFurBlendLength = Math.Min(mMaxFurBlendLength, kMaxHairApplyLength);
            }
        }

        /// <summary>
        /// Builds one grid row for a blend. In debug mode the tooltip is the raw blend name;
        /// otherwise it is the localised string if one exists, and no tooltip is set if none does.
        /// </summary>
        private void AddFurBlendInfo(ResourceKey layoutKey, FacialBlend blend, FurBlendInfo info)
        {
            WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
            if (window != null)
            {
                if (CAS.CASController.Singleton.DebugTooltips)
                {
                    window.TooltipText = blend.Name;
                }
                else
                {
                    string key = CAPCCMAdvanced.BlendLocString + blend.Name;
                    ILocalizationModel model = Responder.Instance.LocalizationModel;
                    if (model.HasLocalizationString(key))
                    {
                        window.TooltipText = model.LocalizeString(key, new object[0]);
                    }
                }

                Window iconWindow = window.GetChildByID((uint)eCASWindowID.FurBlendImage, true) as Window;
                if (iconWindow != null)
                {
                    ImageDrawable drawable = iconWindow.Drawable as ImageDrawable;
                    if (drawable != null)
                    {
                        ICASModel model = Responder.Instance.CASModel;
                        // The thumbnail is keyed by the blend's key combined with the current
                        // species and age flags.
                        ThumbnailKey key = new ThumbnailKey(blend.GetKey(),
                            (int)(model.Species | model.Age),
                            0u,
                            ((uint)((int)model.Species) | (uint)model.Age),
                            ThumbnailSize.Medium);
                        drawable.Image = UIManager.GetThumbnailImage(key);
                        iconWindow.Invalidate();
                    }
                }

                Slider slider = window.GetChildByID((uint)eCASWindowID.FurBlendSlider, true) as Slider;
                // The tag records this row's index, which is the grid count before the add.
                // OnBlendSliderMouseDown uses it to select the row whose slider was pressed.
                slider.Tag = mBlendsItemGrid.Count;
                mBlendsItemGrid.AddItem(new ItemGridCellItem(window, blend));
                slider.SliderValueChange += OnBlendSliderValueChange;
                slider.MouseUp += OnBlendSliderMouseUp;
                slider.MouseDown += OnBlendSliderMouseDown;
                // Wheel events on the slider are passed to the grid, so scrolling over a row still
                // scrolls the list.
                slider.MouseWheel += mBlendsItemGrid.OnGridMouseWheel;
                slider.TooltipText = window.TooltipText;

                // Linking the window lets UpdateSlider and later redistribution move this row's
                // slider.
                info.Window = window;

                info.UpdateSlider();
            }
        }

        /// <summary>
        /// Copies each weight and its window into new info objects, so edits to mFurBlendInfos do
        /// not change the snapshot. RequestSetFurBlendValues measures every change from this
        /// snapshot.
        /// </summary>
        private void BackupBlends()
        {
            mOldFurBlendInfos.Clear();

            foreach (KeyValuePair<FacialBlend, FurBlendInfo> pair in mFurBlendInfos)
            {
                mOldFurBlendInfos.Add(pair.Key, new FurBlendInfo(pair.Value.Value, pair.Value.Window));
            }
        }

        /// <summary>
        /// A null source means the length slider moved: each non-zero weight is scaled by the new
        /// length. Otherwise one blend's slider moved, and its change is balanced by the other
        /// blends, taken from the snapshot, so the weights keep summing to one.
        /// </summary>
        private void RequestSetFurBlendValues(FacialBlend sourceChange, bool finalize)
        {
            if (sourceChange == null)
            {
                System.Collections.Generic.Dictionary<FacialBlend, float> blendAmounts = new System.Collections.Generic.Dictionary<FacialBlend, float>();

                // The slider position is mapped back to a length. Example: 50 of 100 on a range of
                // 0 to 2 gives 1.0, so a weight of 0.4 requests an amount of 0.4.
                float overallValue = (float)mBlendLengthSlider.Value / (float)mBlendLengthSlider.MaxValue;
                overallValue = overallValue * (mMaxFurBlendLength - mMinFurBlendLength) + mMinFurBlendLength;

                foreach(KeyValuePair<FacialBlend, FurBlendInfo> pair in mFurBlendInfos)
                {
                    float value = pair.Value.Value;
                    if (value != 0.0f)
                    {
                        blendAmounts.Add(pair.Key, value * overallValue);
                    }
                }

                Responder.Instance.CASModel.RequestSetBlendAmounts(blendAmounts, finalize);
                return;
            }

            FurBlendInfo blendInfo = mFurBlendInfos[sourceChange];
            FurBlendInfo oldBlendInfo = mOldFurBlendInfos[sourceChange];

            // Refreshes the edited blend's weight before its difference from the snapshot is
            // taken.
            blendInfo.UpdateValue();

            // capture the old values.
            Dictionary<FacialBlend, FurBlendInfo> oldInfos = new Dictionary<FacialBlend, FurBlendInfo>();
            // Every other blend that had weight, plus the default, is reset to its snapshot value.
            // Each move event therefore recomputes from the state at mouse-down instead of
            // stacking changes. The default must be collected here, because it is looked up
            // directly below.
            foreach (KeyValuePair<FacialBlend, FurBlendInfo> pair in mOldFurBlendInfos)
            {
                float value = pair.Value.Value;
                if (value != 0.0f || pair.Key == mDefaultBlend)
                {
                    if (pair.Key != sourceChange)
                    {
                        FurBlendInfo info = mFurBlendInfos[pair.Key];
                        info.Value = value;
                        oldInfos.Add(pair.Key, info);
                    }
                }
            }

            {
                float valueDifference = blendInfo.Value - oldBlendInfo.Value;

                // The default blend absorbs the change first. A negative difference (the slider
                // was lowered) always passes the test, so the default gains the freed weight. A
                // positive difference larger than the default's weight empties it and carries the
                // rest forward.
                if (valueDifference != 0.0f && mDefaultBlend != null)
                {
                    FurBlendInfo info = oldInfos[mDefaultBlend];
                    float oldValue = info.Value;
                    if (oldValue > valueDifference)
                    {
                        info.Value -= valueDifference;
                        valueDifference = 0.0f;
                    }
                    else
                    {
                        info.Value = 0.0f;
                        valueDifference -= oldValue;
                    }
                }

                // Any remainder is taken evenly from the remaining non-default blends, in rounds
                // bounded by the smallest weight. Example: weights 0.3 and 0.1 with 0.3 to remove:
                // round one takes 0.1 from each, giving 0.2 and 0, with 0.1 left; round two takes
                // 0.1 from the single non-zero blend, leaving 0.1.
                while (valueDifference > 0.0f)
                {
                    float smallest = float.MaxValue;
                    float nonZeroCount = 0.0f;

                    foreach (KeyValuePair<FacialBlend, FurBlendInfo> pair in oldInfos)
                    {
                        float value = pair.Value.Value;
                        if (value != 0.0f && pair.Key != mDefaultBlend)
                        {
                            ++nonZeroCount;
                            if (value < smallest)
                            {
                                smallest = value;
                            }
                        }
                    }

                    // If no other blend has weight left, the loop stops and any remainder is
                    // dropped.
                    if (nonZeroCount == 0.0f)
                        break;

                    if (valueDifference > smallest * nonZeroCount)
                    {
                        valueDifference -= smallest * nonZeroCount;
                    }
                    else
                    {
                        smallest = valueDifference / nonZeroCount;
                        valueDifference = 0.0f;
                    }

                    foreach (KeyValuePair<FacialBlend, FurBlendInfo> pair in oldInfos)
                    {
                        FurBlendInfo info = pair.Value;
                        float value = info.Value;

                        if (value != 0.0f && pair.Key != mDefaultBlend)
                        {
                            info.Value -= smallest;
                        }
                    }
                }
            }

            // Blends emptied by this step are still in oldInfos, so they are sent with an amount
            // of zero rather than left at their previous amount.
            oldInfos.Add(sourceChange, blendInfo);
            {
                System.Collections.Generic.Dictionary<FacialBlend, float> blendAmounts = new System.Collections.Generic.Dictionary<FacialBlend, float>();

                float overallValue = (float)mBlendLengthSlider.Value / (float)mBlendLengthSlider.MaxValue;
                overallValue = overallValue * (mMaxFurBlendLength - mMinFurBlendLength) + mMinFurBlendLength;

                foreach (KeyValuePair<FacialBlend, FurBlendInfo> pair in oldInfos)
                {
                    FurBlendInfo info = pair.Value;
                    info.UpdateSlider();
                    float value = info.Value;
                    blendAmounts.Add(pair.Key, value * overallValue);
                }

                Responder.Instance.CASModel.RequestSetBlendAmounts(blendAmounts, finalize);
            }
        }

        private void OnBlendLengthSliderValueChange(WindowBase sender, UIValueChangedEventArgs args)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            // While dragging, changes are sent unfinalised; the mouse-up handler below sends the
            // same request with finalize set to true.
            RequestSetFurBlendValues(null, false);
        }

        private void OnBlendLengthSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            RequestSetFurBlendValues(null, true);
        }

        private void OnBlendSliderValueChange(WindowBase sender, UIValueChangedEventArgs args)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            // The edited blend is taken from the grid selection, which the slider's mouse-down
            // handler has already set.
            RequestSetFurBlendValues(mBlendsItemGrid.SelectedTag as FacialBlend, false);
        }

        private void OnBlendSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            RequestSetFurBlendValues(mBlendsItemGrid.SelectedTag as FacialBlend, true);
        }

        /// <summary>
        /// A snapshot is taken only when a different row is pressed. Repeated drags on the same row
        /// keep measuring from the weights as they were when that row was first selected.
        /// </summary>
        private void OnBlendSliderMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            int curIndex = (int)sender.Tag;
            if (curIndex != mBlendsItemGrid.SelectedItem)
            {
                BackupBlends();
                mBlendsItemGrid.SelectedItem = (int)sender.Tag;
            }
        }

        /// <summary>
        /// Both save buttons share one click handler and are kept together so they can be enabled
        /// or disabled as a pair.
        /// </summary>
        private void InitCoatsPanel()
        {
            Button button = GetChildByID((uint)eCASWindowID.SaveCoatOverwriteButton, true) as Button;
            button.Click += OnSaveButtonClick;
            mCoatSaveButtons.Add(button);

            button = GetChildByID((uint)eCASWindowID.SaveCoatNewButton, true) as Button;
            button.Click += OnSaveButtonClick;
            mCoatSaveButtons.Add(button);

            mCoatDeleteButton = GetChildByID((uint)eCASWindowID.DeleteCoatButton, true) as Button;
            mCoatDeleteButton.Click += OnTrashButtonClick;

            mCoatShareButton = GetChildByID((uint)eCASWindowID.ShareCoatButton, true) as Button;
            mCoatShareButton.Click += OnShareButtonClick;

            mCoatGrid = GetChildByID((uint)eCASWindowID.CoatGrid, true) as ItemGrid;
            mCoatGrid.ItemClicked += OnCoatGridItemClicked;
            PopulateCoatsGrid();
        }

        /// <summary>
        /// Adds at most one placeholder cell, with a null tag, to stand for the unsaved coat.
        /// Whether or not one was added, saving is enabled and delete and share are disabled,
        /// because the worn coat is not a saved user coat.
        /// </summary>
        private void AddTempItem()
        {
            if (!mCoatGrid.HasTempItem)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(mCoatGrid.DefaultLayout, 0U);
                WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
                if (window != null)
                {
                    Window tempItemWindow = window.GetChildByID((uint)eCASWindowID.CustomContentHoverWindow, true) as Window;
                    if (tempItemWindow != null)
                    {
                        tempItemWindow.Visible = false;
                    }
                    tempItemWindow = window.GetChildByID((uint)eCASWindowID.CustomContentDefaultWindow, true) as Window;
                    if (tempItemWindow != null)
                    {
                        tempItemWindow.Visible = true;
                    }

                    mCoatGrid.AddTempItem(new ItemGridCellItem(window, null));
                }
                mCoatGrid.ShowSelectedItem(true);
            }
            SetSaveCoatButtonsEnabled(true);
            mCoatDeleteButton.Enabled = false;
            mCoatShareButton.Enabled = false;
            mUndoOnDelete = false;
        }

        /// <summary>
        /// Run as a simulator task from the share button. A null response means the dialog produced
        /// nothing, and nothing is shared. The progress dialog is closed here only when the share
        /// request fails.
        /// </summary>
        private void ShareCoatDialogTask()
        {
            List<string> info = CASController.ShareDialogResponse("Hat Design");
            if (info != null)
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));
                if (!Responder.Instance.CASModel.ShareOutfit(info[0], info[1], 0x60000000000000UL))
                {
                    ProgressDialog.Close();
                    CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                }
            }
        }

        /// <summary>
        /// Rebuilds the coat list for the current species. All coat buttons start disabled and are
        /// enabled only by a match or by the placeholder cell.
        /// </summary>
        private void PopulateCoatsGrid()
        {
            mCoatGrid.SelectedItem = -1;
            mCoatGrid.Clear();
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(mCoatGrid.DefaultLayout, 0U);


             CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
            uint groupId = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5);

            Dictionary<CASPart, string> partKeys = CAPCoat.CreateDictionaryOfCurrentParts();
            bool coatMatches = false;
            SetSaveCoatButtonsEnabled(false);
            mCoatShareButton.Enabled = false;
            mCoatDeleteButton.Enabled = false;

            List<ResourceKey> coatsOfSameSpecies = new List<ResourceKey>();
            // Dogs and little dogs share one list, so breed coats from both species are gathered.
            if (species == CASAgeGenderFlags.LittleDog || species == CASAgeGenderFlags.Dog)
            {
                List<CASController.BreedOutfit> breedInfo = CASController.Singleton.GetPetBreeds(CASAgeGenderFlags.Dog);

                CAPCoat.AddBreedCoats(coatsOfSameSpecies, breedInfo);

                breedInfo = CASController.Singleton.GetPetBreeds(CASAgeGenderFlags.LittleDog);
                CAPCoat.AddBreedCoats(coatsOfSameSpecies, breedInfo);
            }
            else
            {
                List<CASController.BreedOutfit> breedInfo = CASController.Singleton.GetPetBreeds(species);
                CAPCoat.AddBreedCoats(coatsOfSameSpecies, breedInfo);
            }
            foreach (ResourceKey key in new KeySearch(0xDEA2951C))
            {
                // Keys already collected and the key with instance 1 are skipped. The species bits
                // of the group id decide whether a coat belongs to this species group.
                if (!coatsOfSameSpecies.Contains(key) && key.InstanceId != 1)
                {
                    if (species == CASAgeGenderFlags.LittleDog || species == CASAgeGenderFlags.Dog)
                    {
                        CASAgeGenderFlags targetSpecies = (CASAgeGenderFlags)(key.GroupId & 0xCF00);
                        if (targetSpecies == CASAgeGenderFlags.LittleDog || targetSpecies == CASAgeGenderFlags.Dog)
                        {
                            coatsOfSameSpecies.Add(key);
                        }
                    }
                    else if ((key.GroupId & 0xCF00) == (uint)species)
                    {
                        coatsOfSameSpecies.Add(key);
                    }
                }
            }

            foreach (ResourceKey key in coatsOfSameSpecies)
            {
                ResourceKeyContentCategory targ = UIUtils.GetCustomContentType(key);

                SimOutfit outfit = new SimOutfit(key);

                // Only outfits whose component mask equals the coat mask are treated as coats.
                if (outfit.GetComponents() == 0x60000000000000UL)
                {
                    // A match is noted before the custom-content filter is checked. A matching but
                    // hidden coat therefore still prevents the placeholder cell from being added.
                    bool match = CAPCoat.IsSameCoat(partKeys, outfit);
                    if (match)
                    {
                        coatMatches = true;
                    }
                    if (UIUtils.IsCustomFiltered(targ))
                    {
                        WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as Window;
                        if (window != null)
                        {
                            Window coatWindow = window.GetChildByID((uint)eCASWindowID.CoatImage, true) as Window;
                            if (coatWindow != null)
                            {
                                ImageDrawable drawable = coatWindow.Drawable as ImageDrawable;
                                if (drawable != null)
                                {
                                    ThumbnailKey thumbKey = new ThumbnailKey(outfit, (int)(species | CASAgeGenderFlags.Adult), ThumbnailSize.ExtraLarge, ThumbnailCamera.Cas, (uint)(species | CASAgeGenderFlags.Adult));
                                    drawable.Image = UIManager.GetThumbnailImage(thumbKey);
                                    window.Invalidate();
                                }
                            }
                            CustomContentIcon icon = window.GetChildByID((uint)eCASWindowID.CoatCustomContentIcon, true) as CustomContentIcon;
                            icon.Ep5AsBase = true;
                            icon.ContentType = targ;
                            mCoatGrid.AddItem(new ItemGridCellItem(window, outfit));
                            // The matching coat is selected. Share and delete are enabled only for
                            // coats the user created.
                            if (match)
                            {
                                mCoatGrid.SelectedItem = mCoatGrid.Count - 1;
                                if (targ == ResourceKeyContentCategory.kLocalUserCreated)
                                {
                                    mCoatShareButton.Enabled = true;
                                    mCoatDeleteButton.Enabled = true;
                                }
                            }
                        }
                    }
                }
            }
            
            // With no saved coat matching the worn parts, the placeholder cell stands for the
            // current coat.
            if (!coatMatches)
            {
                AddTempItem();
            }
            else
            {
                mCoatGrid.ShowSelectedItem(true);
            }
            mUndoOnDelete = false;
        }

        /// <summary>
        /// Deletion is requested only for a selected user-created coat. This handler does not
        /// change the grid itself.
        /// </summary>
        private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((mCoatGrid.SelectedItem != -1))
            {
                SimOutfit outfit = mCoatGrid.SelectedTag as SimOutfit;
                if (outfit != null)
                {
                    if (UIUtils.GetCustomContentType(outfit.Key) == ResourceKeyContentCategory.kLocalUserCreated)
                    {
                        Audio.StartSound("ui_style_delete");
                        Responder.Instance.CASModel.RequestDeleteUserUniform(outfit.Key);
                    }
                }
            }
        }

        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShareCoatDialogTask));
            mUndoOnDelete = false;
        }

        private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Audio.StartSound("ui_style_save");
            // The save uses the same component mask that PopulateCoatsGrid uses to recognise
            // coats.
            Responder.Instance.CASModel.RequestSaveUserUniform(0x60000000000000UL);
            SetCoatsButtonSelected(true);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// A click on an empty area clears the selection. Clicking the placeholder cell has a null
        /// tag, so it only plays the sound.
        /// </summary>
        private void OnCoatGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin == null)
            {
                sender.SelectedItem = -1;
                return;
            }
            SimOutfit outfit = itemClicked.mTag as SimOutfit;
            if (outfit != null)
            {
                // Applying a saved coat removes the placeholder cell and disables saving, since
                // the worn coat now matches a saved one. Share and delete follow the same
                // user-created rule as in PopulateCoatsGrid.
                Responder.Instance.CASModel.RequestSetCoat(outfit, true);
                mCoatGrid.RemoveTempItem();
                SetSaveCoatButtonsEnabled(false);
                mCoatShareButton.Enabled = UIUtils.GetCustomContentType(outfit.Key) == ResourceKeyContentCategory.kLocalUserCreated;
                mCoatDeleteButton.Enabled = mCoatShareButton.Enabled;
            }
            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// The group id holds two fields: the bits under kGroupIdMask identify the base resource,
        /// and the bits under kLayerMask hold the layer. Any bits of the layer outside kLayerMask
        /// are dropped.
        /// </summary>
        public static ResourceKey ResourceKeyFromBaseKeyAndLayer(ResourceKey baseKey, uint layer)
        {
            uint group = baseKey.GroupId & kGroupIdMask;
            group |= layer & kLayerMask;
            ResourceKey skey = new ResourceKey(baseKey.InstanceId, baseKey.TypeId, group);
            return skey;
        }

        public static ResourceKey BaseKeyFromResourceKey(ResourceKey key)
        {
            uint group = key.GroupId & kGroupIdMask;
            ResourceKey skey = new ResourceKey(key.InstanceId, key.TypeId, group);
            return skey;
        }

        public static uint LayerFromResourceKey(ResourceKey key)
        {
            return key.GroupId & kLayerMask;
        }

        /// <summary>
        /// Returns uint.MaxValue for the invalid part and 0 for any part that is not a pelt layer.
        /// Otherwise it returns the layer bits of the part's key.
        /// </summary>
        public static uint GetCASPartLayer(CASPart part)
        {
            if (part.Key == kInvalidCASPart.Key)
            {
                return uint.MaxValue;
            }
            if (part.BodyType != BodyTypes.PeltLayer)
            {
                return 0;
            }
            return CAPCCMAdvanced.LayerFromResourceKey(part.Key);
        }

        /// <summary>
        /// Keeps the base part of the key, replaces only its layer bits, and writes the new key
        /// back into the caller's part.
        /// </summary>
        public static void SetCASPartLayer(ref CASPart part, uint layer)
        {
            part.Key = CAPCCMAdvanced.ResourceKeyFromBaseKeyAndLayer(CAPCCMAdvanced.BaseKeyFromResourceKey(part.Key), layer);
        }
    }
}
