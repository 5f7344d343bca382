using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace App.Contracts
{
	public static class SpriteFontInternals
	{
		private static FieldInfo characterIndexMapField;

		private static FieldInfo croppingDataField;

		private static FieldInfo glyphDataField;

		private static FieldInfo kerningField;

		static SpriteFontInternals()
		{
			// These read private SpriteFont fields by name; if a field is missing, its FieldInfo
			// is null and later calls fail.
			SpriteFontInternals.characterIndexMapField = typeof(SpriteFont).GetField("characterIndexMap", BindingFlags.Instance | BindingFlags.NonPublic);
			SpriteFontInternals.croppingDataField = typeof(SpriteFont).GetField("croppingData", BindingFlags.Instance | BindingFlags.NonPublic);
			SpriteFontInternals.glyphDataField = typeof(SpriteFont).GetField("glyphData", BindingFlags.Instance | BindingFlags.NonPublic);
			SpriteFontInternals.kerningField = typeof(SpriteFont).GetField("kerning", BindingFlags.Instance | BindingFlags.NonPublic);
		}

		/// <summary>
		/// Gives the glyph for character the space glyph's shape, with its width and spacing
		/// multiplied by scale. The font's shared lists are changed in place.
		/// </summary>
		public static void ScaleCharacterWidth(SpriteFont spriteFont, char character, float scale, bool useDefaultCharacterHeight)
		{
			Dictionary<char, int> dictionary = (Dictionary<char, int>)SpriteFontInternals.characterIndexMapField.GetValue(spriteFont);
			List<Microsoft.Xna.Framework.Rectangle> list = (List<Microsoft.Xna.Framework.Rectangle>)SpriteFontInternals.glyphDataField.GetValue(spriteFont);
			List<Microsoft.Xna.Framework.Rectangle> list2 = (List<Microsoft.Xna.Framework.Rectangle>)SpriteFontInternals.croppingDataField.GetValue(spriteFont);
			List<Vector3> list3 = (List<Vector3>)SpriteFontInternals.kerningField.GetValue(spriteFont);
			// The space must be in the font, or the dictionary lookup throws.
			int num = dictionary[' '];
			int num2 = list2[num].Height;
			if (useDefaultCharacterHeight)
			{
				// With useDefaultCharacterHeight, DefaultCharacter must be set, or .Value throws.
				char defaultCharacter = spriteFont.DefaultCharacter.Value;
				int index = dictionary[defaultCharacter];
				num2 = list[index].Height;
			}
			Vector3 vector = list3[num];
			// Total advance of the space: |left| + width + right. Example: (1, 4, 1) with scale 2
			// gives 12.
			float num3 = Math.Abs(vector.X) + vector.Y + vector.Z;
			num3 *= scale;
			Microsoft.Xna.Framework.Rectangle rectangle = list[num];
			// Index 32 is used directly here, not the index looked up for the space.
			Microsoft.Xna.Framework.Rectangle rectangle2 = list2[32];
			num = dictionary[character];
			rectangle.Width = (int)((float)rectangle.Width * scale);
			rectangle.Height = num2;
			// All spacing goes into the right bearing, so the glyph gets no left offset.
			vector.X = 0f;
			vector.Y = 0f;
			vector.Z = num3;
			list3[num] = vector;
			list[num] = rectangle;
			list2[num] = rectangle2;
		}
	}
}
