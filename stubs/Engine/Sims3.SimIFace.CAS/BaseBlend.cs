// Stand-in for the host: a morph that can be applied to a sim, named by its resource key.
namespace Sims3.SimIFace.CAS
{
	public abstract class BaseBlend
	{
		private ResourceKey mKey;

		protected BaseBlend(ResourceKey key)
		{
			mKey = key;
		}

		public string Name
		{
			get { return string.Empty; }
		}

		public ResourceKey GetKey()
		{
			return mKey;
		}
	}
}
