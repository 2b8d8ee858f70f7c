/*
 * Drives the Create-a-Sim clothing panel: a strip of category buttons, a grid of per-body-type
 * rows, and trash, save, share, sort, design and randomize buttons that act on the part the sim is
 * wearing. Load builds a single instance from a layout and keeps it in gSingleton. Activate and
 * SetState show and hide it, and a fade callback either unloads the panel or picks a category once
 * it is shown. Choosing a category runs SetTypeCategory, which moves the camera, hides empty
 * categories, rebuilds mPartsList in LoadParts and streams it into the grid through AddGridItem,
 * one CASClothingRow per entry. Rows call back through SelectItem, RemoveItem and
 * OnRowInItemSelected, which send requests to the CAS model. The static category and accessory
 * selection outlive Unload, so reopening the panel returns to the last category.
 */
namespace Sims3.UI.CAS
{
   /// <summary>
   /// Each CASClothingRow gets this panel as its row controller in AddGridItem, and CASController
   /// records it as the current UI node in SetState.
   /// </summary>
   public class CASClothingCategory : Window, ICASUINode, ICASRowController
   {
      private const string kLocalizationPrefix = "Ui/Caption/CAS/Clothing:";
      private Button mTrashButton;
      private Button mSaveButton;
      private Button mShareButton;
      private Button mSortButton;
      private Button mDesignButton;
      private Window mCategoryButtonHolder;
      private Button mTopsButton;
      private Button mBottomsButton;
      private Button mShoesButton;
      private Button mOutfitsButton;
      private Button mHorseBridlesButton;
      private Button mHorseSaddleButton;
      private Button mAccessoriesButton;
      /// <summary>
      /// Obtained from CASPuck in Init; its FiltersChanged event repopulates the grid, and Unload
      /// detaches that handler.
      /// </summary>
      private CatalogProductFilter mContentTypeFilter;
      private Text mCategoryText;
      private ItemGrid mClothingTypesGrid;
      /// <summary>
      /// Preset of the focused selection; set from row selections and clicks, cleared to null by
      /// PopulateGrid, and used by the trash and share actions.
      /// </summary>
      private CASPartPreset mCurrentPreset = new CASPartPreset();
      /// <summary>
      /// Body type of the current category as mapped by GetBodyTypeFromCategory; for the accessory
      /// category it is the umbrella Accessories value, and the concrete accessory type is kept in
      /// sAccessoriesSelection.
      /// </summary>
      private Sims3.SimIFace.CAS.BodyTypes mCurrentPart = Sims3.SimIFace.CAS.BodyTypes.UpperBody;
      private Sims3.SimIFace.CAS.OutfitCategories mCurrentStyleCategory;
      /// <summary>
      /// Sentinel whose key Init sets to kInvalidResourceKey; GetWornPart returns it when nothing
      /// is worn, and callers compare keys against it to detect that case.
      /// </summary>
      private Sims3.SimIFace.CAS.CASPart mInvalidCASPart = new Sims3.SimIFace.CAS.CASPart();
      /// <summary>
      /// Entries the grid is populated from: LoadParts puts at most one List&lt;object&gt; of
      /// featured store items first, then CASPart values, and AddGridItem tells them apart by type.
      /// </summary>
      private System.Collections.ArrayList mPartsList;
      /// <summary>
      /// Presets that the randomize button picks from and the trash button removes from; exposed
      /// through PartPresetsList.
      /// </summary>
      private System.Collections.ArrayList mPartPresetsList;
      /// <summary>
      /// Accessory body types gathered into the single Accessories category; Init fills it by
      /// species, and HideUnusedIcons, LoadParts and OnDesignButtonClick scan it in order.
      /// </summary>
      private System.Collections.ArrayList mAccessoryCategories;
      /// <summary>
      /// OnTick advances this row and mTempFocusedRow every frame; either may be null.
      /// </summary>
      private CASClothingRow mCurrentFocusedRow;
      private CASClothingRow mTempFocusedRow;
      /// <summary>
      /// Measures frame time for OnTick in seconds of process CPU time, as the tick style flags
      /// request.
      /// </summary>
      private Sims3.SimIFace.StopWatch mStopWatch = Sims3.SimIFace.StopWatch.Create(Sims3.SimIFace.StopWatch.TickStyles.Seconds | Sims3.SimIFace.StopWatch.TickStyles.ProcessCPUTime);
      private FadeEffect mFadeEffect;
      /// <summary>
      /// Duration read from the fade effect in Init; restored after Activate sets the duration to
      /// zero for a fast transition.
      /// </summary>
      private float mFadeTime;
      /// <summary>
      /// True from Init until the first fade transition finishes; reported through IsFading.
      /// </summary>
      private bool mFading;
      private ICASModel mModel;
      private bool mIsEp5Base;
      /// <summary>
      /// True for human species and for None; decides which category buttons are valid and which
      /// fallback category is used.
      /// </summary>
      private bool mbIsHuman = true;
      /// <summary>
      /// Species, age and gender flags combined in Init and passed to the store when fetching
      /// featured items.
      /// </summary>
      private Sims3.SimIFace.CAS.CASAgeGenderFlags mAgeGenderFlags;
      /// <summary>
      /// Selection type of the row most recently selected while populating; applied to the action
      /// buttons when population ends.
      /// </summary>
      private CASClothingRow.SelectedTypes mSelectedType;
      /// <summary>
      /// Backing delegate for OnClothingGridFinishedPopulating; PopulateGrid and the final
      /// AddGridItem call invoke it.
      /// </summary>
      private static CASClothingCategory.ClothingGridFinishedPopulateDelegate dg;
      /// <summary>
      /// HideUnusedIcons loops over the first seven values and indexes a button array with them, so
      /// reordering these values requires reordering that array.
      /// </summary>
      public enum Category
      {
         Tops,
         Bottoms,
         Outfits,
         Shoes,
         CollarBridle,
         Saddles,
         Accessories,
         Count
      }

      public enum ContentType
      {
         Default,
         Custom
      }

      public delegate void ClothingGridFinishedPopulateDelegate();

      /// <summary>
      /// Child window IDs in the layout; Init and OnCategoryButtonClick use the same numbers as
      /// literals, so a change here must be made there as well.
      /// </summary>
      private enum ControlIDs : uint
      {
         ItemThumbnailWindow = 0x20,
         ItemNameText = 0x21,
         ItemPriceText = 0x22,
         ItemCustom = 0x23,
         GridInsetWindow = 0x5820670,
         SaveButton = 0x5DBB904,
         TrashButton = 0x5DBB905,
         CategoryText = 0x5DBCF01,
         CategoryButtonHolder = 0x5DBCF10,
         CategoryTopsButton = 0x5DBCF11,
         CategoryBottomsButton = 0x5DBCF12,
         CategoryShoesButton = 0x5DBCF13,
         CategoryOutfitsButton = 0x5DBCF14,
         CategoryAccessoriesButton = 0x5DBCF90,
         RandomizeButton = 0x5DBCF16,
         ShareButton = 0x5DBCF17,
         SortButton = 0x5DBCF19,
         DesignButton = 0x5DBCF1A,
         HorseCategoryBridlesButton = 0x5DBCF1B,
         HorseCategorySaddlesButton = 0x5DBCF1C,
         ContentTypeFilterPositionHolder = 0x5DBCF20,
         ClothingGrid = 0x5DBCF21
      }

