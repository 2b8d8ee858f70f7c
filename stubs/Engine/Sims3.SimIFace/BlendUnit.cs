// Stand-in for the host: one face or body slider as its data resource describes it; the resource is not present here.
using System;
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
	public class BlendUnit : IDisposable
	{
		public BlendUnit(ResourceKey key)
		{
		}

		public FacialBlendRegions Region
		{
			get { return FacialBlendRegions.kBlendNone; }
		}

		public FacialBlendCategories Category
		{
			get { return default(FacialBlendCategories); }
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
