/*
 * Binds UI sliders and preset thumbnails to facial blend amounts in the CAS model, plus the
 * slider, tab and multi-part drawable wrappers the panel uses. PopulateSliderGrid wraps each
 * matching BlendUnit in a FacialBlendData and records each slider/data pair in mSliderData.
 * Dragging writes Value through that data to the model, releasing the mouse finalizes it, and
 * model update, undo and redo events push model amounts back into every recorded slider. Slider
 * positions are blend amounts scaled by 256. The wrappers read and write native properties by
 * numeric id through UIManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS {
public abstract class CASFacialBlendPanel : Window {
    /// <summary>
    /// Integer form of the slider scale; a blend amount of 1.0 maps to slider position 256.
    /// </summary>
    protected const int kSliderMaxValue = 256;

    /// <summary>
    /// Float scale used in every blend-to-slider and slider-to-blend conversion, e.g. amount 0.5
    /// becomes position 128 and position -64 becomes amount -0.25. It is fixed at 256 and does not
    /// follow the tunable kSliderMax or kSliderMin.
    /// </summary>
    protected const float kSliderMaxFloat = 256f;

    private const int kMaxSliders = 75;

    /// <summary>
    /// Child ids inside the slider item layout and the grid; GetChildByID below uses the same
    /// numbers as literals (2, 4 and 103729360).
    /// </summary>
    private enum ControlIDs
    {
        ItemNameText = 2,
        ItemValueText = 3,
        ItemSlider = 4,
        BackgroundWindow = 103729360
    }

    /// <summary>
    /// Pairs one on-screen slider with the blend data it edits, so event handlers can map a sender
    /// slider back to its data.
    /// </summary>
    private struct SliderData
    {
        public Slider mSlider;

        public FacialBlendData mData;
    }

    /// <summary>CAS Slider Max Limit</summary>
    [TunableComment("CAS Slider Max Limit")]
    [Tunable]
    public static int kSliderMax = 256;

    /// <summary>CAS Slider Min Limit</summary>
    [TunableComment("CAS Slider Min Limit")]
    [Tunable]
    public static int kSliderMin = -256;

    /// <summary>
    /// Count of filled entries in mSliderData. It grows as sliders are added and is reset only by
    /// ClearSliderGrid.
    /// </summary>
    private int mNumSliders;

    /// <summary>
    /// Registry of slider/data pairs, sized from the tunable limit when the panel instance is
    /// built. Unfilled entries keep default values (null slider and data), which the lookups below
    /// test for.
    /// </summary>
    private SliderData[] mSliderData = new SliderData[XCASFacialBlendNumberLimit.kMaxSliderNum];

    public CASFacialBlendPanel (uint winHandle)
        : base(winHandle)
    {
    }

    /// <summary>
    /// Subscribes to model update, undo and redo so the sliders can be re-synced from the model,
    /// and switches the camera to the face view.
    /// </summary>
    public override void Init ()
    {
        Responder.Instance.CASModel.FacialBlendComponentsUpdate += OnFacialBlendComponentsUpdate;
        CASController.Singleton.SetFaceCam (true);
        Responder.Instance.CASModel.UndoSelected += OnUndo;
        Responder.Instance.CASModel.RedoSelected += OnRedo;
    }

    /// <summary>
    /// Detaches the three model handlers before the base disposal so the model no longer calls into
    /// a disposed panel.
    /// </summary>
    public override void Dispose ()
    {
        Responder.Instance.CASModel.FacialBlendComponentsUpdate -= OnFacialBlendComponentsUpdate;
        Responder.Instance.CASModel.UndoSelected -= OnUndo;
        Responder.Instance.CASModel.RedoSelected -= OnRedo;
        base.Dispose ();
    }

    /// <summary>
    /// Restyles a tab button with the navigation images. The StdDrawable is either the button's own
    /// drawable or component 0 of a MultiDrawable; if that component is not a StdDrawable the tab
    /// is left unchanged.
    /// </summary>
    protected void SetupTab (TabControl tab)
    {
        StdDrawable drawable = tab.Button.Drawable as StdDrawable;
        if (drawable == null) {
            MultiDrawable multiDrawable = tab.Button.Drawable as MultiDrawable;
            if (multiDrawable != null) {
                drawable = multiDrawable [0u] as StdDrawable;
                if (drawable == null) {
                    return;
                }
            }
        }
        drawable [DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn", 0u));
        drawable [DrawableBase.ControlStates.kDisabled] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_di", 0u));
        drawable [DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_hl", 0u));
        drawable [DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_ac", 0u));
        // All four checked states reuse the active image, so a selected tab looks the same whether
        // normal, disabled or highlighted.
        drawable [DrawableBase.ControlStates.kCheckedActive] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_ac", 0u));
        drawable [DrawableBase.ControlStates.kCheckedDisabled] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_ac", 0u));
        drawable [DrawableBase.ControlStates.kCheckedNormal] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_ac", 0u));
        drawable [DrawableBase.ControlStates.kCheckedHighlighted] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey ("cas_glb_nav_btn_ac", 0u));
        drawable.HitMask = UIManager.LoadUIHitMask (ResourceKey.CreatePNGKey ("cas_glb_nav_btn", 0u));
        tab.Button.AutoSize ();
        // Horizontal padding of 10 widens TabControl.ButtonArea, which adds the padding to the
        // button's bottom-right corner.
        tab.Padding = new Vector2 (10f, 0f);
    }

    /// <summary>
    /// Adds one slider cell per blend unit whose region and category both match the filters, in the
    /// order the controller returns them. The result is always true.
    /// </summary>
    protected bool PopulateSliderGrid (ItemGrid grid, FacialBlendRegions regionFilter, FacialBlendCategories categoryFilter)
    {
        ResourceKey itemKey = ResourceKey.CreateUILayoutKey ("CASBodySlider", 0u);
        CASController singleton = CASController.Singleton;
        // Iterates over a copy of the controller's blend units rather than the live collection.
        List<BlendUnit> blendUnits = new List<BlendUnit> (singleton.BlendUnits);
        foreach (BlendUnit item in blendUnits) {
            if (item.Region == regionFilter && item.Category == categoryFilter) {
                // Reuses an already registered FacialBlendData with the same localization key, so
                // two sliders for one unit edit the same object.
                FacialBlendData facialBlendData = GetFacialBlendData (item);
                AddSliderGridItem (grid, itemKey, facialBlendData);
            }
        }
        grid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
        // The background window (ControlIDs.BackgroundWindow) is only shown when there are more
        // items than visible rows.
        if (grid.Count > grid.VisibleRows) {
            Window window = grid.GetChildByID (103729360u, false) as Window;
            if (window != null) {
                window.Visible = true;
            }
        }
        if (grid.Count == 0) {
            grid.Clear ();
        }
        return true;
    }

    /// <summary>
    /// Empties the grid and the slider registry together. Call it before refilling a grid:
    /// otherwise mNumSliders keeps counting from the old total and GetFacialBlendData can hand back
    /// stale data.
    /// </summary>
    protected void ClearSliderGrid (ItemGrid grid)
    {
        grid.Clear ();
        mNumSliders = 0;
        Array.Clear (mSliderData, 0, mSliderData.Length);
    }

    /// <summary>
    /// Binds a slider that already exists in a layout to a blend unit, with the same range, initial
    /// value and registration rules as AddSliderGridItem.
    /// </summary>
    protected void SetSliderFromBlendUnit (Slider slider, BlendUnit unit)
    {
        FacialBlendData facialBlendData = GetFacialBlendData (unit);
        slider.SliderValueChange += OnSliderChanged;
        slider.MouseUp += OnSliderMouseUp;
        if (facialBlendData.mBidirectional) {
            slider.MinValue = kSliderMin;
        } else {
            slider.MinValue = 0;
        }
        slider.MaxValue = kSliderMax;
        // Converts the model amount to a position, e.g. 0.3 × 256 = 76.8, which rounds to 76.
        slider.Value = (int)Math.Round (facialBlendData.Value * kSliderMaxFloat);
        // Once the registry is full the slider still works visually, but it is not recorded. Its
        // drag and release events then find no data and change nothing, and model updates do not
        // refresh it.
        if (mNumSliders < XCASFacialBlendNumberLimit.kMaxSliderNum) {
            mSliderData [mNumSliders].mSlider = slider;
            mSliderData [mNumSliders].mData = facialBlendData;
            mNumSliders++;
        }
    }

    /// <summary>
    /// Builds one grid cell from the slider item layout. If the layout has no slider child, no cell
    /// is added at all, even when the label was set.
    /// </summary>
    private void AddSliderGridItem (ItemGrid grid, ResourceKey itemKey, FacialBlendData sliderData)
    {
        WindowBase windowByExportID = UIManager.LoadLayout (itemKey).GetWindowByExportID (1);
        if (windowByExportID != null) {
            Text labelText = windowByExportID.GetChildByID (2u, true) as Text;
            if (labelText != null) {
                // The label comes from the localization key carried by the blend data.
                labelText.Caption = StringTable.GetLocalizedString (sliderData.mLocalizationKey);
            }
            Slider slider = windowByExportID.GetChildByID (4u, true) as Slider;
            if (slider != null) {
                slider.SliderValueChange += OnSliderChanged;
                slider.MouseUp += OnSliderMouseUp;
                if (sliderData.mBidirectional) {
                    slider.MinValue = kSliderMin;
                } else {
                    slider.MinValue = 0;
                }
                slider.MaxValue = kSliderMax;
                slider.Value = (int)Math.Round (sliderData.Value * kSliderMaxFloat);
                if (CASController.Singleton.DebugTooltips) {
                    windowByExportID.TooltipText = StringTable.GetLocalizedString (sliderData.mLocalizationKey);
                }
                // The cell is tagged with the FacialBlendData, so grid consumers can get at the
                // blend from the cell.
                grid.AddItem (new ItemGridCellItem (windowByExportID, sliderData));
                if (mNumSliders < XCASFacialBlendNumberLimit.kMaxSliderNum) {
                    mSliderData [mNumSliders].mSlider = slider;
                    mSliderData [mNumSliders].mData = sliderData;
                    mNumSliders++;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid with one thumbnail cell per preset compound blend for the region and the
    /// model's current species. It uses the grid's DefaultLayout when one is set, otherwise a fixed
    /// item layout.
    /// </summary>
    protected void PopulatePresetsGrid (ItemGrid grid, FacialBlend.PresetFacialRegions region)
    {
        ResourceKey itemKey = ResourceKey.CreateUILayoutKey ("GenericCasItemGrow_115x115", 0u);
        if (!string.IsNullOrEmpty (grid.DefaultLayout)) {
            itemKey = ResourceKey.CreateUILayoutKey (grid.DefaultLayout, 0u);
        }
        ICASModel cASModel = Responder.Instance.CASModel;
        if (cASModel != null) {
            grid.Clear ();
            ArrayList presetBlendsForRegion = cASModel.GetPresetBlendsForRegion (region, cASModel.Species);
            if (presetBlendsForRegion != null) {
                foreach (CompoundBlend item in presetBlendsForRegion) {
                    Window window = UIManager.LoadLayout (itemKey).GetWindowByExportID (1) as Window;
                    if (window != null) {
                        Window thumbWindow = window.GetChildByID (32u, true) as Window;
                        if (thumbWindow != null) {
                            ImageDrawable imageDrawable = thumbWindow.Drawable as ImageDrawable;
                            if (imageDrawable != null) {
                                // The product version is derived from the preset key's group id
                                // and takes part in choosing the thumbnail key below.
                                ProductVersion productVersion = ResourceUtils.GroupIdToProductVersion (item.GetKey ().GroupId);
                                ThumbnailKey key;
                                // For species value 256 with a product version below 128, the
                                // second key field is built from 65536 combined with age and
                                // gender instead of species. All other cases use species, age and
                                // gender. The fourth field always uses species, age and gender.
                                if ((int)cASModel.Species == 256 && (uint)productVersion < 128u) {
                                    int num = 65536;
                                    key = new ThumbnailKey (item.GetKey (), num | (int)(cASModel.Age | cASModel.Gender), (uint)region, (uint)(cASModel.Species | cASModel.Age | cASModel.Gender), ThumbnailSize.Large);
                                } else {
                                    key = new ThumbnailKey (item.GetKey (), (int)(cASModel.Species | cASModel.Age | cASModel.Gender), (uint)region, (uint)(cASModel.Species | cASModel.Age | cASModel.Gender), ThumbnailSize.Large);
                                }
                                imageDrawable.Image = UIManager.GetCASThumbnailImage (key);
                                window.Invalidate ();
                            }
                        }
                        // The tooltip is set and the cell added even when no thumbnail could be
                        // assigned; the cell is tagged with the CompoundBlend that
                        // OnPresetsGridSelect reads back.
                        window.TooltipText = item.Name;
                        grid.AddItem (new ItemGridCellItem (window, item));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks for registered data whose localization key matches the unit and returns it, otherwise
    /// a fresh FacialBlendData built from the unit. A fresh object is not registered here; the
    /// callers do that.
    /// </summary>
    private FacialBlendData GetFacialBlendData (BlendUnit unit)
    {
        SliderData[] sliders = mSliderData;
        for (int i = 0; i < sliders.Length; i++) {
            SliderData sliderData = sliders [i];
            if (sliderData.mData != null && sliderData.mData.mLocalizationKey == unit.LocalizationKey) {
                return sliderData.mData;
            }
        }
        return new FacialBlendData (unit);
    }

    /// <summary>
    /// Linear search by slider reference. If nothing matches it returns a default entry whose
    /// mSlider is null, and callers test that field to detect the miss.
    /// </summary>
    private SliderData FindSliderData (Slider slider)
    {
        SliderData[] sliders = mSliderData;
        for (int i = 0; i < sliders.Length; i++) {
            SliderData result = sliders [i];
            if (result.mSlider == slider) {
                return result;
            }
        }
        return default (SliderData);
    }

    /// <summary>
    /// Returns CAS to the facial-details summary state and marks the click handled.
    /// </summary>
    protected void OnDoneButtonClick (WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        CASController.Singleton.SetCurrentState (new CASState (CASTopState.CreateASim, CASMidState.FacialDetails, CASPhysicalState.FacialDetailsSummary, CASClothingState.None));
        eventArgs.Handled = true;
    }

    /// <summary>
    /// Live drag handler: turns the slider position into a blend amount and writes it through
    /// FacialBlendData.Value, e.g. position -64 gives -0.25. Entries without a first blend are
    /// ignored.
    /// </summary>
    private void OnSliderChanged (WindowBase sender, UIValueChangedEventArgs eventArgs)
    {
        Slider slider = sender as Slider;
        if (slider == null) {
            return;
        }
        SliderData sliderData = FindSliderData (slider);
        if (sliderData.mSlider != null) {
            if (sliderData.mData == null) {
                return;
            }
            if (sliderData.mData.mBlend1 != null) {
                sliderData.mData.Value = (float)slider.Value / kSliderMaxFloat;
            }
        }
    }

    /// <summary>
    /// On release, asks the model to finalize the pending changes for this slider's blend pair,
    /// which ends the drag sequence started by OnSliderChanged.
    /// </summary>
    private void OnSliderMouseUp (WindowBase sender, UIMouseEventArgs args)
    {
        Slider slider = sender as Slider;
        if (slider != null) {
            SliderData sliderData = FindSliderData (slider);
            if (sliderData.mSlider != null) {
                if (sliderData.mData != null) {
                    sliderData.mData.FinalizeBlendChanges ();
                }
            }
        }
    }

    /// <summary>
    /// The model changed its blend components; re-sync all sliders.
    /// </summary>
    private void OnFacialBlendComponentsUpdate ()
    {
        UpdateSlidersFromData ();
    }

    /// <summary>
    /// After undo the model amounts differ from the slider positions, so all sliders are refreshed.
    /// </summary>
    private void OnUndo ()
    {
        UpdateSlidersFromData ();
    }

    private void OnRedo ()
    {
        UpdateSlidersFromData ();
    }

    /// <summary>
    /// Pushes current model amounts into every registered slider, reading each through
    /// FacialBlendData.Value so two-blend pairs show negative positions.
    /// </summary>
    protected void UpdateSlidersFromData ()
    {
        SliderData[] sliders = mSliderData;
        for (int i = 0; i < sliders.Length; i++) {
            SliderData sliderData = sliders [i];
            if (sliderData.mSlider != null && sliderData.mData != null) {
                sliderData.mSlider.Value = (int)Math.Round (sliderData.mData.Value * kSliderMaxFloat);
            }
        }
    }

    /// <summary>
    /// Left click applies the preset at full strength. Right click moves it halfway toward full:
    /// current 0 gives 0.5, and 0.5 gives 0.75.
    /// </summary>
    protected void OnPresetsGridSelect (ItemGrid sender, ItemGridCellClickEvent itemClicked)
    {
        ICASModel cASModel = Responder.Instance.CASModel;
        CompoundBlend compoundBlend = itemClicked.mTag as CompoundBlend;
        if (itemClicked.mButton == MouseKeys.kMouseRight) {
            float amount = (cASModel.GetBlendAmount (compoundBlend) + 1f) / 2f;
            cASModel.RequestSetBlendAmount (compoundBlend, amount);
        } else {
            cASModel.RequestSetBlendAmount (compoundBlend, 1f);
        }
        Audio.StartSound ("ui_tertiary_button");
    }
}
}
namespace Sims3.UI {
/// <summary>
/// Managed handle over a native slider window. Each property reads or writes a native value by
/// numeric id.
/// </summary>
public class Slider : WindowBase {
    public enum SliderEvents : uint
    {
        /// <summary>
        /// Event id passed to RegisterEvent by SliderValueChange.
        /// </summary>
        kEventSliderValueChanged = 4009797764u
    }

    protected enum PropertyID : uint
    {
        kPropSliderDrawable = 4005670919u,
        kPropSliderValue = 4005683201u,
        /// <summary>
        /// Implicitly numbered 4005683202, 4005683203 and 4005683204, matching the literals used by
        /// MinValue, MaxValue and Orientation.
        /// </summary>
        kPropSliderMinValue,
        kPropSliderMaxValue,
        kPropSliderOrientation
    }

    /// <summary>
    /// Drawable for a slider, exposing one image per SliderComponents entry.
    /// </summary>
    public class SliderDrawable : DrawableBase {
        protected new enum PropertyID : uint
        {
            kPropSliderDrawableImages = 1866651085u
        }

        /// <summary>
        /// Reads or writes the image of one slider part, passing the component index as the sub-id
        /// of the images property.
        /// </summary>
        public UIImage this [SliderComponents componentID] {
            get {
                return UIManager.GetImageProperty (DrawableHandle, 1866651085u, (uint)componentID);
            }
            set {
                UIManager.SetImageProperty (DrawableHandle, 1866651085u, (uint)componentID, value);
            }
        }

        internal new const uint ClassId = 4009969156u;

        public SliderDrawable (uint drawableHandle)
            : base(drawableHandle)
        {
        }
    }

    public enum SliderOrientation
    {
        Horizontal = 1,
        Vertical
    }

    public enum SliderComponents
    {
        Background,
        Thumb,
        ThumbContainer
    }

    public DrawableBase Drawable {
        get {
            return UIManager.GetDrawableProperty (WinHandle, 4005670919u, 0u);
        }
    }

    /// <summary>
    /// Stored natively as an unsigned value. The unchecked casts round-trip negatives: -256 is
    /// stored as 4294967040 and read back as -256.
    /// </summary>
    public int Value {
        get {
            return (int)UIManager.GetUInt32Property (WinHandle, 4005683201u);
        }
        set {
            UIManager.SetUInt32Property (WinHandle, 4005683201u, (uint)value);
        }
    }

    public int MinValue {
        get {
            return (int)UIManager.GetUInt32Property (WinHandle, 4005683202u);
        }
        set {
            UIManager.SetUInt32Property (WinHandle, 4005683202u, (uint)value);
        }
    }

    public int MaxValue {
        get {
            return (int)UIManager.GetUInt32Property (WinHandle, 4005683203u);
        }
        set {
            UIManager.SetUInt32Property (WinHandle, 4005683203u, (uint)value);
        }
    }

    /// <summary>
    /// Read-only; the native value is cast straight to SliderOrientation (1 horizontal, 2
    /// vertical).
    /// </summary>
    public SliderOrientation Orientation {
        get {
            return (SliderOrientation)UIManager.GetUInt32Property (WinHandle, 4005683204u);
        }
    }

    internal const uint ClassId = 788577715u;

    /// <summary>
    /// Handlers are registered with UIManager under the value-changed event id rather than kept in
    /// a managed delegate field.
    /// </summary>
    public event UIEventHandler<UIValueChangedEventArgs> SliderValueChange {
        add {
            UIManager.RegisterEvent (this, 4009797764u, value);
        }
        remove {
            UIManager.DeRegisterEvent (this, 4009797764u, value);
        }
    }

    /// <summary>
    /// Removing before adding keeps exactly one click-sound handler attached, even if this path
    /// runs more than once for the same handle.
    /// </summary>
    protected internal Slider (uint winHandle)
        : base(winHandle)
    {
        MouseUp -= OnMouseUp;
        MouseUp += OnMouseUp;
    }

    internal static Slider Create (uint winHandle)
    {
        return new Slider (winHandle);
    }

    /// <summary>
    /// Plays the click sound only for enabled sliders.
    /// </summary>
    private static void OnMouseUp (WindowBase sender, UIMouseEventArgs args)
    {
        if (sender.Enabled) {
            Audio.StartSound ("ui_tertiary_button");
        }
    }

    /// <summary>
    /// After the wrapper is rebound to a new native handle, the sound handler is re-attached with
    /// the same remove-then-add step.
    /// </summary>
    internal override void Revive (uint winHandle)
    {
        base.Revive (winHandle);
        MouseUp -= OnMouseUp;
        MouseUp += OnMouseUp;
    }
}
}
namespace Sims3.UI.CAS {
/// <summary>
/// Links one facial slider to up to two blends. mBlend1 carries positive values and mBlend2, when
/// present, carries negative ones.
/// </summary>
public class FacialBlendData {
    public BaseBlend mBlend1;

    public BaseBlend mBlend2;

    public ulong mLocalizationKey;

    /// <summary>
    /// Defaults to true for objects built without a BlendUnit.
    /// </summary>
    public bool mBidirectional = true;

    public int mSortIndex;

    /// <summary>
    /// Reads the amounts from the model on every access. With blend1 at 0.3 and blend2 at 0 it
    /// returns 0.3; with blend2 at 0.4 it returns -0.4, because a positive second amount wins.
    /// </summary>
    public float Value {
        get {
            ICASModel cASModel = Responder.Instance.CASModel;
            float blend1Amount = 0f;
            float blend2Amount = 0f;
            if (mBlend1 != null) {
                blend1Amount = cASModel.GetBlendAmount (mBlend1);
            }
            if (mBlend2 != null) {
                blend2Amount = cASModel.GetBlendAmount (mBlend2);
            }
            return (mBlend2 != null && blend2Amount > 0f) ? (0f - blend2Amount) : blend1Amount;
        }
        set {
            ICASModel cASModel = Responder.Instance.CASModel;
            // Without a second blend the value goes straight to mBlend1, including negative
            // values.
            if (mBlend2 == null) {
                cASModel.RequestSetBlendAmount (mBlend1, value);
            } else if (value >= 0f) {
                cASModel.RequestSetDualBlendAmount (mBlend2, mBlend1, 0f, value);
            } else {
                cASModel.RequestSetDualBlendAmount (mBlend1, mBlend2, 0f, 0f - value);
            }
        }
    }

    /// <summary>
    /// 64-bit hash of a fixed prefix plus the slider name; the result is in the same form as
    /// mLocalizationKey.
    /// </summary>
    public static ulong ComputeHash (string name)
    {
        return ResourceUtils.HashString64 ("Gameplay/CAS/FacialBlendSlider:" + name);
    }

    public FacialBlendData (ulong localizationKey, bool bidirectional)
    {
        mLocalizationKey = localizationKey;
        mBidirectional = bidirectional;
    }

    /// <summary>
    /// Copies key, direction and sort index from the unit. The first resource key becomes mBlend1
    /// and the second becomes mBlend2. A missing key, or one whose instance id is 0, leaves that
    /// blend null.
    /// </summary>
    public FacialBlendData (BlendUnit unit)
    {
        mLocalizationKey = unit.LocalizationKey;
        mBidirectional = unit.Bidirectional;
        mSortIndex = unit.SortIndex;
        ResourceKey[] facialBlendResourceKeys = unit.FacialBlendResourceKeys;
        if (facialBlendResourceKeys != null) {
            if (facialBlendResourceKeys.Length >= 1) {
                FacialBlend facialBlend = new FacialBlend (facialBlendResourceKeys [0]);
                if (facialBlend.GetKey ().InstanceId != 0) {
                    mBlend1 = facialBlend;
                }
            }
            if (facialBlendResourceKeys.Length >= 2) {
                FacialBlend facialBlend2 = new FacialBlend (facialBlendResourceKeys [1]);
                if (facialBlend2.GetKey ().InstanceId != 0) {
                    mBlend2 = facialBlend2;
                }
            }
        }
    }

    /// <summary>
    /// Commits both blends in one model request; either may be null.
    /// </summary>
    public void FinalizeBlendChanges ()
    {
        Responder.Instance.CASModel.RequestFinalizeBlendChanges (mBlend1, mBlend2);
    }
}
/// <summary>
/// Holds the tunable cap on registered sliders, read when each panel allocates its registry.
/// </summary>
public class XCASFacialBlendNumberLimit {
    [Tunable]
    public static int kMaxSliderNum = 75;
}
}
namespace Sims3.UI {
/// <summary>
/// Tab made of a button plus an optional icon window loaded from the TabControl layout. Selecting
/// it goes through the owning TabContainer, and the panel it shows is found by PanelID.
/// </summary>
public class TabControl : Window {
    protected enum ControlID
    {
        Button = 96629856,
        IconWindow
    }

    /// <summary>
    /// Cached button child. It is looked up lazily and refreshed by Reinit and Reload.
    /// </summary>
    protected Button mButton;

    protected Window mIconWindow;

    /// <summary>
    /// Last icon assigned or read at Init, kept so Reinit can reapply it to a rebuilt button.
    /// </summary>
    protected UIImage mIconImage;

    private Window mPanel;

    private uint mPanelID;

    private TabContainer mContainer;

    /// <summary>
    /// Added to the button's bottom-right corner by ButtonArea.
    /// </summary>
    private Vector2 mPadding;

    [DesignerEditable (2559052271u)]
    public uint PanelID {
        get {
            return mPanelID;
        }
        set {
            mPanelID = value;
            if (mContainer != null) {
                mPanel = (mContainer.GetChildByID (mPanelID, true) as Window);
            }
        }
    }

    [DesignerEditable (3776915310u)]
    public UIImage Icon {
        get {
            if (mIconWindow != null) {
                ImageDrawable imageDrawable = mIconWindow.Drawable as ImageDrawable;
                if (imageDrawable != null) {
                    return imageDrawable.Image;
                }
            } else {
                IconDrawable iconDrawable = IconDrawable;
                if (iconDrawable != null) {
                    return iconDrawable.Image;
                }
            }
            return null;
        }
        set {
            // The image is cached before it is applied, so it survives even when no drawable
            // accepts it.
            mIconImage = value;
            if (mIconWindow != null) {
                ImageDrawable imageDrawable = mIconWindow.Drawable as ImageDrawable;
                if (imageDrawable != null) {
                    imageDrawable.Image = value;
                    mIconWindow.Invalidate ();
                }
            } else {
                IconDrawable iconDrawable = IconDrawable;
                if (iconDrawable != null) {
                    iconDrawable.Image = value;
                    Button.Invalidate ();
                }
            }
        }
    }

    [DesignerEditable (2809378720u)]
    public UIImage ImageNormal {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kNormal];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kNormal] = value;
            }
        }
    }

    [DesignerEditable (2809378721u)]
    public UIImage ImageDisabled {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kDisabled];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kDisabled] = value;
            }
        }
    }

    [DesignerEditable (2809378722u)]
    public UIImage ImageHighlighted {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kHighlighted];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kHighlighted] = value;
            }
        }
    }

    [DesignerEditable (2809378723u)]
    public UIImage ImageActive {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kActive];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kActive] = value;
            }
        }
    }

    [DesignerEditable (2809378724u)]
    public UIImage ImageCheckedNormal {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kCheckedNormal];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kCheckedNormal] = value;
            }
        }
    }

    [DesignerEditable (2809378725u)]
    public UIImage ImageCheckedDisabled {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kCheckedDisabled];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kCheckedDisabled] = value;
            }
        }
    }

    [DesignerEditable (2809378726u)]
    public UIImage ImageCheckedHighlighted {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kCheckedHighlighted];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kCheckedHighlighted] = value;
            }
        }
    }

    [DesignerEditable (2809378727u)]
    public UIImage ImageCheckedActive {
        get {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                return buttonDrawable [DrawableBase.ControlStates.kCheckedActive];
            }
            return null;
        }
        set {
            StdDrawable buttonDrawable = ButtonDrawable;
            if (buttonDrawable != null) {
                buttonDrawable [DrawableBase.ControlStates.kCheckedActive] = value;
            }
        }
    }

    public Window Panel {
        get {
            return mPanel;
        }
        set {
            mPanel = value;
        }
    }

    public bool Selected {
        get {
            return Button.Selected;
        }
        set {
            Button.Selected = value;
        }
    }

    internal TabContainer Container {
        get {
            return mContainer;
        }
        set {
            mContainer = value;
        }
    }

    /// <summary>
    /// Button rectangle grown by the padding at the bottom-right, e.g. a 100×30 button with padding
    /// (10, 0) yields 110×30. An empty Rect is returned when there is no button.
    /// </summary>
    public Rect ButtonArea {
        get {
            Button button = Button;
            if (button != null) {
                Rect area = mButton.Area;
                return new Rect (area.TopLeft, mButton.Area.BottomRight + mPadding);
            }
            return default (Rect);
        }
    }

    public Button Button {
        get {
            if (mButton == null) {
                mButton = (GetChildByID (96629856u, true) as Button);
            }
            return mButton;
        }
    }

    /// <summary>
    /// Resolves the button's StdDrawable, either directly or as component 0 of a MultiDrawable.
    /// </summary>
    private StdDrawable ButtonDrawable {
        get {
            Button button = Button;
            if (button != null) {
                DrawableBase drawable = button.Drawable;
                if (drawable == null) {
                    mButton = (GetChildByID (96629856u, true) as Button);
                }
                MultiDrawable multiDrawable = drawable as MultiDrawable;
                if (multiDrawable != null) {
                    return multiDrawable [0u] as StdDrawable;
                }
                return drawable as StdDrawable;
            }
            return null;
        }
    }

    /// <summary>
    /// The icon image is held in component 1 of the button's MultiDrawable; a plain drawable yields
    /// null.
    /// </summary>
    private IconDrawable IconDrawable {
        get {
            Button button = Button;
            if (button != null) {
                DrawableBase drawable = button.Drawable;
                if (drawable == null) {
                    mButton = (GetChildByID (96629856u, true) as Button);
                }
                MultiDrawable multiDrawable = button.Drawable as MultiDrawable;
                if (multiDrawable != null) {
                    return multiDrawable [1u] as IconDrawable;
                }
            }
            return null;
        }
    }

    public Vector2 Padding {
        set {
            mPadding = value;
        }
    }

    [DesignerEditable (2809378728u)]
    public override uint SoundGroup {
        get {
            return Button.SoundGroup;
        }
        set {
            Button.SoundGroup = value;
        }
    }

    public TabControl (uint winHandle)
        : base(winHandle)
    {
    }

    /// <summary>
    /// Loads the tab layout before Init runs, so the button and icon children exist when Init looks
    /// them up.
    /// </summary>
    public override void PreInit ()
    {
        Reload ();
        mPadding = new Vector2 (0f, 0f);
    }

    /// <summary>
    /// Sizes the tab to its button, hooks click and mouse-down, and captures the layout's icon into
    /// mIconImage.
    /// </summary>
    public override void Init ()
    {
        ClickToFront = true;
        if (mButton == null) {
            mButton = (GetChildByID (96629856u, true) as Button);
        }
        if (mButton != null) {
            Area = mButton.Area;
            mButton.Click += OnButtonClick;
            mButton.MouseDown += OnButtonMouseDown;
            mIconImage = Icon;
        }
    }

    /// <summary>
    /// Resolves the panel from the container by id. A nonzero PanelID requires the container to be
    /// set first; id 0 clears the panel.
    /// </summary>
    internal void PostInit ()
    {
        mPanel = ((mPanelID != 0) ? (mContainer.GetChildByID (mPanelID, true) as Window) : null);
    }

    private void OnButtonClick (WindowBase sender, UIButtonClickEventArgs args)
    {
        mContainer.SelectTab (this);
    }

    /// <summary>
    /// Marks a press on an already selected tab's button as handled, so it goes no further.
    /// </summary>
    private void OnButtonMouseDown (WindowBase sender, UIMouseEventArgs args)
    {
        Button button = sender as Button;
        if (button != null && button.Selected) {
            args.Handled = true;
        }
    }

    /// <summary>
    /// Rebinds to the button after the children may have changed. Handlers are detached from the
    /// old button first so none stay attached twice, the layout is reloaded if the button is gone,
    /// and the cached icon is reapplied.
    /// </summary>
    internal void Reinit ()
    {
        if (mButton != null) {
            mButton.Click -= OnButtonClick;
            mButton.MouseDown -= OnButtonMouseDown;
        }
        mButton = (GetChildByID (96629856u, true) as Button);
        if (mButton == null) {
            Reload ();
        }
        if (mButton != null) {
            mButton.Click += OnButtonClick;
            mButton.MouseDown += OnButtonMouseDown;
            Icon = mIconImage;
        }
    }

    /// <summary>
    /// Loads the TabControl layout into this window and caches the button and icon window children
    /// (ControlID.Button and the implicitly numbered ControlID.IconWindow).
    /// </summary>
    internal virtual void Reload ()
    {
        ResourceKey itemKey = ResourceKey.CreateUILayoutKey ("TabControl", 0u);
        UIManager.LoadLayoutAndAddToWindow (itemKey, this);
        mButton = (GetChildByID (96629856u, true) as Button);
        mIconWindow = (GetChildByID (96629857u, true) as Window);
    }
}
/// <summary>
/// Drawable made of indexed child drawables. TabControl uses index 0 for the button's StdDrawable
/// and index 1 for its IconDrawable.
/// </summary>
public class MultiDrawable : DrawableBase {
    protected new enum PropertyID {
        kPropMultiDrawableDrawables = 255510367
    }

    /// <summary>
    /// Fetches the child drawable at the given index through the native drawables property.
    /// </summary>
    public DrawableBase this [uint componentID] {
        get {
            return UIManager.GetDrawableProperty (DrawableHandle, 255510367u, componentID);
        }
    }

    internal new const uint ClassId = 2956728703u;

    public MultiDrawable (uint drawableHandle)
        : base(drawableHandle)
    {
    }
}
}
