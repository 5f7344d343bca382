/*
 * Formats a minute count as hours:minutes, each at least two digits: 125 gives "02:05" and -75
 * gives "-01:15".
 */
namespace Discord
{
	public static class TimeFormatter
	{
		public static string FormatMinutes(int totalMinutes)
		{
			int num;
			int num2;
			if (totalMinutes < 0)
			{
				totalMinutes = -totalMinutes;
				num = totalMinutes / 60;
				num2 = totalMinutes % 60;
				return "-" + num.ToString("D2") + ":" + num2.ToString("D2");
			}
			var num3 = totalMinutes / 60;
			num2 = totalMinutes % 60;
			return num3.ToString("D2") + ":" + num2.ToString("D2");
		}
	}
}
