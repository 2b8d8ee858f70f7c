// Stand-in for the host: user tool input events.
namespace Sims3.SimIFace
{
	public static class UserToolEvent
	{
		public enum ID : uint
		{
			// Sent with the brush radius, as EditTerrainRadiusSlider is.
			SET_BRUSH_RADIUS = (uint)UserToolUtils.ToolInputID.EditTerrainRadiusSlider
		}
	}
}
