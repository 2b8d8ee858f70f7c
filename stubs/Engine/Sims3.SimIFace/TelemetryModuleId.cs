// Stand-in for the host: module of a telemetry event.
namespace Sims3.SimIFace
{
	public enum TelemetryModuleId
	{
		kModuleGame
	}
}
