using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace App.Contracts
{
	public static class SpriteFontInternals
	{
		/// <summary>
		/// Gives the glyph for character the space glyph's shape, with its width and spacing
		/// multiplied by scale. MonoGame keeps the glyphs in one array in the order of Characters,
		/// and Glyphs hands out that array, so the font is changed in place.
		/// </summary>
		public static void ScaleCharacterWidth(SpriteFont spriteFont, char character, float scale, bool useDefaultCharacterHeight)
		{
			SpriteFont.Glyph[] glyphs = spriteFont.Glyphs;
			// The space must be in the font, or the lookup gives -1 and the index throws.
			int num = spriteFont.Characters.IndexOf(' ');
			int num2 = glyphs[num].Cropping.Height;
			if (useDefaultCharacterHeight)
			{
				// With useDefaultCharacterHeight, DefaultCharacter must be set, or .Value throws.
				char defaultCharacter = spriteFont.DefaultCharacter.Value;
				int index = spriteFont.Characters.IndexOf(defaultCharacter);
				num2 = glyphs[index].BoundsInTexture.Height;
			}
			SpriteFont.Glyph space = glyphs[num];
			// Total advance of the space: |left| + width + right. Example: (1, 4, 1) with scale 2
			// gives 12.
			float num3 = Math.Abs(space.LeftSideBearing) + space.Width + space.RightSideBearing;
			num3 *= scale;
			Microsoft.Xna.Framework.Rectangle rectangle = space.BoundsInTexture;
			// Index 32 is used directly here, not the index looked up for the space.
			Microsoft.Xna.Framework.Rectangle rectangle2 = glyphs[32].Cropping;
			num = spriteFont.Characters.IndexOf(character);
			rectangle.Width = (int)((float)rectangle.Width * scale);
			rectangle.Height = num2;
			// All spacing goes into the right bearing, so the glyph gets no left offset.
			glyphs[num].LeftSideBearing = 0f;
			glyphs[num].Width = 0f;
			glyphs[num].RightSideBearing = num3;
			glyphs[num].WidthIncludingBearings = num3;
			glyphs[num].BoundsInTexture = rectangle;
			glyphs[num].Cropping = rectangle2;
		}
	}
}
