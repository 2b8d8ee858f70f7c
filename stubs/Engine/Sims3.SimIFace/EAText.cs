// Stand-in for the host: text formatting of numbers, money and times, and text comparison.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sims3.SimIFace
{
	public static class EAText
	{
		private const string kMoneySign = "\u00A7";

		public static readonly IComparer<string> Comparer = StringComparer.CurrentCulture;

		public static string GetNumberString(long number)
		{
			return number.ToString("N0", CultureInfo.CurrentCulture);
		}

		public static string GetNumberString(double number)
		{
			return number.ToString("#,0.##", CultureInfo.CurrentCulture);
		}

		public static string GetMoneyString(long amount)
		{
			if (amount < 0)
			{
				return "-" + kMoneySign + GetNumberString(-amount);
			}
			return kMoneySign + GetNumberString(amount);
		}

		public static string GetTimeString(int hour)
		{
			return GetTimeString(hour, -1, -1, false);
		}

		// A negative minute or second is left out; with showAmPm the hour is given on a 12-hour
		// clock with AM or PM.
		public static string GetTimeString(int hour, int minute, int second, bool showAmPm)
		{
			string text = (showAmPm ? ((hour + 11) % 12 + 1) : hour).ToString(CultureInfo.CurrentCulture);
			if (minute >= 0)
			{
				text += ":" + minute.ToString("00", CultureInfo.CurrentCulture);
			}
			if (second >= 0)
			{
				text += ":" + second.ToString("00", CultureInfo.CurrentCulture);
			}
			if (showAmPm)
			{
				text += (hour < 12) ? " AM" : " PM";
			}
			return text;
		}
	}
}
