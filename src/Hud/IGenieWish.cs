/*
 * A genie wish exposes its disabled state, name and description as methods, plus an icon key.
 */
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public interface IGenieWish
    {
        bool IsDisabled();

        string GetWishName();

        string GetWishDescription();

        Sims3.SimIFace.ResourceKey PrimaryIconKey
        {
            get;
        }
    }
}
