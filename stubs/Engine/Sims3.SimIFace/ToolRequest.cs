// Stand-in for the host: user tool requests sent through UserToolUtils.UserToolGeneric.
namespace Sims3.SimIFace
{
	public enum ToolRequest : uint
	{
		// The request the build, buy and blueprint panels send when they start (502).
		RequestSquare = 502
	}
}
