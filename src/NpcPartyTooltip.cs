/*
 * Fills a party tooltip with the host's thumbnail, name, start time, attire and a celebrity star.
 * It then asks the layout's autosize controller to fit the fields. Controls are looked up by ID in
 * the tooltip window, and most of them are filled only when they are found.
 */
using Sims3.SimIFace;

using Sims3.Gameplay.UI;

using Sims3.UI;

namespace Sims3.UI
{
    public class NpcPartyTooltip : Tooltip
    {
        private const string kLayoutName = "NpcPartyTooltip";
        private const int kTooltipWinExportID = 1;

        /// <summary>
        /// These are control IDs in the loaded layout; each is cast to uint for GetChildByID.
        /// </summary>
        private enum ControlID
        {
            // Main control IDs
            kTitleId = 0x05E02400,
            kIconId = 0x05E02401,
            kHostId = 0x05E02402,
            kTimeId = 0x05E02403,
            kAttireId = 0x05E02406,
            kStarsId = 0x05EF6BE1,

            // The layout also needs this control, or autosizing won't work.
            kAutoSizeControllerId = 0x05E12A0A
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public NpcPartyTooltip(ObjectGuid hostSimGuid, string hostSimName, string partyStartTime, string clothingStyle, uint celebrityLevel)
        : base(kLayoutName, kTooltipWinExportID)
        {
            // Without a tooltip window there is nothing to fill, so the constructor returns and no
            // control is touched.
            if (null == mTooltipWindow)
            {
                return;
            }
                
            Window iconWindow = mTooltipWindow.GetChildByID((uint)ControlID.kIconId, true) as Window;
            if (null != iconWindow)
            {
                ThumbnailKey simData = Responder.Instance.HudModel.GetThumbnailForGameObject(hostSimGuid);
                (iconWindow.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(simData);
                iconWindow.Invalidate();
            }

            Text hostText = mTooltipWindow.GetChildByID((uint)ControlID.kHostId, true) as Text;
            if (null != hostText)
            {
                hostText.Caption = hostSimName;
            }

            Text timeText = mTooltipWindow.GetChildByID((uint)ControlID.kTimeId, true) as Text;
            if (null != timeText)
            {
                timeText.Caption = partyStartTime;
            }

            Text attireText = mTooltipWindow.GetChildByID((uint)ControlID.kAttireId, true) as Text;
            if (null != attireText)
            {
                attireText.Caption = clothingStyle;
            }

            Window starWindow = mTooltipWindow.GetChildByID((uint)ControlID.kStarsId, true) as Window;
            // Level 0 hides the whole star row.
            if (celebrityLevel > 0)
            {
                // Star children have IDs 1 to 5, and only the one equal to the level is shown.
                // Level 3 shows child 3 and hides the rest, while a level above 5 shows none of
                // them but still shows the row.
                for (uint i = 1; i <= 5; i++)
                {
                    Window star = starWindow.GetChildByID(i, false) as Window;
                    star.Visible = (0 != celebrityLevel && celebrityLevel == i);
                }
                starWindow.Visible = true;
            }
            else
            {
                starWindow.Visible = false;
            }

            // Runs after every caption and visibility change, so the fields are sized to their
            // final content.
            AutosizeBaseController autoSizeController = mTooltipWindow.GetChildByID((uint)ControlID.kAutoSizeControllerId, true) as AutosizeBaseController;
            if (null != autoSizeController)
            {
                autoSizeController.AutosizeFields();
            }
        }
    }
}
