// Stand-in for the host: group of a telemetry event.
namespace Sims3.SimIFace
{
	public enum TelemetryGroupId
	{
		kGroupDeviceConfig
	}
}
