/*
 * Draws a relationship value as a bar filling out from its centre, and builds a tooltip around
 * one. RelationshipBar loads its layout in PreInit and remembers the fill clip window's start
 * position and the fill's full width. Each change of Number colours the fill, sizes the clip
 * window to the value and places it right of centre for positive values, left otherwise. After the
 * first value, a rise or fall shows the up or down arrow, and OnArrowFade uses each arrow's Tag to
 * block reshowing. RelationshipTooltip sets the bar, name, optional age and celebrity stars, then
 * adjusts the tooltip height by the net change.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class RelationshipBar : Window
    {
        private Window mFillClipWindow;
        private Window mFillWindow;
        private Window mUpArrow;
        private Window mDownArrow;
        private enum ControlIDs : int
        {
            RelationshipText = 0x4C17C05,
            FillClipWindow = 0x4C17C06,
            FillWindow = 0x4C17C07,
            UpArrow = 0x4C17C08,
            DownArrow = 0x4C17C09
        }
        private float mNumber;
        private Vector2 mFillPosition;
        private float mFillMaxWidth;
        private readonly Color FILL_COLOR_POS = new Color(0xFF00F188);
        private readonly Color FILL_COLOR_NEG = new Color(0xFFE8005D);

        public RelationshipBar(uint winHandle) : base(winHandle)
        {
        }

        public override void PreInit()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey ("RelationshipBar", 0);
            UIManager.LoadLayoutAndAddToWindow(key, this);

            // -1000 lies below the -500 check in Number, so the first value sets the bar without
            // showing an arrow.
            mNumber = -1000f;
            mFillClipWindow = GetChildByID((uint)ControlIDs.FillClipWindow, true) as Window;
            if (mFillClipWindow != null)
            {
                // Left edge of the whole bar; Number positions the clip window as an offset from
                // it.
                mFillPosition = mFillClipWindow.Position;
            }
            mFillWindow = GetChildByID((uint)ControlIDs.FillWindow, true) as Window;
            // Full width of both halves together; a magnitude of 100 fills one half.
            mFillMaxWidth = mFillWindow.Area.Width;
            mUpArrow = GetChildByID((uint)ControlIDs.UpArrow, true) as Window;
            mDownArrow = GetChildByID((uint)ControlIDs.DownArrow, true) as Window;
            if (mUpArrow != null)
            {
                // A null Tag lets Number show the arrow; OnArrowFade sets it to true to block
                // that.
                mUpArrow.Tag = null;
            }
            if (mDownArrow != null)
            {
                mDownArrow.Tag = null;
            }
        }

        public override void Init()
        {
        }

        public void InitHandlers()
        {
            // Removing before adding keeps one subscription per arrow however often this is
            // called.
            if ((mUpArrow != null) && (mDownArrow != null))
            {
                mUpArrow.FadeTransitionFinished -= OnArrowFade;
                mDownArrow.FadeTransitionFinished -= OnArrowFade;
                mUpArrow.FadeTransitionFinished += OnArrowFade;
                mDownArrow.FadeTransitionFinished += OnArrowFade;
            }
        }

        public float Number
        {
            get
            {
                return mNumber;
            }
            set
            {
                // Setting the current value again does nothing, as does any value before PreInit
                // has found the fill window.
                if ((mNumber != value) && (mFillWindow != null))
                {
                    Color fillColor = (value >= 0f)? FILL_COLOR_POS : FILL_COLOR_NEG;                    
                    mFillWindow.ShadeColor = fillColor;
                    Rect fillClipRect = mFillClipWindow.Area;
                    // Example: with mFillMaxWidth 200, a value of -50 gives a clip width of 50.
                    fillClipRect.Width = Math.Abs(value) / 100f * (mFillMaxWidth / 2f);
                    mFillClipWindow.Area = fillClipRect;
                    if (value > 0f)
                    {
                        // Positive values start at the centre, offset 100 for a 200-wide bar, and
                        // extend right.
                        mFillClipWindow.Position = mFillPosition + new Vector2(mFillMaxWidth / 2f, 0f);
                    }
                    else
                    {
                        // Zero and negative values end at the centre: for -50 on a 200-wide bar
                        // the clip window starts at offset 50, and zero gives an empty clip at the
                        // centre.
                        mFillClipWindow.Position = mFillPosition + new Vector2(mFillMaxWidth / 2f - fillClipRect.Width, 0f);
                    }
                    if (mNumber > -500f)
                    {
                        if (mNumber < value && mUpArrow.Tag == null)
                        {
                            mUpArrow.Visible = true;
                        }
                        if (mNumber > value && mDownArrow.Tag == null)
                        {
                            mDownArrow.Visible = true;
                        }
                    }
                    mNumber = value;
                }
            }
        }

        /// <summary>
        /// When a fade ends on a visible arrow, the arrow is hidden and tagged so Number will not
        /// reshow it. When a fade ends on a hidden arrow, the tag is cleared and the arrow may be
        /// shown again.
        /// </summary>
        private void OnArrowFade(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (sender.Visible)
            {
                sender.Visible = false;
                sender.Tag = true;
            }
            else
            {
                sender.Tag = null;
            }
        }
    }

    public class RelationshipTooltip : Tooltip
    {

        private const string kLayoutName = "RelationshipTooltip";
        private const int kTooltipWinExportID = 1;
        private const float kAgePadding = 4.0f;
        private enum ControlID : int
        {
            kRelationship = 5,
            kRelationshipText = 6,
            kAgeText = 7,
            kStarsParent = 0x5EF6BE1
        }
        private const int kStarChildrenIdOffset = 16;

        /// <summary>
        /// Uses the default layout with no age and no celebrity level, so the age row and any star
        /// row are hidden and the tooltip shrinks.
        /// </summary>
        public RelationshipTooltip(float value, string name)
            : this(kLayoutName, value, name, null, 0)
        {
        }

        public RelationshipTooltip(string layoutName, float value, string name, string age,  uint celebrityLevel)
            : base(layoutName, kTooltipWinExportID)
        {
            RelationshipBar relationship = TooltipWindow.GetChildByID((uint)ControlID.kRelationship, true) as RelationshipBar;
            relationship.Number = value;

            Text relationshipText = TooltipWindow.GetChildByID((uint)ControlID.kRelationshipText, true) as Text;
            relationshipText.Caption = name;
            
            // Net height change: positive for text that grew, negative for rows that are hidden.
            float resizeBy = 0.0f;
            float originalHeight = relationshipText.Area.Height;

            relationshipText.AutoSize(true);
            // Only growth is counted; text that autosizes shorter leaves the height unchanged.
            if (relationshipText.Area.Height > originalHeight)
                resizeBy += relationshipText.Area.Height - originalHeight;

            Text ageText = TooltipWindow.GetChildByID((uint)ControlID.kAgeText, true) as Text;
            if (String.IsNullOrEmpty(age))
            {
                // Example: a 14-high age text makes the tooltip 18 shorter, its height plus
                // kAgePadding.
                resizeBy -= (ageText.Area.Height + kAgePadding);
                ageText.Visible = false;
            }
            else
            {
                ageText.Caption = age;
                originalHeight = ageText.Area.Height;
                ageText.AutoSize(true);
                if (ageText.Area.Height > originalHeight)
                    resizeBy += ageText.Area.Height - originalHeight;
            }

            Window starsParent = TooltipWindow.GetChildByID((uint)ControlID.kStarsParent, true) as Window;
            if (starsParent != null)
            {
                if (celebrityLevel > 0)
                {
                    for (uint idx = 1; idx <= 5; ++idx)
                    {
                        // Star children have IDs 17 to 21, the offset plus 1 to 5.
                        Window starChild = starsParent.GetChildByID(idx + kStarChildrenIdOffset, false) as Window;

                        // Only the star matching the level is shown: level 3 shows the child with
                        // ID 19, and a level above 5 shows none while the row stays visible.
                        starChild.Visible = celebrityLevel > 0 && (celebrityLevel == idx);
                    }
                    starsParent.Visible = true;
                }
                else
                {
                    // The star row is hidden with the same padding as the age row.
                    resizeBy -= (starsParent.Area.Height + kAgePadding);
                    starsParent.Visible = false;
                }
            }


            // The whole net change is applied once to the tooltip's height.
            Rect tipRect = TooltipWindow.Area;
            tipRect.Height += resizeBy;
            TooltipWindow.Area = tipRect;
        }
    }
}
