// Stand-in for the host: which pack a resource's group belongs to; only the base game is installed.
namespace Sims3.Metadata
{
	public static class ContentCategoryHandler
	{
		public static uint ProductID(uint groupId)
		{
			return 0u;
		}
	}
}
