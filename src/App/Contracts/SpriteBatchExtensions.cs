/*
 * Helpers for text and sprite drawing. The two text methods forward to BatchRenderer.Add: one
 * turns a single factor into an equal x and y scale with default(Color) as the last argument, and
 * the other passes the given scale and colour. DrawTexture fills in defaults and picks the
 * position or rectangle overload of SpriteBatch.Draw. BeginWithDefaults calls Begin with fallback
 * states.
 */
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scripting;
using System;
using System.Collections.Generic;

namespace App.Contracts
{
	public static class SpriteBatchExtensions
	{
		public static int DrawTextUniform(this BatchRenderer renderer, SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scaleFactor, SpriteEffects effects, float layerDepth, List<Entry> entries)
		{
			Vector2 scale = new Vector2(scaleFactor, scaleFactor);
			// Returns whatever Add returns, while DrawTextScaled below discards that result and
			// always returns 0.
			return renderer.Add(font, text, position, color, rotation, origin, scale, effects, layerDepth, entries, default(Color));
		}

		public static int DrawTextScaled(this BatchRenderer renderer, SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth, List<Entry> entries, Color shadowColor = default(Color))
		{
			renderer.Add(font, text, position, color, rotation, origin, scale, effects, layerDepth, entries, shadowColor);
			return 0;
		}

		[Obsolete("In future versions this method can be removed.")]
		public static void DrawTexture(this SpriteBatch spriteBatch, Texture2D texture, Vector2? drawPosition = null, Rectangle? drawRectangle = null, Rectangle? textureSourceRectangle = null, Vector2? rotationOriginPercent = null, float rotation = 0f, Vector2? scale = null, Color? color = null, SpriteEffects effects = SpriteEffects.None, float depth = 0f)
		{
			if (!color.HasValue)
			{
				color = new Color?(Color.White);
			}
			if (!rotationOriginPercent.HasValue)
			{
				// This value is passed unchanged to Draw as its origin argument.
				rotationOriginPercent = new Vector2?(Vector2.Zero);
			}
			if (!scale.HasValue)
			{
				scale = new Vector2?(Vector2.One);
			}
			// Exactly one of drawRectangle and drawPosition must be given; passing both or neither
			// throws.
			if (drawRectangle.HasValue == drawPosition.HasValue)
			{
				throw new InvalidOperationException("Expected drawRectangle or position, but received neither or both.");
			}
			if (drawPosition.HasValue)
			{
				spriteBatch.Draw(texture, drawPosition.Value, textureSourceRectangle, color.Value, rotation, rotationOriginPercent.Value, scale.Value, effects, depth);
				return;
			}
			// The rectangle overload takes no scale, so the scale argument has no effect on this
			// path.
			spriteBatch.Draw(texture, drawRectangle.Value, textureSourceRectangle, color.Value, rotation, rotationOriginPercent.Value, effects, depth);
		}

		public static void BeginWithDefaults(this SpriteBatch spriteBatch, SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null, DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null, Matrix? transformMatrix = null)
		{
			// Null arguments fall back to alpha blending, linear clamped sampling, no depth
			// testing and counter-clockwise culling.
			blendState = (blendState ?? BlendState.AlphaBlend);
			samplerState = (samplerState ?? SamplerState.LinearClamp);
			depthStencilState = (depthStencilState ?? DepthStencilState.None);
			rasterizerState = (rasterizerState ?? RasterizerState.CullCounterClockwise);
			// With no transform, the identity matrix is used, so positions are taken as screen
			// coordinates.
			Matrix value = transformMatrix.HasValue ? transformMatrix.Value : Matrix.Identity;
			spriteBatch.Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, value);
		}
	}
}
