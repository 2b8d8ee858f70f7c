/*
 * Builds a tooltip for one moodlet from the MoodletTooltip layout and keeps it current while it
 * exists. The constructor records the layout's original description and window heights, fills the
 * tooltip with Update, and subscribes to sim-minute and buff-change events, which Dispose removes.
 * Minute ticks refresh only the timeout caption. Buff changes re-fetch the moodlet and redo the
 * whole fill and resize.
 */
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class MoodletTooltip : Tooltip
    {

        /// <summary>
        /// Child ids within the tooltip layout: title, description, icon, mood effect and timeout
        /// texts, plus one icon background per polarity.
        /// </summary>
        private enum ControlID : uint
        {
            // Named windows
            kTitleTextID = 0x2,
            kDescriptionTextID = 0x3,
            kIconWinID = 0x4,
            kMoodText = 0x5,
            kTimeoutText = 0x6,
            kIconPosBGWin = 0x7,
            kIconNegBGWin = 0x8,
            kIconNeutralBGWin = 0x9,
        }
        private const string kLayoutName = "MoodletTooltip";
        private const int    kTooltipWinExportID = 1;

        private IBuff mMoodlet;

        /// <summary>
        /// Heights as loaded from the layout, taken before Update changes anything; every resize is
        /// measured from them, so repeated Updates don't accumulate growth.
        /// </summary>
        float mDescriptionOrigHeight;
        float mTooltipOrigHeight;

        /// <summary>
        /// Caption colors for positive and negative mood effects; a zero effect leaves the existing
        /// color unchanged.
        /// </summary>
        private readonly Color COLOR_POS = new Color(0xff01a58c);
        private readonly Color COLOR_NEG = new Color(0xffce115e);

        /// <summary>
        /// Handlers are registered here, so the tooltip stays attached to the responder events
        /// until Dispose runs.
        /// </summary>
        public MoodletTooltip(IBuff moodlet) : base(kLayoutName, kTooltipWinExportID)
        {
            this.mMoodlet = moodlet;

            // Adjust new width (if any) attributed to the wrapping caption and then resize the tooltip window to accommodate therewith.
            Text tDescrip = TooltipWindow.GetChildByID((uint)ControlID.kDescriptionTextID, true) as Text;
            mDescriptionOrigHeight = tDescrip.Area.Height;
            mTooltipOrigHeight = TooltipWindow.Area.Height;

            Update();
            Responder.Instance.SimMinuteChanged += new VoidEventHandler(OnSimMinuteChanged);

            Responder.Instance.HudModel.SimBuffsChanged += new SimStateChangedCallback(OnBuffChanged);
        }
        public override void Dispose()
        {
            Responder.Instance.HudModel.SimBuffsChanged -= new SimStateChangedCallback(OnBuffChanged);
            Responder.Instance.SimMinuteChanged -= new VoidEventHandler(OnSimMinuteChanged);
            base.Dispose();
        }
        /// <summary>
        /// Asks the HUD model for the current version of the held buff, keeps the old one when it
        /// returns null, and then redraws.
        /// </summary>
        private void OnBuffChanged(SimInfo info)
        {
            IBuff moodlet = Responder.Instance.HudModel.CurrentMotiveBuff(mMoodlet);
            if (moodlet != null)
            {
                mMoodlet = moodlet;
            }
            Update();
        }
        public void Update()
        {
            // set Icon
            // populate with Moodlet Title, Description, and Time Remanaining IF > 0

            Window win = TooltipWindow.GetChildByID((uint)ControlID.kIconWinID, true) as Window;
            (win.Drawable as ImageDrawable).Image = Sims3.UI.UIManager.LoadUIImage(mMoodlet.ThumbKey);
            win.Invalidate();

            // Polarity values other than the three listed fall back to the positive background;
            // the chosen background is only made visible, never hidden, here.
            ControlID tpBG = ControlID.kIconPosBGWin;
            switch (mMoodlet.UIBuffPolarity)
            {
                case BuffPolarity.Positive:
                    tpBG = ControlID.kIconPosBGWin;
                    break;
                case BuffPolarity.Neutral:
                    tpBG = ControlID.kIconNeutralBGWin;
                    break;
                case BuffPolarity.Negative:
                    tpBG = ControlID.kIconNegBGWin;
                    break;
            }

            WindowBase tpBGWin = null;
            tpBGWin = TooltipWindow.GetChildByID((uint)tpBG, true);
            if (tpBGWin != null)
            {
                tpBGWin.Visible = true;
            }

            Text title = TooltipWindow.GetChildByID((uint)ControlID.kTitleTextID, false) as Text;
            Text tDescrip = TooltipWindow.GetChildByID((uint)ControlID.kDescriptionTextID, true) as Text;
            Text tEffect = TooltipWindow.GetChildByID((uint)ControlID.kMoodText, true) as Text;
            Text tTimeout = TooltipWindow.GetChildByID((uint)ControlID.kTimeoutText, true) as Text;
            // If any of the four texts is missing, only the icon and background are updated and no
            // resize happens.
            if (title != null && tDescrip != null && tEffect != null && tTimeout != null)
            {
                title.Caption = Responder.Instance.HudModel.GetBuffName(mMoodlet);
                tDescrip.Caption = Responder.Instance.HudModel.GetBuffDescription(mMoodlet);

                if (mMoodlet.EffectValue > 0)
                {
                    tEffect.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Buffs:MoodEffectPositive", mMoodlet.EffectValue);
                    tEffect.TextColor = COLOR_POS;
                } 
                else if(mMoodlet.EffectValue < 0)
                {
                    tEffect.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Buffs:MoodEffectNegative", mMoodlet.EffectValue);
                    tEffect.TextColor = COLOR_NEG;
                }
                else
                {
                    tEffect.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Buffs:MoodEffectNone");
                }
                UpdateTimeout();

                tDescrip.AutoSize(true);

                // A hidden timeout gives back its height, while a visible one takes nothing off.
                // The new bottom is top plus original height plus description growth minus that
                // amount. For example, heights of 120 and 40, a description grown to 64 and a
                // hidden 16-pixel timeout put the bottom 128 below the top.
                float timeoutHeight = (tTimeout.Visible == true ? 0.0f : tTimeout.Area.Height);
                
                // Adjust total tooltip height (if warranted) to accommodate new wrapping caption height. 
                Rect rcReSize;
                rcReSize = mTooltipWindow.Area;
                rcReSize.BottomRight = new Vector2(rcReSize.BottomRight.x, rcReSize.TopLeft.y + mTooltipOrigHeight + (tDescrip.Area.Height - mDescriptionOrigHeight) - timeoutHeight);
                mTooltipWindow.Area = rcReSize;
            }
        }

        /// <summary>
        /// A negative UITimeoutCount hides the timeout text and leaves its caption as it was;
        /// otherwise the caption is set to the remaining time as relative time.
        /// </summary>
        private void UpdateTimeout()
        {
            Text tTimeout = TooltipWindow.GetChildByID((uint)ControlID.kTimeoutText, true) as Text;
            float timeout = mMoodlet.UITimeoutCount;
            if (timeout < 0.0f) 
            {
                tTimeout.Visible = false;
                return;
            }
            tTimeout.Caption = Responder.Instance.LocalizationModel.LocalizeRelativeTime("Ui/Tooltip/HUD/Buffs:Timeout", timeout, false);
        }
        /// <summary>
        /// Refreshes the remaining time once per sim minute without redoing the captions or layout.
        /// </summary>
        private void OnSimMinuteChanged()
        {
            UpdateTimeout();
        }
    }
}
