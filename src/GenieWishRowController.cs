/*
 * Drives one row of the genie wish table: it attaches a single icon-and-text cell controller to
 * the row's first cell window and fills it with the wish's name, icon and description tooltip.
 * Name, ImageKey and IconLocation all reach that controller as element 0 of the row's
 * cell-controller list, so they depend on the constructor adding it there. Disabled recolors every
 * cell window of the row, and the selection dialog sets it after it creates each row.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class GenieWishRowController
    {
        /// <summary>
        /// The dialog passes in a row it has just created, so the controller added below is
        /// expected to be element 0, which is where the properties read it from.
        /// </summary>
        public GenieWishRowController(TableRow row, TableContainer table, IGenieWish genieWish)
        {
            mRow = row;
            mTable = table;
            mWishItem = genieWish;

            //
            // Bind to the cell controllers
            //
            List<CellController> cells = mRow.CellControllers;
            List<WindowBase> cellWindows = mRow.CellWindows;

            // Column kName (0) selects the cell window that hosts the icon and the text.
            TableIconAndTextController nameText = new TableIconAndTextController(cellWindows[(int)ColumnIds.kName]);
            nameText.Color = new Color(kNameTextColor);
            cells.Add(nameText);

            //
            // Update the cell display data
            //
            Name = mWishItem.GetWishName();
            ImageKey = mWishItem.PrimaryIconKey;
            // mDisabled already starts false, so this assignment passes the setter's change check
            // and applies no colors.
            Disabled = false;
            foreach (WindowBase window in cellWindows)
            {
                // Every cell window gets the same description tooltip, so hovering anywhere on the
                // row shows it.
                window.TooltipText = mWishItem.GetWishDescription();
            }
        }

        //
        // Public interface
        //
        public string Name
        {
            get
            {
                // Returns null when the row has no controllers or when its first controller is not
                // an icon-and-text controller.
                List<CellController> cells = mRow.CellControllers;
                if (cells.Count > 0)
                {
                    TableIconAndTextController iconText = cells[0] as TableIconAndTextController;
                    if (iconText != null)
                    {
                        return iconText.Entry;
                    }
                }
                return null;
            }
            // The private setter means the name can only come from the wish, which the constructor
            // passes in.
            private set
            {
                List<CellController> cells = mRow.CellControllers;
                if (cells.Count > 0)
                {
                    TableIconAndTextController iconText = cells[0] as TableIconAndTextController;
                    if (iconText != null)
                    {
                        iconText.Entry = value;
                    }
                }
            }
        }

        private ResourceKey ImageKey
        {
            set
            {
                List<CellController> cells = mRow.CellControllers;
                if (cells.Count > 0)
                {
                    TableIconAndTextController iconText = cells[0] as TableIconAndTextController;
                    if (iconText != null)
                    {
                        iconText.Icon = value;
                    }
                }
            }
        }

        public Vector2 IconLocation
        {
            get
            {
                List<CellController> cells = mRow.CellControllers;
                // Unlike Name and ImageKey, this getter reads element 0 without first checking the
                // count; it returns Vector2.Zero if that element is not an icon-and-text
                // controller.
                TableIconAndTextController iconText = cells[0] as TableIconAndTextController;
                if (iconText != null)
                {
                    return iconText.ThumbnailPosition;
                }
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
                // Colors are applied only when the value changes; for example, setting true twice
                // recolors the row once.
                if (mDisabled != value)
                {
                    mDisabled = value;
                    foreach (WindowBase window in mRow.CellWindows)
                    {
                        // The disabled branch applies kDisabledShade and a fixed fill color, and
                        // the enabled branch resets shade and fill to two other fixed values, on
                        // each cell window.
                        if (mDisabled)
                        {
                            window.ShadeColor = new Color(kDisabledShade);
                            window.FillColor = new Color(0xffffffff);
                        }
                        else
                        {
                            window.ShadeColor = new Color(0xffffffff);
                            window.FillColor = new Color(0x00000000);
                        }
                    }
                }
            }
        }

        public IGenieWish WishItem
        {
            get
            {
                return mWishItem;
            }
        }
        public void Update(CellController.UpdateFlags flags)
        {
        }

        /// <summary>
        /// The parameterless overload forwards kNone to Update(flags).
        /// </summary>
        public void Update()
        {
            Update(CellController.UpdateFlags.kNone);
        }

        //
        // Private variables
        //
        TableRow mRow;
        TableContainer mTable;
        IGenieWish mWishItem;
        bool mDisabled = false;

        static uint kDisabledShade = 0x99FFFFFFu;
        static uint kNameTextColor = 0xFF003663u;
        enum ColumnIds : int
        {
            kName = 0,
        };
    }
}
