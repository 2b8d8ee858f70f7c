/*
 * Gig display data held as a struct, with the day as both number and text, in namespace
 * Sims3.UI.HUD.
 */
using Sims3.SimIFace;

namespace Sims3.UI.HUD
{
    public struct UiGigInfo
    {
        public string VenueName;
        public ThumbnailKey VenueIcon;
        public int GigDayOfWeek;
        public string GigDayOfWeekString;
        public string GigStartTime;
        public string GigEndTime;
        public bool IsSteady;
    }
}
