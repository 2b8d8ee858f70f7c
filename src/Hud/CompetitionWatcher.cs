using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// Interface for the active Interaction for ISRPA and IMSPA competitions.
    /// </summary>
    public interface ICompetitionInteractionInstance
    {
        bool ShouldShowCompetitionPanel { get; }

        /// <summary>
        /// A two-dimensional grid of competitor text for the standings panel.
        /// </summary>
        string[,] Competitors { get; }

        string CompetitionName { get; }

        string CompetitionDescription { get; }

        /// <summary>
        /// The panel writes the pace back here through the setter.
        /// </summary>
        byte CurrentPace { get; set; }

        int PlayerPosition { get; }

        float PercentageOfRaceComplete { get; }

        /// <summary>
        /// Lets the panel animate a change of rank only when the position moves.
        /// </summary>
        bool PlayerHasChangedPosition { get; }

        ISimDescription RiderDescription { get; }

        ISimDescription HorseDescription { get; }

        ResourceKey CompetitionThumbnail { get; }
    }

    /// <summary>
    /// Interface for the active Interaction for Bot battle competitions.
    /// </summary>
    public interface IBotCompetitionInteractionInstance
    {
        bool ShouldShowCompetitionPanel { get; }

        string[,] Competitors { get; }

        string CompetitionName { get; }

        string CompetitionDescription { get; }

        /// <summary>
        /// Competition type as a raw int for bot battles.
        /// </summary>
        int BotCompetitionType { get; }

        byte CurrentPace { get; set; }

        int PlayerPosition { get; }

        float PercentageOfRaceComplete { get; }

        bool PlayerHasChangedPosition { get; }

        ISimDescription BotDescription { get; }

        ResourceKey CompetitionThumbnail { get; }
    }

    // Callbacks for the Competition Watcher UI to notify us about changed competition standings
    public delegate void CompetitionStandingsChanged(ICompetitionInteractionInstance competitionInstance);
    /// <summary>
    /// The bot variant mirrors CompetitionStandingsChanged but takes the bot competition interface.
    /// </summary>
    public delegate void BotCompetitionStandingsChanged(IBotCompetitionInteractionInstance competitionInstance);
}
