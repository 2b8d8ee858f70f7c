/*
 * Holds one career performance factor: its name, description, current value and skill id, plus the
 * negative, neutral and positive thresholds passed in.
 */
using System.Runtime.CompilerServices;

namespace Sims3.UI.Hud
{
	public struct PerfFactor
	{
		public string PerformanceName;

		public string PerformanceDescription;

		public int PerformanceValue;

		public int SkillGuid;

		public float NegPerfLevel;

		public float NeutralPerfLevel;

		public float PosPerfLevel;

		/// <summary>
		/// Sets every field from the arguments; the skill id comes last here but is declared
		/// fourth.
		/// </summary>
		public PerfFactor(string perfName, string perfDescription, int perfValue, float negPerf, float neutralPerf, float posPerf, int skill)
		{
			PerformanceName = perfName;
			PerformanceDescription = perfDescription;
			PerformanceValue = perfValue;
			NegPerfLevel = negPerf;
			NeutralPerfLevel = neutralPerf;
			PosPerfLevel = posPerf;
			SkillGuid = skill;
		}
	}
}
