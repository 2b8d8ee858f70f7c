// Stand-in for the host: a colour value packed as ARGB into a uint.
using System;

namespace Sims3.SimIFace
{
	public struct Color
	{
		public enum Preset
		{
			None = 0,
			Base = 0,
			Transparent = 0,
			White = unchecked((int)0xFFFFFFFF),
			Red = unchecked((int)0xFFFF0000),
			Green = unchecked((int)0xFF00FF00)
		}

		public static readonly Color Black = new Color(0xFF000000);
		public static readonly Color White = new Color(0xFFFFFFFF);
		public static readonly Color Transparent = new Color(0u);

		public uint ARGB;

		public Color(uint argb)
		{
			ARGB = argb;
		}

		public Color(int red, int green, int blue) : this(red, green, blue, 255)
		{
		}

		public Color(int red, int green, int blue, int alpha)
		{
			ARGB = ((uint)(alpha & 0xFF) << 24) | ((uint)(red & 0xFF) << 16) | ((uint)(green & 0xFF) << 8) | (uint)(blue & 0xFF);
		}

		public byte Alpha
		{
			get { return (byte)(ARGB >> 24); }
			set { ARGB = (ARGB & 0x00FFFFFF) | ((uint)value << 24); }
		}

		public byte Red
		{
			get { return (byte)(ARGB >> 16); }
		}

		public byte Green
		{
			get { return (byte)(ARGB >> 8); }
		}

		public byte Blue
		{
			get { return (byte)ARGB; }
		}

		public static float CalculatePerceivedLuminence(Vector3 rgb)
		{
			return 0.299f * rgb.x + 0.587f * rgb.y + 0.114f * rgb.z;
		}

		public static implicit operator Color(Preset preset)
		{
			return new Color(unchecked((uint)preset));
		}

		public static bool operator ==(Color a, Color b)
		{
			return a.ARGB == b.ARGB;
		}

		public static bool operator !=(Color a, Color b)
		{
			return a.ARGB != b.ARGB;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && ((Color)obj).ARGB == ARGB;
		}

		public override int GetHashCode()
		{
			return ARGB.GetHashCode();
		}

		public override string ToString()
		{
			return ARGB.ToString("X8");
		}
	}
}
