/*
 * Per-language text layout helpers, plus a SpriteFont measurement that trims part of the line
 * spacing from the measured height.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Protocols
{
	public static class LanguageExtensions
	{
		/// <summary>
		/// Languages not listed count as non-Asian.
		/// </summary>
		public static bool IsAsianScript(this Strings.LanguageID q)
		{
			switch (q)
			{
			case Strings.LanguageID.English:
			case Strings.LanguageID.German:
			case Strings.LanguageID.French:
			case Strings.LanguageID.Russian:
			case Strings.LanguageID.BrazilianPortuguese:
				return false;
			case Strings.LanguageID.Korean:
			case Strings.LanguageID.ChineseSimpl:
			case Strings.LanguageID.ChineseTrad:
			case Strings.LanguageID.Japanese:
			case Strings.LanguageID.Thai:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Returns 1 for every language, Russian included.
		/// </summary>
		public static float GlyphScale(this Strings.LanguageID q)
		{
			if (q == Strings.LanguageID.Russian)
			{
				return 1f;
			}
			return 1f;
		}

		/// <summary>
		/// 0.2 for scripts that are not Asian, 0 for the five Asian ones.
		/// </summary>
		public static float LineSpacingOffset(this Strings.LanguageID q)
		{
			if (!q.IsAsianScript())
			{
				return 0.2f;
			}
			return 0f;
		}

		/// <summary>
		/// Null or empty text gives a zero size, and the screen manager's monospace font is
		/// returned as measured. For any other font the height is reduced by 20% of LineSpacing,
		/// whether or not the last line contains one of the listed characters; with LineSpacing 30
		/// that is 6 units.
		/// </summary>
		public static Vector2 MeasureText(this SpriteFont q, string r)
		{
			Vector2 vector = q.MeasureString(r);
			if (string.IsNullOrEmpty(r))
			{
				return Vector2.Zero;
			}
			if (object.ReferenceEquals(q, GameContext.GetCurrent().GetScreenManager().MonoFont()))
			{
				return vector;
			}
			if (!r.Split(new char[]
			{
				'\n'
			}).Last<string>().Any(delegate(char c)
			{
				return "¡¿ĄąÇçĘęĢģğĮįĵĶķĻļŅņŞşȘșŢţȚțŲųýÿŷQgjpqy".Contains(c);
			}))
			{
				vector.Y -= (float)q.LineSpacing * 0.2f;
			}
			else
			{
				vector.Y -= (float)q.LineSpacing * 0.2f;
			}
			return vector;
		}
	}
}
