// Stand-in for the host: an item of the game that can be shared online.
namespace Sims3.SimIFace
{
	public interface IGameShareableItem
	{
	}
}
