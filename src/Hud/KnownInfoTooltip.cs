/*
 * Builds a tooltip from a name, an ltr caption and a grid of entries made from KnownInfo records.
 * The constructor stores the tooltip window's starting bottom-right corner and then calls Update.
 * Update fills the two texts, sorts the records with KnownInfoComparer, and adds header and entry
 * windows to the grid, each loaded from its own layout. It then grows the grid by its total row
 * height and sizes the tooltip from the stored corner, adding that growth plus any height the two
 * texts gained. If the grid control is missing, the tooltip is not resized.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
	/// <summary>
	/// Equals compares only mInfo, so two records with the same text are equal whatever their icon,
	/// type, level or degree icons.
	/// </summary>
	public struct KnownInfo : IEquatable<KnownInfo>
	{
		public string mInfo;
		public ResourceKey mIconKey;
        public KnownInfoType mType;
        public uint mCelebrityLevel;
        /// <summary>
        /// Read only for Degree records, where each key becomes one small icon in the degrees
        /// entry.
        /// </summary>
        public List<ResourceKey> mDegreeIcons;

		public KnownInfo(string info, ResourceKey iconKey, KnownInfoType type)
		{
			mInfo = info;
			mIconKey = iconKey;
			mType = type;
            mCelebrityLevel = 0;
            mDegreeIcons = new List<ResourceKey>();
		}

		public bool Equals(KnownInfo other)
		{
			return (other.mInfo == this.mInfo);
		}
	}

	internal class KnownInfoTooltip : Tooltip
	{
		private static readonly string kLayoutName = "HUDKnownInfoTooltip";
        private const int kExportID = 1;

		private enum ControlIDs : int
		{
			FullNameText		= 0x06B14B00,
			LTRText				= 0x06B14B01,
			KnownInfoGrid		= 0x06B14B02
		}

        private const float kBottomPadding = 20.0f;
        /// <summary>
        /// Captured once, before the first Update, so each Update sizes the tooltip from the
        /// original corner rather than adding to the previous size.
        /// </summary>
        private Vector2 mTooltipBaseBottomRight;

        private Color kDefaultShadeColor = new Color(0xFFFFFFFF);
        /// <summary>
        /// The highlight is applied to entry icons once a Career, School or AcademicCareer record
        /// is reached. It stays until a SocialGroup, Degree or TraitChip record, or the first
        /// miscellaneous record, resets it to the default.
        /// </summary>
        private Color kHighlightShadeColor = new Color(0xFF608FEE);

        public KnownInfoTooltip(string otherSimFullName, string ltr, WorldName homeWorld, List<KnownInfo> knownInfos)
            : base(KnownInfoTooltip.kLayoutName, 1)
        {
            // Must run before Update, which changes the window's area.
            mTooltipBaseBottomRight = mTooltipWindow.Area.BottomRight;
            Update(otherSimFullName, ltr, homeWorld, knownInfos);
        }

        /// <summary>
        /// Loads a fresh header layout on each call and puts the caption on its child 1.
        /// </summary>
        private Window CreateHeader(string headerString)
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDKnownInfoHeader", 0));
            Window window = layout.GetWindowByExportID(1) as Window;
            Text textWindow = window.GetChildByID(1, false) as Text;
            textWindow.Caption = headerString;

            return window;
        }

        /// <summary>
        /// Child 1 of the item layout is the icon window, which is tinted and given the image;
        /// child 2 is the caption text.
        /// </summary>
        private Window CreateKnownInfoEntry(UIImage icon, string entry, Color shadeColor)
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDKnownInfoItem", 0));
            Window window = layout.GetWindowByExportID(1) as Window;
            Window iconWindow = window.GetChildByID(1, false) as Window;
            iconWindow.ShadeColor = shadeColor;
            (iconWindow.Drawable as ImageDrawable).Image = icon;
            iconWindow.Invalidate();

            Text entryText = window.GetChildByID(2, false) as Text;
            entryText.Caption = entry;

            return window;
        }

        private Window CreateKnownCelebrityInfoEntry(uint level)
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDKnownInfoCelebrityItem", 0));
            Window window = layout.GetWindowByExportID(1) as Window;
            // The level is used directly as a child ID, so it selects which icon in the layout
            // becomes visible.
            WindowBase icon = window.GetChildByID(level, false);
            icon.Visible = true;

            return window;
        }

        /// <summary>
        /// Returned empty; PopulateDegreeEntry fills it after it has been added to the grid.
        /// </summary>
        private Window CreateKnownDegreesEntry()
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDKnownInfoDegrees", 0));
            Window window = layout.GetWindowByExportID(1) as Window;

            return window;
        }

        private void PopulateDegreeEntry(Window window, List<ResourceKey> degreeIcons)
        {
            // The icon grid is child 3, searched recursively. An empty key list adds no cells, but
            // the grid is still invalidated.
            ItemGrid grid = window.GetChildByID(3, true) as ItemGrid;

            for (int i = 0; i < degreeIcons.Count; i++)
            {
                Layout iconLayout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDSmallIcon", 0));
                Window iconWindow = iconLayout.GetWindowByExportID(1) as Window;
                Window icon = iconWindow.GetChildByID(2, true) as Window;
                (icon.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(degreeIcons[i]);
                icon.Invalidate();

                grid.AddItem(new ItemGridCellItem(iconWindow, null));
            }

            grid.Invalidate();
        }

        internal void Update(string otherSimFullName, string ltr, WorldName homeWorld, List<KnownInfo> knownInfos)
        {
            Text fullNameText = mTooltipWindow.GetChildByID((uint)ControlIDs.FullNameText, false) as Text;
            if (null != fullNameText)
            {
                fullNameText.Caption = otherSimFullName;
            }

            // Growth of the name text after autosizing; for example, a height of 20 that becomes
            // 38 adds 18.
            float fullNameOldHeight = fullNameText.Area.Height;
            fullNameText.AutoSize(true);
            float addedTooltipHeight = fullNameText.Area.Height - fullNameOldHeight;

            Text ltrText = mTooltipWindow.GetChildByID((uint)ControlIDs.LTRText, true) as Text;
            if (null != ltrText)
            {
                ltrText.Caption = ltr;
                float ltrOldHeight = ltrText.Area.Height;
                ltrText.AutoSize(true);
                // A null ltr collapses the text to zero height, so its change is negative and
                // shrinks the tooltip; for example, an old height of 18 contributes -18.
                if (ltr == null)
                {
                    Rect area = ltrText.Area;
                    area.Height = 0;
                    ltrText.Area = area;
                }
                addedTooltipHeight += ltrText.Area.Height - ltrOldHeight;
            }

            ItemGrid grid = mTooltipWindow.GetChildByID((uint)ControlIDs.KnownInfoGrid, true) as ItemGrid;
            if (null != grid)
            {
                // Cleared first so that a repeated Update replaces the rows instead of appending
                // to them.
                grid.Clear();
                // Sorts the caller's list in place.
                knownInfos.Sort(new KnownInfoComparer());
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                bool foundMisc = false;
                bool addedSocialGroupHeader = false;
                bool addedDegreesHeader = false;
                bool addedAlmaMaterHeader = false;
                bool addedTraitChipHeader = false;
                // Carries over from one record to the next, so an entry keeps the last colour set
                // by an earlier record.
                Color shadeColor = this.kDefaultShadeColor;

                // For these three home worlds only, a home-world entry is added as the first row,
                // ahead of every header.
                if (homeWorld == WorldName.kworld_ep02_worldplaceholder9 ||
                    homeWorld == WorldName.kworld_ep05_worldplaceholder5 ||
                    homeWorld == WorldName.kworld_ep05_worldplaceholder9)
                {
                    UIImage icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(Responder.Instance.HudModel.LocationIconName(homeWorld), 0));
                    string entry = Responder.Instance.LocalizationModel.LocalizeString(
                        "Ui/Tooltip/Hud/EP01/KnownInfo:HomeWorld", Responder.Instance.HudModel.LocationName(homeWorld));
                    grid.AddItem(new ItemGridCellItem(CreateKnownInfoEntry(icon, entry, shadeColor), null));
                }

                if (knownInfos.Count > 0)
                {
                    // A single trait header is added only when the first sorted record is a trait.
                    // Its caption depends on whether ltr is null. The loop below adds no header of
                    // its own for traits.
                    if (knownInfos[0].mType == KnownInfoType.Trait || knownInfos[0].mType == KnownInfoType.TraitUnknown)
                    {
                        if (ltr != null)
                        {
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/HUD/KnownInfoTooltip:TraitHeader")), null));
                        }
                        else
                        {
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/CAS/Character:Traits")), null));
                        }
                    }
                }

                foreach (KnownInfo info in knownInfos)
                {
                    // Partner, Career, School, AcademicCareer and CelebrityLevel add a header
                    // before every record of that type. AlmaMater, SocialGroup, Degree and
                    // TraitChip use flags so their header appears only once.
                    if (info.mType == KnownInfoType.Partner)
                    {
                        grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                            "Ui/Caption/HUD/KnownInfoTooltip:PartnerHeader")), null));
                    }
                    else if (info.mType == KnownInfoType.Career)
                    {
                        grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                            "Ui/Caption/HUD/KnownInfoTooltip:CareerHeader")), null));
                        shadeColor = kHighlightShadeColor;
                    }
                    else if (info.mType == KnownInfoType.School)
                    {
                        grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                            "Ui/Caption/HUD/KnownInfoTooltip:SchoolHeader")), null));
                        shadeColor = kHighlightShadeColor;
                    }
                    else if (info.mType == KnownInfoType.AcademicCareer)
                    {
                        grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                            "Ui/Caption/HUD/KnownInfoTooltip:Major")), null));
                        shadeColor = kHighlightShadeColor;
                    }
                    else if (info.mType == KnownInfoType.AlmaMater)
                    {
                        if (!addedAlmaMaterHeader)
                        {
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/HUD/KnownInfoTooltip:AlmaMaterHeader")), null));
                            addedAlmaMaterHeader = true;
                        }
                    }
                    else if (info.mType == KnownInfoType.CelebrityLevel)
                    {
                        grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                            "Ui/Caption/HUD/KnownInfoTooltip:CelebrityLevelHeader")), null));
                    }
                    else if (info.mType == KnownInfoType.SocialGroup)
                    {
                        if (!addedSocialGroupHeader)
                        {
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/HUD/KnownInfoTooltip:SocialGroupHeader")), null));
                            addedSocialGroupHeader = true;
                        }
                        shadeColor = kDefaultShadeColor;
                    }
                    else if (info.mType == KnownInfoType.Degree)
                    {
                        if (!addedDegreesHeader)
                        {
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/HUD/KnownInfoTooltip:DegreeHeader")), null));
                            addedDegreesHeader = true;
                        }
                        shadeColor = kDefaultShadeColor;
                    }
                    else if (info.mType == KnownInfoType.TraitChip || info.mType == KnownInfoType.TraitChipUnknown)
                    {
                        if (!addedTraitChipHeader)
                        {
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/HUD/KnownInfoTooltip:TraitChipHeader")), null));
                            addedTraitChipHeader = true;
                        }
                        shadeColor = kDefaultShadeColor;
                    }
                    else if (info.mType != KnownInfoType.Trait && info.mType != KnownInfoType.TraitUnknown)
                    {
                        if (!foundMisc)
                        {
                            foundMisc = true;
                            grid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString(
                                "Ui/Caption/HUD/KnownInfoTooltip:MiscHeader")), null));
                            shadeColor = kDefaultShadeColor;
                        }
                    }

                    UIImage icon = null;
                    // Records with an invalid key get a null icon.
                    if (info.mIconKey != ResourceKey.kInvalidResourceKey)
                    {
                        icon = UIManager.LoadUIImage(info.mIconKey);
                    }
                    Window window;
                    // CelebrityLevel and Degree entries use their own layouts and ignore both the
                    // icon and mInfo.
                    if (info.mType == KnownInfoType.CelebrityLevel)
                    {
                        window = CreateKnownCelebrityInfoEntry(info.mCelebrityLevel);
                    }
                    else if (info.mType == KnownInfoType.Degree)
                    {
                        window = CreateKnownDegreesEntry();
                    }
                    else
                    {
                        window = CreateKnownInfoEntry(icon, info.mInfo, shadeColor);
                    }
                    grid.AddItem(new ItemGridCellItem(window, null));

                    // Filled only after the window is in the grid.
                    if (info.mType == KnownInfoType.Degree)
                    {
                        PopulateDegreeEntry(window, info.mDegreeIcons);
                    }
                }

                // The count includes header rows, so every header and entry is visible at once.
                grid.VisibleRows = (uint)grid.Count; // Show all rows.

                // One row is the cell height plus top and bottom padding; for example, a cell of
                // 24 with 2 and 2 padding gives 28, and 5 rows add 140.
                float rowHeight = grid.CellArea.y + grid.CellPadding.TopLeft.y + grid.CellPadding.BottomRight.y;
                float itemGridAddedHeight = grid.Count * rowHeight;
                // Extends the grid downward from its current bottom edge.
                grid.Area = new Rect(grid.Area.TopLeft, new Vector2(grid.Area.BottomRight.x, grid.Area.BottomRight.y + itemGridAddedHeight));

                // The width returns to the stored base width, and the height is the base plus the
                // grid growth plus the text growth.
                mTooltipWindow.Area = new Rect(mTooltipWindow.Area.TopLeft, 
                    new Vector2(mTooltipBaseBottomRight.x, mTooltipBaseBottomRight.y + itemGridAddedHeight + addedTooltipHeight));
            }
        }
	}
}
