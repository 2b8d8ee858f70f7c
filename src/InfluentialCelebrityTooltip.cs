/*
 * Builds the hover tooltip for a sim, showing its name plus icons and levels for each social group
 * it has standing in. A positive celebrity level selects the celebrity controls of the tooltip
 * layout; otherwise the default window is swapped for the normal layout window. The three group
 * levels are sorted from high to low. The top group with a positive level sets the background, and
 * each positive group fills the next icon slot and level text. The two static factories gather the
 * name and levels and fall back to a plain SimpleTextTooltip when every level is zero.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.UI.Controller.Smartphone;

namespace Sims3.UI
{
    public class InfluentialCelebrityTooltip : SimpleTextTooltip
    {
        #region Members
        /// <summary>
        /// Pairs a group's level with a control ID for that group. After sorting, the ID is used
        /// only to choose the group's icon and background, not as the control that shows the level.
        /// </summary>
        private class InfluenceInfo
        {
            public ControlID mID;
            public int mLevel;

            public InfluenceInfo(ControlID id, int level)
            {
                this.mID = id;
                this.mLevel = level;
            }
        }

        private enum ControlID : int
        {
            kNerdLevel = 247667888,
            kRebelLevel = 247667904,
            kSocialiteLevel = 247667920,

            kFirstIcon = 247667280,
            kSecondIcon = 247667296,
            kThirdIcon = 247667312,

            kNerdLevel_Celeb = 0x0EC31CE0,
            kRebelLevel_Celeb = 0x0EC31CF0,
            kSocialiteLevel_Celeb = 0x0EC31D00,

            kFirstIcon_Celeb = 0x0EC31C80,
            kSecondIcon_Celeb = 0x0EC31C90,
            kThirdIcon_Celeb = 0x0EC31CA0,

            kNormalWindow = 0x00000001,
        }

        [Tunable, TunableComment("Float : How many pixels to add below the text for the social group icons.")]
        private static float kSocialGroupHeightBuffer = 35.0f;

        const string         kLayoutName = "SimpleTextTooltip";
        const int            kTooltipWinExportID = 2;
        int                  mTooltipMinWidth = 100;
        List<InfluenceInfo>  mInfluenceInfo = new List<InfluenceInfo>();
        List<Window>         mInfluenceIcons = new List<Window>();
        /// <summary>
        /// Level text controls in slot order. Slot i shows whichever group sorted i-th, whatever
        /// group the control's name refers to.
        /// </summary>
        List<ControlID>      mOrderedWindows = new List<ControlID>();
        #endregion

        /// <summary>
        /// The celebrity branch uses level as a control ID and makes that child visible. The other
        /// branch disposes the window the base built and uses the layout window with export ID 1
        /// instead, so every later lookup goes to that window.
        /// </summary>
        public InfluentialCelebrityTooltip(string tooltipText, uint level, int nerdLevel, int rebelLevel, int socialiteLevel)
            : base(tooltipText, false, kLayoutName, kTooltipWinExportID)
        {
            if (level > 0)
            {
                WindowBase win = mTooltipWindow.GetChildByID(level, true);
                win.Visible = true;
                mInfluenceInfo.Add(new InfluenceInfo(ControlID.kNerdLevel_Celeb, nerdLevel));
                mInfluenceInfo.Add(new InfluenceInfo(ControlID.kRebelLevel_Celeb, rebelLevel));
                mInfluenceInfo.Add(new InfluenceInfo(ControlID.kSocialiteLevel_Celeb, socialiteLevel));
                mInfluenceIcons.Add(mTooltipWindow.GetChildByID((uint)ControlID.kFirstIcon_Celeb, true) as Window);
                mInfluenceIcons.Add(mTooltipWindow.GetChildByID((uint)ControlID.kSecondIcon_Celeb, true) as Window);
                mInfluenceIcons.Add(mTooltipWindow.GetChildByID((uint)ControlID.kThirdIcon_Celeb, true) as Window);
                mOrderedWindows.Add(ControlID.kNerdLevel_Celeb);
                mOrderedWindows.Add(ControlID.kRebelLevel_Celeb);
                mOrderedWindows.Add(ControlID.kSocialiteLevel_Celeb);
            }
            else
            {
                mTooltipWindow.Dispose();
                mTooltipWindow = MainLayout.GetWindowByExportID((int)ControlID.kNormalWindow);
                mInfluenceInfo.Add(new InfluenceInfo(ControlID.kNerdLevel, nerdLevel));
                mInfluenceInfo.Add(new InfluenceInfo(ControlID.kRebelLevel, rebelLevel));
                mInfluenceInfo.Add(new InfluenceInfo(ControlID.kSocialiteLevel, socialiteLevel));
                mInfluenceIcons.Add(mTooltipWindow.GetChildByID((uint)ControlID.kFirstIcon, true) as Window);
                mInfluenceIcons.Add(mTooltipWindow.GetChildByID((uint)ControlID.kSecondIcon, true) as Window);
                mInfluenceIcons.Add(mTooltipWindow.GetChildByID((uint)ControlID.kThirdIcon, true) as Window);
                mOrderedWindows.Add(ControlID.kNerdLevel);
                mOrderedWindows.Add(ControlID.kRebelLevel);
                mOrderedWindows.Add(ControlID.kSocialiteLevel);
            }

            // Sorted high to low. For example, nerd 2, rebel 5 and socialite 0 order as rebel,
            // nerd, socialite, so the rebel background is used, slot 0 shows the rebel icon with
            // "5" in the kNerdLevel control, and slot 1 shows the nerd icon with "2".
            mInfluenceInfo.Sort(SortByInfluenceLevel);
            if(mInfluenceInfo[0].mLevel > 0)
            {
                SetInfluenceWindow(mInfluenceInfo[0].mID);
            }

            int count = 0;
            // Assign active and number of to both the windows.
            foreach (InfluenceInfo info in mInfluenceInfo)
            {
                // Groups at 0 or below are skipped, and count advances only for filled slots, so
                // the positive groups pack into the first slots with no gaps.
                if ((info.mLevel > 0) && (count < mInfluenceIcons.Count))
                {
                    ImageDrawable id = mInfluenceIcons[count].Drawable as ImageDrawable;
                    if (id != null)
                    {
                        id.Image = UIManager.LoadUIImage(GetInfluenceIcon(info.mID));
                        mInfluenceIcons[count].Visible = true;

                        Text levelText = mTooltipWindow.GetChildByID((uint)mOrderedWindows[count], true) as Text;
                        levelText.Caption = info.mLevel.ToString();
                    }
                    ++count;
                }
            }

            // Adds room below the text for the icon row, and only when at least one group level is
            // positive.
            if (nerdLevel > 0 || rebelLevel > 0 || socialiteLevel > 0)
            {
                Text text = mTooltipWindow as Text;
                if (text != null)
                {
                    Sims3.SimIFace.Rect rect = text.TextBorder;
                    rect.Height += kSocialGroupHeightBuffer;
                    text.TextBorder = rect;
                    rect = text.Area;
                    rect.Height += kSocialGroupHeightBuffer;
                    text.Area = rect;
                }
            }
            UpdateTooltipText(tooltipText);
        }

        /// <summary>
        /// Comparison for List.Sort that orders by mLevel from highest to lowest. Equal levels
        /// return 0, and List.Sort is not stable, so ties may come out in either order.
        /// </summary>
        private int SortByInfluenceLevel(InfluenceInfo a, InfluenceInfo b)
        {
            if (a.mLevel < b.mLevel)
            {
                return 1;
            }
            else if (a.mLevel > b.mLevel)
            {
                return -1;
            }

            return 0; // Equal
        }

        /// <summary>
        /// Swaps the normal-state image of the tooltip's drawable for the group's background; it
        /// does nothing unless the window is a Text with a StdDrawable.
        /// </summary>
        private void SetInfluenceWindow(ControlID id)
        {
            // Set the image.
            Text text = mTooltipWindow as Text;
            if (text != null)
            {
                StdDrawable sd = text.Drawable as StdDrawable;
                if (sd != null)
                {
                    sd[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(GetInfluenceBackground(id));
                }
            }
        }

        /// <summary>
        /// Each group has two backgrounds, one for the normal layout and one for the celebrity
        /// layout. Any other ID returns kInvalidResourceKey.
        /// </summary>
        private SimIFace.ResourceKey GetInfluenceBackground(ControlID id)
        {
            string image = string.Empty;
            switch (id)
            {
                case ControlID.kNerdLevel:
                    image = @"tooltip_regular2_socialgroup1";
                    break;
                case ControlID.kNerdLevel_Celeb:
                    image = @"hud_celebrity_tooltip_socialgroup1";
                    break;

                case ControlID.kRebelLevel:
                    image = @"tooltip_regular2_socialgroup2";
                    break;
                case ControlID.kRebelLevel_Celeb:
                    image = @"hud_celebrity_tooltip_socialgroup2";
                    break;

                case ControlID.kSocialiteLevel:
                    image = @"tooltip_regular2_socialgroup3";
                    break;
                case ControlID.kSocialiteLevel_Celeb:
                    image = @"hud_celebrity_tooltip_socialgroup3";
                    break;
            }

            if (!string.IsNullOrEmpty(image))
            {
                return ResourceKey.CreatePNGKey(image, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP1));
            }
            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// Both layout variants of a group share one icon. Any other ID gives kInvalidResourceKey.
        /// </summary>
        private SimIFace.ResourceKey GetInfluenceIcon(ControlID id)
        {
            string image = string.Empty;
            switch (id)
            {
                case ControlID.kNerdLevel:
                case ControlID.kNerdLevel_Celeb:
                    image = @"tooltip_icon_SocialGroup01_s";
                    break;
                case ControlID.kRebelLevel:
                case ControlID.kRebelLevel_Celeb:
                    image = @"tooltip_icon_SocialGroup02_s";
                    break;
                case ControlID.kSocialiteLevel:
                case ControlID.kSocialiteLevel_Celeb:
                    image = @"tooltip_icon_SocialGroup03_s";
                    break;
            }

            if (!string.IsNullOrEmpty(image))
            {
                return ResourceKey.CreatePNGKey(image, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP1));
            }
            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// Only when the base gives up (Vector2.Invalid) for a width under mTooltipMinWidth is the
        /// box forced to 100 by 10.
        /// </summary>
        protected override Vector2 ResizeTooltipWidth(int width)
        {
            Vector2 newBox = base.ResizeTooltipWidth(width);
            if ((newBox == Vector2.Invalid) && (width < mTooltipMinWidth))
            {
                newBox = new Vector2(mTooltipMinWidth, 10);
            }
            return newBox;
        }

        #region Tooltip Creation
        /// <summary>
        /// Places the tooltip right of the owner's bottom-right corner by offsetX, at height
        /// offsetY, converted to screen space through the owner's parent. A reason for the sim not
        /// being instantiated is added on a second line.
        /// </summary>
        public static Tooltip CreateTooltipWithOffset(WindowBase parent, ref Vector2 tooltipPosition, SimInfo info, int nerdLevel, int rebelLevel, int socialiteLevel, float offsetX, float offsetY)
        {
            WindowBase owner = parent;

            string text = info.mName;
            if (!string.IsNullOrEmpty(info.ReasonForNotBeingInstantiated))
            {
                text = text + "\n" + info.ReasonForNotBeingInstantiated;
            }

            tooltipPosition = new Vector2(owner.Area.BottomRight.x + offsetX, offsetY);
            tooltipPosition = owner.Parent.WindowToScreen(tooltipPosition);

            uint level = info.mCelebrityLevel;
            if (info != null && (level > 0 || nerdLevel > 0 || rebelLevel > 0 || socialiteLevel > 0))
            {
                return new InfluentialCelebrityTooltip(text, level, nerdLevel, rebelLevel, socialiteLevel);
            }

            return new SimpleTextTooltip(text);
        }

        /// <summary>
        /// Matches CreateTooltipCallbackFunction. parent is the thumbnail child whose Tag
        /// InitThumbnail set to the sim. The levels come from the model under the same group names
        /// SocialGroupsUI uses, and the cast to int drops the fraction, so 4.7 shows as 4.
        /// </summary>
        public static Tooltip CreateTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            WindowBase owner = parent;
            IMiniSimDescription info = parent.Tag as IMiniSimDescription;
            Vector2 mouse = owner.Parent.WindowToScreen(tooltipPosition);

            string text = info.FullName;

            ISmartphoneModel model = Responder.Instance.SmartphoneModel;
            int nerdLevel = (int)model.GetCurrentInfluenceGroupLevel("Nerd", info.SimDescriptionId);
            int rebelLevel = (int)model.GetCurrentInfluenceGroupLevel("Rebel", info.SimDescriptionId);
            int socialiteLevel = (int)model.GetCurrentInfluenceGroupLevel("Socialite", info.SimDescriptionId);
            uint level = model.GetCelebrityLevel(info.SimDescriptionId);
            if (level > 0 || nerdLevel > 0 || rebelLevel > 0 || socialiteLevel > 0)
            {
                return new InfluentialCelebrityTooltip(text, level, nerdLevel, rebelLevel, socialiteLevel);
            }

            return new SimpleTextTooltip(text);
        }
        #endregion
    }
}
