// Stand-in for the host: fabric region of a part under the cursor.
namespace Sims3.SimIFace
{
	public enum CASFabricRegion : ushort
	{
	}
}
