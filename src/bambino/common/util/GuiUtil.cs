using System;
using System.Globalization;

namespace bambino.common.util
{
	/// <summary>
	/// Formatting for the screen.
	/// </summary>
	public sealed class GuiUtil
	{
		private const double METERS_PER_MILE = 1609.344;
		private const double FEET_PER_METER = 3.28084;

		/// <summary>
		/// A distance for the screen: meters under a kilometer, then kilometers; feet under a tenth
		/// of a mile, then miles.
		/// </summary>
		/// <param name="decimals">the decimals of kilometers and miles</param>
		/// <param name="decimalSeparator">'\0' for '.'</param>
		/// <param name="longUnits">true for "meters", "kilometers", "feet", "miles"</param>
		public static string convertDistance(bool isMetric, int meters, sbyte decimals, char decimalSeparator, bool longUnits)
		{
			string number;
			string unit;
			if (isMetric && meters < 1000)
			{
				number = meters.ToString(CultureInfo.InvariantCulture);
				unit = longUnits ? "meters" : "m";
			}
			else if (!isMetric && meters < METERS_PER_MILE / 10)
			{
				number = ((int)Math.Round(meters * FEET_PER_METER / 10) * 10).ToString(CultureInfo.InvariantCulture);
				unit = longUnits ? "feet" : "ft";
			}
			else
			{
				double value = isMetric ? meters / 1000.0 : meters / METERS_PER_MILE;
				number = Math.Round(value, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture);
				if (decimalSeparator != '\0')
				{
					number = number.Replace('.', decimalSeparator);
				}
				unit = isMetric ? (longUnits ? "kilometers" : "km") : (longUnits ? "miles" : "mi");
			}
			return number + " " + unit;
		}
	}
}
