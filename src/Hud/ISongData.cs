/*
 * Persistable song record giving the display name, file name and artist.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    [Persistable]
    public interface ISongData
    {
        string SongDisplayName { get; }
        string SongFileName { get; }
        string ArtistName { get; }
    }
}
