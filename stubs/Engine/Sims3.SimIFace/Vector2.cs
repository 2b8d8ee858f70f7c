// Stand-in for the host: a two-component vector value.
using System;

namespace Sims3.SimIFace
{
	public struct Vector2
	{
		public static readonly Vector2 Zero = new Vector2(0f, 0f);
		public static readonly Vector2 Invalid = new Vector2(float.MaxValue, float.MaxValue);
		public static readonly Vector2 OutOfWorld = new Vector2(float.MinValue, float.MinValue);

		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public void Set(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float LengthSqr()
		{
			return x * x + y * y;
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSqr());
		}

		public void Normalize()
		{
			float length = Length();
			if (length > 0f)
			{
				x /= length;
				y /= length;
			}
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static Vector2 operator +(Vector2 v, float s)
		{
			return new Vector2(v.x + s, v.y + s);
		}

		public static Vector2 operator -(Vector2 v)
		{
			return new Vector2(-v.x, -v.y);
		}

		public static Vector2 operator *(Vector2 v, float s)
		{
			return new Vector2(v.x * s, v.y * s);
		}

		public static Vector2 operator /(Vector2 v, float s)
		{
			return new Vector2(v.x / s, v.y / s);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 1);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
