// Part of the stand-in for the game's web server: the weekly challenge seed, one per ISO week.
// It is a challenge code in the form the lobby builds (PageGame.GetCurrentWeeklyChallenge, read by
// SaveCode.FromCode), made from the Monday of the week instead of the day.
using System;
using System.Globalization;

namespace GameServer
{
	public static class WeeklySeed
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static string ForWeek(DateTime time)
		{
			int week = ISOWeek.GetWeekOfYear(time);
			DateTime monday = ISOWeek.ToDateTime(ISOWeek.GetYear(time), week, DayOfWeek.Monday);
			int day = (int)(monday - Epoch.Date).TotalDays;
			int seed = unchecked(day * 819235193 + week) & 0xFFFFF0;
			byte[] d = new byte[5];
			d[0] = (byte)(seed & 0xFF);
			d[1] = (byte)((seed >> 8) & 0xFF);
			d[2] = (byte)((seed >> 16) & 0xFF);
			d[3] = (byte)((seed >> 24) & 0xFF);
			d[4] = (byte)(5 | ((day % 4) << 5));
			string key = Convert.ToBase64String(d).Replace('/', '-');
			return key.Substring(0, key.Length - 1);
		}
	}
}
