// Stand-in for the host: one face or body slider as its data resource describes it; the resource is not present here.
using System;

namespace Sims3.SimIFace
{
	public class BlendUnit : IDisposable
	{
		private ResourceKey mKey;

		public BlendUnit(ResourceKey key)
		{
			mKey = key;
		}

		public FacialBlendRegions Region
		{
			get { return FacialBlendRegions.kBlendNone; }
		}

		public Sims3.SimIFace.CAS.FacialBlendCategories Category
		{
			get { return Sims3.SimIFace.CAS.FacialBlendCategories.None; }
		}

		public ulong LocalizationKey
		{
			get { return 0ul; }
		}

		public bool Bidirectional
		{
			get { return false; }
		}

		public int SortIndex
		{
			get { return 0; }
		}

		public ResourceKey[] FacialBlendResourceKeys
		{
			get { return null; }
		}

		public void Dispose()
		{
		}
	}
}
