/*
 * Formats DateTime values as text: a pass-through to ToString, a date whose field order follows
 * the current language reported by Strings, and an hour:minute time.
 */
using Protocols;
using System;

namespace App.Contracts
{
	public static class DateTimeExtensions
	{
		public static string Format(this DateTime dateTime, string format)
		{
			return dateTime.ToString(format);
		}

		public static string ToLocalizedDate(this DateTime dateTime)
		{
			switch (Strings.GetCurrentLanguage())
			{
			case Strings.LanguageID.English:
				// In a .NET custom format, each / is replaced by the current culture's date
				// separator.
				return dateTime.Format("MM/dd/yyyy");
			case Strings.LanguageID.French:
			case Strings.LanguageID.Italian:
			case Strings.LanguageID.Spanish:
				return dateTime.Format("yyyy.MM.dd");
			case Strings.LanguageID.Japanese:
				return dateTime.Format("yyyy.MM.dd");
			default:
				return dateTime.Format("dd.MM.yyyy");
			}
		}

		public static string ToShortTime(this DateTime dateTime)
		{
			// Only the minutes are padded, so 9:05 comes out as "9:05".
			if (dateTime.Minute < 10)
			{
				return dateTime.Hour.ToString() + ":0" + dateTime.Minute.ToString();
			}
			return dateTime.Hour.ToString() + ":" + dateTime.Minute.ToString();
		}
	}
}
