/*
 * Takes the current UTC time as whole seconds since 1970-01-01 and splits it into seconds
 * (Height), minutes (Depth), hours (Left) and a calendar year, month and day (Bottom, Right, Top).
 */
using System;

namespace Scripting {
	/// <summary>
	/// Container class for calculating the time.
	/// </summary>
	public class UtcDateFactory {
		/// <summary>
		/// Calculates the current time.
		/// </summary>
		public static Bounds UtcNow() {
			long time = new DateTime(1970, 1, 1).Ticks;
			long ticks = (DateTime.UtcNow.Ticks - time) / TimeSpan.TicksPerSecond;
			if(ticks < 1L) {
				ticks = 0;
			}
			Bounds value;
			value.Timestamp = ticks;
			value.Width = 0;
			value.Height = (Int32) (ticks % 60L);
			ticks /= 60L;
			value.Depth = (Int32) (ticks % 60L);
			ticks /= 60L;
			value.Left = (Int32) (ticks % 24L);
			ticks /= 24L;
			// Converts the day count to a calendar date through Julian day arithmetic; day 0 gives
			// year 1970, month 1, day 1.
			Int64 centuryCorrection = (4L * ticks + 102032L) / 146097L + 15L;
			Int64 julianDay = ticks + 2442113L + centuryCorrection - centuryCorrection / 4L;
			Int64 year = (20L * julianDay - 2442L) / 7305L;
			Int64 dayOfYear = julianDay - 365L * year - year / 4L;
			Int64 month = (dayOfYear * 1000L) / 30601L;
			Int64 day = dayOfYear - month * 30L - month * 601L / 1000L;
			// A raw month of 14 or 15 stands for January or February of the following year.
			if(month <= 13L) {
				year -= 4716L;
				month--;
			} else {
				year -= 4715L;
				month -= 13L;
			}
			value.Bottom = (Int32) year;
			value.Right = (Int32) month;
			value.Top = (Int32) day;
			return value;
		}
	}
}
