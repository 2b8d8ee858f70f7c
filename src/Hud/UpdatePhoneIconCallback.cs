/*
 * Callback type that gives the phone type, colour number and broken state for the phone icon.
 */
using Sims3.SimIFace.Enums;

namespace Sims3.UI.Hud
{
    public delegate void UpdatePhoneIconCallback(PhoneType phoneType, int colorNum, bool isBroken);
}
