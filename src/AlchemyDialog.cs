/*
 * A modal recipe picker lists alchemy recipes in a table and returns the chosen recipe's id as a
 * string, or "Invalid" when nothing is committed. Show builds the dialog, blocks in StartModal and
 * then reads Result. BuildRecipeList fills the table through PopulateRowCallback, which builds one
 * AlchemyDialogRowController per entry and keeps only the rows ShouldDisplayRecipe accepts. The
 * filter combo box and the unlearned checkbox change mCurrentFilter or the checkbox state, then
 * queue a full rebuild. Selecting a row enables Create only when that row's controller is
 * Craftable.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class AlchemyDialog : ModalDialog
	{
		/// <summary>
		/// Fills the three cells of one table row: level, thumbnail with name, and up to three
		/// ingredient icons. It also works out whether the recipe can be crafted now.
		/// </summary>
		public class AlchemyDialogRowController
		{
			private enum ColumnIds
			{
				kRecipeLevel,
				kRecipe,
				kIngredient
			}

			private string recipeGuid;

			private bool isCraftable;

			public string RecipeId => recipeGuid;

			public bool Craftable => isCraftable;

			/// <summary>
			/// recipe.ingredients must have at least three entries, because the loop reads indexes
			/// 0 to 2 without a bounds check. The cell controllers are added in ColumnIds order, so
			/// cellControllers[0], [1] and [2] match the casts below.
			/// </summary>
			public AlchemyDialogRowController(TableRow row, TableContainer table, AlchemyRecipeEntry recipe, bool isLearned)
			{
				List<CellController> cellControllers = row.CellControllers;
				List<WindowBase> cellWindows = row.CellWindows;
				cellControllers.Add(new TableTextController(cellWindows[0]));
				cellControllers.Add(new TableThumbAndTextController(cellWindows[1]));
				cellControllers.Add(new AlchemyTableThreeTumbController(cellWindows[2], 3));
				TableTextController tableTextController = cellControllers[0] as TableTextController;
				tableTextController.Entry = recipe.creationLevel.ToString();
				// Sorts by the numeric level rather than by the text, so level 10 sorts after
				// level 9.
				tableTextController.SortValue = recipe.creationLevel;
				if (!isLearned)
				{
					tableTextController.Enabled = false;
				}
				TableThumbAndTextController tableThumbAndTextController = cellControllers[1] as TableThumbAndTextController;
				tableThumbAndTextController.Thumbnail = recipe.creationImage;
				tableThumbAndTextController.ImageSize = 31f;
				tableThumbAndTextController.Entry = recipe.creationName;
				tableThumbAndTextController.ThumbnailToolTip = recipe.creationName + "\n\n" + recipe.creationDesc;
				if (!isLearned)
				{
					tableThumbAndTextController.Enabled = false;
				}
				ThumbnailKey[] thumbnails = new ThumbnailKey[3];
				string[] toolTips = new string[3];
				Color[] shadeValues = new Color[3];
				bool[] thumbnailsVisible = new bool[3];
				// Craftable starts as the learned flag, and any slot whose ingredient is not
				// Available clears it. This includes slots that are hidden because they have no
				// image.
				isCraftable = isLearned;
				int ingredientCount = 0;
				for (int i = 0; i < 3; i++)
				{
					thumbnails[i] = recipe.ingredients[i].ImageKey;
					toolTips[i] = recipe.ingredients[i].Tooltip;
					thumbnailsVisible[i] = true;
					// An invalid image key marks an empty ingredient slot. Its icon is hidden and
					// it is left out of ingredientCount.
					if (recipe.ingredients[i].ImageKey == ThumbnailKey.kInvalidThumbnailKey)
					{
						thumbnailsVisible[i] = false;
					}
					else
					{
						ingredientCount++;
					}
					if (recipe.ingredients[i].Available)
					{
						shadeValues[i] = new Color(uint.MaxValue);
						continue;
					}
					shadeValues[i] = new Color(4286611584u);
					isCraftable = false;
				}
				AlchemyTableThreeTumbController alchemyTableThreeTumbController = cellControllers[2] as AlchemyTableThreeTumbController;
				alchemyTableThreeTumbController.Thumbnails = thumbnails;
				alchemyTableThreeTumbController.ToolTips = toolTips;
				alchemyTableThreeTumbController.ShadeValues = shadeValues;
				alchemyTableThreeTumbController.ThumbnailsVisible = thumbnailsVisible;
				// Unlearned rows swap the icons for a caption. The caption says whether the recipe
				// comes from station research or must be learned from books.
				if (!isLearned)
				{
					alchemyTableThreeTumbController.Enabled = false;
					if (recipe.fromAlchemyStationResearch)
					{
						alchemyTableThreeTumbController.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Alchemy:UnlearnedRecipeMessage");
					}
					else
					{
						alchemyTableThreeTumbController.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Alchemy:UnlearnedRecipeLearnFromBooks");
					}
					alchemyTableThreeTumbController.TextVisible = true;
				}
				// Craftable rows get -(3 - ingredientCount), a range of -3 to 0, and others get 3
				// - (3 - ingredientCount), a range of 0 to 3. So ascending order puts craftable
				// recipes first. For example, a craftable 2-ingredient recipe gives 0 - 1 = -1,
				// and an uncraftable 3-ingredient one gives 3 - 0 = 3.
				alchemyTableThreeTumbController.SortValue = ((!isCraftable) ? 3 : 0) - (3 - ingredientCount);
				recipeGuid = recipe.creationGuid;
			}
		}

		/// <summary>
		/// The constructor looks up these windows with the same numbers written as literals.
		/// Changing a value here alone will not move a lookup.
		/// </summary>
		private enum ControlIds : uint
		{
			kTableController = 224087920u,
			kCancelButton = 224087921u,
			kCreateButton = 224087922u,
			kTitleText = 224087923u,
			kFilterCombobox = 224087924u,
			kUnlearnedCheckBox = 224087925u
		}

		/// <summary>
		/// OnRecipeFilterChanged casts the combo box index straight to this enum. The combo box
		/// entries must therefore be added in the same order as these values.
		/// </summary>
		private enum RecipeFilters : uint
		{
			kAllRecipes,
			kAvailableIngredients,
			kBeneficialRecipes,
			kHarmfulRecipes,
			kPermanentEffect,
			kTemporaryEffect,
			kLearnedRecipes
		}

		private const int kMaxIngredients = 3;

		private const string kInvalidCreation = "Invalid";

		private TableContainer mRecipeTable;

		private Button mCreateButton;

		private ComboBox mFilterComboBox;

		private Button mDisplayUnlearnedCheckBox;

		private List<AlchemyRecipeEntry> mKnownRecipeList;

		private List<AlchemyRecipeEntry> mAllRecipeList;

		private string mResult;

		private static string kLayoutName = "AlchemyDialog";

		private static int kExportID = 1;

		private RecipeFilters mCurrentFilter;

		public string Result => mResult;

		/// <summary>
		/// Every GetChildByID literal below is a ControlIds value. The table, cancel button and
		/// combo box are used without null checks. The create button and checkbox are checked.
		/// </summary>
		public AlchemyDialog(List<AlchemyRecipeEntry> allRecipeList, List<AlchemyRecipeEntry> knownRecipeList)
			: base(kLayoutName, kExportID, windowModal: true, ModalDialog.PauseMode.PauseSimulator)
		{
			mRecipeTable = (mModalDialogWindow.GetChildByID(224087920u, recurse: true) as TableContainer);
			mRecipeTable.SelectionChanged += OnRowSelected;
			mKnownRecipeList = knownRecipeList;
			mAllRecipeList = allRecipeList;
			// Matches kInvalidCreation. The dialog reports this unless Create or OK stores a
			// recipe id.
			mResult = "Invalid";
			Button button = mModalDialogWindow.GetChildByID(224087921u, recurse: true) as Button;
			button.Click += OnCloseButtonClick;
			mCreateButton = (mModalDialogWindow.GetChildByID(224087922u, recurse: true) as Button);
			if (mCreateButton != null)
			{
				mCreateButton.Click += OnCreateClicked;
				// Create starts disabled and is only turned on by OnRowSelected when a craftable
				// row is selected.
				mCreateButton.Enabled = false;
			}
			mCurrentFilter = RecipeFilters.kAllRecipes;
			mFilterComboBox = (mModalDialogWindow.GetChildByID(224087924u, recurse: true) as ComboBox);
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			// Six entries are added in enum order 0 to 5, so each combo index equals its
			// RecipeFilters value.
			mFilterComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/Alchemy:FilterAllRecipes"), RecipeFilters.kAllRecipes);
			mFilterComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/Alchemy:FilterHasIngredients"), RecipeFilters.kAvailableIngredients);
			mFilterComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/Alchemy:FilterBeneficial"), RecipeFilters.kBeneficialRecipes);
			mFilterComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/Alchemy:FilterHarmful"), RecipeFilters.kHarmfulRecipes);
			mFilterComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/Alchemy:FilterPermanent"), RecipeFilters.kPermanentEffect);
			mFilterComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/Alchemy:FilterTemporary"), RecipeFilters.kTemporaryEffect);
			mFilterComboBox.CurrentSelection = (uint)mCurrentFilter;
			mFilterComboBox.SelectionChange += OnRecipeFilterChanged;
			mDisplayUnlearnedCheckBox = (mModalDialogWindow.GetChildByID(224087925u, recurse: true) as Button);
			if (mDisplayUnlearnedCheckBox != null)
			{
				mDisplayUnlearnedCheckBox.Click += OnUnlearnedCheckBoxClicked;
				mDisplayUnlearnedCheckBox.Selected = false;
				mDisplayUnlearnedCheckBox.Enabled = true;
			}
			// Makes the cancel button's id the one the base dialog treats as cancel, which
			// OnCloseButtonClick passes to EndDialog.
			CancelID = 224087921u;
			BuildRecipeList();
		}

		/// <summary>
		/// When a screen grab is in progress, returns "Invalid" without opening a dialog. Otherwise
		/// the using block disposes the dialog after StartModal returns.
		/// </summary>
		public static string Show(List<AlchemyRecipeEntry> allRecipeList, List<AlchemyRecipeEntry> knownRecipeList)
		{
			if (ScreenGrabController.InProgress)
			{
				return "Invalid";
			}
			using AlchemyDialog alchemyDialog = new AlchemyDialog(allRecipeList, knownRecipeList);
			alchemyDialog.StartModal();
			return alchemyDialog.Result;
		}

		/// <summary>
		/// Empties the table, then repopulates it from mAllRecipeList. Each entry goes through
		/// PopulateRowCallback, so the current filter and checkbox state apply to every rebuild.
		/// </summary>
		private void BuildRecipeList()
		{
			mRecipeTable.Clear();
			mRecipeTable.Flush();
			if (mKnownRecipeList != null)
			{
				TableContainer.TablePopulateCallback callback = PopulateRowCallback;
				mRecipeTable.BeginPopulating(callback, mAllRecipeList, 100);
			}
			mRecipeTable.Invalidate();
		}

		/// <summary>
		/// A controller is built for every non-null entry, even ones the filter hides. Learned
		/// status comes from whether mKnownRecipeList contains the entry. Returns false only for a
		/// null context.
		/// </summary>
		private bool PopulateRowCallback(TableContainer table, TableRow newRow, object context)
		{
			if (context == null)
			{
				return false;
			}
			newRow.RowController = new AlchemyDialogRowController(newRow, mRecipeTable, context as AlchemyRecipeEntry, mKnownRecipeList.Contains(context as AlchemyRecipeEntry));
			if (ShouldDisplayRecipe(context as AlchemyRecipeEntry, newRow.RowController as AlchemyDialogRowController))
			{
				table.AddRow(newRow);
			}
			return true;
		}

		/// <summary>
		/// isShown hides unlearned recipes unless the checkbox exists and is selected. Most filters
		/// combine their own test with isShown. For example, a learned harmful recipe under
		/// kBeneficialRecipes returns false, and an unlearned beneficial one returns true only with
		/// the checkbox ticked.
		/// </summary>
		private bool ShouldDisplayRecipe(AlchemyRecipeEntry recipe, AlchemyDialogRowController row)
		{
			bool isLearned = mKnownRecipeList.Contains(recipe);
			bool isShown = isLearned || (mDisplayUnlearnedCheckBox != null && mDisplayUnlearnedCheckBox.Selected);
			switch (mCurrentFilter)
			{
			// Ignores the checkbox entirely, which is why OnRecipeFilterChanged disables it for
			// this filter.
			case RecipeFilters.kAvailableIngredients:
				return isLearned && row.Craftable;
			case RecipeFilters.kBeneficialRecipes:
				if (!recipe.creationIsHarmful)
				{
					return isShown;
				}
				return false;
			case RecipeFilters.kHarmfulRecipes:
				if (recipe.creationIsHarmful)
				{
					return isShown;
				}
				return false;
			case RecipeFilters.kPermanentEffect:
				if (recipe.creationEffectPermanent)
				{
					return isShown;
				}
				return false;
			case RecipeFilters.kTemporaryEffect:
				if (!recipe.creationEffectPermanent)
				{
					return isShown;
				}
				return false;
			case RecipeFilters.kLearnedRecipes:
				return isLearned;
			case RecipeFilters.kAllRecipes:
				return isShown;
			default:
				return true;
			}
		}

		/// <summary>
		/// Resets the result so a cancel always reports "Invalid", then ends with CancelID.
		/// </summary>
		private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mResult = "Invalid";
			EndDialog(CancelID);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Takes the id of the selected row, if there is one, and ends with OkayID. With no valid
		/// selection, mResult keeps its current value.
		/// </summary>
		private void OnCreateClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			int selectedItem = mRecipeTable.SelectedItem;
			if (selectedItem >= 0)
			{
				TableRow row = mRecipeTable.GetRow(selectedItem);
				if (row != null)
				{
					AlchemyDialogRowController alchemyDialogRowController = row.RowController as AlchemyDialogRowController;
					mResult = alchemyDialogRowController.RecipeId;
				}
			}
			EndDialog(OkayID);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Keeps Create in step with the selection: enabled only for a craftable row, disabled when
		/// nothing is selected or the row is missing.
		/// </summary>
		private void OnRowSelected(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			int selectedItem = mRecipeTable.SelectedItem;
			if (selectedItem >= 0)
			{
				TableRow row = mRecipeTable.GetRow(selectedItem);
				if (row != null)
				{
					AlchemyDialogRowController alchemyDialogRowController = row.RowController as AlchemyDialogRowController;
					mCreateButton.Enabled = alchemyDialogRowController.Craftable;
					return;
				}
			}
			mCreateButton.Enabled = false;
		}

		private void OnRecipeFilterChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			// Relies on the combo entries being added in enum order.
			mCurrentFilter = (RecipeFilters)eventArgs.NewIndex;
			if (mCurrentFilter == RecipeFilters.kAvailableIngredients)
			{
				mDisplayUnlearnedCheckBox.Enabled = false;
			}
			else
			{
				mDisplayUnlearnedCheckBox.Enabled = true;
			}
			// Does not rebuild inside the handler. It queues BuildRecipeList as a one-shot
			// simulator task so the table is refilled with the new filter.
			Simulator.AddObject(new OneShotFunctionTask(BuildRecipeList));
		}

		private void OnUnlearnedCheckBoxClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(BuildRecipeList));
		}

		/// <summary>
		/// The OK trigger commits and closes only when the selected row is craftable. Otherwise the
		/// dialog stays open.
		/// </summary>
		public override void OnTriggerOk()
		{
			int selectedItem = mRecipeTable.SelectedItem;
			if (selectedItem >= 0)
			{
				TableRow row = mRecipeTable.GetRow(selectedItem);
				if (row != null)
				{
					AlchemyDialogRowController alchemyDialogRowController = row.RowController as AlchemyDialogRowController;
					if (alchemyDialogRowController.Craftable)
					{
						mResult = alchemyDialogRowController.RecipeId;
						EndDialog(OkayID);
					}
				}
			}
		}
	}
}