      /// <summary>
      /// Static event, so handlers stay registered across panel reloads; the synchronized accessors
      /// lock on the type while they change the delegate.
      /// </summary>
      public static event CASClothingCategory.ClothingGridFinishedPopulateDelegate OnClothingGridFinishedPopulating
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            dg += value;
         }

         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            dg -= value;
         }
      }

      public ItemGrid ContainerGrid => mClothingTypesGrid;

      /// <summary>
      /// Looks up by mCurrentPart, so in the accessory category it asks for the umbrella
      /// Accessories type rather than sAccessoriesSelection.
      /// </summary>
      public Sims3.SimIFace.CAS.CASPart CurrentPart => GetWornPart(mCurrentPart);
      public CASPartPreset CurrentPreset
      {
         get
         {
            return mCurrentPreset;
         }
         set
         {
            mCurrentPreset = value;
         }
      }

      public CASClothingRow CurrentFocusedRow
      {
         get
         {
            return mCurrentFocusedRow;
         }
         set
         {
            mCurrentFocusedRow = value;
         }
      }

      public CASClothingRow TempFocusedRow
      {
         get
         {
            return mTempFocusedRow;
         }
         set
         {
            mTempFocusedRow = value;
         }
      }

      public System.Collections.ArrayList PartPresetsList => mPartPresetsList;

      public bool IsFading => mFading;

      public bool UseEp5AsBaseContent
      {
         set
         {
            mIsEp5Base = value;
         }
      }

      /// <summary>
      /// Captures the CAS model at construction; Init later reads species, age, gender and occult
      /// state from it.
      /// </summary>
      public CASClothingCategory(uint winHandle) : base(winHandle)
      {
         mModel = Responder.Instance.CASModel;
      }

      /// <summary>
      /// Loads the layout into the CAS UI category and takes its window with export ID 1 as the
      /// singleton; the static OnCASContentAdded handler then reapplies the current category
      /// whenever new content arrives.
      /// </summary>
      internal static void Load()
      {
         Sims3.SimIFace.ResourceKey uILayoutKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("CASClothingCategory", 0u);
         sClothingCategoryLayout = UIManager.LoadLayoutAndAddToWindow(uILayoutKey, UICategory.CAS);
         gSingleton = (sClothingCategoryLayout.GetWindowByExportID(1u) as CASClothingCategory);
         Responder.Instance.CASModel.OnCASContentAdded += OnNewCASPartAdded;
      }

      /// <summary>
      /// Reverses Load and the handlers that Init attached to shared objects, then shuts down and
      /// disposes the layout. It runs either directly from SetState or as a simulator task from
      /// OnFadeFinished; SetState detaches the model undo/redo and part handlers before this.
      /// </summary>
      private static void Unload()
      {
         Responder.Instance.CASModel.OnCASContentAdded -= OnNewCASPartAdded;
         if (gSingleton != null)
         {
            gSingleton.mContentTypeFilter.FiltersChanged -= gSingleton.PopulateTypesGrid;
            Responder.Instance.StoreUI.OnFeaturedItemRemoveError -= gSingleton.OnFeaturedItemRemoveErrorHandler;
            gSingleton = null;
         }
         if (sClothingCategoryLayout != null)
         {
            sClothingCategoryLayout.Shutdown();
            sClothingCategoryLayout.Dispose();
            sClothingCategoryLayout = null;
         }
      }

      /// <summary>
      /// Static, so the category survives Unload and Load; Activate and OnFadeFinished switch to a
      /// fallback category when nothing is worn for it.
      /// </summary>
      public static Category sCurrentTypeCategory = Category.Tops;

      public static Category CurrentTypeCategory
      {
         get
         {
            return sCurrentTypeCategory;
         }
         set
         {
            sCurrentTypeCategory = value;
         }
      }

      /// <summary>
      /// Reapplies the current category so that LoadParts and the grid pick up the new parts;
      /// Unload detaches this handler before it clears gSingleton.
      /// </summary>
      private static void OnNewCASPartAdded()
      {
         gSingleton.SetTypeCategory(CurrentTypeCategory);
      }

      /// <summary>
      /// Maps a body type to its category and moves the camera only when the panel is visible.
      /// Saddle, riding crop and saddle bags all map to Saddles; other accessory types map to
      /// Accessories and are remembered in sAccessoriesSelection. A type that matches none of these
      /// returns true and changes nothing. The category is stored even when the panel is hidden,
      /// and the result is true only when a visible panel applied it.
      /// </summary>
      public static bool SetBodyType(Sims3.SimIFace.CAS.BodyTypes type)
      {
         bool moveCamera = false;
         if (gSingleton != null && gSingleton.Visible)
         {
            moveCamera = true;
         }
         Category category;
         switch (type)
         {
            case Sims3.SimIFace.CAS.BodyTypes.UpperBody:
               category = Category.Tops;
               if (moveCamera)
               {
                  CASController.Singleton.SetTopCam(true);
               }
               break;
            case Sims3.SimIFace.CAS.BodyTypes.LowerBody:
               category = Category.Bottoms;
               if (moveCamera)
               {
                  CASController.Singleton.SetFeetCam(true);
               }
               break;
            case Sims3.SimIFace.CAS.BodyTypes.Shoes:
               category = Category.Shoes;
               if (moveCamera)
               {
                  CASController.Singleton.SetFeetCam(true);
               }
               break;
            case Sims3.SimIFace.CAS.BodyTypes.FullBody:
               category = Category.Outfits;
               if (moveCamera)
               {
                  CASController.Singleton.SetTopCam(true);
               }
               break;
            case Sims3.SimIFace.CAS.BodyTypes.Accessories:
               category = Category.Accessories;
               if (moveCamera)
               {
                  CASController.Singleton.SetTopCam(true);
               }
               break;
            case Sims3.SimIFace.CAS.BodyTypes.Collar:
               category = Category.CollarBridle;
               if (moveCamera)
               {
                  // For horses the collar slot is the bridle, so the face camera is used instead
                  // of the collar camera.
                  if (Responder.Instance.CASModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse)
                  {
                     CASController.Singleton.SetFaceCam(true);
                  }
                  else
                  {
                     CASController.Singleton.SetCollarCam(true);
                  }
               }
               break;
            case Sims3.SimIFace.CAS.BodyTypes.Saddle:
            case Sims3.SimIFace.CAS.BodyTypes.RidingCrop:
            case Sims3.SimIFace.CAS.BodyTypes.SaddleBags:
               category = Category.Saddles;
               if (moveCamera)
               {
                  CASController.Singleton.SetAccessoryCam(Sims3.SimIFace.CAS.BodyTypes.Saddle, true);
               }
               break;
            default:
               if (Sims3.SimIFace.CAS.BodyTypeCategoryUtils.IsTypeAccessory(type))
               {
                  sAccessoriesSelection = (int)type;
                  category = Category.Accessories;
                  if (moveCamera)
                  {
                     Sims3.SimIFace.CAS.CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
                     // Humans and species None view accessories with the top camera; other species
                     // use the camera for that accessory type.
                     if (species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Human || species == Sims3.SimIFace.CAS.CASAgeGenderFlags.None)
                     {
                        CASController.Singleton.SetTopCam(true);
                     }
                     else
                     {
                        CASController.Singleton.SetAccessoryCam(type, true);
                     }
                  }
               }
               else
               {
                  return true;
               }
               break;
         }
         // Picking the category that is already current passes true as activateDesigner. For
         // example, selecting UpperBody while Tops is current opens the designer on the worn top
         // when it has patterns, instead of rebuilding the grid.
         bool sameCategory = sCurrentTypeCategory == category;
         CurrentTypeCategory = category;
         if (gSingleton != null && gSingleton.Visible)
         {
            gSingleton.SetTypeCategory(CurrentTypeCategory, sameCategory);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Invalidates the medium thumbnail keyed by the part and the preset ID found at
      /// presetIdIndex. It then rebuilds that part's row, if the grid has one, and syncs the
      /// buttons and mCurrentPreset with the row's selection.
      /// </summary>
      public static void PresetAddedForPart(Sims3.SimIFace.CAS.CASPart part, uint presetIdIndex)
      {
         Sims3.SimIFace.ThumbnailKey key = new Sims3.SimIFace.ThumbnailKey(part.Key, (int)Sims3.SimIFace.CAS.CASUtils.PartDataGetPresetId(part.Key, presetIdIndex), (uint)part.BodyType, (uint)part.AgeGenderSpecies, Sims3.SimIFace.ThumbnailSize.Medium);
         Sims3.SimIFace.ThumbnailManager.InvalidateThumbnail(key);
         if (gSingleton != null)
         {
            CASClothingRow cASClothingRow = gSingleton.FindRow(part);
            if (cASClothingRow != null)
            {
               cASClothingRow.CreateGridItems(true);
               cASClothingRow.PopulateGrid(false);
               gSingleton.UpdateButtons(cASClothingRow.SelectedType);
               gSingleton.mCurrentPreset = (cASClothingRow.Selection as CASPartPreset);
            }
         }
      }

      public override void Init()
      {
         // Combined with OR into one flag set that LoadParts passes to store queries.
         mAgeGenderFlags = (mModel.Species | mModel.Age | mModel.Gender);
         // Takes the first FadeEffect in the window's effect list; if there is none, mFadeEffect
         // stays null and Activate and SetState skip the fade handling.
         foreach (object effect in EffectList)
         {
            mFadeEffect = (effect as FadeEffect);
            if (mFadeEffect != null)
            {
               mFadeTime = mFadeEffect.Duration;
               break;
            }
         }
         // Stays true until OnFadeFinished clears it.
         mFading = true;
         FadeTransitionFinished += OnFadeFinished;
         // Must be set before any GetWornPart call, since every caller compares returned keys
         // against this sentinel.
         mInvalidCASPart.Key = Sims3.SimIFace.ResourceKey.kInvalidResourceKey;
         mTrashButton = (GetChildByID(0x5DBB905U, true) as Button);
         mSaveButton = (GetChildByID(0x5DBB904U, true) as Button);
         mShareButton = (GetChildByID(0x5DBCF17U, true) as Button);
         mSortButton = (GetChildByID(0x5DBCF19U, true) as Button);
         mCategoryText = (GetChildByID(0x5DBCF01U, true) as Text);
         mDesignButton = (GetChildByID(0x5DBCF1AU, true) as Button);
         // Share, trash and save start disabled; UpdateButtons enables them once a row reports
         // what kind of item is selected.
         mShareButton.Enabled = false;
         mTrashButton.Enabled = false;
         mSaveButton.Enabled = false;
         mClothingTypesGrid = (GetChildByID(0x5DBCF21U, true) as ItemGrid);
         mClothingTypesGrid.InternalGrid.DrawPastLastRow = false;
         mTrashButton.Click += OnTrashButtonClick;
         mSaveButton.Click += OnSaveButtonClick;
         mShareButton.Click += OnShareButtonClick;
         mSortButton.Click += OnSortButtonClick;
         mDesignButton.Click += OnDesignButtonClick;
         mShareButton.MouseMove += CASController.TriggerParentGlowEffect;
         mShareButton.FocusLost += CASController.ReverseParentGlowEffect;
         mTrashButton.MouseMove += CASController.TriggerParentGlowEffect;
         mTrashButton.FocusLost += CASController.ReverseParentGlowEffect;
         Button button = GetChildByID(0x5DBCF16U, true) as Button;
         button.Click += OnButtonRandomizeClick;
         mCategoryButtonHolder = (GetChildByID(0x5DBCF10U, true) as Window);
         mTopsButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF11U, true) as Button);
         mTopsButton.Click += OnCategoryButtonClick;
         mBottomsButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF12U, true) as Button);
         mBottomsButton.Click += OnCategoryButtonClick;
         mShoesButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF13U, true) as Button);
         mShoesButton.Click += OnCategoryButtonClick;
         mOutfitsButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF14U, true) as Button);
         mOutfitsButton.Click += OnCategoryButtonClick;
         mAccessoriesButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF90U, true) as Button);
         mAccessoriesButton.Click += OnCategoryButtonClick;
         mHorseBridlesButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF1BU, true) as Button);
         mHorseBridlesButton.Click += OnCategoryButtonClick;
         mHorseSaddleButton = (mCategoryButtonHolder.GetChildByID(0x5DBCF1CU, true) as Button);
         mHorseSaddleButton.Click += OnCategoryButtonClick;
         mPartsList = new System.Collections.ArrayList();
         mPartPresetsList = new System.Collections.ArrayList();
         // None counts as human here and in SetBodyType, so a model without a species gets the
         // human categories.
         mbIsHuman = (mModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Human || mModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.None);
         if (mbIsHuman)
         {
            // For humans the accessory button's second drawable gets a different icon image.
            MultiDrawable multiDrawable = mAccessoriesButton.Drawable as MultiDrawable;
            IconDrawable iconDrawable = multiDrawable[1u] as IconDrawable;
            iconDrawable.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_clothing_i_acc_r2", 0u));
         }
         mAccessoryCategories = new System.Collections.ArrayList();
         if (mbIsHuman)
         {
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.Hat);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.Glasses);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.LeftEarRing);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.RightEarRing);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.FaceOverlay);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.Necklace);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.Gloves);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.Jewelry);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.HairAccessories);
            // Wings are left out only for a mermaid whose model reports HiddenInCAS.
            if (mModel.CurrentOccultType != Sims3.UI.Hud.OccultTypes.Mermaid || !mModel.HiddenInCAS)
            {
               mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.Wings);
            }
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.ShoulderL);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.ShoulderLOverride);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.ShoulderR);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.ShoulderROverride);
         }
         else if (mModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse)
         {
            // Horses get saddle bags and riding crops as accessories; other non-human species get
            // an empty list, so HideUnusedIcons finds no accessory parts for them.
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.SaddleBags);
            mAccessoryCategories.Add(Sims3.SimIFace.CAS.BodyTypes.RidingCrop);
         }
         // The filter's Tag links it to the sort button. The sort button's own Tag holds a bool
         // that PopulateGrid, AddGridItem and the trash and save handlers keep current before they
         // call UpdateFilterButtonState.
         mContentTypeFilter = CASPuck.GetContentTypeFilter();
         if (mContentTypeFilter != null)
         {
            mContentTypeFilter.Tag = mSortButton;
            WindowBase childByID = GetChildByID(0x5DBCF20U, true);
            CASPuck.SetContentFilterPosition(childByID);
            mContentTypeFilter.FiltersChanged += PopulateTypesGrid;
         }
         // SetState removes these model subscriptions when the panel closes; Unload removes the
         // store and filter handlers.
         mModel.UndoSelected += OnUndoRedo;
         mModel.RedoSelected += OnUndoRedo;
         mModel.OnCASPartAdded += OnCASPartAddedRemoved;
         mModel.OnCASPartRemoved += OnCASPartAddedRemoved;
         Responder.Instance.StoreUI.OnFeaturedItemRemoveError += OnFeaturedItemRemoveErrorHandler;
         Tick += OnTick;
      }

      public void SetTypeCategory(Category cat)
      {
         SetTypeCategory(cat, false);
      }

      /// <summary>
      /// Applies a category: it clears every button's selected state, picks the camera and button,
      /// records the category and body type, and sets the compositor target from the worn part.
      /// With activateDesigner set and a patterned worn part, it hands that part to the compositor
      /// and returns before any refresh. Otherwise it refreshes in a fixed order: HideUnusedIcons
      /// may change the category by calling back in, LoadParts rebuilds mPartsList, and
      /// PopulateTypesGrid reads that list.
      /// </summary>
      public void SetTypeCategory(Category cat, bool activateDesigner)
      {
         mTopsButton.Selected = false;
         mBottomsButton.Selected = false;
         mShoesButton.Selected = false;
         mOutfitsButton.Selected = false;
         mAccessoriesButton.Selected = false;
         mHorseBridlesButton.Selected = false;
         mHorseSaddleButton.Selected = false;
         switch (cat)
         {
            case Category.Tops:
               CASController.Singleton.SetTopCam(true);
               mTopsButton.Selected = true;
               break;
            case Category.Bottoms:
               CASController.Singleton.SetFeetCam(true);
               mBottomsButton.Selected = true;
               break;
            case Category.Outfits:
               CASController.Singleton.SetTopCam(true);
               mOutfitsButton.Selected = true;
               break;
            case Category.Accessories:
               if (mModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse)
               {
                  CASController.Singleton.SetSaddleCam(true);
               }
               else
               {
                  CASController.Singleton.SetFullbodyCam(true);
               }
               mAccessoriesButton.Selected = true;
               break;
            case Category.Shoes:
               CASController.Singleton.SetFeetCam(true);
               mShoesButton.Selected = true;
               break;
            case Category.CollarBridle:
               if (mModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse)
               {
                  CASController.Singleton.SetFaceCam(true);
                  mHorseBridlesButton.Selected = true;
               }
               else
               {
                  // For species other than horses, no strip button is marked selected for this
                  // category.
                  CASController.Singleton.SetCollarCam(true);
               }
               break;
            case Category.Saddles:
               CASController.Singleton.SetAccessoryCam(Sims3.SimIFace.CAS.BodyTypes.Saddle, true);
               mHorseSaddleButton.Selected = true;
               break;
         }
         CurrentTypeCategory = cat;
         mCurrentPart = GetBodyTypeFromCategory(cat);
         Sims3.SimIFace.CAS.CASPart wornPart = GetWornPart(mCurrentPart);
         if (cat == Category.Accessories)
         {
            // The umbrella Accessories type is replaced by the remembered accessory type, so the
            // lookup uses the last accessory chosen.
            wornPart = GetWornPart((Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection);
         }
         // A part counts as designable only if its key is valid and the compositor finds at least
         // one pattern in it; OnDesignButtonClick and UpdateDesignModeAvailability repeat the same
         // test.
         if (wornPart.Key != mInvalidCASPart.Key && CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) != 0)
         {
            if (activateDesigner)
            {
               CASCompositorController.Instance.SetTargetObject(wornPart);
               return;
            }
            else
            {
               // Without the designer, the selection grid points at the worn part's body type and
               // the compositor target is cleared.
               CASSelectionGrid.SetSelectionIndex((uint)wornPart.BodyType);
               Responder.Instance.CASModel.HighlightIndex = 0u;
               CASCompositorController.Instance.SetTargetObject(null);
            }
         }
         else
         {
            CASSelectionGrid.SetSelectionIndex(0u);
            CASCompositorController.Instance.SetTargetObject(null);
         }
         HideUnusedIcons();
         LoadParts();
         PopulateTypesGrid();
         UpdateDesignModeAvailability();
      }

      /// <summary>
      /// Shows a category button only when the category is valid for the species and has at least
      /// one visible part in the current style. When the clothing filter is disabled, parts of any
      /// style count. Visible buttons are then placed left to right, and if the selected button was
      /// hidden the panel switches to a fallback category. The strip itself is shown only when more
      /// than one button remains.
      /// </summary>
      public void HideUnusedIcons()
      {
         mCategoryButtonHolder.Visible = false;
         // Ordered like the Category values, because the loop below indexes this array with
         // (Category)i.
         Button[] categoryButtons = new Button[]
         {
            mTopsButton,
            mBottomsButton,
            mOutfitsButton,
            mShoesButton,
            mHorseBridlesButton,
            mHorseSaddleButton,
            mAccessoriesButton
         };
         System.Collections.Generic.List<Button> visibleButtons = new System.Collections.Generic.List<Button>();
         Button button = null;
         for (int i = 0; i < 7; i++)
         {
            System.Collections.ArrayList visibleCASParts;
            if (Sims3.SimIFace.CAS.BodyTypes.Accessories != this.GetBodyTypeFromCategory((Category)i)) {
               // uint.MaxValue sets every style bit, so with the filter disabled, parts of any
               // outfit style are counted.
               visibleCASParts = CASController.Singleton.DisableClothingFilter ? this.mModel.GetVisibleCASParts(this.GetBodyTypeFromCategory((Category)i), uint.MaxValue) : this.mModel.GetVisibleCASParts(this.GetBodyTypeFromCategory((Category)i), (uint)this.mCurrentStyleCategory);
            }
            else
            {
               visibleCASParts = new System.Collections.ArrayList();
               foreach (Sims3.SimIFace.CAS.BodyTypes type in this.mAccessoryCategories)
               {
                  if (CASController.Singleton.DisableClothingFilter)
                  {
                     visibleCASParts.AddRange(this.mModel.GetVisibleCASParts(type, uint.MaxValue));
                  }
                  else
                  {
                     visibleCASParts.AddRange(this.mModel.GetVisibleCASParts(type, (uint)this.mCurrentStyleCategory));
                  }
                  // Only emptiness matters here, so the scan stops at the first accessory type
                  // that has visible parts.
                  if (visibleCASParts.Count > 0)
                  {
                     break;
                  }
               }
            }
            Button button2 = categoryButtons[i];
            if (visibleCASParts.Count > 0 && this.IsValidClothingCategory((Category)i))
            {
               button2.Visible = true;
               visibleButtons.Add(button2);
            }
            else
            {
               button2.Visible = false;
               if (button2.Selected)
               {
                  button = button2;
               }
            }
         }
         float buttonCount = (float)visibleButtons.Count;
         // Worked example: with 4 visible buttons this gives 159 − 84 + 4.5 = 79.5, and the step
         // of 39 below places the others at 118.5, 157.5 and 196.5; with a single button the start
         // is 138.
         float buttonX = 159f - buttonCount * 0.5f * 42f - (buttonCount - 1f) * 0.5f * -3f;
         foreach (Button button3 in visibleButtons)
         {
            button3.Position = new Sims3.SimIFace.Vector2(buttonX, button3.Position.y);
            buttonX += 39f;
         }
         // Humans fall back to Tops; other species fall back to CollarBridle unless it is already
         // current, so a hidden CollarBridle button does not re-enter SetTypeCategory. The nested
         // call runs its own HideUnusedIcons before this one finishes.
         if (button != null && !button.Visible)
         {
            if (this.mbIsHuman)
            {
               this.SetTypeCategory(Category.Tops);
            }
            else if (CurrentTypeCategory != Category.CollarBridle)
            {
               this.SetTypeCategory(Category.CollarBridle);
            }
         }
         mCategoryButtonHolder.Visible = (visibleButtons.Count > 1);
      }

      /// <summary>
      /// Humans get tops, bottoms, outfits and shoes; other species get collar/bridle and saddles;
      /// accessories are valid for every species; any other value, Count included, is invalid.
      /// </summary>
      private bool IsValidClothingCategory(Category cat)
      {
         switch (cat)
         {
            case Category.Tops:
            case Category.Bottoms:
            case Category.Outfits:
            case Category.Shoes:
               return mbIsHuman;
            case Category.Accessories:
               return true;
            case Category.CollarBridle:
            case Category.Saddles:
               return !mbIsHuman;
            default:
               return false;
         }
      }

      /// <summary>
      /// When the store reports a failed removal of a featured item, looks for that instance ID in
      /// store-item rows and, on a match, reapplies the current category, which rebuilds the grid.
      /// Rows are scanned in order and the scan ends at the first row that holds no store-item
      /// list; LoadParts puts any store row first.
      /// </summary>
      private void OnFeaturedItemRemoveErrorHandler(ulong instanceID)
      {
         foreach (ItemGridCellItem item in mClothingTypesGrid.Items)
         {
            CASClothingRow cASClothingRow = (CASClothingRow)item.mWin;
            System.Collections.Generic.List<Sims3.UI.Store.IFeaturedStoreItem> storeItems = cASClothingRow.ObjectOfInterest as System.Collections.Generic.List<Sims3.UI.Store.IFeaturedStoreItem>;
            if (storeItems == null)
            {
               break;
            }
            foreach (Sims3.UI.Store.IFeaturedStoreItem storeItem in storeItems)
            {
               if (storeItem.InstanceID == instanceID)
               {
                  OnNewCASPartAdded();
                  return;
               }
            }
         }
      }

      /// <summary>
      /// While a modal dialog is up, the stopwatch is reset on each tick, so the first tick
      /// afterwards measures only from that reset. Elapsed time is capped at 0.2 seconds: after a
      /// 1.5 second stall the rows advance by 0.2.
      /// </summary>
      private void OnTick(WindowBase sender, UIEventArgs args)
      {
         if (UIManager.IsModal())
         {
            mStopWatch.Reset();
            return;
         }
         float elapsed = mStopWatch.GetElapsedTimeFloat();
         mStopWatch.Restart();
         elapsed = System.Math.Min(elapsed, 0.2f);
         if (mCurrentFocusedRow != null)
         {
            mCurrentFocusedRow.Update(elapsed);
         }
         if (mTempFocusedRow != null)
         {
            mTempFocusedRow.Update(elapsed);
         }
      }

      /// <summary>
      /// Deletes the current user preset. It drops the preset from mPartPresetsList, removes it
      /// from ObjectDesigner and rebuilds that part's row. The sort button's Tag is then recomputed
      /// as whether any row still has filterable content, stopping at the first such row, and the
      /// filter button state is refreshed from it.
      /// </summary>
      private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         if (mCurrentPreset != null && mCurrentPreset.Valid)
         {
            mPartPresetsList.Remove(mCurrentPreset);
            // The designer is pointed at the preset's part before the removal call, which receives
            // only the preset ID.
            Sims3.SimIFace.ObjectDesigner.SetCASPart(mCurrentPreset.mPart.Key);
            Sims3.SimIFace.ObjectDesigner.RemoveDesignPresetById(mCurrentPreset.mPresetId);
            CASClothingRow cASClothingRow = FindRow(mCurrentPreset.mPart);
            if (cASClothingRow != null)
            {
               cASClothingRow.CreateGridItems(true);
               cASClothingRow.PopulateGrid(true);
               UpdateButtons(cASClothingRow.SelectedType);
            }
            bool tag = false;
            ItemGrid clothingTypesGrid = mClothingTypesGrid;
            System.Collections.Generic.List<ItemGridCellItem> items = clothingTypesGrid.Items;
            foreach (ItemGridCellItem cellItem in items)
            {
               CASClothingRow cASClothingRow2 = (CASClothingRow)cellItem.mWin;
               if (cASClothingRow2.HasFilterableContent)
               {
                  tag = true;
                  break;
               }
            }
            mSortButton.Tag = tag;
            mContentTypeFilter.UpdateFilterButtonState();
         }
      }

      private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // The filter panel follows the sort button's toggled state.
         mContentTypeFilter.Visible = eventArgs.ButtonSelected;
      }

      /// <summary>
      /// Saves the worn part's current design as a new preset. The model supplies the preset
      /// string, ObjectDesigner stores it for the part set just before and returns its index, and
      /// PresetAddedForPart refreshes the thumbnail and the row. In the accessory category the worn
      /// part is looked up by sAccessoriesSelection; nothing happens when nothing is worn.
      /// </summary>
      private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         Sims3.SimIFace.CAS.CASPart wornPart = GetWornPart(mCurrentPart);
         if (mCurrentPart == Sims3.SimIFace.CAS.BodyTypes.Accessories)
         {
            wornPart = GetWornPart((Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection);
         }
         if (wornPart.Key != mInvalidCASPart.Key)
         {
            Sims3.SimIFace.ObjectDesigner.SetCASPart(wornPart.Key);
            string designPreset = mModel.GetDesignPreset(wornPart);
            uint presetIdIndex = Sims3.SimIFace.ObjectDesigner.AddDesignPreset(designPreset);
            PresetAddedForPart(wornPart, presetIdIndex);
            mSortButton.Tag = true;
            mContentTypeFilter.UpdateFilterButtonState();
         }
      }

      private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         Sims3.SimIFace.CAS.CASPart wornPart = GetWornPart(mCurrentPart);
         if (mCurrentPart == Sims3.SimIFace.CAS.BodyTypes.Accessories)
         {
            wornPart = GetWornPart((Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection);
         }
         if (wornPart.Key != mInvalidCASPart.Key)
         {
            // The share flow runs as a one-shot simulator task rather than inside the click
            // handler; ShareDialogTask looks up the worn part again when it runs.
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
         }
      }

      /// <summary>
      /// Picks the part to open in the designer. It tries the selected accessory first and, in the
      /// accessory category only, the first patterned part among mAccessoryCategories. After that
      /// it tries the upper body, the lower body and finally the full body. Every step except the
      /// last needs a valid key and at least one pattern; the full body part is passed on whenever
      /// its key is valid. For example, a sim with a patterned bottom and an unpatterned top opens
      /// the bottom.
      /// </summary>
      private void OnDesignButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         Sims3.SimIFace.CAS.CASPart wornPart = GetWornPart(mCurrentPart);
         if (mCurrentPart == Sims3.SimIFace.CAS.BodyTypes.Accessories)
         {
            wornPart = GetWornPart((Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection);
            if (wornPart.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) == 0)
            {
               foreach (Sims3.SimIFace.CAS.BodyTypes accessoryType in mAccessoryCategories)
               {
                  wornPart = GetWornPart(accessoryType);
                  if (wornPart.Key != mInvalidCASPart.Key && CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) != 0)
                  {
                     break;
                  }
               }
            }
         }
         if (wornPart.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) == 0)
         {
            wornPart = GetWornPart(Sims3.SimIFace.CAS.BodyTypes.UpperBody);
            if (wornPart.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) == 0)
            {
               wornPart = GetWornPart(Sims3.SimIFace.CAS.BodyTypes.LowerBody);
               if (wornPart.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) == 0)
               {
                  wornPart = GetWornPart(Sims3.SimIFace.CAS.BodyTypes.FullBody);
               }
            }
         }
         if (wornPart.Key != mInvalidCASPart.Key)
         {
            CASCompositorController.Instance.SetTargetObject(wornPart);
         }
      }

      /// <summary>
      /// Reads gSingleton when the task runs, reloads the design preset for the worn part and asks
      /// CASController for share input; a null response skips sharing. Otherwise a progress dialog
      /// opens. If ShareDesignPreset succeeds, the method returns with the dialog still open. If
      /// there is no current preset or the call fails, the dialog closes and an export error is
      /// shown.
      /// </summary>
      private static void ShareDialogTask()
      {
         Sims3.SimIFace.CAS.CASPart wornPart;
         if (gSingleton.mCurrentPart == Sims3.SimIFace.CAS.BodyTypes.Accessories)
         {
            wornPart = gSingleton.GetWornPart((Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection);
         }
         else
         {
            wornPart = gSingleton.GetWornPart(gSingleton.mCurrentPart);
         }
         Sims3.SimIFace.ObjectDesigner.SetCASPart(wornPart.Key);
         string designPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);
         System.Collections.Generic.List<string> shareResponse = CASController.ShareDialogResponse("Clothing Design");
         if (shareResponse != null)
         {
            ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
            if (gSingleton.mCurrentPreset != null && Sims3.SimIFace.ObjectDesigner.ShareDesignPreset(shareResponse[0], designPreset, shareResponse[1], gSingleton.mCurrentPreset.mPresetId))
            {
               return;
            }
            ProgressDialog.Close();
            CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
         }
      }

      /// <summary>
      /// Picks a random preset from mPartPresetsList and requests it on the sim. The index is count
      /// × NextDouble truncated: with 5 presets and 0.63 it is 3. The draw repeats while the pick
      /// belongs to the part already worn for mCurrentPart, unless the list holds only one preset.
      /// A preset with a string is applied with that string; otherwise the bare part is added.
      /// Finally the types grid selection is cleared.
      /// </summary>
      private void OnButtonRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         int count = mPartPresetsList.Count;
         if (count == 0)
         {
            return;
         }
         CASPartPreset cASPartPreset;
         do
         {
            int index = (int)((double)count * Sims3.SimIFace.RandomGen.NextDouble());
            cASPartPreset = (CASPartPreset)mPartPresetsList[index];
         }
         while (count != 1 && cASPartPreset.mPart.Key == GetWornPart(mCurrentPart).Key);
         if (cASPartPreset != null)
         {
            if (cASPartPreset.mPresetString != null)
            {
               mModel.RequestAddCASPart(cASPartPreset.mPart, cASPartPreset.mPresetString);
            }
            else
            {
               mModel.RequestAddCASPart(cASPartPreset.mPart, false);
            }
            mClothingTypesGrid.SelectedItem = -1;
         }
      }

      /// <summary>
      /// Switches category only when a different button is clicked, so clicking the current
      /// category does not rebuild the grid; the case values are the category button IDs from
      /// ControlIDs.
      /// </summary>
      private void OnCategoryButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         switch (eventArgs.ButtonID)
         {
            case 0x5DBCF11U:
               if (CurrentTypeCategory != Category.Tops)
               {
                  SetTypeCategory(Category.Tops);
               }
               break;
            case 0x5DBCF12U:
               if (CurrentTypeCategory != Category.Bottoms)
               {
                  SetTypeCategory(Category.Bottoms);
               }
               break;
            case 0x5DBCF13U:
               if (CurrentTypeCategory != Category.Shoes)
               {
                  SetTypeCategory(Category.Shoes);
               }
               break;
            case 0x5DBCF14U:
               if (CurrentTypeCategory != Category.Outfits)
               {
                  SetTypeCategory(Category.Outfits);
               }
               break;
            case 0x5DBCF90U:
               if (CurrentTypeCategory != Category.Accessories)
               {
                  SetTypeCategory(Category.Accessories);
               }
               break;
            case 0x5DBCF1BU:
               if (CurrentTypeCategory != Category.CollarBridle)
               {
                  SetTypeCategory(Category.CollarBridle);
               }
               break;
            case 0x5DBCF1CU:
               if (CurrentTypeCategory != Category.Saddles)
               {
                  SetTypeCategory(Category.Saddles);
               }
               break;
         }
      }

      /// <summary>
      /// Handles a grid cell whose tag is either a CASPartPreset or a bare CASPart; a cell without
      /// a window clears the grid selection. For accessory types, the invalid-key entry removes
      /// every part of the type, and any other part acts only if it is not already worn. For other
      /// types, the click acts only when the part differs from the one worn. A preset with a string
      /// is committed to the part instead of adding it.
      /// </summary>
      private void OnTypesGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
      {
         if (itemClicked.mWin == null)
         {
            sender.SelectedItem = -1;
            return;
         }
         mCurrentPreset = new CASPartPreset();
         Sims3.SimIFace.CAS.CASPart cASPart;
         if (itemClicked.mTag is CASPartPreset)
         {
            CASPartPreset cASPartPreset = itemClicked.mTag as CASPartPreset;
            cASPart = cASPartPreset.mPart;
         }
         else
         {
            cASPart = (Sims3.SimIFace.CAS.CASPart)itemClicked.mTag;
         }
         if (IsAccessoryType(mCurrentPart))
         {
            if (cASPart.Key == mInvalidCASPart.Key)
            {
               RemoveAllPartsOfType(mCurrentPart);
               return;
            }
            if (!IsWearingPart(cASPart))
            {
               if (itemClicked.mTag is CASPartPreset)
               {
                  CASPartPreset cASPartPreset2 = itemClicked.mTag as CASPartPreset;
                  mCurrentPreset = cASPartPreset2;
                  if (cASPartPreset2.mPresetString != null)
                  {
                     mModel.RequestCommitPresetToPart(cASPart, cASPartPreset2.mPresetString);
                     return;
                  }
               }
               else
               {
                  mModel.RequestAddCASPart(cASPart, false);
               }
            }
         }
         else
         {
            if (cASPart.Key != GetWornPart(mCurrentPart).Key)
            {
               if (itemClicked.mTag is CASPartPreset)
               {
                  CASPartPreset cASPartPreset3 = itemClicked.mTag as CASPartPreset;
                  mCurrentPreset = cASPartPreset3;
                  if (cASPartPreset3.mPresetString != null)
                  {
                     mModel.RequestCommitPresetToPart(cASPart, cASPartPreset3.mPresetString);
                     return;
                  }
               }
               else
               {
                  mModel.RequestAddCASPart(cASPart, false);
               }
            }
         }
      }

      /// <summary>
      /// After an undo or redo, clears grid selection and focus, then rebuilds every row that still
      /// has a selection. The first such row takes focus. A later row takes focus over only if its
      /// body type equals the accessory selection captured before the loop. For example, with
      /// selected Hat and Glasses rows and Glasses remembered, Hat is focused first and Glasses
      /// ends with the focus, arrow glow and button state.
      /// </summary>
      private void OnUndoRedo()
      {
         mClothingTypesGrid.SelectedItem = -1;
         ItemGrid clothingTypesGrid = mClothingTypesGrid;
         System.Collections.Generic.List<ItemGridCellItem> items = clothingTypesGrid.Items;
         int rowIndex = 0;
         if (mCurrentFocusedRow != null)
         {
            mCurrentFocusedRow.SetArrowGlow(false);
         }
         mCurrentFocusedRow = null;
         // Captured before the loop because the loop itself rewrites sAccessoriesSelection.
         int accessorySelection = sAccessoriesSelection;
         foreach (ItemGridCellItem cellItem in items)
         {
            CASClothingRow cASClothingRow = cellItem.mWin as CASClothingRow;
            if (cASClothingRow != null)
            {
               if (cASClothingRow.SelectedItem != -1)
               {
                  cASClothingRow.CreateGridItems(true);
                  cASClothingRow.PopulateGrid(true);
                  if (mCurrentFocusedRow == null || accessorySelection == (int)cASClothingRow.CASPart.BodyType)
                  {
                     if (mCurrentFocusedRow != null)
                     {
                        mCurrentFocusedRow.SetArrowGlow(false);
                     }
                     mClothingTypesGrid.SelectedItem = rowIndex;
                     mCurrentFocusedRow = cASClothingRow;
                     mCurrentFocusedRow.SetArrowGlow(true);
                     UpdateButtons(cASClothingRow.SelectedType);
                     if (IsAccessoryType(cASClothingRow.CASPart.BodyType))
                     {
                        sAccessoriesSelection = (int)cASClothingRow.CASPart.BodyType;
                     }
                     mCurrentPreset = (cASClothingRow.Selection as CASPartPreset);
                  }
               }
               // Only rows that are CASClothingRow are counted, so rowIndex matches the grid index only
               // when every item is a row.
               rowIndex++;
            }
         }
      }

      /// <summary>
      /// Adding or removing a part can change whether the worn collar is designable.
      /// </summary>
      private void OnCASPartAddedRemoved(Sims3.SimIFace.CAS.CASPart part)
      {
         UpdateDesignModeAvailability();
      }

      /// <summary>
      /// After a fade-out, the panel unloads through a simulator task and the compositor's design
      /// tool is switched off. After a fade-in, the fade duration is restored, since Activate may
      /// have set it to zero. The category is then reapplied, falling back when nothing is worn for
      /// it: humans get Tops, or Outfits if no top is worn, and other species get CollarBridle. The
      /// event is marked handled in both cases.
      /// </summary>
      private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
      {
         if (!Visible)
         {
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(Unload));
            if (CASCompositorController.Instance != null)
            {
               CASCompositorController.Instance.DesignModeToolActive = false;
            }
         }
         else
         {
            mFadeEffect.Duration = mFadeTime;
            Sims3.SimIFace.CAS.BodyTypes bodyType = GetBodyTypeFromCategory(sCurrentTypeCategory);
            if (bodyType == Sims3.SimIFace.CAS.BodyTypes.Accessories)
            {
               bodyType = (Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection;
            }
            if (GetWornPart(bodyType).Key == Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
            {
               if (this.mbIsHuman)
               {
                  sCurrentTypeCategory = Category.Tops;
                  if (GetWornPart(Sims3.SimIFace.CAS.BodyTypes.UpperBody).Key == Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
                  {
                     sCurrentTypeCategory = Category.Outfits;
                  }
               }
               else
               {
                  sCurrentTypeCategory = Category.CollarBridle;
               }
            }
            SetTypeCategory(CurrentTypeCategory);
         }
         mFading = false;
         args.Handled = true;
      }

      /// <summary>
      /// Asks the model for all worn parts of the part's body type and tests membership with
      /// List.Contains, which uses CASPart equality.
      /// </summary>
      private bool IsWearingPart(Sims3.SimIFace.CAS.CASPart part)
      {
         System.Collections.Generic.List<Sims3.SimIFace.CAS.CASPart> wornParts = mModel.GetWornParts(part.BodyType);
         return wornParts.Contains(part);
      }

      /// <summary>
      /// Collars count as accessories except for horses, whose collar slot is the bridle category;
      /// BodyTypeCategoryUtils decides every other type.
      /// </summary>
      public bool IsAccessoryType(Sims3.SimIFace.CAS.BodyTypes type)
      {
         return (type == Sims3.SimIFace.CAS.BodyTypes.Collar && this.mModel.Species != Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse) || Sims3.SimIFace.CAS.BodyTypeCategoryUtils.IsTypeAccessory(type);
      }

      /// <summary>
      /// Requests removal of each worn part of the type; when none is worn, no request is made.
      /// </summary>
      private void RemoveAllPartsOfType(Sims3.SimIFace.CAS.BodyTypes type)
      {
         System.Collections.Generic.List<Sims3.SimIFace.CAS.CASPart> wornParts = mModel.GetWornParts(type);
         foreach (Sims3.SimIFace.CAS.CASPart wornPart in wornParts)
         {
            mModel.RequestRemoveCASPart(wornPart);
         }
      }

      /// <summary>
      /// Returns only the first worn part of the type. When none is worn it returns the shared
      /// sentinel, so callers compare keys instead of testing for null.
      /// </summary>
      public Sims3.SimIFace.CAS.CASPart GetWornPart(Sims3.SimIFace.CAS.BodyTypes bodyType)
      {
         System.Collections.Generic.List<Sims3.SimIFace.CAS.CASPart> wornParts = mModel.GetWornParts(bodyType);
         if (wornParts.Count > 0)
         {
            return wornParts[0];
         }
         return mInvalidCASPart;
      }

      /// <summary>
      /// An invalid key yields an empty name without any lookup.
      /// </summary>
      public string GetPartName(Sims3.SimIFace.CAS.CASPart part)
      {
         if (part.Key == Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
         {
            return "";
         }
         return Sims3.SimIFace.CAS.CASUtils.PartDataGetName(part.Key);
      }

      /// <summary>
      /// Maps each category to the body type used for part queries; Saddles maps to Saddle only,
      /// although SetBodyType also sends riding crops and saddle bags to Saddles.
      /// </summary>
      private Sims3.SimIFace.CAS.BodyTypes GetBodyTypeFromCategory(Category c)
      {
         switch (c)
         {
            case Category.Tops:
               return Sims3.SimIFace.CAS.BodyTypes.UpperBody;
            case Category.Bottoms:
               return Sims3.SimIFace.CAS.BodyTypes.LowerBody;
            case Category.Shoes:
               return Sims3.SimIFace.CAS.BodyTypes.Shoes;
            case Category.Outfits:
               return Sims3.SimIFace.CAS.BodyTypes.FullBody;
            case Category.Accessories:
               return Sims3.SimIFace.CAS.BodyTypes.Accessories;
            case Category.CollarBridle:
               return Sims3.SimIFace.CAS.BodyTypes.Collar;
            case Category.Saddles:
               return Sims3.SimIFace.CAS.BodyTypes.Saddle;
            default:
               // Unknown categories, Count included, fall back to UpperBody.
               return Sims3.SimIFace.CAS.BodyTypes.UpperBody;
         }
      }

      /// <summary>
      /// True when the part's category flags share any bit with the current outfit style, so a part
      /// flagged for several styles matches each of them.
      /// </summary>
      public bool PartMatchesStyle(Sims3.SimIFace.CAS.CASPart part)
      {
         return ((long)part.CategoryFlags & (long)mCurrentStyleCategory) != 0L;
      }

      /// <summary>
      /// Rebuilds mPartsList for the current body type. Outside the accessory category with the
      /// clothing filter on, the store's featured list comes first, even when empty, followed by
      /// visible parts of the current style. With the filter off, no store list is added and parts
      /// of every style are listed. In the accessory category, featured items and parts of every
      /// accessory type are merged, and the store list is added only when it is not empty.
      /// </summary>
      private void LoadParts()
      {
         mPartsList.Clear();
         System.Collections.ArrayList visibleParts = null;
         if (mCurrentPart != Sims3.SimIFace.CAS.BodyTypes.Accessories)
         {
            if (CASController.Singleton.DisableClothingFilter)
            {
               visibleParts = mModel.GetVisibleCASParts(mCurrentPart, uint.MaxValue);
            }
            else
            {
               mPartsList.Add(Responder.Instance.StoreUI.GetCASFeaturedStoreItems(mCurrentPart, mCurrentStyleCategory, mAgeGenderFlags, false));
               visibleParts = mModel.GetVisibleCASParts(mCurrentPart, (uint)mCurrentStyleCategory);
            }
         }
         else
         {
            visibleParts = new System.Collections.ArrayList();
            System.Collections.Generic.List<object> storeItems = new System.Collections.Generic.List<object>();
            foreach (Sims3.SimIFace.CAS.BodyTypes type in mAccessoryCategories)
            {
               storeItems.AddRange(Responder.Instance.StoreUI.GetCASFeaturedStoreItems(type, mCurrentStyleCategory, mAgeGenderFlags, false));
               if (CASController.Singleton.DisableClothingFilter)
               {
                  visibleParts.AddRange(mModel.GetVisibleCASParts(type, uint.MaxValue));
               }
               else
               {
                  visibleParts.AddRange(mModel.GetVisibleCASParts(type, (uint)mCurrentStyleCategory));
               }
            }
            if (storeItems.Count > 0)
            {
               mPartsList.Add(storeItems);
            }
         }
         foreach (Sims3.SimIFace.CAS.CASPart part in visibleParts)
         {
            mPartsList.Add(part);
         }
      }

      /// <summary>
      /// Only a non-horse collar can disable the design button, and only when no worn collar has a
      /// valid key and patterns; in that case the tooltip switches to the no-collar caption.
      /// </summary>
      private void UpdateDesignModeAvailability()
      {
         bool enabled = false;
         if (mCurrentPart == Sims3.SimIFace.CAS.BodyTypes.Collar && mModel.Species != Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse)
         {
            Sims3.SimIFace.CAS.CASPart wornPart = GetWornPart(mCurrentPart);
            if (wornPart.Key != mInvalidCASPart.Key && CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(wornPart)) != 0)
            {
               enabled = true;
            }
         }
         else
         {
            enabled = true;
         }
         mDesignButton.Enabled = enabled;
         string tooltipId;
         if (enabled)
         {
            tooltipId = "Ui/Caption/CAS/Global:Design";
         }
         else
         {
            tooltipId = "Ui/Caption/CAS/Clothing:NoCollar";
         }
         mDesignButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(tooltipId, new object[0]);
      }

      /// <summary>
      /// A row calls this when one of its items is selected. It clears the selection of every other
      /// row with the same body type, and it also treats glasses and either earring as clashing.
      /// That mirrors SelectItem, which removes earrings when glasses are chosen and glasses when
      /// an earring is. Every grid item is cast to CASClothingRow here.
      /// </summary>
      public void OnRowInItemSelected(CASClothingRow row, Sims3.SimIFace.CAS.BodyTypes bodyType)
      {
         ItemGrid clothingTypesGrid = mClothingTypesGrid;
         System.Collections.Generic.List<ItemGridCellItem> items = clothingTypesGrid.Items;
         foreach (ItemGridCellItem cellItem in items)
         {
            CASClothingRow cASClothingRow = (CASClothingRow)cellItem.mWin;
            if (cASClothingRow != row)
            {
               if (cASClothingRow.CASPart.BodyType == bodyType || (cASClothingRow.CASPart.BodyType == Sims3.SimIFace.CAS.BodyTypes.RightEarRing && bodyType == Sims3.SimIFace.CAS.BodyTypes.Glasses) || (cASClothingRow.CASPart.BodyType == Sims3.SimIFace.CAS.BodyTypes.Glasses && bodyType == Sims3.SimIFace.CAS.BodyTypes.RightEarRing) || (cASClothingRow.CASPart.BodyType == Sims3.SimIFace.CAS.BodyTypes.LeftEarRing && bodyType == Sims3.SimIFace.CAS.BodyTypes.Glasses) || (cASClothingRow.CASPart.BodyType == Sims3.SimIFace.CAS.BodyTypes.Glasses && bodyType == Sims3.SimIFace.CAS.BodyTypes.LeftEarRing))
               {
                  cASClothingRow.SelectedItem = -1;
               }
            }
         }
         UpdateButtons(row.SelectedType);
      }

      /// <summary>
      /// Applies a row's choice. For accessory types the invalid-key entry removes all parts of the
      /// current type; any other part is added, its type is remembered and its camera is used, and
      /// glasses and earrings displace each other. For other types the part is added only when it
      /// differs from the worn one. A preset with a string is added with the part, or committed to
      /// the existing part when nothing is being added. Without a preset, an added part also moves
      /// the selection grid to its body type. The click sound plays in every case.
      /// </summary>
      public void SelectItem(Sims3.SimIFace.CAS.CASPart part, CASPartPreset preset)
      {
         bool addPart = false;
         if (IsAccessoryType(mCurrentPart))
         {
            if (part.Key == mInvalidCASPart.Key)
            {
               RemoveAllPartsOfType(mCurrentPart);
               sAccessoriesSelection = (int)mCurrentPart;
            }
            else
            {
               addPart = true;
               sAccessoriesSelection = (int)part.BodyType;
               CASController.Singleton.SetAccessoryCam(part.BodyType, true);
               if (part.BodyType == Sims3.SimIFace.CAS.BodyTypes.Glasses)
               {
                  RemoveAllPartsOfType(Sims3.SimIFace.CAS.BodyTypes.LeftEarRing);
                  RemoveAllPartsOfType(Sims3.SimIFace.CAS.BodyTypes.RightEarRing);
               }
               else if (part.BodyType == Sims3.SimIFace.CAS.BodyTypes.LeftEarRing || part.BodyType == Sims3.SimIFace.CAS.BodyTypes.RightEarRing)
               {
                  RemoveAllPartsOfType(Sims3.SimIFace.CAS.BodyTypes.Glasses);
               }
            }
         }
         else
         {
            if (part.Key != GetWornPart(mCurrentPart).Key)
            {
               addPart = true;
            }
         }
         if (preset != null)
         {
            mCurrentPreset = preset;
            if (preset.mPresetString != null)
            {
               if (addPart)
               {
                  mModel.RequestAddCASPart(part, preset.mPresetString);
               }
               else
               {
                  mModel.RequestCommitPresetToPart(part, preset.mPresetString);
               }
            }
         }
         else if (addPart)
         {
            mModel.RequestAddCASPart(part, false);
            CASSelectionGrid.SetSelectionIndex((uint)part.BodyType);
         }
         Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
      }

      /// <summary>
      /// Removes every worn part of the given type and plays the click sound even when nothing was
      /// worn.
      /// </summary>
      public void RemoveItem(Sims3.SimIFace.CAS.BodyTypes partType)
      {
         RemoveAllPartsOfType(partType);
         Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
      }

      /// <summary>
      /// Returns the first row whose part has the same key, or null when none does.
      /// </summary>
      internal CASClothingRow FindRow(Sims3.SimIFace.CAS.CASPart part)
      {
         ItemGrid clothingTypesGrid = mClothingTypesGrid;
         System.Collections.Generic.List<ItemGridCellItem> items = clothingTypesGrid.Items;
         foreach (ItemGridCellItem cellItem in items)
         {
            CASClothingRow cASClothingRow = (CASClothingRow)cellItem.mWin;
            if (cASClothingRow.CASPart.Key == part.Key)
            {
               return cASClothingRow;
            }
         }
         return null;
      }

      /// <summary>
      /// Maps the row's selection type to button states: with nothing selected all three are
      /// disabled, a temporary design can only be saved, a user preset can be trashed or shared,
      /// and any other type disables all three.
      /// </summary>
      public void UpdateButtons(CASClothingRow.SelectedTypes selectedType)
      {
         switch (selectedType)
         {
            case CASClothingRow.SelectedTypes.None:
               mTrashButton.Enabled = false;
               mShareButton.Enabled = false;
               mSaveButton.Enabled = false;
               return;
            case CASClothingRow.SelectedTypes.Temp:
               mTrashButton.Enabled = false;
               mShareButton.Enabled = false;
               mSaveButton.Enabled = true;
               return;
            case CASClothingRow.SelectedTypes.UserPreset:
               mTrashButton.Enabled = true;
               mShareButton.Enabled = true;
               mSaveButton.Enabled = false;
               return;
            default:
               mTrashButton.Enabled = false;
               mShareButton.Enabled = false;
               mSaveButton.Enabled = false;
               return;
         }
      }

      private void PopulateTypesGrid()
      {
         PopulateGrid();
      }

      /// <summary>
      /// Clears the grid and hands mPartsList to BeginPopulating with AddGridItem as the per-entry
      /// callback. The career style is detected by comparing the caption that SetState wrote with
      /// the localized Career name. For the outfit at index 0 the finished event fires at once, and
      /// the grid stays empty unless career access is allowed or a uniform is being edited.
      /// Otherwise all selection state and buttons are reset, and the sort Tag starts false so each
      /// row can OR into it.
      /// </summary>
      private void PopulateGrid()
      {
         ItemGrid clothingTypesGrid = mClothingTypesGrid;
         clothingTypesGrid.Clear();
         if (mCategoryText.Caption.Equals(GetClothingStateName(CASClothingState.Career)))
         {
            ICASModel cASModel = Responder.Instance.CASModel;
            int outfitIndex = cASModel.OutfitIndex;
            if (outfitIndex == 0)
            {
               if (CASClothingCategory.dg != null)
               {
                  CASClothingCategory.dg();
               }
               if (!CASController.Singleton.AccessCareer && !Responder.Instance.CASModel.IsEditingUniform)
               {
                  return;
               }
            }
         }
         mCurrentPreset = null;
         mCurrentFocusedRow = null;
         mTempFocusedRow = null;
         mSelectedType = CASClothingRow.SelectedTypes.None;
         mShareButton.Enabled = false;
         mTrashButton.Enabled = false;
         mSaveButton.Enabled = false;
         mSortButton.Enabled = false;
         mSortButton.Tag = false;
         Sims3.SimIFace.ResourceKey gridRowKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("CASClothingRow", 0u);
         clothingTypesGrid.BeginPopulating(AddGridItem, mPartsList, 3, gridRowKey, null);
      }

      /// <summary>
      /// Called for each mPartsList entry. A CASPart becomes a row that is added, and returns true,
      /// only if it creates at least one item. A store-item list becomes a row that returns true
      /// even when it is left out for having no items. A null entry ends population: the filter and
      /// action buttons are refreshed from the collected state and the finished event is raised.
      /// </summary>
      private bool AddGridItem(ItemGrid grid, object current, Sims3.SimIFace.ResourceKey layoutKey, object context)
      {
         bool result = false;
         if (current != null)
         {
            if (current is Sims3.SimIFace.CAS.CASPart)
            {
               Sims3.SimIFace.CAS.CASPart cASPart = (Sims3.SimIFace.CAS.CASPart)current;
               Layout layout = UIManager.LoadLayout(layoutKey);
               CASClothingRow cASClothingRow = layout.GetWindowByExportID(1u) as CASClothingRow;
               cASClothingRow.UseEp5AsBaseContent = mIsEp5Base;
               cASClothingRow.CASPart = cASPart;
               cASClothingRow.RowController = this;
               System.Collections.ArrayList arrayList = cASClothingRow.CreateGridItems(true);
               mSortButton.Tag = ((bool)mSortButton.Tag | cASClothingRow.HasFilterableContent);
               if (arrayList.Count > 0)
               {
                  grid.AddItem(new ItemGridCellItem(cASClothingRow, null));
                  result = true;
                  // Among accessory rows, if the remembered accessory type is worn, only its row
                  // is selected; otherwise each selected accessory row claims the selection in
                  // turn, so the last one wins and becomes the remembered type. Non-accessory rows
                  // also overwrite each other, so the last one wins. grid.Count − 1 is the index
                  // of the row just added.
                  if (cASClothingRow.SelectedItem != -1)
                  {
                     if (IsAccessoryType(cASPart.BodyType))
                     {
                        if (GetWornPart((Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection).Key != Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
                        {
                           if ((int)cASPart.BodyType == sAccessoriesSelection)
                           {
                              grid.SelectedItem = grid.Count - 1;
                              mSelectedType = cASClothingRow.SelectedType;
                              sAccessoriesSelection = (int)cASPart.BodyType;
                              mCurrentPreset = (cASClothingRow.Selection as CASPartPreset);
                           }
                        }
                        else
                        {
                           grid.SelectedItem = grid.Count - 1;
                           mSelectedType = cASClothingRow.SelectedType;
                           sAccessoriesSelection = (int)cASPart.BodyType;
                           mCurrentPreset = (cASClothingRow.Selection as CASPartPreset);
                        }
                     }
                     else
                     {
                        grid.SelectedItem = grid.Count - 1;
                        mSelectedType = cASClothingRow.SelectedType;
                        mCurrentPreset = (cASClothingRow.Selection as CASPartPreset);
                     }
                  }
               }
            }
            else
            {
               System.Collections.Generic.List<object> storeItems = current as System.Collections.Generic.List<object>;
               if (storeItems != null)
               {
                  Layout layout2 = UIManager.LoadLayout(layoutKey);
                  CASClothingRow cASClothingRow2 = layout2.GetWindowByExportID(1u) as CASClothingRow;
                  cASClothingRow2.ObjectOfInterest = storeItems;
                  cASClothingRow2.RowController = this;
                  System.Collections.ArrayList arrayList2 = cASClothingRow2.CreateGridItems(true);
                  mSortButton.Tag = ((bool)mSortButton.Tag | cASClothingRow2.HasFilterableContent);
                  if (arrayList2.Count > 0)
                  {
                     grid.AddItem(new ItemGridCellItem(cASClothingRow2, null));
                  }
                  result = true;
               }
            }
         }
         else
         {
            mContentTypeFilter.UpdateFilterButtonState();
            UpdateButtons(mSelectedType);
            if (CASClothingCategory.dg != null)
            {
               CASClothingCategory.dg();
            }
         }
         return result;
      }

      /// <summary>
      /// Builds the caption key from the enum member's name; PopulateGrid relies on this to
      /// recognise the career state.
      /// </summary>
      private string GetClothingStateName(CASClothingState state)
      {
         return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Clothing:" + state.ToString(), new object[0]);
      }

      /// <summary>
      /// None, Summary and Glasses close the panel. The selection index is reset unless the
      /// designer is the top state, the camera is chosen by species, model handlers are detached,
      /// the filter is hidden and UINodeShutdown is raised. The panel then unloads at once when
      /// there is no fade or it is already hidden; otherwise it is hidden and OnFadeFinished
      /// unloads it. Every other state makes this the current UI node, sets the caption and maps to
      /// an outfit style; the default case keeps the previous style.
      /// </summary>
      public void SetState(CASState state)
      {
         switch (state.mClothingState)
         {
            case CASClothingState.None:
            case CASClothingState.Summary:
            case CASClothingState.Glasses:
               if (state.mTopState != CASTopState.Designer)
               {
                  Responder.Instance.CASModel.SelectionIndex = 0u;
               }
               if (mbIsHuman)
               {
                  CASController.Singleton.SetTopCam(true);
               }
               else if (mModel.Species == Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse)
               {
                  CASController.Singleton.SetFullbodyCam(true);
               }
               else
               {
                  CASController.Singleton.SetCollarCam(true);
               }
               mModel.UndoSelected -= OnUndoRedo;
               mModel.RedoSelected -= OnUndoRedo;
               mModel.OnCASPartAdded -= OnCASPartAddedRemoved;
               mModel.OnCASPartRemoved -= OnCASPartAddedRemoved;
               mSortButton.Selected = false;
               mContentTypeFilter.Visible = false;
               if (this.UINodeShutdown != null)
               {
                  this.UINodeShutdown(state);
               }
               if (mFadeEffect == null || !Visible)
               {
                  Unload();
                  if (CASCompositorController.Instance != null)
                  {
                     CASCompositorController.Instance.DesignModeToolActive = false;
                     return;
                  }
               }
               else
               {
                  Visible = false;
                  return;
               }
               break;
            case CASClothingState.Everyday:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Everyday;
               break;
            case CASClothingState.Formal:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Formal;
               break;
            case CASClothingState.Career:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Career;
               break;
            case CASClothingState.Exercise:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               // The Exercise state maps to the Athletic style.
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Athletic;
               break;
            case CASClothingState.Sleepwear:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Sleepwear;
               break;
            case CASClothingState.Swimwear:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Swimwear;
               break;
            case CASClothingState.Bridle:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               // The Bridle state maps to the Dressage style.
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Dressage;
               break;
            case CASClothingState.Racing:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Racing;
               break;
            case CASClothingState.Jumping:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Jumping;
               break;
            case CASClothingState.Naked:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Naked;
               break;
            case CASClothingState.Outerwear:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               mCurrentStyleCategory = Sims3.SimIFace.CAS.OutfitCategories.Outerwear;
               break;
            default:
               CASController.Singleton.mCurrUINode = this;
               mCategoryText.Caption = GetClothingStateName(state.mClothingState);
               break;
         }
      }

      /// <summary>
      /// Shows the panel. With a fade effect and a hidden panel, only the fade duration is set
      /// here, zero for a fast transition, and OnFadeFinished applies the category later. Otherwise
      /// the category is applied now, with the same fallback as OnFadeFinished.
      /// </summary>
      public void Activate(bool fastTransition)
      {
         if (mFadeEffect != null && !Visible)
         {
            if (fastTransition)
            {
               mFadeEffect.Duration = 0f;
            }
            else
            {
               mFadeEffect.Duration = mFadeTime;
            }
         }
         else
         {
            Sims3.SimIFace.CAS.BodyTypes bodyType = GetBodyTypeFromCategory(sCurrentTypeCategory);
            if (bodyType == Sims3.SimIFace.CAS.BodyTypes.Accessories)
            {
               bodyType = (Sims3.SimIFace.CAS.BodyTypes)sAccessoriesSelection;
            }
            if (GetWornPart(bodyType).Key == Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
            {
               if (this.mbIsHuman)
               {
                  sCurrentTypeCategory = Category.Tops;
                  if (GetWornPart(Sims3.SimIFace.CAS.BodyTypes.UpperBody).Key == Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
                  {
                     sCurrentTypeCategory = Category.Outfits;
                  }
               }
               else
               {
                  sCurrentTypeCategory = Category.CollarBridle;
               }
            }
            SetTypeCategory(CurrentTypeCategory);
         }
         Visible = true;
      }

      /// <summary>
      /// Raised from SetState when the panel closes.
      /// </summary>
      public event UINodeShutdownCallback UINodeShutdown;
      /// <summary>
      /// Last accessory type chosen, stored as an int BodyTypes value; static, so it outlives
      /// Unload.
      /// </summary>
      private static int sAccessoriesSelection = 12;
      private static Layout sClothingCategoryLayout = null;
      /// <summary>
      /// Set by Load and cleared by Unload; the static handlers and ShareDialogTask reach the panel
      /// through it.
      /// </summary>
      internal static CASClothingCategory gSingleton = null;
   }
}
