// Stand-in for the host: the catalogue of design patterns and their cached templates.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
	public static class Pattern
	{
		private static bool sCacheBuilt;

		public static bool CacheBuilt
		{
			get { return sCacheBuilt; }
		}

		public static void BuildPatternCache()
		{
			sCacheBuilt = true;
		}

		public static void FlushPatternCache()
		{
			sCacheBuilt = false;
		}

		public static void FlushPatternComplates()
		{
		}

		// The pattern categories and each one's patterns: what the start sets under "Pattern.GetPatternCategories"
		// and "Pattern.GetPatternsForCategory", else none.
		public static string[] GetPatternCategories()
		{
			return (string[])UserToolUtils.Catalog?.Invoke("Pattern.GetPatternCategories", typeof(string[])) ?? new string[0];
		}

		public static ResourceKey[] GetPatternsForCategory(string category)
		{
			return (ResourceKey[])UserToolUtils.Catalog?.Invoke("Pattern.GetPatternsForCategory", typeof(ResourceKey[])) ?? new ResourceKey[0];
		}

		public static Complate GetComplate(ResourceKey key)
		{
			return null;
		}

		public static string GetComplateName(ResourceKey key)
		{
			return null;
		}

		public static byte[] GetCompositor(ResourceKey key)
		{
			return null;
		}

		public static void RandomizeColors(Complate pattern)
		{
		}

		public static void RandomizeColors(List<Complate> patterns, float range)
		{
		}

		public static void RandomHueShiftColors(List<Complate> patterns, Vector3 range)
		{
		}
	}
}
