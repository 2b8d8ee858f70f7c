/*
 * Builds a table-based picker window with several tabs. Callers describe each tab as a TabInfo
 * holding RowInfo rows, where each row is a list of typed ColumnInfo cells, and supply one shared
 * list of HeaderInfo columns. Populate is called after PreInit has bound the layout's child
 * windows and Init has measured the table area, and it rebuilds the tabs or combo entries.
 * Selecting a tab runs RepopulateTable, which sizes the columns in RepopulateHeaders from the
 * first row's cell types and has the table create rows through CreateRow, giving each row a
 * PickerRowController that maps every ColumnInfo to a matching cell controller. Selection is read
 * back as RowInfo objects, is kept across view changes in mSelectedItems, and is reported through
 * the SelectionChanged and RowSelected events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.UI;

public class ObjectPicker : Window
{
    /// <summary>
    /// One tab of the picker. Populate turns it into a tab control and a combo entry, and
    /// RepopulateTable turns its RowInfo list into table rows when the tab is selected.
    /// </summary>
    public class TabInfo
    {
        public string ImageName;

        /// <summary>
        /// Populate maps this to a resource group id when it builds the PNG key for the tab icon.
        /// </summary>
        public ProductVersion ImageProductVersion;

        public string TabText;

        /// <summary>
        /// The first row's ColumnInfo list decides column widths and layouts in RepopulateHeaders.
        /// Every row is expected to have at least as many cells as there are headers.
        /// </summary>
        public List<RowInfo> RowInfo;

        /// <summary>
        /// This is the starting floor for the row height in RepopulateHeaders, which only raises it
        /// by taking the maximum with each column type's height. A tab with no rows ignores it and
        /// uses 20.
        /// </summary>
        public uint MinRowHeight;

        /// <summary>
        /// Uses ProductVersion.BaseGame for the icon's resource group.
        /// </summary>
        public TabInfo(string imageName, string tabText, List<RowInfo> rowInfo)
            : this(imageName, ProductVersion.BaseGame, tabText, rowInfo)
        {
        }

        public TabInfo(string imageName, ProductVersion imageProductVersion, string tabText, List<RowInfo> rowInfo)
        {
            ImageName = imageName;
            ImageProductVersion = imageProductVersion;
            TabText = tabText;
            RowInfo = rowInfo;
            MinRowHeight = 0u;
        }
    }

    /// <summary>
    /// Describes one column header. Either Populate or the GetHeaderInfo callback supplies the
    /// list, and RepopulateHeaders reads it by index alongside the first row's cells.
    /// </summary>
    public class HeaderInfo
    {
        public const int kDefaultHeaderWidth = 250;

        public string HeaderTextId;

        public string HeaderTooltipId;

        /// <summary>
        /// A width of zero or less means "not set", and RepopulateHeaders then uses the width
        /// chosen by column type. Only a positive value overrides it.
        /// </summary>
        public int Width;

        /// <summary>
        /// When true, RepopulateHeaders treats HeaderTextId as an image name for the column control
        /// and sets the caption id to "none".
        /// </summary>
        public bool TextIsImage;

        /// <summary>
        /// Width -1 leaves the column width to RepopulateHeaders.
        /// </summary>
        public HeaderInfo(string headerTextId, string headerTooltipId)
        {
            HeaderTextId = headerTextId;
            HeaderTooltipId = headerTooltipId;
            Width = -1;
            TextIsImage = false;
        }

        public HeaderInfo(string headerTextId, string headerTooltipId, int width)
        {
            HeaderTextId = headerTextId;
            HeaderTooltipId = headerTooltipId;
            Width = width;
            TextIsImage = false;
        }

        public HeaderInfo(string headerTextId, string headerTooltipId, int width, bool bTextIsImage)
        {
            HeaderTextId = headerTextId;
            HeaderTooltipId = headerTooltipId;
            Width = width;
            TextIsImage = bTextIsImage;
        }
    }

    /// <summary>
    /// Base for every cell description. ColumnType selects the branch in PickerRowController and in
    /// RepopulateHeaders, so a subclass must carry the type that matches its own class, or the "as"
    /// casts there yield null.
    /// </summary>
    public class ColumnInfo
    {
        public ColumnType ColumnType;

        /// <summary>
        /// Copied onto the cell window only when it is neither null nor empty.
        /// </summary>
        public string TooltipText;

        /// <summary>
        /// Set by the TextColor setter. Because the field is public, it can also be set directly
        /// without changing the color.
        /// </summary>
        public bool mbOverrideTextColor;

        public bool mbOverrideTextStyle;

        private Color mTextColor;

        private uint mTextStyle;

        /// <summary>
        /// Starts at -1 and only reaches a cell controller when mOverrideSort is true.
        /// </summary>
        private int mSortValue = -1;

        public bool mOverrideSort;

        /// <summary>
        /// Assigning a value, even -1, turns on mOverrideSort, and PickerRowController then copies
        /// the value to the cell controller it just created.
        /// </summary>
        public int SortValue
        {
            get
            {
                return mSortValue;
            }
            set
            {
                mOverrideSort = true;
                mSortValue = value;
            }
        }

        /// <summary>
        /// A color set here wins over a color set on the RowInfo; see CheckForTextColorChange.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return mTextColor;
            }
            set
            {
                mbOverrideTextColor = true;
                mTextColor = value;
            }
        }

        /// <summary>
        /// A style set here wins over a style set on the RowInfo; see CheckForTextStyleChange.
        /// </summary>
        public uint TextStyle
        {
            get
            {
                return mTextStyle;
            }
            set
            {
                mbOverrideTextStyle = true;
                mTextStyle = value;
            }
        }

        public ColumnInfo(ColumnType type)
        {
            ColumnType = type;
        }
    }

    /// <summary>
    /// Image-only cell. PickerRowController draws it with a thumb-and-text controller whose text is
    /// empty.
    /// </summary>
    public class ThumbColumn : ColumnInfo
    {
        public ThumbnailKey Thumbnail;

        /// <summary>
        /// Zero keeps the cell controller's own image size, because PickerRowController only copies
        /// nonzero sizes.
        /// </summary>
        public float ImageSize;

        public ThumbColumn(ThumbnailKey thumbnail)
            : base(ColumnType.kThumb)
        {
            Thumbnail = thumbnail;
            ImageSize = 0f;
        }

        /// <summary>
        /// Builds a medium-size thumbnail key from the model's resource key.
        /// </summary>
        public ThumbColumn(string modelName)
            : base(ColumnType.kThumb)
        {
            Thumbnail = new ThumbnailKey(UIUtils.GetModelResourceKey(modelName), ThumbnailSize.Medium);
            ImageSize = 0f;
        }

        public ThumbColumn(ThumbnailKey thumbnail, float imageSize)
            : base(ColumnType.kThumb)
        {
            Thumbnail = thumbnail;
            ImageSize = imageSize;
        }

        public ThumbColumn(string modelName, float imageSize)
            : base(ColumnType.kThumb)
        {
            Thumbnail = new ThumbnailKey(UIUtils.GetModelResourceKey(modelName), ThumbnailSize.Medium);
            ImageSize = imageSize;
        }
    }

    public class ImageColumn : ColumnInfo
    {
        /// <summary>
        /// Loaded as a PNG key with group 0. A null or empty name gives
        /// ResourceKey.kInvalidResourceKey in PickerRowController.
        /// </summary>
        public string ImageName;

        public float ImageSize;

        public Color ImageTintColor;

        public ImageColumn(string imageName)
            : base(ColumnType.kImage)
        {
            ImageName = imageName;
            ImageSize = 0f;
            // Defaults the tint to the all-bits-set Color value, which PickerRowController passes
            // on as is.
            ImageTintColor = new Color(uint.MaxValue);
        }

        public ImageColumn(string imageName, float imageSize)
            : base(ColumnType.kImage)
        {
            ImageName = imageName;
            ImageSize = imageSize;
            ImageTintColor = new Color(uint.MaxValue);
        }

        public ImageColumn(string imageName, float imageSize, Color imageTintColor)
            : base(ColumnType.kImage)
        {
            ImageName = imageName;
            ImageSize = imageSize;
            ImageTintColor = imageTintColor;
        }
    }

    /// <summary>
    /// Thumbnail with body text. It is the only thumbnail cell that honours text color and style
    /// overrides, and it can hide its thumbnail.
    /// </summary>
    public class ThumbAndTextColumn : ColumnInfo
    {
        public bool ShowThumbnail = true;

        public ThumbnailKey Thumbnail;

        public string BodyText;

        public float ImageSize;

        /// <summary>
        /// The tooltip is assigned after the chained constructor has run, because ColumnInfo only
        /// exposes TooltipText as a field.
        /// </summary>
        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text, string tooltipText)
            : this(thumbnail, text, 0f)
        {
            TooltipText = tooltipText;
        }

        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text)
            : this(thumbnail, text, 0f)
        {
        }

        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text, float imageSize)
            : this(thumbnail, text, imageSize, bShowThumb: true)
        {
        }

        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text, float imageSize, bool bShowThumb)
            : base(ColumnType.kThumbAndText)
        {
            Thumbnail = thumbnail;
            BodyText = text;
            ImageSize = imageSize;
            ShowThumbnail = bShowThumb;
        }

        /// <summary>
        /// The model-name constructors build a medium-size thumbnail key from the model's resource
        /// key.
        /// </summary>
        public ThumbAndTextColumn(string modelName, string text)
            : this(modelName, text, 0f)
        {
        }

        public ThumbAndTextColumn(string modelName, string text, float imageSize)
            : this(modelName, text, imageSize, bShowThumb: true)
        {
        }

        public ThumbAndTextColumn(string modelName, string text, float imageSize, bool bShowThumb)
            : base(ColumnType.kThumbAndText)
        {
            Thumbnail = new ThumbnailKey(UIUtils.GetModelResourceKey(modelName), ThumbnailSize.Medium);
            BodyText = text;
            ImageSize = imageSize;
            ShowThumbnail = bShowThumb;
        }
    }

    /// <summary>
    /// Thumbnail, text and a button in one cell.
    /// </summary>
    public class ThumbAndTextWithButtonColumn : ThumbAndTextColumn
    {
        public bool ShowButton;

        public UIEventHandler<UIButtonClickEventArgs> ButtonCallback;

        public ThumbAndTextWithButtonColumn(ThumbnailKey thumbnail, string text, float imageSize, bool bShowThumb, bool bShowButton, UIEventHandler<UIButtonClickEventArgs> buttonCallback)
            : base(thumbnail, text, imageSize, bShowThumb)
        {
            ShowButton = bShowButton;
            ButtonCallback = buttonCallback;
            // Overwrites the kThumbAndText type set by the base constructor. Without this,
            // PickerRowController and RepopulateHeaders would treat the cell as a plain
            // thumb-and-text cell and the button fields would be ignored.
            ColumnType = ColumnType.kThumbAndTextWithButton;
        }
    }

    /// <summary>
    /// Icon with body text. Unlike ImageColumn, PickerRowController builds the PNG key here without
    /// checking for an empty name.
    /// </summary>
    public class ImageAndTextColumn : ColumnInfo
    {
        public string ImageName;

        public string BodyText;

        public float ImageSize;

        public ImageAndTextColumn(string imageName, string text)
            : base(ColumnType.kImageAndText)
        {
            ImageName = imageName;
            BodyText = text;
            ImageSize = 0f;
        }

        public ImageAndTextColumn(string imageName, string text, float imageSize)
            : base(ColumnType.kImageAndText)
        {
            ImageName = imageName;
            BodyText = text;
            ImageSize = imageSize;
        }
    }

    /// <summary>
    /// Three small thumbnails, shown through a TableMultiThumbController created with three slots.
    /// </summary>
    public class ThreeThumbColumn : ColumnInfo
    {
        public ThumbnailKey[] Thumbnails;

        public string[] TipTexts;

        public ThreeThumbColumn(ThumbnailKey[] thumbnails, string[] tipTexts)
            : base(ColumnType.kThreeThumbs)
        {
            Thumbnails = thumbnails;
            TipTexts = tipTexts;
        }

        /// <summary>
        /// Builds small thumbnail keys from up to three model names and stops at the first null.
        /// For {"a", null, "c"} only slot 0 is filled and slots 1 and 2 keep the array's default
        /// value. modelNames needs at least three elements unless a null comes earlier, or the
        /// index throws.
        /// </summary>
        public ThreeThumbColumn(string[] modelNames, string[] tipTexts)
            : base(ColumnType.kThreeThumbs)
        {
            Thumbnails = new ThumbnailKey[3];
            for (int i = 0; i < 3; i++)
            {
                if (modelNames[i] == null)
                {
                    break;
                }
                Thumbnails[i] = new ThumbnailKey(UIUtils.GetModelResourceKey(modelNames[i]), ThumbnailSize.Small);
            }
            TipTexts = tipTexts;
        }
    }

    /// <summary>
    /// Like ThreeThumbColumn, plus a count per slot that is passed through to
    /// TableMultiThumbWithCountsController.
    /// </summary>
    public class ThreeThumbWithCountColumn : ColumnInfo
    {
        public ThumbnailKey[] Thumbnails;

        public string[] TipTexts;

        public int[] Counts;

        public ThreeThumbWithCountColumn(ThumbnailKey[] thumbnails, string[] tipTexts, int[] counts)
            : base(ColumnType.kThreeThumbWithCount)
        {
            Thumbnails = thumbnails;
            TipTexts = tipTexts;
            Counts = counts;
        }

        /// <summary>
        /// Same fill rule as ThreeThumbColumn: the loop stops at the first null model name.
        /// </summary>
        public ThreeThumbWithCountColumn(string[] modelNames, string[] tipTexts, int[] counts)
            : base(ColumnType.kThreeThumbWithCount)
        {
            Thumbnails = new ThumbnailKey[3];
            for (int i = 0; i < 3; i++)
            {
                if (modelNames[i] == null)
                {
                    break;
                }
                Thumbnails[i] = new ThumbnailKey(UIUtils.GetModelResourceKey(modelNames[i]), ThumbnailSize.Small);
            }
            TipTexts = tipTexts;
            Counts = counts;
        }
    }

    /// <summary>
    /// Four small thumbnails, shown with a four-slot multi-thumb controller in a 65-wide column.
    /// </summary>
    public class FourThumbColumn : ColumnInfo
    {
        public ThumbnailKey[] Thumbnails;

        public string[] TipTexts;

        public FourThumbColumn(ThumbnailKey[] thumbnails, string[] tipTexts)
            : base(ColumnType.kFourThumbs)
        {
            Thumbnails = thumbnails;
            TipTexts = tipTexts;
        }

        /// <summary>
        /// Same stop-at-first-null rule as the three-thumb columns, but over four slots, so
        /// modelNames needs four elements unless a null comes first.
        /// </summary>
        public FourThumbColumn(string[] modelNames, string[] tipTexts)
            : base(ColumnType.kFourThumbs)
        {
            Thumbnails = new ThumbnailKey[4];
            for (int i = 0; i < 4; i++)
            {
                if (modelNames[i] == null)
                {
                    break;
                }
                Thumbnails[i] = new ThumbnailKey(UIUtils.GetModelResourceKey(modelNames[i]), ThumbnailSize.Small);
            }
            TipTexts = tipTexts;
        }
    }

    /// <summary>
    /// Repeats one image up to five times, for example as a rating, in a five-slot multi-thumb
    /// controller.
    /// </summary>
    public class FiveImageColumn : ColumnInfo
    {
        private const int kMaxImageCount = 5;

        public ThumbnailKey[] Thumbnails;

        public string[] TipTexts;

        /// <summary>
        /// Count is clamped to 5, then slots below count get the image and the rest get
        /// kInvalidThumbnailKey. With count 2, slots 0 and 1 show the image and slots 2 to 4 are
        /// invalid. With count 7, all five show it. Every tooltip is an empty string.
        /// </summary>
        public FiveImageColumn(ulong imageHash, int count)
            : base(ColumnType.kFiveImage)
        {
            if (count > 5)
            {
                count = 5;
            }
            Thumbnails = new ThumbnailKey[5];
            TipTexts = new string[5];
            for (int i = 0; i < count; i++)
            {
                Thumbnails[i] = new ThumbnailKey(new ResourceKey(imageHash, 796721156u, 0u), ThumbnailSize.Small);
                TipTexts[i] = string.Empty;
            }
            for (int j = count; j < 5; j++)
            {
                Thumbnails[j] = ThumbnailKey.kInvalidThumbnailKey;
                TipTexts[j] = string.Empty;
            }
        }
    }

    /// <summary>
    /// Plain text cell, drawn centred in a 100-wide column, with row or column text color and style
    /// applied.
    /// </summary>
    public class TextColumn : ColumnInfo
    {
        public string BodyText;

        public TextColumn(string text)
            : base(ColumnType.kText)
        {
            BodyText = text;
        }
    }

    /// <summary>
    /// Whole-number money value handed to TableMoneyController, which does the formatting.
    /// </summary>
    public class MoneyColumn : ColumnInfo
    {
        public int Value;

        public MoneyColumn(int value)
            : base(ColumnType.kMoney)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Whole-number value handed to TableNumberController, which does the formatting.
    /// </summary>
    public class NumberColumn : ColumnInfo
    {
        public int Value;

        public NumberColumn(int value)
            : base(ColumnType.kNumber)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Relationship cell. Its look depends on bFillInfo and LtrType: a text entry, a 32-pixel image
    /// with a tooltip, or a 16-pixel blank relationship image.
    /// </summary>
    public class RelationshipColumn : ColumnInfo
    {
        public float Relationship;

        public string RelationshipText;

        public LongTermRelationshipTypes LtrType;

        /// <summary>
        /// When false, PickerRowController ignores the text and LtrType and shows an Undefined
        /// relationship image at 16 pixels.
        /// </summary>
        public bool bFillInfo = true;

        public bool IsPetToPetRelType;

        /// <summary>
        /// Placeholder cell: bFillInfo is false, so the other values are only defaults.
        /// </summary>
        public RelationshipColumn(bool isPetToPetRel)
            : base(ColumnType.kRelationship)
        {
            bFillInfo = false;
            Relationship = 0f;
            RelationshipText = string.Empty;
            LtrType = LongTermRelationshipTypes.Undefined;
            IsPetToPetRelType = isPetToPetRel;
        }

        /// <summary>
        /// A defined LtrType with bFillInfo left true makes the cell an image whose tooltip is
        /// built on demand from Relationship and RelationshipText.
        /// </summary>
        public RelationshipColumn(float relationship, string relationshipText, LongTermRelationshipTypes ltrType, bool isPetToPetRel)
            : base(ColumnType.kRelationship)
        {
            Relationship = relationship;
            RelationshipText = relationshipText;
            LtrType = ltrType;
            IsPetToPetRelType = isPetToPetRel;
        }

        /// <summary>
        /// LtrType stays Undefined, so the cell shows RelationshipText as its entry in the wide
        /// "TableRelationship" layout.
        /// </summary>
        public RelationshipColumn(float relationship, string relationshipText, bool isPetToPetRel)
            : base(ColumnType.kRelationship)
        {
            Relationship = relationship;
            RelationshipText = relationshipText;
            LtrType = LongTermRelationshipTypes.Undefined;
            IsPetToPetRelType = isPetToPetRel;
        }
    }

    /// <summary>
    /// One table row. Item is the caller's object and is returned unchanged through Selected and
    /// the selection events, and ColumnInfo holds one cell per header in header order.
    /// </summary>
    public class RowInfo
    {
        public object Item;

        public List<ColumnInfo> ColumnInfo;

        /// <summary>
        /// Set by the TextColor setter. Column-level overrides take priority over this row-wide
        /// color.
        /// </summary>
        public bool HasTextColorChanged;

        private Color mTextColor;

        public bool HasTextStyleChanged;

        private uint mTextStyle;

        /// <summary>
        /// A row-wide text color for all text-bearing cells in the row that do not set their own.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return mTextColor;
            }
            set
            {
                mTextColor = value;
                HasTextColorChanged = true;
            }
        }

        public uint TextStyle
        {
            get
            {
                return mTextStyle;
            }
            set
            {
                mTextStyle = value;
                HasTextStyleChanged = true;
            }
        }

        /// <summary>
        /// Color and style stay unset until their setters run, so cells use the controller
        /// defaults.
        /// </summary>
        public RowInfo(object item, List<ColumnInfo> columnInfo)
        {
            Item = item;
            ColumnInfo = columnInfo;
        }
    }

    /// <summary>
    /// Attached to each TableRow by CreateRow. It turns the row's ColumnInfo list into cell
    /// controllers and keeps the RowInfo so selection can be reported as RowInfo objects.
    /// </summary>
    public class PickerRowController
    {
        private TableRow mRow;

        private TableContainer mTable;

        private RowInfo mRowInfo;

        /// <summary>
        /// Selected, OnViewClick and OnPopulationComplete read this to map table rows back to
        /// RowInfo.
        /// </summary>
        public RowInfo Item => mRowInfo;

        /// <summary>
        /// Walks the columns in order and uses the same index i for the row's cell windows. The row
        /// therefore needs at least as many cell windows as the RowInfo has columns. Each branch
        /// appends exactly one controller to the row's CellControllers.
        /// </summary>
        public PickerRowController(TableRow row, TableContainer table, RowInfo rowInfo)
        {
            mRow = row;
            mTable = table;
            mRowInfo = rowInfo;
            List<CellController> cellControllers = mRow.CellControllers;
            List<WindowBase> cellWindows = mRow.CellWindows;
            int count = rowInfo.ColumnInfo.Count;
            bool watchRowChanges = false;
            for (int i = 0; i < count; i++)
            {
                ColumnInfo columnInfo = rowInfo.ColumnInfo[i];
                if (!string.IsNullOrEmpty(columnInfo.TooltipText))
                {
                    cellWindows[i].TooltipText = columnInfo.TooltipText;
                }
                // Counts controllers before the switch, so the sort override below only reaches a
                // controller that was added for this column. A ColumnType with no case adds
                // nothing, and its SortValue is then skipped.
                int count2 = cellControllers.Count;
                Color buttonTextColor;
                switch (columnInfo.ColumnType)
                {
                    case ColumnType.kThumb:
                        {
                            ThumbColumn thumbColumn = columnInfo as ThumbColumn;
                            TableThumbAndTextController tableThumbAndTextController3 = new TableThumbAndTextController(cellWindows[i]);
                            tableThumbAndTextController3.Entry = "";
                            tableThumbAndTextController3.Thumbnail = thumbColumn.Thumbnail;
                            if (thumbColumn.ImageSize != 0f)
                            {
                                tableThumbAndTextController3.ImageSize = thumbColumn.ImageSize;
                            }
                            cellControllers.Add(tableThumbAndTextController3);
                            break;
                        }
                    case ColumnType.kImage:
                        {
                            ImageColumn imageColumn = columnInfo as ImageColumn;
                            TableIconAndTextController tableIconAndTextController2 = new TableIconAndTextController(cellWindows[i]);
                            tableIconAndTextController2.Entry = "";
                            // A null or empty image name becomes kInvalidResourceKey rather than a
                            // PNG key.
                            tableIconAndTextController2.Icon = (string.IsNullOrEmpty(imageColumn.ImageName) ? ResourceKey.kInvalidResourceKey : ResourceKey.CreatePNGKey(imageColumn.ImageName, 0u));
                            tableIconAndTextController2.ImageTintColor = imageColumn.ImageTintColor;
                            if (imageColumn.ImageSize != 0f)
                            {
                                tableIconAndTextController2.ImageSize = imageColumn.ImageSize;
                            }
                            cellControllers.Add(tableIconAndTextController2);
                            break;
                        }
                    case ColumnType.kThumbAndText:
                        {
                            ThumbAndTextColumn thumbAndTextColumn = columnInfo as ThumbAndTextColumn;
                            TableThumbAndTextController tableThumbAndTextController = new TableThumbAndTextController(cellWindows[i]);
                            tableThumbAndTextController.Entry = thumbAndTextColumn.BodyText;
                            tableThumbAndTextController.Thumbnail = thumbAndTextColumn.Thumbnail;
                            tableThumbAndTextController.ThumbnailVisible = thumbAndTextColumn.ShowThumbnail;
                            if (thumbAndTextColumn.ImageSize != 0f)
                            {
                                tableThumbAndTextController.ImageSize = thumbAndTextColumn.ImageSize;
                            }
                            // The out variable is declared here and used as the color for the
                            // following text-bearing branches.
                            if (CheckForTextColorChange(thumbAndTextColumn, rowInfo, out var color))
                            {
                                tableThumbAndTextController.Color = color;
                            }
                            if (CheckForTextStyleChange(thumbAndTextColumn, rowInfo, out var textStyle))
                            {
                                tableThumbAndTextController.TextStyle = textStyle;
                            }
                            cellControllers.Add(tableThumbAndTextController);
                            break;
                        }
                    case ColumnType.kThumbAndTextWithButton:
                        {
                            ThumbAndTextWithButtonColumn thumbAndTextWithButtonColumn = columnInfo as ThumbAndTextWithButtonColumn;
                            TableThumbAndTextWithButtonController tableThumbAndTextWithButtonController = new TableThumbAndTextWithButtonController(cellWindows[i]);
                            tableThumbAndTextWithButtonController.Entry = thumbAndTextWithButtonColumn.BodyText;
                            tableThumbAndTextWithButtonController.Thumbnail = thumbAndTextWithButtonColumn.Thumbnail;
                            tableThumbAndTextWithButtonController.ThumbnailVisible = thumbAndTextWithButtonColumn.ShowThumbnail;
                            if (thumbAndTextWithButtonColumn.ImageSize != 0f)
                            {
                                tableThumbAndTextWithButtonController.ImageSize = thumbAndTextWithButtonColumn.ImageSize;
                            }
                            if (CheckForTextColorChange(thumbAndTextWithButtonColumn, rowInfo, out buttonTextColor))
                            {
                                tableThumbAndTextWithButtonController.Color = buttonTextColor;
                            }
                            if (CheckForTextStyleChange(thumbAndTextWithButtonColumn, rowInfo, out var textStyle2))
                            {
                                tableThumbAndTextWithButtonController.TextStyle = textStyle2;
                            }
                            tableThumbAndTextWithButtonController.ButtonVisible = thumbAndTextWithButtonColumn.ShowButton;
                            tableThumbAndTextWithButtonController.ButtonCallback = thumbAndTextWithButtonColumn.ButtonCallback;
                            cellControllers.Add(tableThumbAndTextWithButtonController);
                            break;
                        }
                    case ColumnType.kImageAndText:
                        {
                            ImageAndTextColumn imageAndTextColumn = columnInfo as ImageAndTextColumn;
                            TableIconAndTextController tableIconAndTextController = new TableIconAndTextController(cellWindows[i]);
                            tableIconAndTextController.Entry = imageAndTextColumn.BodyText;
                            tableIconAndTextController.Icon = ResourceKey.CreatePNGKey(imageAndTextColumn.ImageName, 0u);
                            if (imageAndTextColumn.ImageSize != 0f)
                            {
                                tableIconAndTextController.ImageSize = imageAndTextColumn.ImageSize;
                            }
                            cellControllers.Add(tableIconAndTextController);
                            break;
                        }
                    case ColumnType.kThreeThumbs:
                        {
                            ThreeThumbColumn threeThumbColumn = columnInfo as ThreeThumbColumn;
                            // The slot count passed here (3, 4 or 5) matches the length of the
                            // arrays the column constructors build from model names.
                            TableMultiThumbController tableMultiThumbController2 = new TableMultiThumbController(cellWindows[i], 3);
                            tableMultiThumbController2.ToolTips = threeThumbColumn.TipTexts;
                            tableMultiThumbController2.Thumbnails = threeThumbColumn.Thumbnails;
                            cellControllers.Add(tableMultiThumbController2);
                            break;
                        }
                    case ColumnType.kThreeThumbWithCount:
                        {
                            ThreeThumbWithCountColumn threeThumbWithCountColumn = columnInfo as ThreeThumbWithCountColumn;
                            TableMultiThumbWithCountsController tableMultiThumbWithCountsController = new TableMultiThumbWithCountsController(cellWindows[i], 3);
                            tableMultiThumbWithCountsController.ToolTips = threeThumbWithCountColumn.TipTexts;
                            tableMultiThumbWithCountsController.Thumbnails = threeThumbWithCountColumn.Thumbnails;
                            tableMultiThumbWithCountsController.Counts = threeThumbWithCountColumn.Counts;
                            cellControllers.Add(tableMultiThumbWithCountsController);
                            break;
                        }
                    case ColumnType.kFourThumbs:
                        {
                            FourThumbColumn fourThumbColumn = columnInfo as FourThumbColumn;
                            TableMultiThumbController tableMultiThumbController = new TableMultiThumbController(cellWindows[i], 4);
                            tableMultiThumbController.ToolTips = fourThumbColumn.TipTexts;
                            tableMultiThumbController.Thumbnails = fourThumbColumn.Thumbnails;
                            cellControllers.Add(tableMultiThumbController);
                            break;
                        }
                    case ColumnType.kFiveImage:
                        {
                            FiveImageColumn fiveImageColumn = columnInfo as FiveImageColumn;
                            TableMultiThumbController tableMultiThumbController3 = new TableMultiThumbController(cellWindows[i], 5);
                            tableMultiThumbController3.ToolTips = fiveImageColumn.TipTexts;
                            tableMultiThumbController3.Thumbnails = fiveImageColumn.Thumbnails;
                            cellControllers.Add(tableMultiThumbController3);
                            break;
                        }
                    case ColumnType.kText:
                        {
                            TextColumn textColumn = columnInfo as TextColumn;
                            TableTextController tableTextController = new TableTextController(cellWindows[i]);
                            tableTextController.Entry = textColumn.BodyText;
                            if (CheckForTextColorChange(textColumn, rowInfo, out var plainTextColor))
                            {
                                tableTextController.Color = plainTextColor;
                            }
                            if (CheckForTextStyleChange(textColumn, rowInfo, out var textStyle3))
                            {
                                tableTextController.TextStyle = textStyle3;
                            }
                            cellControllers.Add(tableTextController);
                            break;
                        }
                    case ColumnType.kMoney:
                        {
                            MoneyColumn moneyColumn = columnInfo as MoneyColumn;
                            TableMoneyController tableMoneyController = new TableMoneyController(cellWindows[i]);
                            tableMoneyController.Number = moneyColumn.Value;
                            if (CheckForTextColorChange(moneyColumn, rowInfo, out var moneyTextColor))
                            {
                                tableMoneyController.Color = moneyTextColor;
                            }
                            if (CheckForTextStyleChange(moneyColumn, rowInfo, out var textStyle4))
                            {
                                tableMoneyController.TextStyle = textStyle4;
                            }
                            cellControllers.Add(tableMoneyController);
                            break;
                        }
                    case ColumnType.kNumber:
                        {
                            NumberColumn numberColumn = columnInfo as NumberColumn;
                            TableNumberController tableNumberController = new TableNumberController(cellWindows[i]);
                            tableNumberController.Number = numberColumn.Value;
                            if (CheckForTextColorChange(numberColumn, rowInfo, out var numberTextColor))
                            {
                                tableNumberController.Color = numberTextColor;
                            }
                            if (CheckForTextStyleChange(numberColumn, rowInfo, out var textStyle5))
                            {
                                tableNumberController.TextStyle = textStyle5;
                            }
                            cellControllers.Add(tableNumberController);
                            break;
                        }
                    case ColumnType.kRelationship:
                        {
                            RelationshipColumn relationshipColumn = columnInfo as RelationshipColumn;
                            // Cheat dragging is turned off in this constructor. Whether a
                            // relationship is pet-to-pet is passed separately through
                            // SetRelationshipImage.
                            TableRelationshipController tableRelationshipController = new TableRelationshipController(cellWindows[i], enableCheats: false);
                            // The relationship value is always copied, even for placeholder
                            // columns.
                            tableRelationshipController.Number = relationshipColumn.Relationship;
                            if (relationshipColumn.bFillInfo)
                            {
                                // An Undefined type with bFillInfo true shows RelationshipText
                                // directly, which matches the 125-wide "TableRelationship" layout
                                // chosen in RepopulateHeaders.
                                if (relationshipColumn.LtrType == LongTermRelationshipTypes.Undefined)
                                {
                                    tableRelationshipController.Entry = relationshipColumn.RelationshipText;
                                }
                                else
                                {
                                    // The column is stored on the cell window's Tag so
                                    // ShowRelationshipTooltip can rebuild the tooltip from it when
                                    // the mouse hovers.
                                    cellWindows[i].Tag = relationshipColumn;
                                    cellWindows[i].CreateTooltipCallbackFunction = ShowRelationshipTooltip;
                                    tableRelationshipController.SetRelationshipImage(relationshipColumn.LtrType, relationshipColumn.IsPetToPetRelType);
                                    tableRelationshipController.ImageSize = 32f;
                                    // Only rows with a tooltip-driven relationship cell subscribe
                                    // to RowChanged, so OnRowChanged can re-attach the Tag and
                                    // callback.
                                    watchRowChanges = true;
                                }
                            }
                            else
                            {
                                tableRelationshipController.SetRelationshipImage(LongTermRelationshipTypes.Undefined, relationshipColumn.IsPetToPetRelType);
                                tableRelationshipController.ImageSize = 16f;
                            }
                            cellControllers.Add(tableRelationshipController);
                            break;
                        }
                }
                // Applies SortValue only when it was set, and only to the controller just added at
                // index count2.
                if (columnInfo.mOverrideSort && count2 != cellControllers.Count)
                {
                    cellControllers[count2].SortValue = columnInfo.SortValue;
                }
            }
            if (watchRowChanges)
            {
                mRow.RowChanged += OnRowChanged;
            }
        }

        /// <summary>
        /// Picks the text color for one cell. A column override wins, then a row override,
        /// otherwise the method returns false and the caller keeps the controller's color. For a
        /// row set to red and a column set to blue, the result is blue. With only the row set, the
        /// result is red.
        /// </summary>
        private bool CheckForTextColorChange(ColumnInfo columnInfo, RowInfo rowInfo, out Color color)
        {
            bool result = false;
            if (columnInfo.mbOverrideTextColor)
            {
                color = columnInfo.TextColor;
                return true;
            }
            if (rowInfo.HasTextColorChanged)
            {
                color = rowInfo.TextColor;
                return true;
            }
            color = default(Color);
            return result;
        }

        /// <summary>
        /// Same priority as CheckForTextColorChange, column then row. When neither is set it
        /// returns false with uint.MaxValue in textStyle, and callers ignore that value.
        /// </summary>
        private bool CheckForTextStyleChange(ColumnInfo columnInfo, RowInfo rowInfo, out uint textStyle)
        {
            bool result = false;
            if (columnInfo.mbOverrideTextStyle)
            {
                textStyle = columnInfo.TextStyle;
                return true;
            }
            if (rowInfo.HasTextStyleChanged)
            {
                textStyle = rowInfo.TextStyle;
                return true;
            }
            textStyle = uint.MaxValue;
            return result;
        }

        /// <summary>
        /// Re-attaches relationship tooltips after the row changes, and detaches itself when the
        /// row reports kDeleteThis so a deleted row does not keep a handler.
        /// </summary>
        private void OnRowChanged(TableRow.UpdateFlags flag)
        {
            if ((flag & TableRow.UpdateFlags.kDeleteThis) != 0)
            {
                mRow.RowChanged -= OnRowChanged;
                return;
            }
            List<WindowBase> cellWindows = mRow.CellWindows;
            for (int i = 0; i < mRowInfo.ColumnInfo.Count; i++)
            {
                ColumnInfo columnInfo = mRowInfo.ColumnInfo[i];
                if (columnInfo.ColumnType != ColumnType.kRelationship)
                {
                    continue;
                }
                RelationshipColumn relationshipColumn = columnInfo as RelationshipColumn;
                // Only tooltip-driven relationship cells (bFillInfo true with a defined LtrType)
                // are refreshed. These are the same cells that made the constructor subscribe.
                if (relationshipColumn.bFillInfo && relationshipColumn.LtrType != LongTermRelationshipTypes.Undefined)
                {
                    // The callback and Tag are each cleared and then assigned again, so the cell
                    // window ends up pointing at this row's RelationshipColumn.
                    cellWindows[i].CreateTooltipCallbackFunction = null;
                    cellWindows[i].CreateTooltipCallbackFunction = ShowRelationshipTooltip;
                    cellWindows[i].Tag = null;
                    cellWindows[i].Tag = relationshipColumn;
                }
            }
        }

        /// <summary>
        /// The tooltip callback installed on relationship cells. It reads the RelationshipColumn
        /// from the hovered cell window's Tag and returns null when the Tag holds anything else.
        /// </summary>
        private Tooltip ShowRelationshipTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            RelationshipColumn relationshipColumn = parent.Tag as RelationshipColumn;
            if (relationshipColumn != null)
            {
                return new RelationshipTooltip(relationshipColumn.Relationship, relationshipColumn.RelationshipText);
            }
            return null;
        }
    }

    /// <summary>
    /// The members have implicit values in declaration order. Both PickerRowController and
    /// RepopulateHeaders switch on this enum, so a new member needs a case in each, or its cells
    /// get no controller and its column gets width 0 with no layout.
    /// </summary>
    public enum ColumnType
    {
        kThumbAndText,
        kThumbAndTextWithButton,
        kText,
        kRelationship,
        kThreeThumbs,
        kThreeThumbWithCount,
        kFourThumbs,
        kImageAndText,
        kThumb,
        kImage,
        kMoney,
        kFiveImage,
        kNumber
    }

    /// <summary>
    /// Called with a 1-based page number: RepopulateTable passes mSortedTab + 1, and Populate
    /// passes 2. A null result keeps the current headers.
    /// </summary>
    public delegate List<HeaderInfo> GetHeaderInfo(int page);

    /// <summary>
    /// Raised with the selected rows' RowInfo objects. See OnMouseUp for which event fires and
    /// when.
    /// </summary>
    public delegate void ObjectPickerSelectionChanged(List<RowInfo> selectedRows);

    /// <summary>
    /// OnViewClick steps through these in declaration order, so mView++ relies on kLarge, kMedium,
    /// kSmall being 0, 1, 2. Only thumb-and-text and image-and-text columns change layout with the
    /// view.
    /// </summary>
    public enum ViewType
    {
        kLarge,
        kMedium,
        kSmall
    }

    /// <summary>
    /// Child window ids inside the "ObjectPicker" layout. PreInit looks the controls up using
    /// literals with these same values.
    /// </summary>
    private const int ITEM_TABLE = 99576784;

    private const int TABS = 99576787;

    private const int SORT_TEXT = 99576788;

    private const int VIEW_BUTTON = 99576789;

    private const int BACK_PANEL = 99576790;

    private const int COMBO_BOX = 99576791;

    private const float kNoHeaderOffset = 50f;

    private const float kColumnHeight = 20f;

    /// <summary>
    /// Set by Populate. Each index is both a tab index and the Tag stored on its tab control.
    /// </summary>
    private List<TabInfo> mItems;

    /// <summary>
    /// Replaced in RepopulateTable when the GetHeaderInfo callback returns a list for the selected
    /// page.
    /// </summary>
    private List<HeaderInfo> mHeaders;

    /// <summary>
    /// -1 means no tab has been shown yet. Populate resets it to -1 so the first OnTabSelect always
    /// counts as a change, and RepopulateTable does nothing while it is negative.
    /// </summary>
    private int mSortedTab = -1;

    /// <summary>
    /// Defaults to kLarge, the first enum member, and is changed only by OnViewClick.
    /// </summary>
    private ViewType mView;

    /// <summary>
    /// Holds the selection across a rebuild: OnViewClick fills it and OnPopulationComplete selects
    /// the matching rows again, then empties it.
    /// </summary>
    private List<RowInfo> mSelectedItems = new List<RowInfo>();

    /// <summary>
    /// Computed once in Init as the picker height below the table's top edge. RepopulateHeaders
    /// divides it into visible rows.
    /// </summary>
    private uint mTotalRowHeight;

    /// <summary>
    /// The height above the table, computed in Init. CreateRow adds it back when it resizes the
    /// picker to fit the table.
    /// </summary>
    private float mHeaderHeight;

    private GetHeaderInfo mGetHeaderInfo;

    /// <summary>
    /// Read only in RepopulateHeaders, so a change shows on the next header rebuild.
    /// </summary>
    private bool mShowHeaders = true;

    private bool mUseComboBox;

    /// <summary>
    /// Remembers CaptionVisible so Populate does not show the sort caption again after the caller
    /// hid it.
    /// </summary>
    private bool mSortTextVisible = true;

    private bool mIsViewTypeToggle;

    private bool mResizePickerToFitTable;

    private TableContainer mTable;

    private TabContainer mTabs;

    private ComboBox mComboBox;

    private Text mSortText;

    private Button mViewButton;

    public TableContainer ObjectTable => mTable;

    public Rect TabArea => mTabs.Area;

    public Rect TableArea => mTable.Area;

    /// <summary>
    /// Write-only and identical in effect to the ShowToggle setter: it shows or hides the view
    /// button.
    /// </summary>
    public bool SizeToggle
    {
        set
        {
            mViewButton.Visible = value;
        }
    }

    /// <summary>
    /// When true, the view button switches only between kSmall and kLarge instead of cycling
    /// through all three views.
    /// </summary>
    public bool ViewTypeToggle
    {
        set
        {
            mIsViewTypeToggle = value;
        }
    }

    /// <summary>
    /// When true, RepopulateTable shows every row without scrolling, and CreateRow shrinks or grows
    /// the table and the picker to fit.
    /// </summary>
    public bool ResizePickerToFitTable
    {
        set
        {
            mResizePickerToFitTable = value;
        }
    }

    /// <summary>
    /// Switches between the combo box and the tab strip, with the sort caption shown only alongside
    /// tabs. Populate still hides both when there is a single tab.
    /// </summary>
    public bool ComboBox
    {
        set
        {
            mUseComboBox = value;
            mComboBox.Visible = value;
            mTabs.Visible = !value;
            mSortText.Visible = !value;
        }
    }

    public GetHeaderInfo GetHeaderInfoCallback
    {
        set
        {
            mGetHeaderInfo = value;
        }
    }

    /// <summary>
    /// Collects the RowInfo of every selected row in table order. It returns null, not an empty
    /// list, when nothing is selected, and rows without a PickerRowController are skipped.
    /// </summary>
    public List<RowInfo> Selected
    {
        get
        {
            int numberRows = mTable.NumberRows;
            List<RowInfo> selected = null;
            for (int i = 0; i < numberRows; i++)
            {
                if (!mTable.IsRowSelected(i))
                {
                    continue;
                }
                TableRow row = mTable.GetRow(i);
                if (row != null)
                {
                    PickerRowController pickerRowController = row.RowController as PickerRowController;
                    if (pickerRowController != null)
                    {
                        if (selected == null)
                        {
                            selected = new List<RowInfo>();
                        }
                        selected.Add(pickerRowController.Item);
                    }
                }
            }
            return selected;
        }
        // A null or empty list does nothing. Otherwise each row whose RowInfo is in the list is
        // assigned as SelectedItem and a table-changed notification fires per match. Rows not in
        // the list are not deselected first.
        set
        {
            if (value == null || value.Count <= 0)
            {
                return;
            }
            for (int i = 0; i < mTable.NumberRows; i++)
            {
                TableRow row = mTable.GetRow(i);
                // Contains uses the list's default equality, so matching is on the same RowInfo
                // instances that were passed to Populate.
                if (row.RowController is PickerRowController { Item: var item } && value.Contains(item))
                {
                    mTable.SelectedItem = i;
                    mTable.FireTableChanged();
                }
            }
        }
    }

    public bool ShowHeaders
    {
        get
        {
            return mShowHeaders;
        }
        set
        {
            mShowHeaders = value;
        }
    }

    public bool ShowToggle
    {
        get
        {
            return mViewButton.Visible;
        }
        set
        {
            mViewButton.Visible = value;
        }
    }

    public bool BGVisible
    {
        get
        {
            return mTable.BGVisible;
        }
        set
        {
            mTable.BGVisible = value;
        }
    }

    public Rect Gutter
    {
        get
        {
            return mTable.Gutter;
        }
        set
        {
            mTable.Gutter = value;
        }
    }

    public string BGImage
    {
        set
        {
            mTable.BGImage = value;
        }
    }

    /// <summary>
    /// Hides or shows the caption now and is also remembered for Populate's later visibility
    /// choices.
    /// </summary>
    public bool CaptionVisible
    {
        set
        {
            mSortText.Visible = value;
            mSortTextVisible = value;
        }
    }

    /// <summary>
    /// Raised from OnMouseUp only in single-selection mode and only with a non-empty selection.
    /// </summary>
    public event ObjectPickerSelectionChanged SelectionChanged;

    /// <summary>
    /// Raised from OnMouseUp in the remaining cases, with the current selection, which can be null.
    /// </summary>
    public event ObjectPickerSelectionChanged RowSelected;

    /// <summary>
    /// Raised at the end of OnPopulationComplete, after the selection is restored and the picker
    /// resized.
    /// </summary>
    public event VoidEventHandler TablePopulationComplete;

    /// <summary>
    /// Forwards wheel events from both the table and the combo box, with the original sender.
    /// </summary>
    public event UIEventHandler<UIMouseEventArgs> InternalMouseWheel;

    public ObjectPicker(uint winHandle)
        : base(winHandle)
    {
    }

    /// <summary>
    /// Loads the picker's layout into this window and binds the child controls. Init and every
    /// other member use these fields, so this must have run first.
    /// </summary>
    public override void PreInit()
    {
        ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("ObjectPicker", 0u);
        UIManager.LoadLayoutAndAddToWindow(layoutKey, this);
        mTable = (GetChildByID(99576784u, true) as TableContainer);
        mTabs = (GetChildByID(99576787u, true) as TabContainer);
        mSortText = (GetChildByID(99576788u, true) as Text);
        mViewButton = (GetChildByID(99576789u, true) as Button);
        mComboBox = (GetChildByID(99576791u, true) as ComboBox);
    }

    /// <summary>
    /// Measures the table area and hooks input. Example: a picker 400 tall whose table top sits at
    /// y 60 gives mTotalRowHeight 340 and mHeaderHeight 60.
    /// </summary>
    public override void Init()
    {
        mViewButton.Click += OnViewClick;
        mTotalRowHeight = (uint)(base.Area.Height - mTable.Area.TopLeft.y);
        mHeaderHeight = base.Area.Height - (float)mTotalRowHeight;
        // Selection events are raised on mouse-up over the table's grid rather than on every
        // selection change.
        mTable.InternalGrid.MouseUp += OnMouseUp;
        mTable.InternalMouseWheel += OnMouseWheel;
        mComboBox.MouseWheel += OnMouseWheel;
        mTable.ColumnDividerSpace = false;
    }

    /// <summary>
    /// Rebuilds the picker for a new set of tabs and headers and clears any remembered selection.
    /// Rows are created later, when a tab becomes selected and OnTabSelect calls RepopulateTable. A
    /// non-null listObjs is expected to hold at least one tab, since the header setup reads
    /// mItems[0].
    /// </summary>
    public void Populate(List<TabInfo> listObjs, List<HeaderInfo> headers, int numSelectableRows)
    {
        mTable.NumSelectableRows = numSelectableRows;
        mSelectedItems.Clear();
        // A null list empties the picker: the items, headers and table columns are all dropped.
        if (listObjs == null)
        {
            mItems = null;
            mHeaders = null;
            mTable.ClearColumns();
            return;
        }
        mItems = listObjs;
        mHeaders = headers;
        // The handlers are detached while tabs and combo entries are rebuilt and the combo
        // selection is reset, and attached again afterwards. While detached, those changes cannot
        // reach OnTabSelect or OnSelectionChange.
        mComboBox.SelectionChange -= OnSelectionChange;
        mTabs.TabSelect -= OnTabSelect;
        mTabs.RemoveAllTabs();
        // With one tab there is nothing to switch, so both the tab strip and the combo box are
        // hidden.
        if (mItems.Count == 1)
        {
            mTabs.Visible = false;
            mComboBox.Visible = false;
            if (mSortTextVisible)
            {
                mSortText.Visible = true;
            }
        }
        else if (mUseComboBox)
        {
            mComboBox.Visible = true;
        }
        else
        {
            mTabs.Visible = true;
            if (mSortTextVisible)
            {
                mSortText.Visible = true;
            }
        }
        // Without a callback, or when it has no headers for page 2, columns are built right away
        // from tab 0 using the headers passed in, with mSortedTab set to 0 for that step.
        if (mGetHeaderInfo == null || mGetHeaderInfo(2) == null)
        {
            mSortedTab = 0;
            RepopulateHeaders();
            mTable.Flush();
        }
        // Going back to -1 makes the next OnTabSelect, even for tab 0, fetch the rows.
        mSortedTab = -1;
        mComboBox.ValueList.Clear();
        for (int i = 0; i < mItems.Count; i++)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("FilterTabControlInstance", 0u);
            TabControl tabControl = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as TabControl;
            mTabs.AddTab(tabControl);
            tabControl.TooltipText = mItems[i].TabText;
            string imageName = mItems[i].ImageName;
            ProductVersion imageProductVersion = mItems[i].ImageProductVersion;
            // An empty image name gives a ResourceKey built from zeros. Any other name, null
            // included, becomes a PNG key in the group for the tab's product version.
            ResourceKey iconKey = ((!(imageName != string.Empty)) ? new ResourceKey(0uL, 0u, 0u) : ResourceKey.CreatePNGKey(imageName, ResourceUtils.ProductVersionToGroupId(imageProductVersion)));
            tabControl.Icon = UIManager.LoadUIImage(iconKey);
            // OnTabSelect reads this index back from the tab control.
            tabControl.Tag = i;
            // Each combo entry carries its tab control as its tag, so OnSelectionChange can select
            // the matching tab and reuse the tab-switch path.
            mComboBox.ValueList.Add(mItems[i].TabText, tabControl);
        }
        mComboBox.CurrentSelection = 0u;
        mComboBox.SelectionChange += OnSelectionChange;
        mTabs.TabSelect += OnTabSelect;
        mTabs.Flush();
        mTable.Flush();
        // Sizes the picker so its bottom-right corner meets the table's bottom-right corner
        // (measured from the picker's top-left), then stretches the tab strip to the picker's new
        // width.
        Rect area2 = base.Area;
        area2.BottomRight = area2.TopLeft + mTable.Area.BottomRight;
        base.Area = area2;
        area2 = mTabs.Area;
        area2.Width = base.Area.Width;
        mTabs.Area = area2;
        mTabs.Flush();
    }

    /// <summary>
    /// Recreates one column control per header for the current tab and view, then sets the row
    /// height and the number of visible rows. It needs mSortedTab to be a valid index into mItems.
    /// </summary>
    private void RepopulateHeaders()
    {
        mTable.ClearColumns();
        float rowHeight = mItems[mSortedTab].MinRowHeight;
        int usedWidth = 0;
        for (int i = 0; i < mHeaders.Count; i++)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("ColumnControlInstance", 0u);
            ColumnControl columnControl = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as ColumnControl;
            // Hidden headers still get a column control. Only the control is made invisible.
            if (!mShowHeaders)
            {
                columnControl.Visible = false;
            }
            mTable.AddColumn(columnControl);
            if (!mHeaders[i].TextIsImage)
            {
                columnControl.HeaderCaptionId = mHeaders[i].HeaderTextId;
            }
            else
            {
                columnControl.ImageName = mHeaders[i].HeaderTextId;
                columnControl.HeaderCaptionId = "none";
            }
            columnControl.HeaderTooltipTextId = mHeaders[i].HeaderTooltipId;
            int columnWidth = 0;
            // Width, layout and row height come from the cell type of the first row. Example:
            // MinRowHeight 0 with a large-view kThumbAndText column and a kMoney column gives
            // widths 150 and 65 and a row height of max(0, 50, 20) = 50.
            if (mItems[mSortedTab].RowInfo.Count > 0)
            {
                ColumnInfo columnInfo = mItems[mSortedTab].RowInfo[0].ColumnInfo[i];
                switch (columnInfo.ColumnType)
                {
                    case ColumnType.kThumb:
                        columnWidth = 50;
                        columnControl.LayoutName = "TableThumb";
                        rowHeight = Math.Max(rowHeight, 50f);
                        break;
                    case ColumnType.kImage:
                        columnWidth = 50;
                        columnControl.LayoutName = "TableThumbNoFrame";
                        rowHeight = Math.Max(rowHeight, 50f);
                        break;
                    case ColumnType.kImageAndText:
                    case ColumnType.kThumbAndText:
                        columnWidth = 150;
                        // Only this column type changes with the view: large and medium use
                        // thumbnail layouts 50 tall, and small falls back to text 20 tall.
                        switch (mView)
                        {
                            case ViewType.kLarge:
                                columnControl.LayoutName = "TableBorderThumbAndText";
                                rowHeight = Math.Max(rowHeight, 50f);
                                break;
                            case ViewType.kMedium:
                                columnControl.LayoutName = "TableThumb";
                                rowHeight = Math.Max(rowHeight, 50f);
                                break;
                            case ViewType.kSmall:
                                columnControl.LayoutName = "TableText";
                                rowHeight = Math.Max(rowHeight, 20f);
                                break;
                        }
                        break;
                    case ColumnType.kThumbAndTextWithButton:
                        columnWidth = 150;
                        columnControl.LayoutName = "TableBorderThumbAndTextWithButton";
                        rowHeight = Math.Max(rowHeight, 50f);
                        break;
                    case ColumnType.kFourThumbs:
                        columnWidth = 65;
                        columnControl.LayoutName = "TableFourThumb";
                        rowHeight = Math.Max(rowHeight, 60f);
                        break;
                    case ColumnType.kFiveImage:
                        columnWidth = 160;
                        columnControl.LayoutName = "TableFiveThumb";
                        rowHeight = Math.Max(rowHeight, 40f);
                        break;
                    case ColumnType.kThreeThumbs:
                        columnWidth = 92;
                        columnControl.LayoutName = "TableThreeThumb";
                        rowHeight = Math.Max(rowHeight, 40f);
                        break;
                    case ColumnType.kThreeThumbWithCount:
                        columnWidth = 92;
                        columnControl.LayoutName = "TableThreeThumbWithCounts";
                        rowHeight = Math.Max(rowHeight, 40f);
                        break;
                    case ColumnType.kText:
                        columnWidth = 100;
                        rowHeight = Math.Max(rowHeight, 20f);
                        columnControl.LayoutName = "TableTextCenter";
                        break;
                    case ColumnType.kMoney:
                        columnWidth = 65;
                        rowHeight = Math.Max(rowHeight, 20f);
                        columnControl.LayoutName = "TableTextCenter";
                        break;
                    case ColumnType.kNumber:
                        columnWidth = 65;
                        rowHeight = Math.Max(rowHeight, 20f);
                        columnControl.LayoutName = "TableTextCenter";
                        break;
                    case ColumnType.kRelationship:
                        {
                            RelationshipColumn relationshipColumn = columnInfo as RelationshipColumn;
                            // The width mirrors PickerRowController: an Undefined type with
                            // bFillInfo true is text in a 125-wide column, and any other
                            // relationship cell is a small image in a 40-wide column.
                            if (relationshipColumn.LtrType == LongTermRelationshipTypes.Undefined && relationshipColumn.bFillInfo)
                            {
                                columnWidth = 125;
                                rowHeight = Math.Max(rowHeight, 30f);
                                columnControl.LayoutName = "TableRelationship";
                            }
                            else
                            {
                                columnWidth = 40;
                                rowHeight = Math.Max(rowHeight, 32f);
                                columnControl.LayoutName = "TableThumbNoFrame";
                            }
                            break;
                        }
                }
            }
            else
            {
                // An empty tab replaces the row height (ignoring MinRowHeight) and defaults each
                // column to 200 wide.
                rowHeight = 20f;
                columnWidth = 200;
            }
            // A positive header width overrides the type-based width before the last-column
            // stretch is checked.
            if (mHeaders[i].Width > 0)
            {
                columnWidth = mHeaders[i].Width;
            }
            // The last column grows to fill the space left of the scrollbar. Example: picker width
            // 400, scrollbar 16 and padding 4 give 380 available. With 150 already used and a last
            // column of 65 (215 < 380), the last column becomes 380 - 150 = 230.
            float availableWidth = base.Area.Width - mTable.ScrollBarWidth - (float)mTable.ScrollbarPadding;
            if (i == mHeaders.Count - 1 && (float)(usedWidth + columnWidth) < availableWidth)
            {
                columnWidth = (int)availableWidth - usedWidth;
            }
            usedWidth += columnWidth;
            columnControl.Area = new Rect(0f, mTable.Gutter.TopLeft.y, columnWidth, 20f);
        }
        mTable.RowHeight = (uint)rowHeight;
        Rect gutter = mTable.Gutter;
        // Integer division by row height plus one. For mTotalRowHeight 340, gutters of 10 at top
        // and bottom, and row height 50, that is 320 / 51 = 6 visible rows.
        uint tableHeight = mTotalRowHeight - (uint)gutter.TopLeft.y - (uint)gutter.BottomRight.y;
        mTable.VisibleRows = tableHeight / ((uint)rowHeight + 1u);
        mTable.Flush();
    }

    /// <summary>
    /// Rebuilds columns and starts filling rows for mSortedTab. It returns true without doing
    /// anything when no tab is selected. Callers subscribe OnPopulationComplete to the table first
    /// and also call it directly when this returns true.
    /// </summary>
    private bool RepopulateTable()
    {
        bool populating = true;
        if (mSortedTab >= 0)
        {
            if (mGetHeaderInfo != null)
            {
                // Asks for headers for the 1-based page of this tab. A null reply keeps the
                // current headers.
                List<HeaderInfo> headers = mGetHeaderInfo(mSortedTab + 1);
                if (headers != null)
                {
                    mHeaders = headers;
                }
            }
            RepopulateHeaders();
            mTable.Flush();
            mTable.Clear();
            TabInfo tabInfo = mItems[mSortedTab];
            if (mResizePickerToFitTable)
            {
                mTable.VisibleRows = (uint)tabInfo.RowInfo.Count;
            }
            // Starts row creation from the tab's RowInfo list, with CreateRow called for each
            // entry. The 15 is passed through unchanged.
            populating = mTable.BeginPopulating(CreateRow, tabInfo.RowInfo, 15);
        }
        return populating;
    }

    /// <summary>
    /// The row factory for BeginPopulating. A RowInfo context yields one row with its
    /// PickerRowController and returns true. Any other context, null included, is treated as the
    /// end: the selection is cleared, the table is optionally resized, and false is returned.
    /// </summary>
    private bool CreateRow(TableContainer table, TableRow newRow, object context)
    {
        if (context != null && context is RowInfo)
        {
            RowInfo rowInfo = context as RowInfo;
            PickerRowController pickerRowController = new PickerRowController(newRow, mTable, rowInfo);
            newRow.RowController = pickerRowController;
            mTable.AddRow(newRow);
            return true;
        }
        mTable.ClearSelection();
        if (mResizePickerToFitTable)
        {
            float tableHeight = 20f;
            // The fitted height is RowHeight times VisibleRows plus 20, or 20 alone for an empty
            // table. Example: row height 50 and 4 rows give 220, and the picker becomes
            // mHeaderHeight + 220 tall.
            if (mTable.NumberRows > 0)
            {
                tableHeight = (float)(mTable.RowHeight * mTable.VisibleRows) + 20f;
            }
            Rect area = mTable.Area;
            area.Height = tableHeight;
            mTable.Area = area;
            area = base.Area;
            area.Height = mHeaderHeight + tableHeight;
            base.Area = area;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the table only when the chosen tab differs from the one shown. The new index comes
    /// from the Tag set in Populate, and the sort caption shows that tab's text.
    /// </summary>
    private void OnTabSelect(TabControl oldTab, TabControl newTab)
    {
        int tabIndex = (int)newTab.Tag;
        if (mSortedTab != tabIndex)
        {
            mSortedTab = tabIndex;
            mSortText.Caption = mItems[mSortedTab].TabText;
            mTable.mPopulationCompletedCallback += OnPopulationComplete;
            if (RepopulateTable())
            {
                OnPopulationComplete();
            }
        }
    }

    /// <summary>
    /// Turns a combo choice into a tab selection through the combo entry's tag, so OnTabSelect does
    /// the actual repopulating.
    /// </summary>
    private void OnSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
    {
        ComboBox comboBox = sender as ComboBox;
        if (comboBox != null)
        {
            mTabs.SelectTab((TabControl)comboBox.EntryTags[(int)eventArgs.NewIndex]);
        }
    }

    /// <summary>
    /// Saves the current selection, moves to the next view, and rebuilds headers and rows so the
    /// column layouts match the new view.
    /// </summary>
    private void OnViewClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        int numberRows = mTable.NumberRows;
        mSelectedItems.Clear();
        for (int i = 0; i < numberRows; i++)
        {
            if (!mTable.IsRowSelected(i))
            {
                continue;
            }
            TableRow row = mTable.GetRow(i);
            if (row != null)
            {
                PickerRowController pickerRowController = row.RowController as PickerRowController;
                if (pickerRowController != null)
                {
                    mSelectedItems.Add(pickerRowController.Item);
                }
            }
        }
        if (mIsViewTypeToggle)
        {
            // In toggle mode any view other than kSmall goes to kSmall, and kSmall goes to kLarge.
            // Otherwise it cycles kLarge, kMedium, kSmall and back.
            mView = ((mView != ViewType.kSmall) ? ViewType.kSmall : ViewType.kLarge);
        }
        else
        {
            mView++;
            if (mView > ViewType.kSmall)
            {
                mView = ViewType.kLarge;
            }
        }
        RepopulateHeaders();
        mTable.mPopulationCompletedCallback += OnPopulationComplete;
        if (RepopulateTable())
        {
            OnPopulationComplete();
        }
        // Marks the click as handled once the view change and repopulation have been started.
        eventArgs.Handled = true;
    }

    /// <summary>
    /// Runs after row creation: it selects again the rows saved in mSelectedItems, matched by
    /// RowInfo reference, then empties the list, resizes the picker to the table, and raises
    /// TablePopulationComplete.
    /// </summary>
    private void OnPopulationComplete()
    {
        if (mSelectedItems.Count > 0)
        {
            for (int i = 0; i < mTable.NumberRows; i++)
            {
                TableRow row = mTable.GetRow(i);
                if (row.RowController is PickerRowController { Item: var item } && mSelectedItems.Contains(item))
                {
                    mTable.SelectedItem = i;
                    mTable.FireTableChanged();
                }
            }
            mSelectedItems.Clear();
        }
        mTable.Flush();
        // Same sizing rule as at the end of Populate: the picker's bottom-right corner is aligned
        // with the table's.
        Rect area = base.Area;
        area.BottomRight = area.TopLeft + mTable.Area.BottomRight;
        base.Area = area;
        this.TablePopulationComplete?.Invoke();
    }

    /// <summary>
    /// In single-selection mode with a SelectionChanged subscriber, only a non-empty selection is
    /// reported. Otherwise RowSelected, if subscribed, gets the selection even when it is null.
    /// Nothing is raised if neither event has subscribers.
    /// </summary>
    private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
    {
        if (this.SelectionChanged != null && mTable.NumSelectableRows == 1)
        {
            List<RowInfo> selected = Selected;
            if (selected != null && selected.Count > 0)
            {
                this.SelectionChanged(selected);
            }
        }
        else if (this.RowSelected != null)
        {
            this.RowSelected(Selected);
        }
    }

    /// <summary>
    /// Relays wheel events from the table and the combo box to subscribers of InternalMouseWheel.
    /// Nothing happens when there are none.
    /// </summary>
    private void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
    {
        if (this.InternalMouseWheel != null)
        {
            this.InternalMouseWheel(sender, eventArgs);
        }
    }
}
