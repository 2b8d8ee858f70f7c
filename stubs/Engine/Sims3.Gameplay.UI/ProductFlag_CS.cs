// Stand-in for the host: a registered product of the online account.
namespace Sims3.Gameplay.UI
{
	public enum ProductFlag_CS
	{
	}
}
