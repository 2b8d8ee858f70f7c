// Stand-in for the host: a three-component vector value.
using System;

namespace Sims3.SimIFace
{
	public struct Vector3
	{
		public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
		public static readonly Vector3 Invalid = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void Set(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float LengthSqr()
		{
			return x * x + y * y + z * z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSqr());
		}

		public bool IsSimilarTo(Vector3 other)
		{
			return MathUtils.IsSimilar(x, other.x) && MathUtils.IsSimilar(y, other.y) && MathUtils.IsSimilar(z, other.z);
		}

		public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max)
		{
			return new Vector3(MathUtils.Clamp(v.x, min.x, max.x), MathUtils.Clamp(v.y, min.y, max.y), MathUtils.Clamp(v.z, min.z, max.z));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 v, float s)
		{
			return new Vector3(v.x * s, v.y * s, v.z * s);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && this == (Vector3)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 1) ^ (z.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}
}
