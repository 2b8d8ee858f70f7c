/*
 * Builds a hover tooltip for a lifetime wish, either from an IDreamAndPromise or from an
 * IInitialMajorWish tied to a given sim. Each constructor fills the layout's text and icon
 * controls, then resizes the tooltip. It records the original heights of texts whose content
 * varies, autosizes them and sums the height changes. contractionHeight holds the changes inside
 * the inner background (the completed line and the description) and is applied to that background.
 * expansionHeight adds the owner, bonus and other changes on top of that and is applied to the
 * outer tooltip window. Hidden lines are collapsed by moving them up and subtracting their height.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using System;
using System.Runtime.CompilerServices;

namespace Sims3.UI.Hud
{
    public class LifetimeWishTooltip : Tooltip
    {
        /// <summary>
        /// Layout IDs of the tooltip's child controls.
        /// </summary>
        private enum ControlID
        {
            SimOwnerText = 118330881,
            WishNameText = 118330882,
            AchievementPointsText = 118330883,
            WishPrimaryIconWin = 118330884,
            WishSecondaryIconWin = 118330885,
            WishDescriptionText = 118330886,
            WishInnerBGWin = 118330887,
            BonusText = 118330888,
            MouseInfoWin = 118330889,
            WishCompletedText = 118330890,
            TipText = 118330891
        }

        private const string kLayoutName = "LifetimeWishTooltip";
        private const int kTooltipWinExportID = 1;
        /// <summary>
        /// Heights read from the layout before any caption changes; the resize steps measure growth
        /// against these values.
        /// </summary>
        private float mSimOwnerTextOrigHeight;
        private float mWishDescriptionOrigHeight;
        private float mBonusTextOrigHeight;

        /// <summary>
        /// Sets up the lifetime wish tooltip with info from the lifetime wish
        /// </summary>
        /// <param name="wish">The lifetime wish to use for setting up the inner controls</param>
        public LifetimeWishTooltip(IDreamAndPromise wish) : this(wish, true)
        {
        }
        /// <summary>
        /// ownerVisible chooses between showing the owning sim's line and showing the mouse info
        /// area; this constructor never makes both visible.
        /// </summary>
        public LifetimeWishTooltip(IDreamAndPromise wish, bool ownerVisible) : base("LifetimeWishTooltip", 1)
        {
            Text simOwnerText = (Text)TooltipWindow.GetChildByID((uint)ControlID.SimOwnerText, true);
            mSimOwnerTextOrigHeight = simOwnerText.Area.Height;
            if (ownerVisible)
            {
                // The owner line names the sim the HUD currently describes, using text chosen by
                // that sim's gender.
                ISimDescription mySimDesc = Responder.Instance.HudModel.GetSimDescription();
                simOwnerText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mySimDesc.IsFemale, "Ui/Tooltip/HUD/SimDisplay/Wish:LifetimeWishSim", new object[]
                {
                    mySimDesc
                });
            }
            else
            {
                simOwnerText.Caption = string.Empty;
            }
            Text wishNameTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.WishNameText, true);
            wishNameTxt.Caption = wish.Name;
            Text achievementTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.AchievementPointsText, true);
            achievementTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SimDisplay/Wish:LifetimePointsAmountCombined", new object[]
            {
                wish.AchievementPoints
            });
            Text wishCompletedTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.WishCompletedText, true);
            string amountCompleted = wish.AmountCompleted;
            // A null completion text becomes empty, and the resize step later treats an empty
            // caption as a line to collapse.
            wishCompletedTxt.Caption = (string.IsNullOrEmpty(amountCompleted) ? string.Empty : amountCompleted);
            Text wishDescTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.WishDescriptionText, true);
            mWishDescriptionOrigHeight = wishDescTxt.Area.Height;
            // Builds the description plus one line per bullet: text A with bullets x and y becomes
            // A, then "- x", then "- y", each on a new line.
            string tooltipStr = wish.ToolTipText;
            string[] wishBullets = wish.DescriptionBullets;
            if (wishBullets != null)
            {
                for (int i = 0; i < wishBullets.Length; i++)
                {
                    tooltipStr += "\n";
                    tooltipStr = tooltipStr + "- " + wishBullets[i];
                }
            }
            wishDescTxt.Caption = tooltipStr;
            Text bonusTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.BonusText, true);
            mBonusTextOrigHeight = bonusTxt.Area.Height;
            Window wishPrimaryIconWin = (Window)TooltipWindow.GetChildByID((uint)ControlID.WishPrimaryIconWin, true);
            if (wishPrimaryIconWin != null)
            {
                ImageDrawable dwbl = wishPrimaryIconWin.Drawable as ImageDrawable;
                if (dwbl != null)
                {
                    if (wish != null)
                    {
                        ThumbnailKey thumbKey = wish.PrimaryIcon;
                        dwbl.Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
                    }
                    wishPrimaryIconWin.Invalidate();
                    // The secondary icon is looked up as a direct child of the primary icon
                    // window, so it is set only when that window and its image drawable exist.
                    Window wishSecondaryIconWin = wishPrimaryIconWin.GetChildByID((uint)ControlID.WishSecondaryIconWin, false) as Window;
                    if (wishSecondaryIconWin != null)
                    {
                        ThumbnailKey secondaryThumbKey = wish.SecondaryIcon;
                        dwbl = (wishSecondaryIconWin.Drawable as ImageDrawable);
                        if (dwbl != null)
                        {
                            dwbl.Image = UIUtils.GetUIImageFromThumbnailKey(secondaryThumbKey);
                            wishSecondaryIconWin.Invalidate();
                        }
                    }
                }
            }
            float expansionHeight = 0f;
            float contractionHeight = 0f;
            // A filled owner line is autosized and adds its growth. An empty one moves up by its
            // layout height and removes that height, for example 20 units off the tooltip.
            if (!string.IsNullOrEmpty(simOwnerText.Caption))
            {
                simOwnerText.AutoSize(true);
                expansionHeight += simOwnerText.Area.Height - mSimOwnerTextOrigHeight;
            }
            else
            {
                simOwnerText.Position = new Vector2(simOwnerText.Position.x, simOwnerText.Position.y - mSimOwnerTextOrigHeight);
                expansionHeight -= mSimOwnerTextOrigHeight;
            }
            wishNameTxt.AutoSize(true);
            // With no completion text, the line moves up by its own height plus the description's
            // top y, and that sum comes off the inner background: height 16 with top 40 shrinks it
            // by 56.
            if (wishCompletedTxt.Caption == string.Empty)
            {
                float wishCompleteTextHeight = wishCompletedTxt.Area.Height + wishDescTxt.Area.TopLeft.y;
                Vector2 wishCompletedTxtPos = wishCompletedTxt.Position;
                wishCompletedTxtPos.y -= wishCompleteTextHeight;
                wishCompletedTxt.Position = wishCompletedTxtPos;
                contractionHeight -= wishCompleteTextHeight;
            }
            wishDescTxt.AutoSize(true);
            // Description growth then offsets that shrink: growing from 60 to 90 turns -56 into
            // -26. The inner total is then added to the outer total, so both backgrounds follow
            // the same change.
            contractionHeight += wishDescTxt.Area.Height - mWishDescriptionOrigHeight;
            expansionHeight += contractionHeight;
            ISimDescription simDesc = Responder.Instance.HudModel.GetSimDescription();
            // The bonus text checks the HUD's current sim, not the wish itself. It shows the
            // completed message only when that sim has a lifetime wish node and has completed the
            // wish.
            if (simDesc != null && simDesc.LifetimeWishNode != null && simDesc.HasCompletedLifetimeWish)
            {
                bonusTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDesc.IsFemale, "Ui/Caption/TodoPanel:LifetimeWishCompleted", new object[]
                {
                    wish.Name
                });
            }
            else
            {
                bonusTxt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SimDisplay/Wish:BonusDescription", new object[0]);
            }
            bonusTxt.AutoSize(true);
            expansionHeight += bonusTxt.Area.Height - mBonusTextOrigHeight;
            Window wishInnerBGWin = TooltipWindow.GetChildByID((uint)ControlID.WishInnerBGWin, true) as Window;
            Rect innerBgArea = wishInnerBGWin.Area;
            // The inner background gets only the inner changes, while the outer window gets the
            // full sum: -20 for the owner, -26 inside and +10 for the bonus shrink it by 36.
            innerBgArea.Height += contractionHeight;
            wishInnerBGWin.Area = innerBgArea;
            Rect outerBgArea = base.mTooltipWindow.Area;
            outerBgArea.Height += expansionHeight;
            base.mTooltipWindow.Area = outerBgArea;
            WindowBase mouseInfoWin = TooltipWindow.GetChildByID((uint)ControlID.MouseInfoWin, true);
            // The mouse info area shows only when the owner line is hidden, and its height is then
            // added on top of the earlier resize.
            mouseInfoWin.Visible = !ownerVisible;
            if (mouseInfoWin.Visible)
            {
                outerBgArea = base.mTooltipWindow.Area;
                outerBgArea.Height += mouseInfoWin.Area.Height;
                base.mTooltipWindow.Area = outerBgArea;
            }
        }

        /// <summary>
        /// Sets up the lifetime wish tooltip with info from the unfulfilled major wish
        /// </summary>
        /// <param name="wish">The major wish to use for setting up the inner controls</param>
        /// <param name="simDesc">The sim tied to the major wish</param>
        public LifetimeWishTooltip(IInitialMajorWish wish, ISimDescription simDesc) : base("LifetimeWishTooltip", 1)
        {
            // In this form the owner, achievement and completion lines are always empty, and the
            // name, description and bullets come from the wish as seen for simDesc.
            Text simOwnerText = (Text)TooltipWindow.GetChildByID((uint)ControlID.SimOwnerText, true);
            mSimOwnerTextOrigHeight = simOwnerText.Area.Height;
            simOwnerText.Caption = string.Empty;
            Text wishNameTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.WishNameText, true);
            wishNameTxt.Caption = wish.GetMajorWishName(simDesc);
            Text achievementTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.AchievementPointsText, true);
            achievementTxt.Caption = string.Empty;
            Text wishCompletedTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.WishCompletedText, true);
            wishCompletedTxt.Caption = string.Empty;
            Text wishDescTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.WishDescriptionText, true);
            mWishDescriptionOrigHeight = wishDescTxt.Area.Height;
            string tooltipStr = wish.GetMajorWishDescription(simDesc);
            string description2 = wish.GetMajorWishBullet1(simDesc);
            // A bullet is left out when it is empty or contains four asterisks; the two bullets
            // are checked separately.
            if (!string.IsNullOrEmpty(description2) && !description2.Contains("****"))
            {
                tooltipStr += "\n";
                tooltipStr = tooltipStr + "- " + description2;
            }
            description2 = wish.GetMajorWishBullet2(simDesc);
            if (!string.IsNullOrEmpty(description2) && !description2.Contains("****"))
            {
                tooltipStr += "\n";
                tooltipStr = tooltipStr + "- " + description2;
            }
            wishDescTxt.Caption = tooltipStr;
            Text bonusTxt = (Text)TooltipWindow.GetChildByID((uint)ControlID.BonusText, true);
            Window wishPrimaryIconWin = (Window)TooltipWindow.GetChildByID((uint)ControlID.WishPrimaryIconWin, true);
            if (wishPrimaryIconWin != null)
            {
                ImageDrawable dwbl = wishPrimaryIconWin.Drawable as ImageDrawable;
                if (dwbl != null)
                {
                    if (wish != null)
                    {
                        dwbl.Image = UIManager.LoadUIImage(wish.PrimaryIconKey);
                    }
                    wishPrimaryIconWin.Invalidate();
                    Window wishSecondaryIconWin = wishPrimaryIconWin.GetChildByID((uint)ControlID.WishSecondaryIconWin, false) as Window;
                    if (wishSecondaryIconWin != null)
                    {
                        dwbl = (wishSecondaryIconWin.Drawable as ImageDrawable);
                        if (dwbl != null)
                        {
                            ResourceKey thumbKey = wish.SecondaryIconKey;
                            // An invalid secondary key clears the image rather than loading
                            // anything.
                            if (thumbKey != ResourceKey.kInvalidResourceKey)
                            {
                                dwbl.Image = UIManager.LoadUIImage(thumbKey);
                            }
                            else
                            {
                                dwbl.Image = null; //clear it out
                            }
                            wishSecondaryIconWin.Invalidate();
                        }
                    }
                }
            }
            float expansionHeight = 0f;
            float contractionHeight = 0f;
            // The owner caption was set empty above, so only the collapse branch runs here.
            if (!string.IsNullOrEmpty(simOwnerText.Caption))
            {
                simOwnerText.AutoSize(true);
                expansionHeight += simOwnerText.Area.Height - mSimOwnerTextOrigHeight;
            }
            else
            {
                simOwnerText.Position = new Vector2(simOwnerText.Position.x, simOwnerText.Position.y - mSimOwnerTextOrigHeight);
                expansionHeight -= mSimOwnerTextOrigHeight;
            }
            wishNameTxt.AutoSize(true);
            // The completion line is always collapsed here, using the same offset as the other
            // constructor: its own height plus the description's top y.
            float wishCompleteTextHeight = wishCompletedTxt.Area.Height + wishDescTxt.Area.TopLeft.y;
            Vector2 wishCompletedTxtPos = wishCompletedTxt.Position;
            wishCompletedTxtPos.y -= wishCompleteTextHeight;
            wishCompletedTxt.Position = wishCompletedTxtPos;
            contractionHeight -= wishCompleteTextHeight;
            wishDescTxt.AutoSize(true);
            contractionHeight += wishDescTxt.Area.Height - mWishDescriptionOrigHeight;
            expansionHeight += contractionHeight;
            // The bonus and tip lines are removed by subtracting their full layout heights,
            // without autosizing.
            bonusTxt.Caption = string.Empty;
            expansionHeight -= bonusTxt.Area.Height;
            Text tipText = (Text)TooltipWindow.GetChildByID((uint)ControlID.TipText, true);
            tipText.Visible = false;
            expansionHeight -= tipText.Area.Height;
            Window wishInnerBGWin = TooltipWindow.GetChildByID((uint)ControlID.WishInnerBGWin, true) as Window;
            Rect innerBgArea = wishInnerBGWin.Area;
            innerBgArea.Height += contractionHeight;
            wishInnerBGWin.Area = innerBgArea;
            Rect outerBgArea = base.mTooltipWindow.Area;
            outerBgArea.Height += expansionHeight;
            base.mTooltipWindow.Area = outerBgArea;
            // The mouse info area stays hidden and adds no height in this form.
            WindowBase mouseInfoWin = TooltipWindow.GetChildByID((uint)ControlID.MouseInfoWin, true);
            mouseInfoWin.Visible = false;
        }
    }
}
