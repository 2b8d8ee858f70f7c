/*
 * Runs the Create-a-Sim hair panel: a window with Hair and Hat tabs, a grid of hair styles or hats
 * (featured store items first, then worn-able parts and their presets), a grid of hair colour
 * presets, and buttons to save, share, delete, sort, design and open advanced colours. Load builds
 * the layout and sets gSingleton, Init wires controls and model events, and SetState either shows
 * the panel for the Hair state or hides and unloads it. Switching tabs goes through
 * SetHairTypeCategory, which rebuilds mPartsList with LoadParts before PopulateTypesGrid reads it.
 * Several flags live in shared fields and in the grids' Tag values, which
 * PopulateHairPresetsInternal and PopulateTypesGrid combine into the sort button's Tag.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Store;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using List = global::System.Collections.ArrayList;

namespace Sims3.UI.CAS
{
	public class CASHair : global::Sims3.UI.Window, ICASUINode
	{
		private const int kSliderMaxValue = 256;
		private const float kSliderMaxFloat = 256f;
		/// <summary>
		/// Colour-preset panel heights, picked in PopulateHairPresetsInternal by whether the colour
		/// grid holds more cells than it shows at once.
		/// </summary>
		private const float kPresetsPanelHeightWithScrollbars = 182f;
		private const float kPresetsPanelHeightWithNoScrollbars = 161f;
		/// <summary>
		/// Vertical positions of the colour panel; SetHairTypeCategory moves it lower on the Hat
		/// tab to make room for the hat buttons.
		/// </summary>
		private const float kHairColorPanelPosition = 395f;
		private const float kHatColorPanelPosition = 421f;
		/// <summary>
		/// Hat panel heights, chosen by the same overflow test as the preset panel heights and then
		/// passed to CASPhysical as the short panel height.
		/// </summary>
		private const float kHatsPanelHeightWithScrollbars = 642f;
		private const float kHatsPanelHeightWithNoScrollbars = 621f;
		/// <summary>
		/// Static, so the informational notice in Init appears at most once per run even though the
		/// window is unloaded and reloaded between visits.
		/// </summary>
		private static bool sHairInfoTipShown = false;

		/// <summary>
		/// Chooses which parts are listed: PartMatchesHairType keeps hats on the Hat tab and
		/// non-hats on the Hair tab.
		/// </summary>
		public enum HairType
		{
			Hair,
			Hat,
			Count
		}

		private Button mTrashButton;

		private Button mSaveButton;

		private Button mSortButton;

		private Button mShareButton;

		private Button mDesignButton;

		private Button mAdvancedHairButton;

		/// <summary>
		/// Shared content filter taken from CASPuck; its Tag points at the sort button, and
		/// PopulateTypesGrid feeds every type-grid entry through it.
		/// </summary>
		private CatalogProductFilter mContentTypeFilter;

		private Window mHairColorPanel;

		private ItemGrid mHairTypesGrid;

		private ItemGrid mHairStylesGrid;

		private Window mHatsCustomWindow;

		private Button mHatsDeleteButton;

		private Button mHatsShareButton;

		/// <summary>
		/// Default CASPart whose key marks "nothing worn"; GetWornPart returns it when no hair part
		/// is worn, and OnSaveButtonClick compares keys against it.
		/// </summary>
		private CASPart mInvalidCASPart = default(CASPart);

		/// <summary>
		/// Gates the sim thumbnail refresh in OnSetHairColor.
		/// </summary>
		private bool mUpdateThumbnail = true;

		private readonly Rect kClipWhileScrolling = new Rect(0f, -1f, 10f, 7f);

		private readonly Rect kClipWhileGrowing = new Rect(0f, 10f, 10f, 20f);

		/// <summary>
		/// The outfit-category icon currently shown, so UpdateCategoryIcon can hide it before
		/// showing the next one.
		/// </summary>
		private WindowBase mCategoryIcon;

		/// <summary>
		/// Hair parts matching mHairType, rebuilt by LoadParts and read by PopulateTypesGrid; it
		/// goes stale if mHairType changes without a LoadParts call.
		/// </summary>
		private List mPartsList;

		private CASHair.HairType mHairType;

		private CASAgeGenderFlags mAgeGenderSpecies;

		/// <summary>
		/// First FadeEffect in the window's effect list; mFadeTime keeps its original duration
		/// because Activate may set it to zero for a fast transition.
		/// </summary>
		private FadeEffect mFadeEffect;

		private float mFadeTime;

		/// <summary>
		/// Set when a custom hat preset is clicked; the next hat delete then requests an undo
		/// instead of rebuilding the grid. Share clicks, the Hat tab and every PopulateTypesGrid
		/// call clear it.
		/// </summary>
		private bool mUndoOnDelete;

		/// <summary>
		/// Preset id of the hat last saved, clicked or matched to the worn hat;
		/// SharePresetDialogTask passes it to ShareDesignPreset.
		/// </summary>
		private uint mSavedPresetId;

		/// <summary>
		/// Names for the child-window ids that the code below passes as literals, e.g. 98285839u is
		/// SortButton and 769u is FeaturedItemBuyButton. Tab ids share values with the button ids,
		/// and the colour swatch ids run 48 to 51, matching the 48 + i lookup in
		/// AddHairColorGridItem.
		/// </summary>
		private enum ControlIDs : uint
		{
			ItemThumbnailWindow = 32u,
			ItemCustom = 35u,
			ItemWardrobe = 41u,
			ItemThumbnailColor1 = 48u,
			ItemThumbnailColor2,
			ItemThumbnailColor3,
			ItemThumbnailColor4,
			ItemUnknownWindow = 36u,
			FeaturedItemBorder = 768u,
			FeaturedItemBuyButton,
			FeaturedItemBuyNowText,
			FeaturedItemSaleIcon,
			DisabledButtonOverlay = 12288u,
			TrashButton = 98285827u,
			HatColorButton = 98285835u,
			SaveButton = 98285836u,
			DesignButton = 98285837u,
			ShareButton = 98285838u,
			SortButton = 98285839u,
			ContentTypeFilterPositionHolder = 98285840u,
			AdvancedHairButton = 98285904u,
			RandomizeButton = 98291478u,
			FirstTab = 98285829u,
			LastTab = 98285830u,
			TabContainer = 98291472u,
			ButtonHair = 98285829u,
			ButtonHats = 98285830u,
			HairColorPanel = 98291488u,
			HairTypesGrid = 98291489u,
			HairStylesGrid = 98291490u,
			HatsCustomButtons = 98291504u,
			HatsShareButton = 98291505u,
			HatsDeleteButton = 98291506u,
			OutfitEverydayIcon = 65536u,
			OutfitFormalIcon = 65537u,
			OutfitSleepwearIcon = 65538u,
			OutfitAthleticIcon = 65539u,
			OutfitSwimwearIcon = 65540u,
			OutfitOuterwearIcon = 65542u,
			LockCategoryButton = 65541u
		}

		/// <summary>
		/// Layout that owns this window; Unload shuts it down and disposes it.
		/// </summary>
		private static Layout sHairLayout;

		/// <summary>
		/// The instance found in the layout by export id 1; it is null before Load and after
		/// Unload.
		/// </summary>
		internal static CASHair gSingleton;

		/// <summary>
		/// Backing delegate for UINodeShutdown; SetState calls it with the new state whenever the
		/// panel is leaving the Hair state.
		/// </summary>
		private UINodeShutdownCallback eb;

		/// <summary>
		/// Positions within the four-entry hair colour arrays used throughout this class.
		/// </summary>
		private const int kNumHairColors = 4;

		private const int kBaseIndex = 2;

		private const int kHighlightIndex = 3;

		private const int kRootIndex = 0;

		private const int kTipIndex = 1;

		public event UINodeShutdownCallback UINodeShutdown
		{
			// Synchronized accessors lock on this instance, so concurrent subscribe and
			// unsubscribe calls each combine against the latest delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eb = (UINodeShutdownCallback)global::System.Delegate.Combine(this.eb, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eb = (UINodeShutdownCallback)global::System.Delegate.Remove(this.eb, value);
			}
		}

		/// <summary>
		/// Must run before gSingleton is used; the cast yields null if the window with export id 1
		/// is not a CASHair.
		/// </summary>
		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CASHair", 0u);
			CASHair.sHairLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			CASHair.gSingleton = (CASHair.sHairLayout.GetWindowByExportID(1u) as CASHair);
		}

		/// <summary>
		/// Clears the singleton first and then shuts down and disposes the layout, so a later visit
		/// needs Load again.
		/// </summary>
		private static void Unload()
		{
			if (CASHair.gSingleton != null)
			{
				CASHair.gSingleton = null;
			}
			if (CASHair.sHairLayout != null)
			{
				CASHair.sHairLayout.Shutdown();
				CASHair.sHairLayout.Dispose();
				CASHair.sHairLayout = null;
			}
		}

		/// <summary>
		/// Sets the tab and adjusts the layout around it, then reloads parts and rebuilds the type
		/// grid. LoadParts has to come after mHairType is assigned because it filters by it. Only
		/// the Hair tab reselects the current colour preset.
		/// </summary>
		public void SetHairTypeCategory(CASHair.HairType cat)
		{
			this.mHairType = cat;
			CASPart wornPart = this.GetWornPart();
			this.mHatsCustomWindow.Visible = (this.mHairType == CASHair.HairType.Hat);
			CASPhysical.gSingleton.SetLongPanel(this.mHairType == CASHair.HairType.Hair);
			if (this.mHairType == CASHair.HairType.Hat)
			{
				this.mHairColorPanel.Position = new Vector2(this.mHairColorPanel.Position.x, CASHair.kHatColorPanelPosition);
				// The hat button panel's height becomes the physical panel's short height.
				CASPhysical.gSingleton.SetShortPanelHeight(this.mHatsCustomWindow.Area.Height);
			}
			else
			{
				this.mHairColorPanel.Position = new Vector2(this.mHairColorPanel.Position.x, CASHair.kHairColorPanelPosition);
			}
			// Design is only offered while the worn part is a hat.
			this.mDesignButton.Enabled = CASHair.PartIsHat(wornPart);
			this.LoadParts();
			this.PopulateTypesGrid(cat == CASHair.HairType.Hat);
			if (this.mHairType == CASHair.HairType.Hair)
			{
				this.ReselectCurrentHairPresetItem();
			}
		}

		public CASHair(uint winHandle)
			: base(winHandle)
		{
			// Takes the first FadeEffect found and remembers its duration; if there is none,
			// mFadeEffect ends up null and the fade logic in SetState and Activate is skipped.
			foreach (object effect in this.EffectList)
			{
				this.mFadeEffect = (effect as FadeEffect);
				if (this.mFadeEffect != null)
				{
					this.mFadeTime = this.mFadeEffect.Duration;
					break;
				}
			}
			this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);
		}

		/// <summary>
		/// Undoes the subscriptions made in Init. Undo and redo handlers are removed in SetState
		/// instead.
		/// </summary>
		public override void Dispose()
		{
			ICASModel model = Responder.Instance.CASModel;
			model.OnHairPresetApplied -= new HairPresetAppliedDelegate(this.OnHairPresetApplied);
			model.OnSetHairColor -= new SetHairColorDelegate(this.OnSetHairColor);
			model.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(this.OnSimAddedToHousehold);
			model.OnSimLoaded -= new SimLoadedDelegate(this.OnSimLoaded);
			model.OnSimRandomized -= new SimRandomizedDelegate(this.OnSimRandomized);
			model.OnSimOutfitCategoryChanged -= new SimOutfitCategoryChanged(this.UpdateCategoryIcon);
			this.mContentTypeFilter.FiltersChanged -= new VoidEventHandler(this.RefreshHairGrid);
			Responder.Instance.CASModel.OnCASContentAdded -= new NewCASContentInstalled(this.OnNewCASPartAdded);
			Responder.Instance.StoreUI.OnFeaturedItemRemoveError -= new OnFeaturedItemRemoveErrorDelegate(this.OnFeaturedItemRemoveErrorHandler);
			CASController singleton = CASController.Singleton;
			singleton.OnEditWerewolfTransformed -= new CASController.EditWerewolfTransformed(this.OnEditWerewolfTransformed);
			singleton.OnEditWerewolfTransformedDone -= new CASController.EditWerewolfTransformedDone(this.OnEditWerewolfTransformedDone);
			base.Dispose();
		}

		/// <summary>
		/// Looks up child controls by id, wires their handlers, chooses the initial tab from
		/// whether the worn part is a hat, sets up the lock-category button, subscribes to model
		/// events and fills the colour preset grid. The type grid is not filled here; SetState does
		/// that through SetHairTypeCategory.
		/// </summary>
		public override void Init()
		{
			ICASModel model = Responder.Instance.CASModel;
			CompositorUtil.InitHairCompositors();
			this.mSortButton = (this.GetChildByID(98285839u, true) as Button);
			this.mSaveButton = (this.GetChildByID(98285836u, true) as Button);
			this.mTrashButton = (this.GetChildByID(98285827u, true) as Button);
			this.mShareButton = (this.GetChildByID(98285838u, true) as Button);
			this.mDesignButton = (this.GetChildByID(98285837u, true) as Button);
			this.mAdvancedHairButton = (this.GetChildByID(98285904u, true) as Button);
			this.mHairColorPanel = (this.GetChildByID(98291488u, true) as Window);
			this.mHairTypesGrid = (this.GetChildByID(98291489u, true) as ItemGrid);
			// Grid Tags hold a bool saying whether the content filter applies; they must be bools
			// before the casts in PopulateHairPresetsInternal and PopulateTypesGrid.
			this.mHairTypesGrid.Tag = false;
			this.mHairStylesGrid = (this.GetChildByID(98291490u, true) as ItemGrid);
			this.mHairStylesGrid.Tag = false;
			this.mHairTypesGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnTypesGridItemClicked);
			this.mHairTypesGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
			this.mHairStylesGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnHairColorPresetsGridClicked);
			this.mSortButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSortButtonClick);
			this.mShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnShareColorInfoButtonClick);
			this.mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSaveButtonClick);
			this.mTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTrashColorInfoButtonClick);
			this.mAdvancedHairButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAdvancedHairColoredClick);
			this.mDesignButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDesignButtonClick);
			bool isHat = CASHair.PartIsHat(this.GetWornPart());
			this.mHatsCustomWindow = (this.GetChildByID(98291504u, true) as Window);
			this.mHatsCustomWindow.Visible = isHat;
			this.mHatsDeleteButton = (this.GetChildByID(98291506u, true) as Button);
			// The hat delete button removes hat design presets through OnTrashButtonClick;
			// mTrashButton deletes colour presets instead.
			this.mHatsDeleteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTrashButtonClick);
			this.mHatsShareButton = (this.GetChildByID(98291505u, true) as Button);
			this.mHatsShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSharePresetButtonClick);
			this.mContentTypeFilter = CASPuck.GetContentTypeFilter();
			if (this.mContentTypeFilter != null)
			{
				// The filter keeps a reference to the sort button that toggles its visibility in
				// OnSortButtonClick.
				this.mContentTypeFilter.Tag = this.mSortButton;
				WindowBase filterPositionHolder = this.GetChildByID(98285840u, true);
				CASPuck.SetContentFilterPosition(filterPositionHolder);
				this.mContentTypeFilter.FiltersChanged += new VoidEventHandler(this.RefreshHairGrid);
			}
			Button button = this.GetChildByID(98285829u, true) as Button;
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnHairButtonClick);
			button.Selected = !isHat;
			button = (this.GetChildByID(98285830u, true) as Button);
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnHatsButtonClick);
			button.Selected = isHat;
			button = (this.GetChildByID(65541u, true) as Button);
			// The lock button mirrors PropagateHairStyles. While a transformed werewolf is being
			// edited, it is also disabled, with its own tooltip.
			button.Selected = model.PropagateHairStyles;
			if (button.Selected)
			{
				if (model.CurrentlyEditingTransformedWerewolf())
				{
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/CAS/CasBasicsEP07:OneHairInTransformedForm", new object[0]);
					button.Enabled = false;
				}
				else
				{
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:ApplyToAll", new object[0]);
				}
			}
			else
			{
				button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:PerCategory", new object[0]);
			}
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLockCategoryButtonClick);
			// Combined age, gender and species flags of the sim being edited.
			this.mAgeGenderSpecies = (model.Gender | model.Age | model.Species);
			this.mPartsList = new List();
			model.OnHairPresetApplied += new HairPresetAppliedDelegate(this.OnHairPresetApplied);
			model.OnSetHairColor += new SetHairColorDelegate(this.OnSetHairColor);
			model.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(this.OnSimAddedToHousehold);
			model.OnSimLoaded += new SimLoadedDelegate(this.OnSimLoaded);
			model.OnSimRandomized += new SimRandomizedDelegate(this.OnSimRandomized);
			model.OnSimOutfitCategoryChanged += new SimOutfitCategoryChanged(this.UpdateCategoryIcon);
			CASController singleton = CASController.Singleton;
			singleton.OnEditWerewolfTransformed += new CASController.EditWerewolfTransformed(this.OnEditWerewolfTransformed);
			singleton.OnEditWerewolfTransformedDone += new CASController.EditWerewolfTransformedDone(this.OnEditWerewolfTransformedDone);
			Responder.Instance.CASModel.OnCASContentAdded += new NewCASContentInstalled(this.OnNewCASPartAdded);
			Responder.Instance.StoreUI.OnFeaturedItemRemoveError += new OnFeaturedItemRemoveErrorDelegate(this.OnFeaturedItemRemoveErrorHandler);
			// The colour grid is filled before the filter's button state is refreshed and before
			// the tabs are laid out.
			this.PopulateHairPresetsInternal();
			this.mContentTypeFilter.UpdateFilterButtonState();
			this.HideUnusedIcons();
			this.UpdateCategoryIcon(model.OutfitCategory);
			CASPhysical.gSingleton.SetLongPanel(true);

			// Shown only in full CAS mode and only once, because sHairInfoTipShown is static.
			if (Responder.Instance.CASModel.CASMode == CASMode.Full && !sHairInfoTipShown)
			{
				string message = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:OnceInfo", new object[0]);
				StyledNotification.Format styledFormat = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kSystemMessage);
				StyledNotification.Show(styledFormat);
				sHairInfoTipShown = true;
			}
		}

		/// <summary>
		/// Reloads parts and rebuilds both grids; also used when the store reports a featured-item
		/// removal error.
		/// </summary>
		private void OnNewCASPartAdded()
		{
			this.LoadParts();
			this.RefreshHairGrid();
		}

		private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mContentTypeFilter.Visible = eventArgs.ButtonSelected;
		}

		/// <summary>
		/// Rebuilds both grids from the current mPartsList without reloading parts; runs when the
		/// content filter changes.
		/// </summary>
		private void RefreshHairGrid()
		{
			this.PopulateHairPresetsInternal();
			this.PopulateTypesGrid(false);
		}

		/// <summary>
		/// Hands the worn part to the compositor controller for design editing.
		/// </summary>
		private void OnDesignButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CASPart wornPart = this.GetWornPart();
			CASCompositorController.Instance.SetTargetObject(wornPart);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Deletes the selected colour preset only when ObjectDesigner reports it as a user preset;
		/// built-in presets are left alone. The grid is rebuilt afterwards.
		/// </summary>
		private void OnTrashColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (this.mHairStylesGrid.SelectedItem != -1)
			{
				ResourceKey key = (ResourceKey)this.mHairStylesGrid.SelectedTag;
				bool isCustom = this.IsCustomHairColor(key);
				if (isCustom)
				{
					Audio.StartSound("ui_style_delete");
					Sims3.Metadata.ColorInfo.DeletePreset(key);
					this.PopulateHairPresetsInternal();
					this.mContentTypeFilter.UpdateFilterButtonState();
				}
			}
		}

		/// <summary>
		/// Deletes the selected hat design preset. SetCASPart comes first because ObjectDesigner
		/// works on the part set there. When mUndoOnDelete is set, it requests an undo and returns,
		/// so the grid is not rebuilt here.
		/// </summary>
		private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (this.mHairTypesGrid.SelectedItem != -1)
			{
				CASPartPreset partPreset = this.mHairTypesGrid.SelectedTag as CASPartPreset;
				if (partPreset != null && partPreset.Valid)
				{
					ObjectDesigner.SetCASPart(partPreset.mPart.Key);
					ObjectDesigner.RemoveDesignPresetById(partPreset.mPresetId);
					Audio.StartSound("ui_style_delete");
					this.LoadParts();
					if (this.mUndoOnDelete)
					{
						Responder.Instance.CASModel.RequestUndo();
						this.mUndoOnDelete = false;
						return;
					}
					this.PopulateTypesGrid(false);
				}
			}
		}

		private void OnShareColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The share dialog waits for the player's answer, so it runs as a one-shot simulator
			// task instead of inside the click handler.
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShareColorInfoDialogTask)));
			this.mUndoOnDelete = false;
		}

		private void OnSharePresetButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.SharePresetDialogTask)));
			this.mUndoOnDelete = false;
		}

		/// <summary>
		/// Saves the worn part's current design as a new preset. Its four hair colours are first
		/// replaced by a fixed palette, one for elders and one for other ages. The new preset's id
		/// goes into mSavedPresetId, and the parts and grid are reloaded so the new entry appears.
		/// </summary>
		private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CASPart wornPart = this.GetWornPart();
			if (wornPart.Key != this.mInvalidCASPart.Key)
			{
				Audio.StartSound("ui_style_save");
				ObjectDesigner.SetCASPart(wornPart.Key);
				string designPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);
				Color[] source;
				if (Responder.Instance.CASModel.Age == CASAgeGenderFlags.Elder)
				{
					source = new Color[]
					{
			new Color(4291875024u),
			new Color(4292927712u),
			new Color(4290493371u),
			new Color(4289967027u)
					};
				}
				else
				{
					source = new Color[]
					{
			new Color(4284561431u),
			new Color(4286073387u),
			new Color(4281345564u),
			new Color(4283052063u)
					};
				}
				// ReplaceHairColors swaps the palette into the preset string; the palette order
				// follows the array order above.
				string design_contents = CASUtils.ReplaceHairColors(designPreset, source);
				uint presetIndex = ObjectDesigner.AddDesignPreset(design_contents);
				this.mSavedPresetId = ObjectDesigner.GetDesignPresetIdFromIndex(presetIndex);
				this.LoadParts();
				this.PopulateTypesGrid(false);
			}
			eventArgs.Handled = true;
		}

		/// <summary>
		/// A click on an empty cell clears the selection. Featured store cells carry an
		/// IFeaturedStoreItem tag, so they fail the cast and only play the sound. A preset on a
		/// different part adds that part; on the worn part, the preset is committed to it.
		/// </summary>
		private void OnTypesGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (itemClicked.mWin == null)
			{
				sender.SelectedItem = -1;
				return;
			}
			CASPartPreset partPreset = itemClicked.mTag as CASPartPreset;
			if (partPreset != null)
			{
				this.mSavedPresetId = partPreset.mPresetId;
				if (partPreset.mPresetString != null)
				{
					if (partPreset.mPart.Key != this.GetWornPart().Key)
					{
						Responder.Instance.CASModel.RequestAddCASPart(partPreset.mPart, partPreset.mPresetString);
					}
					else
					{
						Responder.Instance.CASModel.RequestCommitPresetToPart(partPreset.mPart, partPreset.mPresetString);
					}
				}
				// Clears the colour selection, drops the temporary "unknown" cell that
				// PopulateTypesGrid may have added, and disables Save because the worn design now
				// matches a listed preset.
				this.mHairStylesGrid.SelectedItem = -1;
				this.mDesignButton.Enabled = CASHair.PartIsHat(partPreset.mPart);
				this.mHairTypesGrid.RemoveTempItem();
				this.mSaveButton.Enabled = false;
				ObjectDesigner.SetCASPart(partPreset.mPart.Key);
				// Only custom hat presets can be deleted or shared, and only they arm
				// undo-on-delete.
				if (UIUtils.ExtractCustomContentType(UIUtils.GetCustomContentType(partPreset.mPart.Key, partPreset.mPresetId)) == ResourceKeyContentCategory.CustomHat)
				{
					this.mHatsDeleteButton.Enabled = true;
					this.mHatsShareButton.Enabled = true;
					this.mUndoOnDelete = true;
				}
				else
				{
					this.mUndoOnDelete = false;
					this.mHatsDeleteButton.Enabled = false;
					this.mHatsShareButton.Enabled = false;
				}
			}
			Audio.StartSound("ui_tertiary_button");
		}

		/// <summary>
		/// Commits a preset string stored as a cell's tag to the worn part; cells with a null
		/// window clear the selection instead.
		/// </summary>
		private void OnStylesGridItemClicked(ItemGrid sender, ItemGridCellItem itemClicked)
		{
			if (itemClicked.mWin == null)
			{
				sender.SelectedItem = -1;
				return;
			}
			string preset = itemClicked.mTag as string;
			CASPart wornPart = this.GetWornPart();
			Responder.Instance.CASModel.RequestCommitPresetToPart(wornPart, preset);
			Audio.StartSound("ui_tertiary_button");
		}

		/// <summary>
		/// Colour grid cells are tagged with a preset ResourceKey; invalid keys are skipped, but
		/// the click sound always plays.
		/// </summary>
		private void OnHairColorPresetsGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (itemClicked.mWin != null)
			{
				ResourceKey hairColorPreset = (ResourceKey)itemClicked.mTag;
				if (hairColorPreset != ResourceKey.kInvalidResourceKey)
				{
					Responder.Instance.CASModel.RequestSetHairColorPreset(BodyTypes.Hair, hairColorPreset);
				}
			}
			Audio.StartSound("ui_tertiary_button");
		}

		private void OnHairButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			this.SetHairTypeCategory(CASHair.HairType.Hair);
		}

		private void OnHatsButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			this.SetHairTypeCategory(CASHair.HairType.Hat);
			this.mUndoOnDelete = false;
		}

		/// <summary>
		/// A transformed werewolf forces the lock button on and disables it; leaving that form
		/// restores the button from PropagateHairStyles and re-enables it.
		/// </summary>
		private void OnEditWerewolfTransformed(bool nowTransformed)
		{
			Button button = this.GetChildByID(65541u, true) as Button;
			if (button == null)
			{
				return;
			}
			if (nowTransformed)
			{
				button.Selected = true;
				button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/CAS/CasBasicsEP07:OneHairInTransformedForm", new object[0]);
				button.Enabled = false;
			}
			else
			{
				button.Selected = Responder.Instance.CASModel.PropagateHairStyles;
				if (button.Selected)
				{
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:ApplyToAll", new object[0]);
				}
				else
				{
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:PerCategory", new object[0]);
				}
				button.Enabled = true;
			}
		}

		private void OnEditWerewolfTransformedDone()
		{
		}

		/// <summary>
		/// Ignored while a transformed werewolf is edited. Selected already holds the toggled
		/// state, which becomes PropagateHairStyles.
		/// </summary>
		private void OnLockCategoryButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			if (!Responder.Instance.CASModel.CurrentlyEditingTransformedWerewolf())
			{
				bool propagateHairStyles = (sender as Button).Selected;
				Responder.Instance.CASModel.PropagateHairStyles = propagateHairStyles;
				if (propagateHairStyles)
				{
					sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:ApplyToAll", new object[0]);
				}
				else
				{
					sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:PerCategory", new object[0]);
				}
			}
		}

		/// <summary>
		/// Undo and redo can change the worn part, so parts are reloaded and the type grid rebuilt.
		/// </summary>
		private void OnUndo()
		{
			this.LoadParts();
			this.PopulateTypesGrid(false);
		}

		private void OnRedo()
		{
			this.LoadParts();
			this.PopulateTypesGrid(false);
		}

		/// <summary>
		/// Reacts only to hair colour changes: it reselects the matching preset and, when
		/// mUpdateThumbnail is set, refreshes the sim thumbnail.
		/// </summary>
		public void OnSetHairColor(BodyTypes bodyType)
		{
			if (bodyType == BodyTypes.Hair)
			{
				this.ReselectCurrentHairPresetItem();
				if (this.mUpdateThumbnail)
				{
					CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
				}
			}
		}

		public void OnHairPresetApplied(Sims3.SimIFace.CAS.BodyTypes bodyType, Sims3.Metadata.ColorInfo hairColors)
		{
		}

		private void OnSimAddedToHousehold(int simIndex)
		{
			this.ReselectCurrentHairPresetItem();
		}

		private void OnSimLoaded(ResourceKey key)
		{
			this.ReselectCurrentHairPresetItem();
		}

		private void OnSimRandomized()
		{
			this.ReselectCurrentHairPresetItem();
		}

		/// <summary>
		/// Forwards mouse events on the colour picker's mouse trap to the controller's camera
		/// handlers. It also stretches the trap to the full screen, offset by the negated dialog
		/// position so it covers the screen from the dialog's own origin.
		/// </summary>
		private void OnColorPickerInitialized(ColorPickerDialog colorPickerDialog)
		{
			Window mouseTrap = colorPickerDialog.MouseTrap;
			if (mouseTrap != null)
			{
				CASController singleton = CASController.Singleton;
				mouseTrap.MouseDown += new UIEventHandler<UIMouseEventArgs>(singleton.OnCameraMouseDown);
				mouseTrap.MouseUp += new UIEventHandler<UIMouseEventArgs>(singleton.OnCameraMouseUp);
				mouseTrap.MouseMove += new UIEventHandler<UIMouseEventArgs>(singleton.OnCameraMouseMove);
				mouseTrap.MouseWheel += new UIEventHandler<UIMouseEventArgs>(singleton.OnCameraMouseWheel);
				Rect screenArea = UIManager.ScreenArea;
				mouseTrap.Area = new Rect(-colorPickerDialog.ModalDialogWindow.Position, new Vector2((float)screenArea.Width, (float)screenArea.Height));
			}
		}

		private void OnAdvancedHairColoredClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowAdvancedHair)));
		}

		/// <summary>
		/// Runs later as a task, so it checks again that the puck exists, is not busy and that the
		/// state is still Hair. It reads the four hair colours with alpha forced to 255. Done is
		/// disabled while the dialog is up and re-enabled after Show returns.
		/// </summary>
		private void ShowAdvancedHair()
		{
			if (CASPuck.Instance == null || CASPuck.Instance.UiBusy || CASController.Singleton.CurrentState.mPhysicalState != CASPhysicalState.Hair)
			{
				return;
			}
			List<Color> colors = new List<Color>(5);
			Color color = new Color(0u);
			for (uint index = 0u; index < 4u; index += 1u)
			{
				color = Responder.Instance.CASModel.GetHairColor(BodyTypes.Hair, (int)index);
				color.Alpha = 255;
				colors.Add(color);
			}
			CASPhysical.gSingleton.DoneButton.Enabled = false;
			CASHairAdvancedDialog.Show(BodyTypes.Hair, colors, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:HairColor", new object[0]));
			CASPhysical.gSingleton.DoneButton.Enabled = true;
		}

		/// <summary>
		/// After a fade-out leaves the window hidden, Unload is queued as a one-shot task so it
		/// runs after this callback returns. After a fade-in, the normal fade duration is restored.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!base.Visible)
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(Unload)));
				return;
			}
			this.mFadeEffect.Duration = this.mFadeTime;
		}

		/// <summary>
		/// The buy button's Tag is its cell window, which BuyTask reads. The button is disabled
		/// until the purchase attempt resolves.
		/// </summary>
		private void OnBuyButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.BuyTask), sender.Tag));
			sender.Enabled = false;
		}

		/// <summary>
		/// Children 769 and 49 are the buy button and an indicator inside the cell. On a successful
		/// purchase request, the indicator is shown and the button stays disabled. Any other
		/// outcome re-enables the buy button.
		/// </summary>
		private void BuyTask(object possibleStoreItemWindow)
		{
			Window window = possibleStoreItemWindow as Window;
			if (window != null)
			{
				IFeaturedStoreItem featuredItem = window.Tag as IFeaturedStoreItem;
				if (featuredItem != null)
				{
					Button button = window.GetChildByID(769u, true) as Button;
					WindowBase indicator = window.GetChildByID(49u, true);
					if (Responder.Instance.StoreUI.PurchaseFeaturedStoreItem(featuredItem, button, indicator, null))
					{
						if (indicator != null)
						{
							indicator.Visible = true;
						}
						button.Enabled = false;
						return;
					}
				}
			}
			window.GetChildByID(769u, true).Enabled = true;
		}

		/// <summary>
		/// Featured items are added to the type grid before any part, so the scan stops at the
		/// first cell without a featured-item tag. A match reloads parts and both grids.
		/// </summary>
		private void OnFeaturedItemRemoveErrorHandler(ulong instanceID)
		{
			foreach (ItemGridCellItem cell in this.mHairTypesGrid.Items)
			{
				IFeaturedStoreItem featuredStoreItem = cell.mTag as IFeaturedStoreItem;
				if (featuredStoreItem == null)
				{
					break;
				}
				if (featuredStoreItem.InstanceID == instanceID)
				{
					this.OnNewCASPartAdded();
					break;
				}
			}
		}

		/// <summary>
		/// While focused and enabled, the buy button drops its price caption and shows its first
		/// child instead.
		/// </summary>
		private void OnBuyButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender && sender.Enabled)
			{
				sender.Caption = string.Empty;
				WindowBase firstChild = sender.GetChildByIndex(0u);
				firstChild.Visible = true;
			}
		}

		/// <summary>
		/// On losing focus, the price caption returns from the featured item stored on the cell
		/// window, and the first child is hidden again.
		/// </summary>
		private void OnBuyButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender)
			{
				Window window = sender.Tag as Window;
				if (window != null)
				{
					IFeaturedStoreItem featuredStoreItem = window.Tag as IFeaturedStoreItem;
					if (featuredStoreItem != null)
					{
						sender.Caption = featuredStoreItem.PriceString;
						WindowBase firstChild = sender.GetChildByIndex(0u);
						firstChild.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Hides the previous icon, then defaults to the everyday icon and overrides it by
		/// category; categories not listed keep the everyday icon, and Supernatural shows none.
		/// </summary>
		private void UpdateCategoryIcon(OutfitCategories outfitCategory)
		{
			if (this.mCategoryIcon != null)
			{
				this.mCategoryIcon.Visible = false;
			}
			this.mCategoryIcon = this.GetChildByID(65536u, true);
			switch (outfitCategory)
			{
				case OutfitCategories.Formal:
					this.mCategoryIcon = this.GetChildByID(65537u, true);
					break;
				case OutfitCategories.Sleepwear:
					this.mCategoryIcon = this.GetChildByID(65538u, true);
					break;
				case OutfitCategories.Athletic:
					this.mCategoryIcon = this.GetChildByID(65539u, true);
					break;
				case OutfitCategories.Swimwear:
					this.mCategoryIcon = this.GetChildByID(65540u, true);
					break;
				case OutfitCategories.Outerwear:
					this.mCategoryIcon = this.GetChildByID(65542u, true);
					break;
				case OutfitCategories.Supernatural:
					this.mCategoryIcon = null;
					break;
			}
			if (this.mCategoryIcon != null)
			{
				this.mCategoryIcon.Visible = true;
			}
		}

		public void PopulateHairPresets()
		{
			this.PopulateHairPresetsInternal();
			this.mContentTypeFilter.UpdateFilterButtonState();
		}

		/// <summary>
		/// Builds four swatch colours from a ColorInfo and renders a hair swatch thumbnail. Slot i
		/// takes Colors[i], replaced by Colors[i + 4] when that entry exists with nonzero alpha;
		/// e.g. with eight colours and Colors[4].Alpha &gt; 0, slot 0 uses Colors[4]. Missing slots
		/// keep the fixed default colour. The key joins the four ARGB values as 8-digit hex, 32
		/// characters in all.
		/// </summary>
		public static void GetHairColorInfoThumbnail(Sims3.Metadata.ColorInfo hairColorInfo)
		{
			if (hairColorInfo == null)
			{
				return;
			}
			string colorKey = string.Empty;
			int colorCount = hairColorInfo.Colors.Length;
			Color[] colors = new Color[4];
			for (int i = 0; i < 4; i++)
			{
				Color color = new Color(4278190080u);
				if (colorCount > i)
				{
					color = hairColorInfo.Colors[i];
					int overrideIndex = i + 4;
					if (colorCount > overrideIndex && hairColorInfo.Colors[overrideIndex].Alpha > 0)
					{
						color = hairColorInfo.Colors[overrideIndex];
					}
				}
				colors[i] = color;
				colorKey += color.ARGB.ToString("X8");
			}
			// Colours are passed in index order 0, 2, 3, 1. The loop then sleeps until
			// ObjectDesigner finishes, so the caller must be on a simulator task.
			ObjectDesigner.GetHairSwatchThumbnail(colorKey, colors[0], colors[2], colors[3], colors[1]);
			while (ObjectDesigner.IsProcessing)
			{
				Simulator.Sleep(0u);
			}
		}

		/// <summary>
		/// Shares the selected colour preset only if it is a user preset; its thumbnail is
		/// generated before ShareColorInfo is called. The two response strings from the share
		/// dialog are passed straight through. Success and failure each close the progress dialog
		/// and report a result.
		/// </summary>
		private void ShareColorInfoDialogTask()
		{
			List<string> response = CASController.ShareDialogResponse("Hair Color");
			if (response != null)
			{
				if (this.mHairStylesGrid.SelectedItem != -1)
				{
					ResourceKey hairColorPreset = (ResourceKey)this.mHairStylesGrid.SelectedTag;
					bool isCustom = this.IsCustomHairColor(hairColorPreset);
					if (isCustom)
					{
						Sims3.Metadata.ColorInfo hairColors = Sims3.Metadata.ColorInfo.FromResourceKey(hairColorPreset);
						ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
						CASHair.GetHairColorInfoThumbnail(hairColors);
						if (Sims3.Metadata.ColorInfo.ShareColorInfo(response[0], response[1], hairColorPreset, ResourceTypes.ColorData))
						{
							ProgressDialog.Close();
							CASController.Singleton.ErrorMsg(CASErrorCode.ExportSuccess);
							return;
						}
						ProgressDialog.Close();
						CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
						return;
					}
					return;
				}
			}
		}

		/// <summary>
		/// Reads the worn part through gSingleton and shares its current design preset under
		/// mSavedPresetId. Only the failure path closes the progress dialog and reports an error
		/// here.
		/// </summary>
		private void SharePresetDialogTask()
		{
			CASPart wornPart = CASHair.gSingleton.GetWornPart();
			ObjectDesigner.SetCASPart(wornPart.Key);
			string designPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);
			List<string> response = CASController.ShareDialogResponse("Hat Design");
			if (response != null)
			{
				ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
				if (!ObjectDesigner.ShareDesignPreset(response[0], designPreset, response[1], this.mSavedPresetId))
				{
					ProgressDialog.Close();
					CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
				}
			}
		}

		/// <summary>
		/// A ColorInfo of the four current hair colours with alpha forced to 255 and usage set to
		/// BOTH.
		/// </summary>
		private Sims3.Metadata.ColorInfo CurrColorInfo
		{
			get
			{
				Sims3.Metadata.ColorInfo colorInfo = new Sims3.Metadata.ColorInfo();
				colorInfo.Usage = Sims3.Metadata.ColorInfo.PreferredUse.BOTH;
				colorInfo.Colors = new Color[]
				{
		default(Color),
		default(Color),
		default(Color),
		default(Color)
				};
				Color color = new Color(0u);
				for (uint index = 0u; index < 4u; index += 1u)
				{
					color = Responder.Instance.CASModel.GetHairColor(BodyTypes.Hair, (int)index);
					color.Alpha = 255;
					colorInfo.Colors[(int)index].ARGB = color.ARGB;
				}
				return colorInfo;
			}
		}

		private CASPart GetCurrentPart()
		{
			// The first worn hair part, or the invalid sentinel when none is worn.
			global::System.Collections.Generic.List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Hair);
			if (wornParts.Count > 0)
			{
				return wornParts[0];
			}
			return this.mInvalidCASPart;
		}

		private CASPart GetWornPart()
		{
			// Same lookup as GetCurrentPart; most of the class uses this one.
			global::System.Collections.Generic.List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Hair);
			if (wornParts.Count > 0)
			{
				return wornParts[0];
			}
			return this.mInvalidCASPart;
		}

		/// <summary>
		/// Invalid keys give an empty name instead of a lookup.
		/// </summary>
		private string GetPartName(CASPart part)
		{
			if (part.Key == ResourceKey.kInvalidResourceKey)
			{
				return "";
			}
			return CASUtils.PartDataGetName(part.Key);
		}

		public static bool PartIsHat(CASPart part)
		{
			// A part counts as a hat when flag 4194304u is set in CategoryFlags; PopulateTypesGrid
			// applies the same test to featured store items.
			return 0u != (part.CategoryFlags & 4194304u);
		}

		private bool PartMatchesHairType(CASPart part)
		{
			return CASHair.PartIsHat(part) == (this.mHairType == CASHair.HairType.Hat);
		}

		/// <summary>
		/// Rebuilds mPartsList from the model's visible hair parts, keeping those whose hat-ness
		/// matches mHairType.
		/// </summary>
		private void LoadParts()
		{
			this.mPartsList.Clear();
			List visibleParts = Responder.Instance.CASModel.GetVisibleCASParts(BodyTypes.Hair);
			foreach (object current in visibleParts)
			{
				CASPart part = (CASPart)current;
				if (this.PartMatchesHairType(part))
				{
					this.mPartsList.Add(part);
				}
			}
		}

		/// <summary>
		/// Rebuilds the colour preset grid, reselects the current preset and resizes the panels.
		/// With, say, 3 visible rows and 4 columns, a 13th preset exceeds the 12 visible cells and
		/// selects the scrollbar heights 182 and 642.
		/// </summary>
		private void PopulateHairPresetsInternal()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HairColorPresetGridItem", 0u);
			this.mHairStylesGrid.Clear();
			global::System.Collections.Generic.List<object> hairColorPresets = Responder.Instance.CASModel.GetHairColorPresets();

      foreach (object current in hairColorPresets)
      {
        ResourceKey resourceKey = (ResourceKey)current;
        ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(resourceKey);
        this.AddHairColorGridItem(this.mHairStylesGrid, layoutKey, resourceKey, customContentType);
      }

			// Colour presets are never filtered, so this grid's flag is reset to false before it
			// is ORed into the sort button's Tag.
			this.mHairStylesGrid.Tag = false;
			this.ReselectCurrentHairPresetItem();
			this.mSortButton.Tag = ((bool)this.mHairTypesGrid.Tag || (bool)this.mHairStylesGrid.Tag);
			bool hasScrollbars = this.mHairStylesGrid.Count > (long)((ulong)(this.mHairStylesGrid.VisibleRows * this.mHairStylesGrid.VisibleColumns));
			CASPhysical.gSingleton.SetLongPanelHeight(hasScrollbars);
			Rect area = this.mHairColorPanel.Area;
			area.Height = (hasScrollbars ? CASHair.kPresetsPanelHeightWithScrollbars : CASHair.kPresetsPanelHeightWithNoScrollbars);
			this.mHairColorPanel.Area = area;
			area = this.mHatsCustomWindow.Area;
			area.Height = (hasScrollbars ? CASHair.kHatsPanelHeightWithScrollbars : CASHair.kHatsPanelHeightWithNoScrollbars);
			this.mHatsCustomWindow.Area = area;
			CASPhysical.gSingleton.SetShortPanelHeight(this.mHatsCustomWindow.Area.Height);
		}

		private bool IsCustomHairColor(ResourceKey hairColorPreset)
		{
			bool isCustom = ObjectDesigner.IsUserColorInfoPreset(hairColorPreset);
			return isCustom;
		}

		/// <summary>
		/// Fills swatches 48 to 51 from the preset's colours and hides any swatch past the end of
		/// its colour array. The cell's tag is the preset key, which the click, trash and share
		/// handlers read back.
		/// </summary>
		private void AddHairColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, ResourceKeyContentCategory contentType)
		{
			WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
			if (window != null)
			{
				WindowBase thumbnail = window.GetChildByID(32u, true);
				global::Sims3.Metadata.ColorInfo colorInfo = global::Sims3.Metadata.ColorInfo.FromResourceKey(preset);

        int i;
        WindowBase swatch;
        for (i = 0; i < 4; i++)
        {
          swatch = thumbnail.GetChildByID((uint)(48 + i), false);
          if (i < colorInfo.Colors.Length)
          {
            swatch.Visible = true;
            swatch.ShadeColor = colorInfo.Colors[i];
          }
          else
          {
            swatch.Visible = false;
          }
        }
        CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
        customContentIcon.ContentType = contentType;
        grid.AddItem(new ItemGridCellItem(window, preset));
      }
    }

		/// <summary>
		/// Rebuilds the type grid: featured store items first, then each part in mPartsList. Hair
		/// adds one default entry per part. Hat adds each hat preset, plus the default entry only
		/// when the default preset id is all ones. The entry matching the worn part is selected;
		/// with no match while a hat is worn, a temporary "unknown" cell is added and Save is
		/// enabled.
		/// </summary>
		private void PopulateTypesGrid(bool isHat)
		{
			ICASModel model = Responder.Instance.CASModel;
      // All-zero colours substituted into both preset strings so hat presets compare without their
      // hair colours.
      Color[] neutralColors = new Color[]
        {
          new Color(0u),
          new Color(0u),
          new Color(0u),
          new Color(0u)
        };
			this.mHairTypesGrid.Clear();
			CASPart wornPart = this.GetWornPart();
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("GenericCasItem", 0u);
			bool precache = false;
			// On the Hat tab, share and delete start disabled; only a matched user preset below
			// enables them again.
			if (this.mHairType == CASHair.HairType.Hat)
			{
				this.mHatsShareButton.Enabled = false;
				this.mHatsDeleteButton.Enabled = false;
				this.mDesignButton.Enabled = CASHair.PartIsHat(wornPart);
			}
			global::System.Collections.Generic.List<object> featuredStoreItems = Responder.Instance.StoreUI.GetCASFeaturedStoreItems(BodyTypes.Hair, model.OutfitCategory, model.Age | model.Species | model.Gender, isHat);
			bool filterable;
			// filterable is set here and then updated by each AddHairTypeGridItem call; it ends up
			// in the grid's Tag.
			this.mContentTypeFilter.FilterObjects(featuredStoreItems, out filterable);
			foreach (object current in featuredStoreItems)
			{
				IFeaturedStoreItem featuredStoreItem = current as IFeaturedStoreItem;
				// Keeps only featured items whose hat flag agrees with the current tab.
				if (this.mHairType == CASHair.HairType.Hat == !(0u == (featuredStoreItem.CategoryFlags & 4194304u)))
				{
					WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
					if (window != null)
					{
						window.Tag = featuredStoreItem;
						window.GetChildByID(35u, true);
						Window child = window.GetChildByID(32u, true) as Window;
						if (child != null)
						{
							ImageDrawable imageDrawable = child.Drawable as ImageDrawable;
							if (imageDrawable != null)
							{
								imageDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(featuredStoreItem.ThumbKey);
								child.Invalidate();
							}
						}
						// Child 768 is the featured border, which builds store tooltips; child 771
						// is the sale marker.
						child = (window.GetChildByID(768u, true) as Window);
						child.Tag = featuredStoreItem;
						child.CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.StoreItemCreateTooltip);
						child.Visible = true;
						child = (window.GetChildByID(771u, true) as Window);
						child.Visible = featuredStoreItem.IsSale;
						Button button = window.GetChildByID(769u, true) as Button;
						button.Caption = featuredStoreItem.PriceString;
						button.Tag = window;
						button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnBuyButtonClick);
						button.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnBuyButtonFocusAcquired);
						button.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnBuyButtonFocusLost);
						this.mHairTypesGrid.AddItem(new ItemGridCellItem(window, featuredStoreItem));
					}
				}
			}

      foreach (object item in this.mPartsList)
      {
        CASPart part = (CASPart)item;
        bool inWardrobe = model.ActiveWardrobeContains(part);
        uint presetCount = CASUtils.PartDataNumPresets(part.Key);
        ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(part.Key);
        // Parts whose custom content type is disabled are skipped entirely, presets included.
        if (!UIUtils.IsContentTypeDisabled(customContentType))
        {
          // The default preset string comes from ObjectDesigner for this part; if empty, an XML
          // resource with the part's instance and group ids is loaded instead.
          ObjectDesigner.SetCASPart(part.Key);
          uint defaultPresetId = ObjectDesigner.DefaultPresetId;
          uint designPresetIndexFromId = ObjectDesigner.GetDesignPresetIndexFromId(defaultPresetId);
          string presetString = ObjectDesigner.GetDesignPreset(designPresetIndexFromId);
          if (string.IsNullOrEmpty(presetString))
          {
            ResourceKey resourceKey = new ResourceKey(part.Key.InstanceId, 53690476u, part.Key.GroupId);
            presetString = Simulator.LoadXMLString(resourceKey);
          }
          CASPartPreset partPreset = new CASPartPreset(part, presetString);
          string wornPreset = "";
          string wornPresetNeutral = "";
          // Only the worn part's design preset is read, once in full and once with neutral colours
          // for the hat comparisons below.
          if (wornPart.Key == partPreset.mPart.Key)
          {
            wornPreset = model.GetDesignPreset(wornPart);
            wornPresetNeutral = CASUtils.ReplaceHairColors(wornPreset, neutralColors);
          }
          if (partPreset.Valid)
          {
            if (this.mHairType == CASHair.HairType.Hair || ObjectDesigner.DefaultPresetId == 4294967295u)
            {
              bool added = this.AddHairTypeGridItem(this.mHairTypesGrid, layoutKey, partPreset, inWardrobe, ref filterable);
              // On the Hair tab, wearing the part is enough to select it; on the Hat tab, its
              // preset must also match the worn preset. Count - 1 is the cell just appended, and
              // only if the filter let it through.
              if (partPreset.mPart.Key == wornPart.Key && (this.mHairType == CASHair.HairType.Hair || CASUtils.DesignPresetCompare(wornPreset, presetString)))
              {
                if (added)
                {
                  this.mHairTypesGrid.SelectedItem = this.mHairTypesGrid.Count - 1;
                }
                precache = true;
              }
            }
          }
          if (this.mHairType == CASHair.HairType.Hat)
          {
            for (int i = 0; i < (int)presetCount; i++)
            {
              uint presetId = CASUtils.PartDataGetPresetId(part.Key, (uint)i);
              customContentType = UIUtils.GetCustomContentType(part.Key, presetId);
              partPreset = new CASPartPreset(part, presetId, CASUtils.PartDataGetPreset(part.Key, (uint)i));
              if (partPreset.Valid)
              {
                bool added = this.AddHairTypeGridItem(this.mHairTypesGrid, layoutKey, partPreset, inWardrobe, ref filterable);
                // Matching ignores hair colours because both sides have them replaced by
                // neutralColors; a match records the preset id for sharing.
                if (wornPart.Key == partPreset.mPart.Key && CASUtils.DesignPresetCompare(wornPresetNeutral, CASUtils.ReplaceHairColors(partPreset.mPresetString, neutralColors)))
                {
                  this.mSavedPresetId = partPreset.mPresetId;
                  precache = true;
                  if (added)
                  {
                    this.mHairTypesGrid.SelectedItem = this.mHairTypesGrid.Count - 1;
                    if (ObjectDesigner.IsUserDesignPreset((uint)i))
                    {
                      this.mHatsShareButton.Enabled = true;
                      this.mHatsDeleteButton.Enabled = true;
                    }
                  }
                }
              }
            }
          }
        }
      }
			// The sort button's Tag is true if either grid can be filtered; a null styles Tag is
			// first treated as false.
			this.mHairTypesGrid.Tag = filterable;
			if (this.mHairStylesGrid.Tag == null)
			{
				this.mHairStylesGrid.Tag = false;
			}
			this.mSortButton.Tag = ((bool)this.mHairTypesGrid.Tag || (bool)this.mHairStylesGrid.Tag);
			// With a match, Save stays off. Otherwise, a hat worn on the Hat tab gets a temporary
			// cell with its thumbnail hidden and the unknown marker shown, and Save is enabled.
			if (precache)
			{
				this.mSaveButton.Enabled = false;
			}
			else if (this.mHairType == CASHair.HairType.Hat && CASHair.PartIsHat(wornPart))
			{
				WindowBase unknownItem = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
				if (unknownItem != null)
				{
					Window child = unknownItem.GetChildByID(32u, true) as Window;
					if (child != null)
					{
						child.Visible = false;
					}
					child = (unknownItem.GetChildByID(36u, true) as Window);
					if (child != null)
					{
						child.Visible = true;
					}
					this.mHairTypesGrid.AddTempItem(new ItemGridCellItem(unknownItem, null));
				}
				this.mSaveButton.Enabled = true;
			}
			this.mUndoOnDelete = false;
			this.mContentTypeFilter.UpdateFilterButtonState();
		}

		/// <summary>
		/// Featured items that the store reports as sets get a set tooltip; others get a
		/// single-item tooltip, and cells without a featured item get none.
		/// </summary>
		private Tooltip StoreItemCreateTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
		{
			IFeaturedStoreItem featuredStoreItem = parent.Tag as IFeaturedStoreItem;
			if (featuredStoreItem != null)
			{
				if (UserToolUtils.GetFeatureItemProductIsASet(featuredStoreItem.InstanceID) != 0u)
				{
					return new FeaturedStoreSetTooltip(featuredStoreItem);
				}
				return new FeaturedStoreItemTooltip(featuredStoreItem);
			}
			return null;
		}

		/// <summary>
		/// Two presets are equal when every root variable except the four colour variables matches
		/// and every other complate except HairUniversal is Equal. Null or empty input, or a preset
		/// without a root entry, gives false.
		/// </summary>
		private bool PresetCompare(string preset1, string preset2)
		{
			if (string.IsNullOrEmpty(preset1) || string.IsNullOrEmpty(preset2))
			{
				return false;
			}
			global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, Sims3.Metadata.Complate>> presetEntry = CompositorUtil.GetPresetEntry(preset1, 0u, false);
			global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, Sims3.Metadata.Complate>> otherPresetEntry = CompositorUtil.GetPresetEntry(preset2, 0u, false);
			Sims3.Metadata.Complate complate = null;
			if (!presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
			{
				return false;
			}
			Sims3.Metadata.Complate otherComplate = null;
			if (!otherPresetEntry.Value.TryGetValue(otherPresetEntry.Key, out otherComplate))
			{
				return false;
			}
			foreach (Sims3.Metadata.Complate.Variable variable in complate.Variables)
			{
				string name = variable.Name;
				if (name == null || !(name == "Root Color") && !(name == "Tip Color") && !(name == "Diffuse Color") && !(name == "Highlight Color"))
				{
					if (variable.Value != otherComplate[variable.Name])
					{
						return false;
					}
				}
			}
			global::System.Collections.Generic.Dictionary<string, Sims3.Metadata.Complate>.KeyCollection keys = presetEntry.Value.Keys;
			foreach (string key in keys)
			{
				if (!(key == "HairUniversal"))
				{
					Sims3.Metadata.Complate left = presetEntry.Value[key];
					Sims3.Metadata.Complate right = otherPresetEntry.Value[key];
					if (!left.Equals(right))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Sets the content-type icon first, then adds the cell only if the filter accepts the
		/// preset, returning whether it did. The thumbnail key passes preset id -1 for the all-ones
		/// id. A wardrobe marker appears for parts already in the active wardrobe.
		/// </summary>
		private bool AddHairTypeGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, bool isWardrobePart, ref bool filterable)
		{
			WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
			if (window != null)
			{
				CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
				customContentIcon.ContentType = UIUtils.GetCustomContentType(preset.mPart.Key, preset.mPresetId);
				if (this.mContentTypeFilter.ObjectMatchesFilter(preset, ref filterable))
				{
					Window child = window.GetChildByID(32u, true) as Window;
					if (child != null)
					{
						ImageDrawable imageDrawable = child.Drawable as ImageDrawable;
						if (imageDrawable != null)
						{
							ThumbnailKey thumbnailKey = new ThumbnailKey(preset.mPart.Key, (preset.mPresetId != 4294967295u) ? ((int)preset.mPresetId) : -1, (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, ThumbnailSize.Large);
							imageDrawable.Image = UIManager.GetCASThumbnailImage(thumbnailKey);
							child.Invalidate();
						}
					}
					if (isWardrobePart)
					{
						child = (window.GetChildByID(41u, true) as Window);
						if (child != null)
						{
							child.Visible = true;
						}
					}
					if (CASController.Singleton.DebugTooltips)
					{
						window.TooltipText = this.GetPartName(preset.mPart);
					}
					catalog.AddItem(new ItemGridCellItem(window, preset));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds a cell tagged with a preset string.
		/// </summary>
		private void AddHairStyleGridItem(ItemGrid catalog, ResourceKey layoutKey, string preset)
		{
			WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
			if (window != null)
			{
				catalog.AddItem(new ItemGridCellItem(window, preset));
			}
		}

		/// <summary>
		/// The model finds the current preset's index, taking the sort button's state into account.
		/// Share and trash are enabled only when a preset is selected and it is a user preset; no
		/// match disables both.
		/// </summary>
		private void ReselectCurrentHairPresetItem()
		{
			bool selected = this.mSortButton.Selected;
			int index = Responder.Instance.CASModel.FindCurrentHairColorPresetIndex(BodyTypes.Hair, selected);
			this.mHairStylesGrid.SelectedItem = index;
			bool isCustom = false;
			if (index != -1 && this.mHairStylesGrid.SelectedTag != null)
			{
				ResourceKey hairColorPreset = (ResourceKey)this.mHairStylesGrid.SelectedTag;
				isCustom = this.IsCustomHairColor(hairColorPreset);
			}
			if (index == -1)
			{
				this.mShareButton.Enabled = false;
				this.mTrashButton.Enabled = false;
				return;
			}
			if (isCustom)
			{
				this.mShareButton.Enabled = true;
				this.mTrashButton.Enabled = true;
				return;
			}
			this.mShareButton.Enabled = false;
			this.mTrashButton.Enabled = false;
		}

		/// <summary>
		/// Hides a tab that has no visible parts and centres the visible tabs. startX = 210 - n*21
		/// + (n - 1), so two tabs start at 169 and sit at 169 and 209, and one tab sits at 189.
		/// </summary>
		private void HideUnusedIcons()
		{
			global::System.Collections.Generic.List<Button> visibleButtons = new global::System.Collections.Generic.List<Button>();
			int hairCount = 0;
			int hatCount = 0;
			ICASModel model = Responder.Instance.CASModel;
			List visibleParts = model.GetVisibleCASParts(BodyTypes.Hair);
			foreach (object current in visibleParts)
			{
				CASPart part = (CASPart)current;
				if (CASHair.PartIsHat(part))
				{
					hatCount++;
				}
				else
				{
					hairCount++;
				}
			}
			Button button = this.GetChildByID(98285829u, true) as Button;
			if (hairCount > 0)
			{
				button.Visible = true;
				visibleButtons.Add(button);
			}
			else
			{
				button.Visible = false;
			}
			button = (this.GetChildByID(98285830u, true) as Button);
			if (hatCount > 0)
			{
				button.Visible = true;
				visibleButtons.Add(button);
			}
			else
			{
				button.Visible = false;
			}
			int buttonCount = visibleButtons.Count;
			float startX = 210f - (float)buttonCount * 0.5f * 42f - ((float)buttonCount - 1f) * 0.5f * -2f;
			float x = startX;
			foreach (Button tab in visibleButtons)
			{
				tab.Position = new Vector2(x, tab.Position.y);
				x += 40f;
			}
		}

		/// <summary>
		/// Returns localization keys, not display text.
		/// </summary>
		private string GetCategoryName(CASHair.HairType cat)
		{
			CASHair.HairType hairType = cat;
			switch (hairType)
			{
				case CASHair.HairType.Hair:
					return "Ui/Caption/CAS/Hair:HairStyle";
				case CASHair.HairType.Hat:
					return "Ui/Caption/CAS/Hair:Hat";
				default:
					return "Invalid Category";
			}
		}

		/// <summary>
		/// Scales 0..255 channels to 0..1 by 1/255; a red of 255 becomes about 1.0, and 128 becomes
		/// about 0.502.
		/// </summary>
		private Vector3 ColorToVector3(Color c)
		{
			float scale = 0.003921569f;
			return new Vector3((float)c.Red * scale, (float)c.Green * scale, (float)c.Blue * scale);
		}

		/// <summary>
		/// Rounds each scaled channel back to 0..255; 0.5 gives 127.5 + 0.5, truncated to 128.
		/// </summary>
		private Color Vector3ToColor(Vector3 v)
		{
			return new Color((int)(v.x * 255f + 0.5f), (int)(v.y * 255f + 0.5f), (int)(v.z * 255f + 0.5f));
		}

		/// <summary>
		/// Leaving for None resets the selection unless going to the Designer, unhooks undo and
		/// redo, notifies shutdown and unloads at once. Leaving for another state fades out when a
		/// fade exists and the window is visible, letting OnFadeFinished unload; otherwise it
		/// unloads at once. Entering Hair picks the tab from the worn part.
		/// </summary>
		public void SetState(CASState state)
		{
			CASPhysicalState physicalState = state.mPhysicalState;
			if (physicalState == CASPhysicalState.None)
			{
				if (state.mTopState != CASTopState.Designer)
				{
					Responder.Instance.CASModel.SelectionIndex = 0u;
				}
				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
				if (this.eb != null)
				{
					this.eb(state);
				}
				this.mSortButton.Selected = false;
				this.mContentTypeFilter.Visible = false;
				CASHair.Unload();
				return;
			}
			if (physicalState != CASPhysicalState.Hair)
			{
				Responder.Instance.CASModel.SelectionIndex = 0u;
				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
				if (this.eb != null)
				{
					this.eb(state);
				}
				bool fadeOut = true;
				// Moving to Eyebrows, Beard or BodyHair skips the fade, so the panel unloads
				// immediately.
				switch (state.mPhysicalState)
				{
					case CASPhysicalState.Hair:
					case CASPhysicalState.Eyebrows:
					case CASPhysicalState.Beard:
					case CASPhysicalState.BodyHair:
						fadeOut = false;
						break;
				}
				this.mSortButton.Selected = false;
				this.mContentTypeFilter.Visible = false;
				if (this.mFadeEffect != null && fadeOut && base.Visible)
				{
					base.Visible = false;
					return;
				}
				CASHair.Unload();
				return;
			}
			else
			{
				// Selection index 1 and highlight 0 are set for the Hair state before the face
				// camera is enabled.
				Responder.Instance.CASModel.SelectionIndex = 1u;
				Responder.Instance.CASModel.HighlightIndex = 0u;
				CASController.Singleton.SetFaceCam(true);
				CASController.Singleton.mCurrUINode = this;
				if (CASHair.PartIsHat(this.GetWornPart()))
				{
					this.SetHairTypeCategory(CASHair.HairType.Hat);
				}
				else
				{
					this.SetHairTypeCategory(CASHair.HairType.Hair);
				}
				// Removing before adding keeps repeated Hair states from stacking duplicate undo
				// and redo handlers.
				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
				Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(this.OnUndo);
				Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(this.OnRedo);
				return;
			}
		}
		/// <summary>
		/// A fast transition sets the fade duration to zero; otherwise the cached duration is
		/// restored before the window is shown.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (this.mFadeEffect != null)
			{
				if (fastTransition)
				{
					this.mFadeEffect.Duration = 0f;
				}
				else
				{
					this.mFadeEffect.Duration = this.mFadeTime;
				}
			}
			this.Visible = true;
		}
	}
}
