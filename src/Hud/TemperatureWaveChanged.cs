/*
 * Callback type that receives the new temperature wave type.
 */
namespace Sims3.UI.Hud
{
    public delegate void TemperatureWaveChanged(SimDisplay.WaveTypes waveType);
}
