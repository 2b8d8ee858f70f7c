/*
 * Delegate that passes favorite music, favorite food and a color to each subscriber together.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public delegate void FavoritesUpdatedDelegate(FavoriteMusicType music, FavoriteFoodType food, Color color);
}
