// Stand-in for the host: the native UI's event callback into managed code.
namespace Sims3.SimIFace
{
	public delegate bool UIEventCallback(uint winHandle, uint eventType, uint srcHandle, uint dstHandle, int arg1, int arg2, int arg3, float f1, float f2, float f3, float f4, ref bool result, string text);
}
