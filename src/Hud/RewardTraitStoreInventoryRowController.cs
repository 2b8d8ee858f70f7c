/*
 * Binds a reward trait to a two-cell table row: cell 0 shows name and icon, and cell 1 shows the
 * price. The constructor attaches the cell controllers before anything else, because the Name,
 * PriceEach and ImageKey accessors find controllers by index and silently do nothing when they are
 * missing. Disabled recolors every cell window, and Total just returns the price.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.UI;



namespace Sims3.UI.Hud
{
	public class RewardTraitStoreInventoryRowController
	{
		public RewardTraitStoreInventoryRowController(TableRow row, TableContainer table, IUIRewardTrait shopItem)
		{
			mRow = row;
			mTable = table;
			mShopItem = shopItem;

			System.Collections.Generic.List<CellController> cellControllers = mRow.CellControllers;
			System.Collections.Generic.List<Sims3.UI.WindowBase> cellWindows = mRow.CellWindows;

			// Controllers go into the row's list in cell order, so index 0 is the name/icon
			// controller and index 1 is the price controller.
			TableIconAndTextController nameController = new TableIconAndTextController(cellWindows[0]);
			nameController.Color = new Color(kNameTextColor);
			cellControllers.Add(nameController);
			cellControllers.Add(new TableNumberController(cellWindows[1]));

			Name = mShopItem.Name;
			PriceEach = mShopItem.Price;

			ImageKey = mShopItem.ImageKey;

			// mDisabled already starts false, so this assignment changes nothing and the cell
			// windows keep their layout colors.
			Disabled = false;

			foreach (WindowBase window in cellWindows)
			{
				// Every cell shows the item's description as its tooltip.
				window.TooltipText = mShopItem.Description;
			}
		}

		public string Name
		{
			get
			{
				System.Collections.Generic.List<CellController> cellControllers = mRow.CellControllers;
				// Returns null when cell 0 has no controller of the expected type.
				if (cellControllers.Count > 0)
				{
					TableIconAndTextController tableController = cellControllers[0] as TableIconAndTextController;
					if (tableController != null)
					{
						return tableController.Entry;
					}
				}
				return null;
			}

			private set
			{
				System.Collections.Generic.List<CellController> cellControllers = mRow.CellControllers;
				if (cellControllers.Count > 0)
				{
					TableIconAndTextController tableController = cellControllers[0] as TableIconAndTextController;
					if (tableController != null)
					{
						tableController.Entry = value;
					}
				}
			}
		}

		private ResourceKey ImageKey
		{
			set
			{
				System.Collections.Generic.List<CellController> cellControllers = mRow.CellControllers;
				if (cellControllers.Count > 0)
				{
					TableIconAndTextController tableController = cellControllers[0] as TableIconAndTextController;
					if (tableController != null)
					{
						tableController.Icon = value;
					}
				}
			}
		}

		public int PriceEach
		{
			get
			{
				System.Collections.Generic.List<CellController> cellControllers = mRow.CellControllers;
				// Returns 0 when the price controller is missing.
				if (cellControllers.Count > 1)
				{
					TableNumberController tableController = cellControllers[1] as TableNumberController;
					if (tableController != null)
					{
						return tableController.Number;
					}
				}
				return 0;
			}

			private set
			{
				System.Collections.Generic.List<CellController> cellControllers = mRow.CellControllers;
				if (cellControllers.Count > 1)
				{
					TableNumberController tableController = cellControllers[1] as TableNumberController;
					if (tableController != null)
					{
						tableController.Number = value;
					}
				}
			}
		}

		public Vector2 IconLocation
		{
			get
			{
				System.Collections.Generic.List<CellController> list = mRow.CellControllers;
				TableIconAndTextController ticont = list[0] as TableIconAndTextController;
				if (ticont != null)
				{
					return ticont.ThumbnailPosition;
				}
				// Returns Vector2.Zero when cell 0 holds some other controller type.
				return Vector2.Zero;
			}
		}

		public bool Disabled
		{
			get
			{
				return mDisabled;
			}
			set
			{
				// Windows are recolored only when the value actually changes.
				if (mDisabled != value)
				{
					mDisabled = value;

					foreach (WindowBase window in mRow.CellWindows)
					{
						if (mDisabled)
						{
							window.ShadeColor = new Color(kDisabledShade);
							window.FillColor = new Color(uint.MaxValue);
						}
						else
						{
							window.ShadeColor = new Color(uint.MaxValue);
							window.FillColor = new Color(0);
						}
					}
				}
			}
		}

		public int Total
		{
			get
			{
				return (PriceEach);
			}
		}

		public IUIRewardTrait ShopItem
		{
			get
			{
				return mShopItem;
			}
		}

		/// <summary>
		/// Does nothing; the row's values are set once in the constructor.
		/// </summary>
		public void Update(CellController.UpdateFlags flags)
		{
		}

		public void Update()
		{
			Update(CellController.UpdateFlags.kNone);
		}

		/// <summary>
		/// Values match the cell indexes 0 and 1 used by the accessors.
		/// </summary>
		private enum ColumnIds
		{
			kName,
			kPriceEach
		};

		private TableRow mRow;
		private TableContainer mTable;
		private IUIRewardTrait mShopItem;

		private bool mDisabled;

		private static uint kDisabledShade = 0x99FFFFFF;
		private static uint kNameTextColor = 0xFF003663;
	}
}
