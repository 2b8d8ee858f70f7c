// Stand-in for the host: the preview material that the design tool puts on an object while it is recoloured.
using System;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
	public class DesignModeSwap : IDisposable
	{
		// The object it is put on, and the design it holds (given by Complate.SetupDesignSwap).
		private ObjectGuid mObject = ObjectGuid.InvalidObjectGuid;

		internal string Preset { get; set; }

		public bool IsMaterialBuilt
		{
			get { return true; }
		}

		public bool SetSourceObject(ObjectGuid objectId)
		{
			mObject = objectId;
			return objectId.IsValid;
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

		// The object shows the design held until the swap is disposed.
		public void ApplyToObject()
		{
			if (mObject.IsValid)
			{
				ObjectDesigner.ShowDesign(mObject, Preset);
			}
		}

		public void Dispose()
		{
			if (mObject.IsValid)
			{
				ObjectDesigner.ShowDesign(mObject, null);
			}
		}
	}
}
