// Stand-in for the host: small maths helpers.
using System;

namespace Sims3.SimIFace
{
	public static class MathUtils
	{
		public const float kPI = (float)Math.PI;
		public const float kHalfPI = (float)(Math.PI / 2.0);

		private const float kDefaultEpsilon = 0.0001f;

		public static bool IsSimilar(float a, float b)
		{
			return IsSimilar(a, b, kDefaultEpsilon);
		}

		public static bool IsSimilar(float a, float b, float epsilon)
		{
			return Math.Abs(a - b) <= epsilon;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Degree2Radian(float degrees)
		{
			return degrees * kPI / 180f;
		}

		public static float Radian2Degree(float radians)
		{
			return radians * 180f / kPI;
		}

		public static int CountBits(ulong value)
		{
			int count = 0;
			while (value != 0)
			{
				value &= value - 1;
				count++;
			}
			return count;
		}
	}
}
