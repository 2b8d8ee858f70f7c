/*
 * Holds one findable item's localized text, button ids and point value.
 */
using Sims3.UI;

namespace Sims3.UI
{
	public class FindableObject
	{
		public string mLocalizedFindText;
		public ulong[] mButtonIds;
		public int mPointValue;
	}
}
