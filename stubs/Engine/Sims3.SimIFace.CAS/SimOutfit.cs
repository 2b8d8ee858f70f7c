// Stand-in for the host: a saved outfit, named by its resource key; no outfit resources are present, so it holds no parts,
// and its components are what the start set under "SimOutfit.0xINSTANCE.GetComponents" for its instance ID, else none.
namespace Sims3.SimIFace.CAS
{
	public class SimOutfit
	{
		private ResourceKey mKey;

		public SimOutfit(ResourceKey key)
		{
			mKey = key;
		}

		public ResourceKey Key
		{
			get { return mKey; }
		}

		public bool IsValid
		{
			get { return false; }
		}

		public CASPart[] Parts
		{
			get { return new CASPart[0]; }
		}

		public ulong GetComponents()
		{
			return UserToolUtils.CatalogAnswer("SimOutfit.0x" + mKey.InstanceId.ToString("X") + ".GetComponents", 0ul);
		}

		public string GetPartPreset(ResourceKey partKey)
		{
			return null;
		}

		// An outfit shows as its key.
		public override string ToString()
		{
			return mKey.ToString();
		}
	}
}
