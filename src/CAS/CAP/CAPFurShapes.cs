/*
 * Shows the fur shape blends of the pet being edited as a grid of thumbnails, and applies the
 * clicked blend at full strength while zeroing the others. Load builds the layout and sets
 * gSingleton; Init wires the controls, fills the grid and sizes the CAPCCMBasic short panel. The
 * grid is refilled when the CAS model reports added content or a randomized face, and, while the
 * FurShape state is active, on undo or redo. SetState either makes the panel the controller's
 * current node or shuts it down, hiding it first when a fade should play so that OnFadeFinished
 * can unload it afterwards.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.CAS.CAP
{
    public class CAPFurShapes : Window, ICASUINode
    {
        /// <summary>
        /// Layout loaded by Load; gSingleton points into it, so Unload clears both, shutting down
        /// and disposing the layout.
        /// </summary>
        private static Layout sBlendsLayout;
        /// <summary>
        /// Set from the layout's export ID 1 in Load and nulled by Unload, so a null value means
        /// the panel is not loaded.
        /// </summary>
        internal static CAPFurShapes gSingleton;

        private ItemGrid mBlendsGrid;
        private Window mPeltOutfitsWindow;
        private Button mAdvancedButton;

        /// <summary>
        /// First FadeEffect found in EffectList, or null if the window has none; the fade branches
        /// in SetState and Activate check it.
        /// </summary>
        private FadeEffect mFadeEffect;
        /// <summary>
        /// Authored fade duration, kept so it can be put back after Activate sets the duration to 0
        /// for a fast transition.
        /// </summary>
        private float mFadeTime;

        /// <summary>
        /// Height of the pelt outfits window as laid out, passed to CAPCCMBasic as its short panel
        /// height in Init.
        /// </summary>
        private float mPanelHeightWithScrollbars;

        /// <summary>
        /// Child window IDs for GetChildByID; ItemThumbnailWindow and ItemCustom are looked up
        /// inside each grid cell's layout, the others among this panel's children.
        /// </summary>
        enum ControlIDs : uint
        {
            ItemThumbnailWindow = 0x20,
            ItemCustom = 0x23,
            ItemWardrobe = 0x29,
            ItemThumbnailColor1 = 0x30,
            ItemThumbnailColor2 = 0x31,
            ItemThumbnailColor3 = 0x32,
            ItemThumbnailColor4 = 0x33,
            ItemUnknownWindow = (uint)ItemThumbnailWindow + 4,

            DisabledButtonOverlay = 0x3000,

            AdvancedButton = 0x6DBB90D,
            CoatsGrid = 0x6DBCF21,
            PeltOutfitsButtons = (uint)CoatsGrid + 15,
        }

        internal static void Load()
        {
            ResourceKey layoutKey =
                ResourceKey.CreateUILayoutKey(
                    "CAPFurShapes", 0);

            sBlendsLayout =
                UIManager.LoadLayoutAndAddToWindow(
                    layoutKey, UICategory.CAS);

            gSingleton =
                sBlendsLayout.GetWindowByExportID(1)
                as CAPFurShapes;
        }

        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }

            if (sBlendsLayout != null)
            {
                sBlendsLayout.Shutdown();
                sBlendsLayout.Dispose();
                sBlendsLayout = null;
            }
        }

        public CAPFurShapes(uint winHandle) : base(winHandle)
        {
            // Every effect is assigned through "as", so if no FadeEffect exists the last
            // assignment leaves mFadeEffect null and mFadeTime at zero.
            foreach (object effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // Runs when a fade started by changing Visible completes; OnFadeFinished then either
            // unloads the panel or restores the fade duration.
            FadeTransitionFinished += OnFadeFinished;
        }

        public override void Dispose()
        {
            // Removes the two model subscriptions added in Init; the undo and redo handlers are
            // removed in SetState instead.
            ICASModel model = Responder.Instance.CASModel;
            model.OnSimFaceRandomized -= OnUndoRedoRandom;
            Responder.Instance.CASModel.OnCASContentAdded -= OnNewCASPartAdded;

            base.Dispose();
        }

        public override void Init()
        {
            ICASModel model = Responder.Instance.CASModel;

            mAdvancedButton =
                GetChildByID(
                    (uint)ControlIDs.AdvancedButton, true) as Button;
            mAdvancedButton.Click += OnAdvancedModeClick;

            mBlendsGrid =
                GetChildByID(
                    (uint)ControlIDs.CoatsGrid, true) as
                    ItemGrid;
            mBlendsGrid.ItemClicked +=
                OnBlendsGridClicked;
            mBlendsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;

            mPeltOutfitsWindow =
                GetChildByID(
                    (uint)ControlIDs.PeltOutfitsButtons, true) as
                    Window;
            mPanelHeightWithScrollbars = mPeltOutfitsWindow.Area.Height;

            model.OnSimFaceRandomized += OnUndoRedoRandom;
            Responder.Instance.CASModel.OnCASContentAdded += OnNewCASPartAdded;

            // The grid is filled only after the model events are subscribed.
            PopulateBlendsGrid();

            // The fur panel uses CAPCCMBasic's short panel, sized to the pelt outfits height
            // measured above.
            CAPCCMBasic.gSingleton.SetLongPanel(false);
            CAPCCMBasic.gSingleton.SetShortPanelHeight(
                mPanelHeightWithScrollbars);
        }

        private void OnNewCASPartAdded()
        {
            PopulateBlendsGrid();
        }

        private void OnAdvancedModeClick(
            WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            // Flags the advanced panel to select its blends button, then switches the controller
            // to the CCMAdvanced top state.
            CAPCCMAdvanced.SetBlendsButtonToBeSelected(true);

            CASController.Singleton.SetCurrentState(
                new CASState(
                CASTopState.CCMAdvanced,
                CASMidState.None,
                CASPhysicalState.None,
                CASClothingState.None));

            eventArgs.Handled = true;
        }

        private void OnBlendsGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // A click that hits no cell window changes nothing, but it still plays the click sound
            // below.
            if (itemClicked.mWin != null)
            {
                ResourceKey tag = (ResourceKey)itemClicked.mTag;

                ICASModel model = Responder.Instance.CASModel;

                // Only blends that must change go in: the clicked one at kMaxHairLength and every
                // other non-zero blend at 0; blends already at 0 are left out. Example: with A at
                // 0, B at 0.4 and C clicked, the dictionary holds B→0 and C→kMaxHairLength.
                Dictionary<FacialBlend, float> blendChange =
                    new Dictionary<FacialBlend, float>();

                foreach (FacialBlend blend in
                    model.GetFurBlends())
                {
                    if (blend.GetKey() == tag)
                    {
                        blendChange.Add(
                            blend, CAPCCMAdvanced.kMaxHairLength);
                    }
                    else if (
                        model.GetBlendAmount(blend) !=
                        0.0f)
                    {
                        blendChange.Add(blend, 0.0f);
                    }
                }

                // All changes are sent as one request instead of one call per blend.
                model.RequestSetBlendAmounts(blendChange, true);
            }

            Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
        }

        private void OnUndoRedoRandom()
        {
            PopulateBlendsGrid();
        }

        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // Hidden means SetState faded the panel out on its way to another state, so it is
            // unloaded; otherwise a fade-in finished and the authored duration replaces any 0 set
            // by a fast Activate.
            if (Visible == false)
            {
                // Unload this node AFTER all other events have completed
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        private void PopulateBlendsGrid()
        {
            ICASModel model = Responder.Instance.CASModel;

            // The old selection is cleared with the cells, then chosen again below from the blend
            // amounts.
            mBlendsGrid.SelectedItem = -1;
            mBlendsGrid.Clear();

            List<FacialBlend> blends = model.GetFurBlends();

            // Stays true while every blend added so far has amount 0; the first non-zero blend
            // decides the selection and sets this to false.
            bool isNeutralState = true;

            // Create the outfit layout
            ResourceKey itemLayoutKey =
                ResourceKey.CreateUILayoutKey(
                    mBlendsGrid.DefaultLayout, 0);

            foreach (FacialBlend blend in blends)
            {
                ResourceKey blendKey = blend.GetKey();
                ResourceKeyContentCategory blendContentType =
                    UIUtils.GetCustomContentType(blendKey);

                // Each cell gets its own instance of the grid's default item layout, loaded from
                // the key built above.
                Window item =
                    UIManager.LoadLayout(itemLayoutKey).
                    GetWindowByExportID(1) as
                    Window;

                if (item != null)
                {
                    // Thumbnail
                    Window thumbnailWindow =
                        item.GetChildByID(
                        (uint)ControlIDs.ItemThumbnailWindow, true) as
                        Window;
                    if (thumbnailWindow != null)
                    {
                        ImageDrawable drawable =
                            thumbnailWindow.Drawable as ImageDrawable;
                        if (drawable != null)
                        {
                            // Species and age flags are OR'ed so the thumbnail matches the pet
                            // being edited; the same combined value is passed as both the int and
                            // the uint argument.
                            ThumbnailKey thumbnailKey =
                                new ThumbnailKey(
                                    blendKey,
                                    (int)(model.Species | model.Age),
                                    0u,
                                    (uint)(model.Species | model.Age),
                                    ThumbnailSize.Large);
                            drawable.Image =
                                UIManager.GetThumbnailImage(thumbnailKey);
                            item.Invalidate();
                        }
                    }

                    // Ownership
                    {
                        // Sets the cell's content icon from the blend's custom content type found
                        // above.
                        CustomContentIcon cci =
                            item.GetChildByID(
                            (uint)ControlIDs.ItemCustom, true) as
                            CustomContentIcon;
                        cci.Ep5AsBase = true;
                        cci.ContentType = blendContentType;
                    }

                    string name = blend.Name;
                    // A blend named "deltaOld" is skipped after its cell has been loaded and
                    // filled, so it never enters the grid and its amount never affects the
                    // selection.
                    if (name == "deltaOld")
                        continue;

                    item.TooltipText = name;

                    // The cell's tag is the blend's resource key, which OnBlendsGridClicked reads
                    // back to find the clicked blend.
                    mBlendsGrid.AddItem(
                        new ItemGridCellItem(
                            item, blendKey));

                    float amount = model.GetBlendAmount(blend);

                    // A cell ends up selected only when exactly one added blend is non-zero and
                    // that blend is at kMaxHairLength. Example: amounts 0, max, 0 select the
                    // second cell; amounts 0.3, max select none, because the first non-zero amount
                    // ends the neutral state without selecting and later non-zero amounts only
                    // clear the selection.
                    if (isNeutralState)
                    {
                        if (amount == CAPCCMAdvanced.kMaxHairLength)
                        {
                            // The cell just added is the last one, so its index is Count - 1.
                            mBlendsGrid.SelectedItem =
                                mBlendsGrid.Count - 1;
                            isNeutralState = false;
                        }
                        else if (amount != 0)
                        {
                            isNeutralState = false;
                        }
                    }
                    else
                    {
                        if (amount != 0)
                        {
                            mBlendsGrid.SelectedItem = -1;
                        }
                    }
                }
            }

            // The grid is only asked to show its selection when a cell was selected.
            if (mBlendsGrid.SelectedItem != -1)
            {
                mBlendsGrid.ShowSelectedItem(true);
            }
        }

        /// <summary>
        /// FurShape makes this panel the current node; None and every other physical state shut it
        /// down and notify UINodeShutdown.
        /// </summary>
        public void SetState(CASState state)
        {
            switch (state.mPhysicalState)
            {
                case CASPhysicalState.None:
                    {
                        // In the Designer top state the model's SelectionIndex is left unchanged.
                        if (state.mTopState != CASTopState.Designer)
                        {
                            // Reset the 'index``
                            Responder.Instance.CASModel.SelectionIndex = 0;
                        }

                        // Unregister UndoRedo update function
                        Responder.Instance.CASModel.UndoSelected -= OnUndoRedoRandom;
                        Responder.Instance.CASModel.RedoSelected -= OnUndoRedoRandom;

                        // Subscribers receive the new state before the panel is hidden or
                        // unloaded.
                        if (UINodeShutdown != null)
                        {
                            this.UINodeShutdown(state);
                        }

                        if (Responder.Instance.CASModel.CASMode ==
                            CASMode.CreateAPet &&
                            CAPPetSheet.gSingleton != null)
                        {
                            CAPPetSheet.gSingleton.RandomizeCoatButton.Visible =
                                false;
                        }

                        // Going to CCMAdvanced only hides the panel instead of unloading it at
                        // once; if the fade-out completes, OnFadeFinished unloads it.
                        if (state.mTopState == CASTopState.CCMAdvanced)
                        {
                            this.Visible = false;
                        }
                        else
                        {
                            Unload();
                        }
                    }
                    break;
                case CASPhysicalState.FurShape:
                    {
                        Responder.Instance.CASModel.SelectionIndex = 53;
                        Responder.Instance.CASModel.HighlightIndex = 0;

                        // Registers this panel as the controller's current node.
                        CASController.Singleton.mCurrUINode = this;

                        // Unregister UndoRedo update function
                        Responder.Instance.CASModel.UndoSelected -= OnUndoRedoRandom;
                        Responder.Instance.CASModel.RedoSelected -= OnUndoRedoRandom;
                        // Removing before adding keeps exactly one undo and one redo subscription
                        // even if SetState(FurShape) runs several times.
                        Responder.Instance.CASModel.UndoSelected +=
                            OnUndoRedoRandom;
                        Responder.Instance.CASModel.RedoSelected +=
                            OnUndoRedoRandom;

                        if (Responder.Instance.CASModel.CASMode ==
                            CASMode.CreateAPet)
                        {
                            // The randomize coat button is shown while fur shape editing is active
                            // in Create a Pet; both shutdown branches hide it again.
                            CAPPetSheet.gSingleton.RandomizeCoatButton.Visible =
                                true;
                        }
                    }
                    break;
                default:
                    {
                        if (Responder.Instance.CASModel.CASMode ==
                            CASMode.CreateAPet)
                        {
                            CAPPetSheet.gSingleton.RandomizeCoatButton.Visible =
                                false;
                        }

                        // Reset the 'index``
                        Responder.Instance.CASModel.SelectionIndex = 0;

                        // Unregister UndoRedo update function
                        Responder.Instance.CASModel.UndoSelected -= OnUndoRedoRandom;
                        Responder.Instance.CASModel.RedoSelected -= OnUndoRedoRandom;

                        if (UINodeShutdown != null)
                        {
                            this.UINodeShutdown(state);
                        }

                        // Moving to Coat, Mane, Tail or Hooves unloads at once without fading; any
                        // other state fades out when possible.
                        bool fadeOut = true;
                        switch (state.mPhysicalState)
                        {
                            case CASPhysicalState.Coat:
                            case CASPhysicalState.Mane:
                            case CASPhysicalState.Tail:
                            case CASPhysicalState.Hooves:
                            case CASPhysicalState.FurShape:
                                fadeOut = false;
                                break;
                        }

                        // Unloads immediately when there is no fade effect, no fade is wanted, or
                        // the panel is already hidden; otherwise hiding starts the fade and
                        // OnFadeFinished unloads afterwards.
                        if (mFadeEffect == null || fadeOut == false
                            || Visible == false)
                        {
                            Unload();
                        }
                        else
                        {
                            this.Visible = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to 0 so the panel appears at once, a normal one
        /// restores the authored duration; then the full-body camera is set and the panel shown.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                {
                    mFadeEffect.Duration = 0.0f;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }

            CASController.Singleton.SetFullbodyCam(true);
            this.Visible = true;
        }

        /// <summary>
        /// Raised by SetState with the new state whenever this panel shuts down.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
    }
}
