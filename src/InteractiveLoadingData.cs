/*
 * Plain data holder: a layout name, its findable items, a product version and a store world name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class InteractiveLoadingData
	{
		public string mLayoutName;
		public List<FindableObject> mFindables;
		public ProductVersion mProductVersion;
		public string mStoreWorldName;
	}
}
