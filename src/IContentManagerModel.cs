/*
 * Content manager extended with Enter, which returns a bool, and Exit.
 */
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI
{
	public interface IContentManagerModel : IContentManager
	{
		bool Enter();
		void Exit();
	}
}
