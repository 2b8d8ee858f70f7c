/*
 * Builds a panel of checkable filter cells and uses them to decide which catalog objects stay in a
 * list. The cells are "everything", custom content, store, and one cell for each installed
 * single-bit product version. Each nested cell loads its own layout window, shows a localized
 * caption and icon, and raises events when its check state or search text changes. The panel's
 * handlers keep the "everything" cell exclusive of the others. After each change they swap the
 * icon on the button held in Tag and raise FiltersChanged. Callers then pass single objects or
 * lists to ObjectMatchesFilter or FilterObjects, which OR the answers of the checked cells and
 * also report whether the filter button should be enabled.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI
{
	public class CatalogProductFilter : Window
	{
		/// <summary>
		/// One checkable filter entry. Its Mode decides how it tests objects, and in ProductVersion
		/// mode mVersion names the pack whose bit it matches.
		/// </summary>
		private class Cell : Window
		{
			public enum Mode
			{
				Everything = 0,
				CustomContent = 1,
				Store = 2,
				ProductVersion = 3,
				FilterText = 4
			}

			/// <summary>
			/// The layout is loaded by this key, and the Cell window inside it is found by
			/// kExportGuid.
			/// </summary>
			private static readonly ResourceKey kLayoutKey = ResourceKey.CreateUILayoutKey("CatalogProductFilterCell", 0u);
			private static readonly int kExportGuid = 189776081;
			/// <summary>
			/// Guards SetIconAndCaption so captions and icons are applied once per cell.
			/// </summary>
			private bool mIconAndCaptionSet = false;
			/// <summary>
			/// The text box first shows the localized caption as a hint. This flag records that the
			/// hint was cleared and that TextChange is now hooked.
			/// </summary>
			private bool mInitialTextCleared = false;
			private Button mCheckBox = null;
			private TextEdit mTextBox = null;
			private Text mLabel = null;
			private Mode mMode = Mode.Everything;
			private bool mChecked;
			private ProductVersion mVersion;
			/// <summary>
			/// Holds trimmed, lower-cased search text. It is null until the first edit, and null or
			/// empty text matches every product.
			/// </summary>
			private string mFilterText = null;

			private static Cell CreateCell(Mode mode, ProductVersion version, bool isChecked)
			{
				Layout layout = UIManager.LoadLayout(kLayoutKey);
				// The layout builds the window, and the mode, version and check state are then
				// stored on the instance found by its export ID.
				Cell t = (Cell)layout.GetWindowByExportID(kExportGuid);
				t.mMode = mode;
				t.mVersion = version;
				t.mChecked = isChecked;
				return t;
			}

			public static Cell CreateCell(Mode mode, bool isChecked)
			{
				return CreateCell(mode, ProductVersion.Undefined, isChecked);
			}

			public static Cell CreateCell(ProductVersion version, bool isChecked)
			{
				return CreateCell(Mode.ProductVersion, version, isChecked);
			}
			public event VoidEventHandler CheckedChanged;

			public event VoidEventHandler TextFilterChanged;
			public Cell(uint winHandle)
				: base(winHandle)
			{
			}

			/// <summary>
			/// Child IDs 1, 2 and 3 are the check box, text edit and label. Pressing the text box
			/// primes it so the hint text gives way to typing.
			/// </summary>
			public override void Init()
			{
				base.Init();

				mCheckBox = (Button)GetChildByID(1, true);
				mTextBox = (TextEdit)GetChildByID(2, true);
				mLabel = (Text)GetChildByID(3, false);

				mCheckBox.Click += new UIEventHandler<UIButtonClickEventArgs>(CheckBox_Click);
				mTextBox.MouseDown += new UIEventHandler<UIMouseEventArgs>(TextBox_MouseDown);

				SetIconAndCaption();
				DataToForm();
			}

			public bool Checked
			{
				get { return mChecked; }
			}

			/// <summary>
			/// Sets the state without raising CheckedChanged, so the panel can enforce exclusivity
			/// without re-entering its own handlers. mChecked is updated before the box, so any
			/// click notification from that would find no change.
			/// </summary>
			public void SetChecked(bool isChecked)
			{
				mChecked = isChecked;
				DataToForm();
			}

			public Mode FilterMode
			{
				get { return mMode; }
			}

			/// <summary>
			/// Runs once. It drops the mouse-down hook and clears the hint before hooking
			/// TextChange, so clearing the hint cannot reach TextBox_TextChange.
			/// </summary>
			private void PrimeTextBox()
			{
				if (mInitialTextCleared) { return; }
				mInitialTextCleared = true;
				mTextBox.MouseDown -= new UIEventHandler<UIMouseEventArgs>(TextBox_MouseDown);
				mTextBox.Caption = "";
				mTextBox.TextChange += new UIEventHandler<UITextChangeEventArgs>(TextBox_TextChange);
			}

			/// <summary>
			/// The new state is read from the button. Events fire only on a real change, and
			/// checking the cell also primes its text box.
			/// </summary>
			private void CheckBox_Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
			{
				bool newCheckValue = mCheckBox.Selected;

				if (mChecked != newCheckValue)
				{
					mChecked = newCheckValue;
					if (Checked) { PrimeTextBox(); }

					if (CheckedChanged != null)
					{
						CheckedChanged();
					}
				}
			}

			private void TextBox_MouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
			{
				PrimeTextBox();
			}

			/// <summary>
			/// Text is normalized before comparing. After "chair" is stored, typing "Chair " yields
			/// "chair" again and raises nothing.
			/// </summary>
			private void TextBox_TextChange(WindowBase sender, UITextChangeEventArgs eventArgs)
			{
				string newFilterText = mTextBox.Caption.Trim().ToLower();

				if (mFilterText != newFilterText)
				{
					mFilterText = newFilterText;

					if (TextFilterChanged != null)
					{
						TextFilterChanged();
					}
				}
			}

			private void DataToForm()
			{
				mCheckBox.Selected = mChecked;
			}

			/// <summary>
			/// The label shows in every mode except FilterText, where the text box's grandparent
			/// container is shown and enabled instead. Fixed modes build their caption key from the
			/// enum name, so Store gives "...CatalogProductFilter:Store".
			/// </summary>
			private void SetIconAndCaption()
			{
				if (mIconAndCaptionSet) { return; }
				mIconAndCaptionSet = true;

				bool isTextFilter = (mMode == Mode.FilterText);
				mLabel.Visible = !isTextFilter;
				mTextBox.Parent.Parent.Visible = isTextFilter;
				mTextBox.Parent.Parent.Enabled = isTextFilter;

				string caption = null;
				string captionToRemove = null;
				switch (mMode)
				{
					case Mode.Everything:
					case Mode.CustomContent:
					case Mode.Store:
					case Mode.FilterText:
						caption = "Ui/Caption/BuildBuy/CatalogProductFilter:" + mMode;
						break;
					case Mode.ProductVersion:
						if (mVersion == ProductVersion.BaseGame)
						{
							// TS3 Base game
							caption = "Ui/Caption/BuildBuy/CatalogProductFilter:BaseGame";
						}
						else
						{
							string productName = mVersion.ToString();
							// A three-character name has each "P" replaced by "P0", so "EP1"
							// becomes "EP01" before being appended to "Engine:Caption".
							if (productName.Length == 3)
							{
								// Prefix single-digit packs
								productName = productName.Replace("P", "P0");
							}
							caption = "Engine:Caption" + productName;

							// Neighborhood StuffPack hack:
							captionToRemove = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/BuildBuy/CatalogProductFilter:StringToRemoveFromCaptions", new object[0]);
						}
						break;
				}

				string localizedCaption = Responder.Instance.LocalizationModel.LocalizeString(caption, new object[0]);

				TooltipText = localizedCaption;
				mCheckBox.TooltipText = localizedCaption;
				mTextBox.Caption = localizedCaption;
				if (String.IsNullOrEmpty(captionToRemove))
				{
					mLabel.Caption = localizedCaption;
				}
				else
				{
					// Neighborhood StuffPack hack:
					mLabel.Caption = localizedCaption.Replace(captionToRemove, "").Trim();
				}

				// Product cells take their icon name from the enum value's name appended to
				// "glb_i_cc_".
				string iconKey = null;
				switch (mMode)
				{
					case Mode.Everything:
						iconKey = "glb_i_cc_all";
						break;
					case Mode.CustomContent:
						iconKey = "glb_i_cc";
						break;
					case Mode.Store:
						iconKey = "glb_i_cc_store";
						break;
					case Mode.FilterText:
						iconKey = "glb_i_cc_search";
						break;
					case Mode.ProductVersion:
						iconKey = "glb_i_cc_" + mVersion;
						break;
				}

				ResourceKey iconRK = ResourceKey.CreatePNGKey(iconKey, 0);
				UIImage iconImage = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(iconKey, 0));
				((mCheckBox.Drawable as MultiDrawable)[1] as IconDrawable).Image = iconImage;
			}

			/// <summary>
			/// Ignores the check state and asks only whether this cell could match the object. The
			/// everything and base game cells never count, so only objects another cell could
			/// separate enable the filter button.
			/// </summary>
			public bool ShouldEnableFiltersFor(object testObject, bool subPresets)
			{
				// Dissallow any filter for All filter
				if (mMode == Mode.Everything) { return false; }

				if (mMode == Mode.ProductVersion && mVersion == ProductVersion.BaseGame) { return false; }
				
				return ObjectMatchesFilterInternal(testObject, subPresets);
			}

			/// <summary>
			/// An unchecked cell never matches, so the panel's OR over its cells only counts active
			/// filters.
			/// </summary>
			public bool ObjectMatchesFilter(object testObject, bool subPresets)
			{
				// If current filter cell is not checked then no match
				if (!mChecked) { return false; }

				return ObjectMatchesFilterInternal(testObject, subPresets);
			}

			/// <summary>
			/// First derives a content category and product version for each supported object type,
			/// returning false for any other type. It then judges those values by mode.
			/// </summary>
			private bool ObjectMatchesFilterInternal(object testObject, bool subPresets)
			{
				ResourceKeyContentCategory objectContentType = ResourceKeyContentCategory.Invalid;
				ProductVersion objectVersion = ProductVersion.Undefined;

				// Based on the test Object, extract the Product and the CC type
				if (testObject is BuildBuyPreset)
				{
					BuildBuyPreset preset = (testObject as BuildBuyPreset);
					objectContentType = UIUtils.ExtractCustomContentType(preset.ContentCategory);
					objectVersion = UIUtils.GetProductVersion(preset);
				}
				else if (testObject is BuildBuyProduct)
				{
					BuildBuyProduct product = (testObject as BuildBuyProduct);
					objectVersion = ResourceUtils.GroupIdToProductVersion(product.ProductResourceKey.GroupId);
					objectContentType = UIUtils.GetCustomContentType(product.ProductResourceKey);
				}
				else if (testObject is Store.IFeaturedStoreItem)
				{
					// Always allow these objects, so they are always enabled even in the 
					// mode where no content is filtered.
					objectVersion = ProductVersion.Undefined;
					objectContentType = ResourceKeyContentCategory.CustomContent;
				}
                else if ( testObject is Hud.IBBCollectionData )
                {
                    // Also items in the collection are generally not filtered.
                    objectVersion = ProductVersion.Undefined;
                    objectContentType = ResourceKeyContentCategory.CustomContent;
                }
				else if (testObject is ResourceKey)
				{
					// For keys, CAS parts and CAS presets one category value carries both the
					// product version and the custom content type, and both are extracted from it.
					objectContentType = UIUtils.GetCustomContentType((ResourceKey)testObject);
					objectVersion = UIUtils.ExtractProductVersion(objectContentType);
					objectContentType = UIUtils.ExtractCustomContentType(objectContentType);
				}
				else if (testObject is CASPart)
				{
					objectContentType = UIUtils.GetCustomContentType(((CASPart)testObject).Key);
					objectVersion = UIUtils.ExtractProductVersion(objectContentType);
					objectContentType = UIUtils.ExtractCustomContentType(objectContentType);
				}
				else if (testObject is Sims3.UI.CAS.CASPartPreset)
				{
					Sims3.UI.CAS.CASPartPreset preset = (testObject as Sims3.UI.CAS.CASPartPreset);
					objectContentType = UIUtils.GetCASCustomContentType(preset.mPart.Key, preset.mPresetId);
					objectVersion = UIUtils.ExtractProductVersion(objectContentType);
					objectContentType = UIUtils.ExtractCustomContentType(objectContentType);
				}
				else
				{
					return false;
				}

				// See if the object is allowed
				switch (mMode)
				{
					case Mode.Everything:
						return true;
					case Mode.ProductVersion:
						// Bitwise test: the object matches when its version shares any bit with
						// this cell's version flag.
						return (ProductVersion.Undefined != (mVersion & objectVersion));
					// Presets are tested directly. Products test themselves and then, with
					// subPresets and a user preset, each preset. CAS parts test themselves and
					// then each preset index. Any other type falls through to the primary test.
					case Mode.CustomContent:
						// Test all presets if object has them
						if (testObject is BuildBuyPreset)
						{
							return UIUtils.IsCustomFiltered((testObject as BuildBuyPreset).ContentCategory);
						}
						else if (testObject is BuildBuyProduct)
						{
							BuildBuyProduct bbProduct = testObject as BuildBuyProduct;

							// Test if the actual object is filtered
							if (UIUtils.IsCustomFiltered(objectContentType))
							{
								return true;
							}

							// If not, test the presets
							if (subPresets && bbProduct.HasUserPreset)
							{
								uint bbPresetCount = bbProduct.NumPresets;
								for (uint bbPresetI = 0; bbPresetI < bbPresetCount; ++bbPresetI)
								{
									if (UIUtils.IsCustomFiltered(bbProduct.PresetAtIndex(bbPresetI).ContentCategory))
									{
										return true;
									}
								}
							}
						}
						else if (testObject is CASPart)
						{
							if (UIUtils.IsCustomFiltered(objectContentType))
							{
								return true;
							}

							if (subPresets)
							{
								CASPart castTestObject = (CASPart)testObject;
								uint presetCount = CASUtils.PartDataNumPresets(castTestObject.Key);
								for (int presetI = 0; presetI < presetCount; ++presetI)
								{
									objectContentType = UIUtils.GetCustomContentTypeFromKeyAndPresetIndex(castTestObject.Key, (uint)presetI);
									if (UIUtils.IsCustomFiltered(objectContentType))
									{
										return true;
									}
								}
							}

							return false;
						}

						// Test the primary object
						return UIUtils.IsCustomFiltered(objectContentType);
					// Accepts either custom category, including the featured store and collection
					// objects forced to CustomContent above.
					case Mode.Store:
						return (   (objectContentType == ResourceKeyContentCategory.CustomCatalogContent)
								|| (objectContentType == ResourceKeyContentCategory.CustomContent));
					// Only products can match text. Their instance name is checked first, then the
					// catalog name with its tokens filled in.
					case Mode.FilterText:
						if (testObject is BuildBuyProduct)
						{
							BuildBuyProduct product = (testObject as BuildBuyProduct);

							if (String.IsNullOrEmpty(mFilterText))
							{
								return true;
							}

							// Test object name
							if (product.ObjectInstanceName.ToLowerInvariant().Contains(mFilterText))
							{
								return true;
							}

							// Test catalog name
							string productName = Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName, new object[0]);
							if (productName.ToLower().Contains(mFilterText))
							{
								return true;
							}
						}

						return false;
					default:
						break;
				}
				return false;
			}
		}
		private Cell mCellEverything;
		private Cell mCellFilterText;

		// Cache of members
		private List<Cell> mCells = new List<Cell>();

		/// <summary>
		/// Handle of the pending delayed text task. It is replaced on every text edit.
		/// </summary>
		private ObjectGuid mTextFilterChangedTask;

		public CatalogProductFilter(uint winHandle)
			: base(winHandle)
		{
		}

		/// <summary>
		/// The order of mCells is both the grid order and the order in which cells are asked to
		/// match. Everything starts checked, so the panel starts unfiltered.
		/// </summary>
		public override void Init()
		{
			// Load all the children
			mCellEverything = Cell.CreateCell(Cell.Mode.Everything, true);
			mCells.Add(mCellEverything);

			mCellFilterText = null;

			mCells.Add(Cell.CreateCell(Cell.Mode.CustomContent, false));
			mCells.Add(Cell.CreateCell(Cell.Mode.Store, false));
			foreach (ProductVersion productVersion in Enum.GetValues(typeof(ProductVersion)))
			{
				// Only installed versions with exactly one bit set get a cell, which skips any
				// combined or empty flag values.
				if ((MathUtils.CountBits((uint)productVersion) != 1) || !GameUtils.IsInstalled(productVersion))
				{
					continue;
				}
				mCells.Add(Cell.CreateCell(productVersion, false));
			}

			ItemGrid gridCells = (ItemGrid)GetChildByID(189775728, true);

			// By default the GridCell will cause it's content to be destroyed
			// when the GridCell is detatched from the GridRow, this ensures
			// that the normal GC doesn't actually destroy the Cell windows.
			gridCells.DisposeOnDetach = false;

			// Wire up events and fill items
			mCellEverything.CheckedChanged += Everything_CheckedChanged;
			if (mCellFilterText != null)
			{
				mCellFilterText.CheckedChanged += FilterText_CheckedChanged;
				mCellFilterText.TextFilterChanged += TextFilterChanged;
			}

			// The everything and text cells have their own handlers, and every other cell shares
			// OtherCell_CheckedChanged.
			foreach (Cell cell in mCells)
			{
				if (cell != mCellEverything && cell != mCellFilterText)
				{
					cell.CheckedChanged += OtherCell_CheckedChanged;
				}
				gridCells.AddItem(new ItemGridCellItem(cell, null));
			}
		}

		/// <summary>
		/// Returns 1 for every position; CreateTooltip returns null.
		/// </summary>
		public override ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			// Always show a tooltip, the window passed at the designated tooltip position should tell us what to show
			return (ulong)1;
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return null;
		}

		/// <summary>
		/// Debounces typing: each edit destroys the pending task and starts a new one, so only the
		/// last edit inside the delay is acted on.
		/// </summary>
		private void TextFilterChanged()
		{
			// Keep track of changes, throttle those back, delay the actual response
			Simulator.DestroyObject(mTextFilterChangedTask);
			mTextFilterChangedTask = Simulator.AddObject(new OneShotFunctionTask(
				new Function(TextFilterChangedTask)));
		}

		/// <summary>
		/// Yields 30 times before acting. It then clears the handle and, if the panel still has a
		/// parent, checks the text cell and applies its exclusivity.
		/// </summary>
		private void TextFilterChangedTask()
		{
			for (int i = 0; i < 30; ++i)
			{
				Simulator.Sleep(0);
			}

			mTextFilterChangedTask = ObjectGuid.InvalidObjectGuid;

			if (Parent != null)
			{
				mCellFilterText.SetChecked(true);
				FilterText_CheckedChanged();
			}
		}

		/// <summary>
		/// Forces everything on even when the click unchecked it, so it can't be switched off
		/// directly. Every other cell is cleared.
		/// </summary>
		private void Everything_CheckedChanged()
		{
			mCellEverything.SetChecked(true);
			foreach (Cell cell in mCells)
			{
				if (cell != mCellEverything)
				{
					cell.SetChecked(false);
				}
			}
			TriggerFiltersChanged();
		}

		/// <summary>
		/// A checked text cell clears all others, including everything. An unchecked one is handled
		/// like any other cell.
		/// </summary>
		private void FilterText_CheckedChanged()
		{
			if (mCellFilterText.Checked)
			{
				foreach (Cell cell in mCells)
				{
					if (cell != mCellFilterText)
					{
						cell.SetChecked(false);
					}
				}
				TriggerFiltersChanged();
			}
			else
			{
				OtherCell_CheckedChanged();
			}
		}

		/// <summary>
		/// If any ordinary cell is checked, everything and the text cell are turned off. Unchecking
		/// the last pack cell leaves none checked, so the panel falls back to everything.
		/// </summary>
		private void OtherCell_CheckedChanged()
		{
			foreach (Cell cell in mCells)
			{
				// If any other cell is checked, uncheck everything and exit
				if (cell != mCellEverything && cell != mCellFilterText && cell.Checked)
				{
					mCellEverything.SetChecked(false);
					if (mCellFilterText != null)
					{
						mCellFilterText.SetChecked(false);
					}
					TriggerFiltersChanged();

					// Exit stage left
					return;
				}
			}

			// Nothing else was checked, turn everything back on
			Everything_CheckedChanged();

		}

		/// <summary>
		/// Tag holds the button that opens this panel. Its icon gains an "_ac" suffix while
		/// filtering is active.
		/// </summary>
		private void TriggerFiltersChanged()
		{
			// Handle the icon of the button
			Button filterButton = (Tag as Button);
			if (filterButton != null)
			{
				string iconKey = "glb_i_cc_product_filter";
				if (Filtered)
				{
					iconKey += "_ac";
				}
				ResourceKey iconRK = ResourceKey.CreatePNGKey(iconKey, 0);
				UIImage iconImage = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(iconKey, 0));
				((filterButton.Drawable as MultiDrawable)[1] as IconDrawable).Image = iconImage;
			}

			// Notify our subcribers
			if (FiltersChanged != null) { FiltersChanged(); }
		}

		private bool ShouldEnableFiltersFor(object testObject, bool subPresets)
		{
			foreach (Cell cell in mCells)
			{
				if (cell.ShouldEnableFiltersFor(testObject, subPresets))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Resets only when filtered, so an unfiltered panel raises no FiltersChanged.
		/// </summary>
		public void Reset()
		{
			// Check if any filters are already enabled, if so reset them
			if (Filtered) { Everything_CheckedChanged(); }
		}

		/// <summary>
		/// Filtering counts as active exactly when the everything cell is unchecked.
		/// </summary>
		public bool Filtered
		{
			get
			{
				return !mCellEverything.Checked;
			}
		}

		public event VoidEventHandler FiltersChanged;

		public bool ObjectMatchesFilter(object testObject)
		{
			return ObjectMatchesFilter(testObject, true);
		}

		/// <summary>
		/// ORs the checked cells and tests the text cell last. While everything is checked, any
		/// object of a supported type matches.
		/// </summary>
		public bool ObjectMatchesFilter(object testObject, bool subPresets)
		{
			// Short circuit test to filter text if it matches
			foreach (Cell cell in mCells)
			{
				if (cell == mCellFilterText) { continue; }
				if (cell.ObjectMatchesFilter(testObject, subPresets))
				{
					return true;
				}
			}

			// Test filter text last
			if (mCellFilterText != null)
			{
				return (mCellFilterText.ObjectMatchesFilter(testObject, subPresets));
			}

			return false;
		}

		/// <summary>
		/// The flag is OR'd in, so a caller can accumulate it across calls. Presets are not
		/// expanded here, and an unfiltered panel keeps every object.
		/// </summary>
		public bool ObjectMatchesFilter(object testObject, ref bool shouldEnableCatalogProductFilter)
		{
			// If any filter is currently enabled, then the Product List should be as well
			shouldEnableCatalogProductFilter |= (Filtered || Visible);

			if (Filtered && !ObjectMatchesFilter(testObject, false))
			{
				return false;
			}

			// If this testObject has a possible filter, then it also means that the filters are enabled
			if (!shouldEnableCatalogProductFilter && ShouldEnableFiltersFor(testObject, false))
			{
				shouldEnableCatalogProductFilter = true;
			}

			return true;
		}

		public void FilterObjects(List<object> objectList, out bool shouldEnableCatalogProductFilter)
		{
			FilterObjects(objectList, out shouldEnableCatalogProductFilter, null);
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries still to be visited. Null entries are
		/// skipped and kept, and objectToNotRemove is kept by Equals even when it fails the filter.
		/// </summary>
		public void FilterObjects(List<object> objectList, out bool shouldEnableCatalogProductFilter, object objectToNotRemove)
		{
			// Starts enabled when filtering is active or the panel is visible. Otherwise it
			// becomes true once any kept object could be separated by a cell.
			shouldEnableCatalogProductFilter = Filtered || Visible;

			for (int objectI = (objectList.Count - 1); objectI >= 0; --objectI)
			{
				object testObject = objectList[objectI];
				if (testObject == null)
				{
					continue;
				}

				// Filter the objects
				if (Filtered && !ObjectMatchesFilter(testObject, true))
				{
					if (!testObject.Equals(objectToNotRemove))
					{
						objectList.RemoveAt(objectI);
					}
				}
				else
				{
					// If this testObject has a possible filter, then it also means that the filters are enabled
					if (!shouldEnableCatalogProductFilter && ShouldEnableFiltersFor(testObject, true))
					{
						shouldEnableCatalogProductFilter = true;
					}
				}
			}
		}

		/// <summary>
		/// Checks the store cell and unchecks all others, including everything, so Filtered becomes
		/// true.
		/// </summary>
		public void EnterStoreMode()
		{
			foreach (Cell cell in mCells)
			{
				if (cell.FilterMode == Cell.Mode.Store)
				{
					cell.SetChecked(true);
				}
				else
				{
					cell.SetChecked(false);
				}
			}
			TriggerFiltersChanged();
		}

		/// <summary>
		/// The filter button's own Tag holds a bool that enables it, and a null Tag counts as
		/// false. Disabling it also deselects the button, hides the panel and resets the filters.
		/// </summary>
		public void UpdateFilterButtonState()
		{
			Button filterButton = this.Tag as Button;
			if (filterButton == null)
			{
				return;
			}
			bool enable = (filterButton.Tag != null) ? (bool)filterButton.Tag : false;
			filterButton.Enabled = enable;

			if (!enable)
			{
				filterButton.Selected = false;
				this.Visible = false;
				this.Reset();
			}
		}
	}
}
