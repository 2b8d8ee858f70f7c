/*
 * Builds the tooltip for one motive: the name, the description and up to two icons come from the
 * sim's occult info, and the text goes through localization. The description is autosized, and any
 * extra height is added to both the tooltip window and its inner background so the text fits.
 */
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
    public class MotiveTooltip : Tooltip
    {
        private enum ControlID : int
        {
            MotiveNameText = unchecked((int)0x070DAC00),
            MotiveDescriptionText = unchecked((int)0x070DAC01),
            MotiveIconWin1 = unchecked((int)0x070DAC02),
            MotiveIconWin2 = unchecked((int)0x070DAC03),
            MotiveInnerBGWin = unchecked((int)0x070DAC04)
        }

        private const string kLayoutName = "MotivesTooltip";
        private const int kTooltipWinExportID = 1;

        private float mDescriptionOrigHeight = 0.0f;

        public MotiveTooltip(MotiveID motiveID, SimInfo simInfo) : base("MotivesTooltip", kTooltipWinExportID)
        {
            Text motiveNameText = TooltipWindow.GetChildByID((uint)ControlID.MotiveNameText, true) as Text;
            string motiveName = simInfo.OccultInfo.GetMotiveNameKey(motiveID);
            motiveNameText.Caption = Responder.Instance.LocalizationModel.LocalizeString(motiveName);

            Text motiveDescriptionText = TooltipWindow.GetChildByID((uint)ControlID.MotiveDescriptionText, true) as Text;
            // The height is taken before the caption is set, so it is the layout's own height for
            // the description.
            mDescriptionOrigHeight = motiveDescriptionText.Area.Height;
            string motiveDescription = simInfo.OccultInfo.GetMotiveDescriptionKey(motiveID);
            motiveDescriptionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(motiveDescription);

            ResourceKey motiveBigImageKey, motiveSmallImageKey;

            motiveBigImageKey = simInfo.OccultInfo.GetMotivePNGKeys(motiveID, out motiveSmallImageKey);

            // Each icon window is filled only when its key is valid; otherwise that window is left
            // untouched.
            if (motiveBigImageKey != ResourceKey.kInvalidResourceKey)
            {
                Window motiveIconWindow1 = TooltipWindow.GetChildByID((uint)ControlID.MotiveIconWin1, true) as Window;
                (motiveIconWindow1.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(motiveBigImageKey);
                motiveIconWindow1.Invalidate();
            }

            if (motiveSmallImageKey != ResourceKey.kInvalidResourceKey)
            {
                Window motiveIconWindow2 = TooltipWindow.GetChildByID((uint)ControlID.MotiveIconWin2, true) as Window;
                (motiveIconWindow2.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(motiveSmallImageKey);
                motiveIconWindow2.Invalidate();
            }

            motiveDescriptionText.AutoSize(true);
            // Only growth is handled: a description that autosizes shorter leaves both windows at
            // their layout size. For example, an original height of 40 that autosizes to 70 adds
            // 30 to the tooltip and to the inner background.
            if (motiveDescriptionText.Area.Height > mDescriptionOrigHeight)
            {
                Rect tooltipWindowRect = mTooltipWindow.Area;
                tooltipWindowRect.Height += (motiveDescriptionText.Area.Height - mDescriptionOrigHeight);
                mTooltipWindow.Area = tooltipWindowRect;

                Window innerTooltipBackground = TooltipWindow.GetChildByID((uint)ControlID.MotiveInnerBGWin, true) as Window;
                tooltipWindowRect = innerTooltipBackground.Area;
                tooltipWindowRect.Height += (motiveDescriptionText.Area.Height - mDescriptionOrigHeight);
                innerTooltipBackground.Area = tooltipWindowRect;
            }
        }

    }

}
