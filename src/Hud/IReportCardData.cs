/*
 * Carries a sim's term report card fields for display; every field except ThumbnailKey is
 * settable, so callers can fill it in.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IReportCardData
    {
        string SimName { get; set; }
        string DegreeName { get; set; }
        string TermGPA { get; set; }
        string OverallGPA { get; set; }
        int CreditsEarned { get; set; }
        int TotalCredits { get; set; }
        bool Graduating { get; set; }
        ThumbnailKey ThumbnailKey { get; }   
    }
}
