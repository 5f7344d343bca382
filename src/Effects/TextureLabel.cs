/*
 * An image element whose texture path is text resolved by key, with a fallback. It can also show
 * an icon found under the same key in front of the image, and that icon widens the measured size
 * by 1.2 times the height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Statistics;
using Contracts;
using Discord;
using Interop2;

namespace Effects
{
	public class TextureLabel : ImageElement
	{
		private string textKey;

		private string fallbackText;

		private Entry icon;

		private const float IconSpacing = 1.2f;

		public TextureLabel(string q, string r, float s, bool t)
			: base(GameApp.Profiler.ResolveText(q, r, false), s)
		{
			textKey = q;
			fallbackText = r;
			icon = GameApp.Profiler.FindLobby(q);
		}

		public override Vector2 Measure(LayoutElement.LayoutContext q)
		{
			if (TexturePath == null)
			{
				// Retries the lookup with the last flag set to true, and uses the fallback text if
				// that also returns null.
				TexturePath = GameApp.Profiler.ResolveText(textKey, fallbackText, true);
				if (TexturePath == null)
				{
					TexturePath = fallbackText;
				}
			}
			if (TexturePath == string.Empty)
			{
				// An empty path becomes a single space, which passes the base class's
				// IsNullOrEmpty check, so a load is still attempted.
				TexturePath = " ";
			}
			Vector2 result = base.Measure(q);
			if (icon != null)
			{
				// With a measured height of 20, the icon adds 24 to the width.
				result.X += 1.2f * result.Y;
			}
			return result;
		}

        public override void Draw(OverlayRenderer q, GameTime r, Vector2 s, float t)
		{
			if (icon != null)
			{
				// Scales the icon by row height over icon width, then shifts the base image right
				// past the space reserved for the icon.
				q.DrawSprite(icon, s, ArrangedSize.Y / (float)icon.GetWidth(), Microsoft.Xna.Framework.Color.White * t);
				s.X += 1.2f * ArrangedSize.Y;
			}
			base.Draw(q, r, s, t);
		}
	}
}
