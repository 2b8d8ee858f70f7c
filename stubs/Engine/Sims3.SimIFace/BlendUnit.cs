// Stand-in for the host: one face or body slider as its data resource describes it: what the start set
// under "BlendUnit.0xINSTANCE.Member" for the resource's instance ID, else nothing.
using System;
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
	public class BlendUnit : IDisposable
	{
		private readonly ResourceKey mKey;

		public BlendUnit(ResourceKey key)
		{
			mKey = key;
		}

		private T Answer<T>(string member, T plain)
		{
			return UserToolUtils.CatalogAnswer("BlendUnit.0x" + mKey.InstanceId.ToString("X") + "." + member, plain);
		}

		public FacialBlendRegions Region
		{
			get { return Answer("Region", FacialBlendRegions.kBlendNone); }
		}

		public FacialBlendCategories Category
		{
			get { return Answer("Category", default(FacialBlendCategories)); }
		}

		public ulong LocalizationKey
		{
			get { return Answer("LocalizationKey", 0ul); }
		}

		public bool Bidirectional
		{
			get { return Answer("Bidirectional", false); }
		}

		public int SortIndex
		{
			get { return Answer("SortIndex", 0); }
		}

		public ResourceKey[] FacialBlendResourceKeys
		{
			get { return Answer<ResourceKey[]>("FacialBlendResourceKeys", null); }
		}

		public void Dispose()
		{
		}
	}
}
