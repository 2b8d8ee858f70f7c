/*
 * Implementers receive a GameObjectHit from the map view through one callback.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.Hud
{
    public interface IGetHitFromMapViewData
    {
        void OnHitFromMapView(GameObjectHit hit);
    }
}
