// Stand-in for the host: an axis-aligned rectangle value (top-left and bottom-right corners).
using System;

namespace Sims3.SimIFace
{
	public struct Rect
	{
		public static readonly Rect Empty = new Rect(0f, 0f, 0f, 0f);

		public Vector2 TopLeft;
		public Vector2 BottomRight;

		public Rect(float left, float top, float right, float bottom)
		{
			TopLeft = new Vector2(left, top);
			BottomRight = new Vector2(right, bottom);
		}

		public Rect(Vector2 topLeft, Vector2 bottomRight)
		{
			TopLeft = topLeft;
			BottomRight = bottomRight;
		}

		public float Width
		{
			get { return BottomRight.x - TopLeft.x; }
			set { BottomRight.x = TopLeft.x + value; }
		}

		public float Height
		{
			get { return BottomRight.y - TopLeft.y; }
			set { BottomRight.y = TopLeft.y + value; }
		}

		public void Set(float left, float top, float right, float bottom)
		{
			TopLeft.Set(left, top);
			BottomRight.Set(right, bottom);
		}

		public void SetPosition(float left, float top)
		{
			float width = Width;
			float height = Height;
			TopLeft.Set(left, top);
			BottomRight.Set(left + width, top + height);
		}

		public Vector2 Center()
		{
			return new Vector2((TopLeft.x + BottomRight.x) * 0.5f, (TopLeft.y + BottomRight.y) * 0.5f);
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= TopLeft.x && point.x <= BottomRight.x && point.y >= TopLeft.y && point.y <= BottomRight.y;
		}

		public static Rect Union(Rect a, Rect b)
		{
			return new Rect(Math.Min(a.TopLeft.x, b.TopLeft.x), Math.Min(a.TopLeft.y, b.TopLeft.y), Math.Max(a.BottomRight.x, b.BottomRight.x), Math.Max(a.BottomRight.y, b.BottomRight.y));
		}

		public static bool Intersect(out Rect result, Rect a, Rect b)
		{
			result = new Rect(Math.Max(a.TopLeft.x, b.TopLeft.x), Math.Max(a.TopLeft.y, b.TopLeft.y), Math.Min(a.BottomRight.x, b.BottomRight.x), Math.Min(a.BottomRight.y, b.BottomRight.y));
			if (result.Width > 0f && result.Height > 0f)
			{
				return true;
			}
			result = Empty;
			return false;
		}

		public static Rect Offset(Rect rect, float dx, float dy)
		{
			return new Rect(rect.TopLeft.x + dx, rect.TopLeft.y + dy, rect.BottomRight.x + dx, rect.BottomRight.y + dy);
		}

		public static bool operator ==(Rect a, Rect b)
		{
			return a.TopLeft == b.TopLeft && a.BottomRight == b.BottomRight;
		}

		public static bool operator !=(Rect a, Rect b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Rect && this == (Rect)obj;
		}

		public override int GetHashCode()
		{
			return TopLeft.GetHashCode() ^ (BottomRight.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return "[" + TopLeft + " - " + BottomRight + "]";
		}
	}
}
