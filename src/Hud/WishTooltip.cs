/*
 * Builds the tooltip for one wish: it fills the title, completion text, description, points amount
 * and icons from the IDreamAndPromise, then resizes the tooltip window. Each text window's layout
 * height is recorded before it is autosized, and the change after sizing is summed into height,
 * together with the space freed by hidden parts. The total is applied to the tooltip window's area
 * at the end. Midlife crisis and teen mood swing wishes get their own icon, border and glow, and
 * canPromise decides which promise and delete hints stay visible.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    #region WishTooltip
    public class WishTooltip : Tooltip
    {	
    
    	private const string kLayoutName = "WishesTooltip";
    	private const int kTooltipWinExportID = 0x00000001;
    	/// <summary>
    	/// These layout sizes are captured in the constructor before any AutoSize and serve as
    	/// baselines for the height changes.
    	/// </summary>
    	private float mAchievementPointsMaxWidth = 0.0f;
    	private float mAchievementPointsOrigHeight = 0.0f;
    	private float mDescriptionOrigHeight = 0.0f;
    	private float mBonusTextOrigHeight = 0.0f;
    	/// <summary>
    	/// Set from the wish's flags in the constructor; when both are true, the teen mood swing
    	/// branch wins because it is tested first.
    	/// </summary>
    	private bool mIsMidlifeCrisisTooltip = false;
    	private bool mIsTeenMoodSwingTooltip = false;
    	
    	private enum ControlID : int
        {
            WishTitleText = 0x070D7300,
            AchievementPointsText = 0x070D7301,
            AchievementPointsAmountText = 0x070D7302,
            WishDescriptionText = 0x070D7303,
            WishPrimaryIconWin = 0x070D7304,
            WishSecondaryIconWin = 0x070D7305,
            BonusText = 0x070D7306,
            WishPrimaryThumbWin = 0x070D7307,
            MousePromiseInfoWin = 0x070D7308,
            MouseDeleteInfoWin = 0x070D7309,
            WishCompletedText = 0x070D730A,
            MidlifeCrisisWishCannotCancelInfoWin = 0x070D730B,
            MidlifeCrisisWishPromiseWish = 0x070D730C,
            MidlifeCrisisWishIcon = 0x070D730D,
            MidlifeCrisisBorder = 0x070D730E,
            TeenMoodSwingWishPromiseWish = 0x070D730F,
            TeenMoodSwingWishIcon = 0x070D7313,
            TeenMoodSwingBorder = 0x070D7311,
            SpecialPointsGlowWin = 0x070D7312    	
        }
    	#region Construction

        /// <summary>
        /// Defaults canPromise to true.
        /// </summary>
        public WishTooltip(IDreamAndPromise wish)
            : this(wish, true)
        {
        }

        public WishTooltip(IDreamAndPromise wish, bool canPromise)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Text titleText = TooltipWindow.GetChildByID((uint)ControlID.WishTitleText, true) as Text;
            titleText.Caption = wish.Name;

            // The control found under WishCompletedText shows AmountCompleted; a null or empty
            // value becomes string.Empty, which later collapses that line.
            Text achievementPointsAmountText = TooltipWindow.GetChildByID((uint)ControlID.WishCompletedText, true) as Text;
            string pointsOutput = wish.AmountCompleted;
            achievementPointsAmountText.Caption = (string.IsNullOrEmpty(pointsOutput) ? string.Empty : pointsOutput);

            Text descriptionText = TooltipWindow.GetChildByID((uint)ControlID.WishDescriptionText, true) as Text;
            descriptionText.Caption = wish.ToolTipText;
            mDescriptionOrigHeight = descriptionText.Area.Height;

            Text achievementPointsText = TooltipWindow.GetChildByID((uint)ControlID.AchievementPointsText, true) as Text;
            mAchievementPointsMaxWidth = achievementPointsText.Area.Width; 
            mAchievementPointsOrigHeight = achievementPointsText.Area.Height;

            Text achievementPointsAmount = TooltipWindow.GetChildByID((uint)ControlID.AchievementPointsAmountText, true) as Text;
            achievementPointsAmount.Caption = Responder.Instance.LocalizationModel.LocalizeString(
                "Ui/Tooltip/HUD/SimDisplay/Wish:LifetimePointsAmount", new object[] { wish.AchievementPoints });

            Text bonusText = TooltipWindow.GetChildByID((uint)ControlID.BonusText, true) as Text;
            mBonusTextOrigHeight = bonusText.Area.Height;
      
            ThumbnailKey imageKey = wish.PrimaryIcon;
            // Thumbnail-type keys go into the thumb window and all others into the icon window;
            // the secondary icon is set only when the chosen primary window exists.
            ControlID primaryIconControlID = (ControlID)(UIUtils.GetImageTypeFromThumbnailKey(imageKey) == UIUtils.ImageType.Thumb 
                ? ControlID.WishPrimaryThumbWin : ControlID.WishPrimaryIconWin);
            Window primaryIcon = TooltipWindow.GetChildByID((uint)primaryIconControlID, true) as Window;

            if (primaryIcon != null)
            {
                Window secondaryIcon = mTooltipWindow.GetChildByID((uint)ControlID.WishSecondaryIconWin, true) as Window;

                UIUtils.SetWishIcons(wish, primaryIcon, secondaryIcon);
            }

            Rect rect;
            float height = 0.0f;

            // The points text is first sized with AutoSize(false). If that made it wider than its
            // layout width, the width is reset to that value and the text is sized again with
            // AutoSize(true). In both cases its growth over the layout height is added to height.
            achievementPointsText.AutoSize(false);

            Rect achievementWithWidthRect = achievementPointsText.Area;
            if (achievementWithWidthRect.Width > mAchievementPointsMaxWidth)
            {
                rect = achievementPointsText.Area;
                rect.Width = mAchievementPointsMaxWidth;
                achievementPointsText.Area = rect;

                achievementPointsText.AutoSize(true);
            }
            height += achievementPointsText.Area.Height - mAchievementPointsOrigHeight;

            // With no completion text, that text moves up by its own height plus the description's
            // top y, and the tooltip shrinks by the same amount: a 14-high line over a description
            // at y 30 moves up by 44 and takes 44 off the height.
            if (achievementPointsAmountText.Caption == string.Empty)
            {
                Rect completedRect = achievementPointsAmountText.Area;
                float move = completedRect.Height + descriptionText.Area.TopLeft.y;
                Vector2 completedPos = achievementPointsAmountText.Position;
                completedPos.y -= move;
                achievementPointsAmountText.Position = completedPos;

                height -= move;
            }

            // The description and bonus text grow to fit their captions, and each adds its change
            // from its recorded height.
            descriptionText.AutoSize(true);
            height += descriptionText.Area.Height - mDescriptionOrigHeight;

            bonusText.AutoSize(true);
            height += bonusText.Area.Height - mBonusTextOrigHeight;

            WindowBase mouseInfoIconWin = TooltipWindow.GetChildByID((uint)ControlID.MousePromiseInfoWin, true);
            WindowBase mouseInfoTextWin = TooltipWindow.GetChildByID((uint)ControlID.MouseDeleteInfoWin, true);
            
            WindowBase midlifeCannotInfo = TooltipWindow.GetChildByID((uint)ControlID.MidlifeCrisisWishCannotCancelInfoWin, true);
            WindowBase midlifeText = TooltipWindow.GetChildByID((uint)ControlID.MidlifeCrisisWishPromiseWish, true);
            Window midlifeIcon = TooltipWindow.GetChildByID((uint)ControlID.MidlifeCrisisWishIcon, true) as Window;
            WindowBase midlifeBorder = TooltipWindow.GetChildByID((uint)ControlID.MidlifeCrisisBorder, true);

            WindowBase teenMoodTransformText = TooltipWindow.GetChildByID((uint)ControlID.TeenMoodSwingWishPromiseWish, true);
            Window teenMoodIcon = TooltipWindow.GetChildByID((uint)ControlID.TeenMoodSwingWishIcon, true) as Window;
            WindowBase teenMoodBorder = TooltipWindow.GetChildByID((uint)ControlID.TeenMoodSwingBorder, true);
			     
            WindowBase specialPointsGlow = TooltipWindow.GetChildByID((uint)ControlID.SpecialPointsGlowWin, true);

            mIsMidlifeCrisisTooltip = wish.IsMLCrisisDream;
            mIsTeenMoodSwingTooltip = wish.IsTeenMoodSwingDream;
            
			// When promising is allowed, a special wish shows its icon, border, promise text and
			// glow in place of the promise hint icon, and the cannot-cancel hint is always hidden.
			if (canPromise)
            {
            	if (mIsTeenMoodSwingTooltip)
            	{
            		teenMoodIcon.Visible = true;
            		teenMoodBorder.Visible = true;
            		teenMoodTransformText.Visible = true;
            		
            		specialPointsGlow.Visible = true;
            		mouseInfoIconWin.Visible = false;
        		}
        		else if (mIsMidlifeCrisisTooltip)
            	{
            		midlifeIcon.Visible = true;
            		midlifeBorder.Visible = true;
            		midlifeText.Visible = true;
            		
            		specialPointsGlow.Visible = true;
            		mouseInfoIconWin.Visible = false;
            	}
            	
            	midlifeCannotInfo.Visible = false;
            }
            else
            {
            	// Without promising, the promise hint icon is hidden, its height is removed, and
            	// the delete hint takes its place. The promise texts of both special kinds are
            	// hidden, and a midlife crisis wish shows the cannot-cancel hint instead of the
            	// delete hint.
            	mouseInfoIconWin.Visible = false;
                height -= mouseInfoIconWin.Area.Height;
                mouseInfoTextWin.Position = mouseInfoIconWin.Position;
            	
            	if (mIsTeenMoodSwingTooltip)
            	{
            		teenMoodIcon.Visible = true;
            		teenMoodBorder.Visible = true;  
            		specialPointsGlow.Visible = true;         		
            	}
            	else if (mIsMidlifeCrisisTooltip)
            	{
            		midlifeIcon.Visible = true;
            		midlifeBorder.Visible = true;
            		midlifeCannotInfo.Visible = true;
            		
            		specialPointsGlow.Visible = true;
            		mouseInfoTextWin.Visible = false;
            	}
            	
        		midlifeText.Visible = false;
	            teenMoodTransformText.Visible = false;
            }
            achievementPointsAmount.AutoSize(false);
                      

            // Applies the summed change; a negative total shrinks the tooltip.
            rect = mTooltipWindow.Area;
            rect.Height += height;
            mTooltipWindow.Area = rect;
        }	
    	#endregion
    }
    #endregion
}
