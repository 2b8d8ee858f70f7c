// Stand-in for the host: the catalogue of design patterns and their cached templates.
using System.Collections.Generic;
using System.Linq;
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

		// The patterns the engine has loaded: none unless the start answers them under "Pattern.Patterns".
		private static List<Complate> Patterns
		{
			get { return UserToolUtils.CatalogAnswer("Pattern.Patterns", new List<Complate>()); }
		}

		public static string[] GetPatternCategories()
		{
			return Patterns.Select(p => p.Category).Distinct().ToArray();
		}

		public static ResourceKey[] GetPatternsForCategory(string category)
		{
			return Patterns.FindAll(p => p.Category == category).ConvertAll(p => p.Key).ToArray();
		}

		public static Complate GetComplate(ResourceKey key)
		{
			return Patterns.Find(p => p.Key == key);
		}

		public static string GetComplateName(ResourceKey key)
		{
			return GetComplate(key)?.Name;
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
