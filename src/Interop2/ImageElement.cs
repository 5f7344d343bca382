/*
 * A layout element that shows one texture scaled to a set height. Measure loads the texture from
 * TexturePath the first time it is needed and returns a size that keeps the texture's aspect
 * ratio, and Draw scales it to the arranged height. Height can be set from UI markup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Statistics;
using Contracts;
using Discord;
using Protocols;

namespace Interop2
{
	public class ImageElement : LayoutElement
	{
		public float Height = 1f;

		private Entry texture;

		public bool DisableCache;

		protected string TexturePath;

		static ImageElement()
		{
			UiParser.RegisterProperty("Height", (q, r) => (q as ImageElement).Height = (float)r, UiParser.PropertyType.Float);
		}

		public ImageElement(string q, float r)
			: this(r)
		{
			TexturePath = q;
		}

		protected ImageElement(float q)
		{
			// No padding, margin or background by default.
			Padding = Vector4.Zero;
			Margin = Vector4.Zero;
			Color = Microsoft.Xna.Framework.Color.Transparent;
			Height = q;
		}

		public void LoadTexture(string q)
		{
			Microsoft.Xna.Framework.Graphics.Texture2D texture2D = null;
			// A null or empty path skips loading, and a failed load leaves the previous texture in
			// place.
			if (!string.IsNullOrEmpty(q))
			{
				// DisableCache is passed inverted, as the cache flag.
				texture2D = GameApp.FileStorage.LoadTexture(q, !DisableCache);
			}
			if (texture2D != null)
			{
				texture = new Entry(texture2D, true);
			}
		}

		public override Vector2 Measure(LayoutElement.LayoutContext q)
		{
			// The load is retried on each Measure until one succeeds.
			if (texture == null)
			{
				Microsoft.Xna.Framework.Graphics.Texture2D texture2D = null;
				if (!string.IsNullOrEmpty(TexturePath))
				{
					texture2D = GameApp.FileStorage.LoadTexture(TexturePath, !DisableCache);
				}
				if (texture2D != null)
				{
					texture = new Entry(texture2D, true);
				}
			}
			if (texture != null)
			{
				// Dividing by texture height over Height sets the height to Height and keeps the
				// ratio: a 64 by 32 texture with Height 1 measures 2 by 1.
				return new Vector2(texture.GetWidth(), texture.GetHeight()) / (texture.GetHeight() / Height);
			}
			// Without a texture the element takes no space.
			return Vector2.Zero;
		}

		public override bool ArrangeHorizontal(float q)
		{
			return base.ArrangeHorizontal(q);
		}

		public override void Draw(OverlayRenderer q, GameTime r, Vector2 s, float t)
		{
			if (texture != null)
			{
				q.DrawSprite(texture, s, ArrangedSize.Y / (float)texture.GetHeight(), Microsoft.Xna.Framework.Color.White * t);
			}
		}
	}
}
