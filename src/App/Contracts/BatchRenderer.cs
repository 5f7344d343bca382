using System;
using System.Collections.Generic;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Contracts
{
	/// <summary>
	/// The game's sprite batch: adds text with inline sprites and stretched texture regions.
	/// </summary>
	public class BatchRenderer : SpriteBatch
	{
		/// <summary>
		/// Stands in the text for the next sprite of the list; the fonts give it the width of one icon.
		/// </summary>
		public const char IconMark = '\uE000';

		public BatchRenderer(GraphicsDevice device) : base(device)
		{
		}

		/// <summary>
		/// Draws text in which each IconMark is replaced by the next sprite of icons, scaled to the
		/// line height and drawn in iconColor (white when default). Returns how many sprites were
		/// used; marks beyond the list are left blank.
		/// </summary>
		public int Add(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth, List<Entry> icons, Color iconColor)
		{
			if (icons == null)
			{
				DrawString(font, text, position, color, rotation, origin, scale, effects, layerDepth);
				return 0;
			}
			if (iconColor == default(Color))
			{
				iconColor = Color.White;
			}
			float iconWidth = font.MeasureString(IconMark.ToString()).X;
			Vector2 pen = Vector2.Zero;
			int used = 0;
			int start = 0;
			for (int i = 0; i <= text.Length; i++)
			{
				if (i < text.Length && text[i] != IconMark && text[i] != '\n')
				{
					continue;
				}
				if (i > start)
				{
					string piece = text.Substring(start, i - start);
					DrawString(font, piece, position, color, rotation, origin - pen, scale, effects, layerDepth);
					pen.X += font.MeasureString(piece).X;
				}
				start = i + 1;
				if (i == text.Length)
				{
					break;
				}
				if (text[i] == '\n')
				{
					pen.X = 0f;
					pen.Y += font.LineSpacing;
					continue;
				}
				if (used < icons.Count)
				{
					Entry icon = icons[used];
					float fit = (float)font.LineSpacing / Math.Max(1, icon.GetHeight());
					icon.Draw(this, position, null, iconColor, rotation, (origin - pen) / fit, scale * fit, effects, layerDepth);
					used++;
				}
				pen.X += iconWidth;
			}
			return used;
		}

		/// <summary>
		/// Draws the sourceSize part of texture that starts at sourcePosition, stretched over size
		/// at position. The source corner is taken to the nearest whole texel.
		/// </summary>
		public void DrawStretched(Texture2D texture, Vector2 sourcePosition, Vector2 sourceSize, Vector2 position, Vector2 size, Color color, float rotation)
		{
			Rectangle source = new Rectangle((int)Math.Round(sourcePosition.X), (int)Math.Round(sourcePosition.Y), (int)sourceSize.X, (int)sourceSize.Y);
			Draw(texture, position, source, color, rotation, Vector2.Zero, size / sourceSize, SpriteEffects.None, 0f);
		}
	}
}
