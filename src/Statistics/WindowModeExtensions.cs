/*
 * Maps each of the three window modes to its localized text through Strings. Any other value,
 * including the -1 GameApp starts with, throws ArgumentOutOfRangeException.
 */
using System;
using Protocols;

namespace Statistics
{
	internal static class WindowModeExtensions
	{
		public static string GetDisplayName(this StatisticsScope q)
		{
			switch (q)
			{
				case StatisticsScope.Fullscreen:
					return Strings.GetText(Strings.Instance.Fullscreen);
				case StatisticsScope.Windowed:
					return Strings.GetText(Strings.Instance.Windowed);
				case StatisticsScope.BorderlessWindowed:
					return Strings.GetText(Strings.Instance.BorderlessWindowed);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
