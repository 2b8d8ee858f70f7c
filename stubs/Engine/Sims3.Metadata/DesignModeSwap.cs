// Stand-in for the host: the preview material that the design tool puts on an object while it is recoloured.
using System;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
	public class DesignModeSwap : IDisposable
	{
		public bool IsMaterialBuilt
		{
			get { return true; }
		}

		public bool SetSourceObject(ObjectGuid objectId)
		{
			return false;
		}

		public bool SetSourceBuildBuy(eDesignModeType type, Vector3 position)
		{
			return false;
		}

		public void SetFlood(bool flood)
		{
		}

		public void SetSubsort(uint subsort)
		{
		}

		public void ClearOldCompositors()
		{
		}

		public void ApplyToObject()
		{
		}

		public void Dispose()
		{
		}
	}
}
