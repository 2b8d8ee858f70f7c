// Stand-in for the host: a travel slot of the passport service.
namespace Sims3.SimIFace
{
	public enum PASSPORTSLOT : uint
	{
	}
}
