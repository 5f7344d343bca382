using System;
using System.Globalization;

namespace Gameplay
{
	/// <summary>
	/// Day and week numbers of a UTC date, from which the challenge code is built.
	/// </summary>
	public static class DateHelper
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Whole days since 1 January 1970.
		/// </summary>
		public static int GetDayNumber(DateTime time)
		{
			return (int) (time.Date - Epoch.Date).TotalDays;
		}

		/// <summary>
		/// The ISO 8601 week of the year, 1 to 53.
		/// </summary>
		public static int GetWeekNumber(DateTime time)
		{
			return ISOWeek.GetWeekOfYear(time);
		}
	}
}
