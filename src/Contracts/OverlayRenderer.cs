/*
 * Draws HUD and in-world overlay elements (text, wrapped text with inline icons, rectangles,
 * lines, triangles, sprites and status bars) through one shared BatchRenderer whose transform
 * depends on which Begin method opened it. A Begin method (BeginOverlay, BeginWorldSpace,
 * BeginWorldSpaceAlt, DrawSprite3D or DrawOverlayTarget) reads the current camera into effect
 * matrices and opens the batch, and most Draw methods then queue into it until the matching End
 * call closes it. Shared state links the steps: BeginOverlay decides how TransformPoint maps 3D
 * positions, and the world-space Begin methods set an alpha that text colors are multiplied by
 * until their End resets it. ClearOverlay redirects rendering into the offscreen OverlayTarget,
 * and PresentOverlay later copies that target onto the back buffer or another target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using App.Contracts;
using Protocols;
using Statistics;
using Discord;
using Profiles;
using Support;
using Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Math = System.Math;

namespace Contracts;

public class OverlayRenderer
{
	/// <summary>
	/// Runs the sprite shader bundled in the MonoGame assembly. OnApply is left empty, so the matrix set
	/// through MatrixParameter is not overwritten when the effect is applied.
	/// </summary>
	private class SpriteEffect : Effect
	{
		/// <summary>
		/// Shader bytecode read once by the static constructor and shared by every instance, so
		/// each new effect reuses the same bytes.
		/// </summary>
		private static byte[] effectCode;

		/// <summary>
		/// Receives the full world-view-projection matrix; DrawSprite3D fills it before opening the
		/// batch.
		/// </summary>
		public EffectParameter MatrixParameter;

		static SpriteEffect()
		{
			Stream manifestResourceStream = typeof(Effect).Assembly.GetManifestResourceStream("Microsoft.Xna.Framework.Platform.Graphics.Effect.Resources.SpriteEffect.ogl.mgfxo");
			using MemoryStream memoryStream = new MemoryStream();
			manifestResourceStream.CopyTo(memoryStream);
			effectCode = memoryStream.ToArray();
		}

		public SpriteEffect(GraphicsDevice device)
			: base(device, effectCode)
		{
			MatrixParameter = base.Parameters["MatrixTransform"];
		}

		/// <summary>
		/// A cloned Effect has its own parameter collection, so the cached MatrixParameter must be
		/// looked up again rather than copied from the source.
		/// </summary>
		private SpriteEffect(SpriteEffect cloneSource)
			: base(cloneSource)
		{
			CacheParameters();
		}

		public override Effect Clone()
		{
			return new SpriteEffect(this);
		}

		private void CacheParameters()
		{
			MatrixParameter = base.Parameters["MatrixTransform"];
		}

		protected override void OnApply()
		{
		}
	}

	/// <summary>
	/// DrawTriangle maps each member to SpriteEffects flags; None matches no case and keeps
	/// SpriteEffects.None.
	/// </summary>
	public enum FlipMode
	{
		Horizontal,
		None,
		Both,
		Vertical
	}

	/// <summary>
	/// Scale used by DrawSpriteAtWorld, so a 100-pixel-wide sprite spans 2.5 world units.
	/// </summary>
	private const float DefaultWorldSpriteScale = 0.025f;

	private BasicEffect basicEffect;

	private SpriteEffect spriteEffect;

	private BatchRenderer batch;

	public GraphicsDevice Device;

	private CameraBase camera;

	private StatusBar statusBar;

	private Texture2D pixel;

	private Entry triangle;

	public RenderTarget2D OverlayTarget;

	/// <summary>
	/// Mirrors Y so batch coordinates, where Y grows downward, come out the right way up in world
	/// space.
	/// </summary>
	private Matrix flipYMatrix = Matrix.CreateScale(1f, -1f, 1f);

	/// <summary>
	/// Multiplier for text colors; the world-space Begin methods set it to their opacity and their
	/// End methods restore 1.
	/// </summary>
	private float alpha = 1f;

	private readonly RenderTargetBinding[] overlayBindings = new RenderTargetBinding[1];

	/// <summary>
	/// Set by the last BeginOverlay call and read by TransformPoint, so points must be transformed
	/// after the matching Begin.
	/// </summary>
	private bool useGroundPlane = true;

	/// <summary>
	/// Divides the result of ProjectToScreenScaled and multiplies the DrawOverlayTarget transform,
	/// so the two cancel for a point passed from one to the other.
	/// </summary>
	public float Scale = 1f;

	[SpecialName]
	public BatchRenderer GetSpriteBatch()
	{
		return batch;
	}

	/// <summary>
	/// Begin methods read the camera when they run, so a new camera only affects batches opened
	/// after this call.
	/// </summary>
	public void SetCamera(CameraBase newCamera)
	{
		camera = newCamera;
	}

	public OverlayRenderer(GraphicsDevice device, CameraBase camera)
	{
		Device = device;
		this.camera = camera;
		batch = new BatchRenderer(Device);
		basicEffect = new BasicEffect(Device);
		spriteEffect = new SpriteEffect(Device);
		statusBar = new StatusBar(Device);
		// A 1x1 white texture that rectangles, lines and markers stretch and tint with their
		// color.
		pixel = new Texture2D(Device, 1, 1);
		Color[] data = new Color[1] { Color.White };
		pixel.SetData(data);
		RebuildOverlayTarget();
	}

	/// <summary>
	/// Sizes the target from FullscreenResolution at call time; the old target is disposed first
	/// and the single binding entry is replaced, so ClearOverlay binds the new target.
	/// </summary>
	public void RebuildOverlayTarget()
	{
		if (OverlayTarget != null)
		{
			OverlayTarget.Dispose();
		}
		OverlayTarget = new RenderTarget2D(Device, GameApp.FullscreenResolution.X, GameApp.FullscreenResolution.Y, false, Device.DisplayMode.Format, DepthFormat.Depth24, 4, RenderTargetUsage.PlatformContents);
		OverlayTarget.Name = "RendeGUIOverlay.RenderTarget";
		overlayBindings[0] = new RenderTargetBinding(OverlayTarget);
	}

	public void BeginOverlay(bool groundPlane = true, bool ignoreDepth = false)
	{
		basicEffect.TextureEnabled = true;
		basicEffect.VertexColorEnabled = true;
		useGroundPlane = groundPlane;
		// In ground-plane mode the world matrix maps (x,y,z) to (x,-z,-y), which SwapYZ inverts;
		// otherwise it only flips Y, which FlipY inverts. TransformPoint therefore undoes
		// whichever mode was chosen here.
		basicEffect.World = (groundPlane ? (Matrix.CreateFromYawPitchRoll(0f, -(float)Math.PI / 2f, 0f) * flipYMatrix) : flipYMatrix);
		basicEffect.Projection = camera.GetProjection();
		basicEffect.View = camera.GetViewMatrix();
		// With ignoreDepth a null depth state is passed; otherwise DepthRead tests against the
		// depth buffer without writing to it.
		batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, ignoreDepth ? null : DepthStencilState.DepthRead, RasterizerState.CullNone, basicEffect);
	}

	public void EndOverlay()
	{
		batch.End();
	}

	public void DrawSprite3D(Vector3 position, float scale)
	{
		// SpriteEffect.OnApply is empty, so the complete chain is built here: scale the sprite in
		// X and Y, lay it flat with a quarter turn, translate it to the position, then apply view
		// and projection.
		Matrix transform = Matrix.CreateScale(scale, scale, 1f) * Matrix.CreateFromYawPitchRoll(0f, -(float)Math.PI / 2f, 0f) * Matrix.CreateTranslation(position) * camera.GetViewMatrix() * camera.GetProjection();
		spriteEffect.MatrixParameter.SetValue(transform);
		SpriteBatchExtensions.BeginWithDefaults(batch, SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, spriteEffect, null);
	}

	public void DrawOverlayTarget(SamplerState samplerState = null, BlendState blendState = null)
	{
		blendState = blendState ?? BlendState.AlphaBlend;
		// Batch coordinates are measured in target heights: with Height 1080 and Scale 1, a point
		// at 0.5 lands 540 pixels down.
		float num = OverlayTarget.Height * Scale;
		SpriteBatchExtensions.BeginWithDefaults(batch, SpriteSortMode.Deferred, blendState, samplerState, null, null, null, Matrix.CreateScale(num, num, 1f));
	}

	public void EndBatch()
	{
		batch.End();
	}

	public void DrawAtOrigin()
	{
		BeginWorldSpace(Vector3.Zero, 1f);
	}

	public void BeginWorldSpace(Vector3 offset, float opacity)
	{
		basicEffect.TextureEnabled = true;
		basicEffect.VertexColorEnabled = true;
		// This translation is placed ahead of the projection, so it moves geometry by half a unit
		// in view space before projecting.
		Matrix centering = Matrix.CreateTranslation(-0.5f, -0.5f, 0f);
		// Every 100 batch units become one world unit with Y flipped; the panel is anchored at an
		// X relative to the camera, so it follows the camera along X, and offset moves it from
		// there.
		basicEffect.World = Matrix.CreateScale(0.01f, -0.01f, 1f) * Matrix.CreateFromYawPitchRoll(0f, (float)Math.PI / 2f, 0f) * Matrix.CreateTranslation(new Vector3(camera.GetPosition().X - 6.25f, 0f, 18f) + offset);
		basicEffect.Projection = centering * camera.GetProjection();
		basicEffect.View = camera.GetViewMatrix();
		batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, basicEffect);
		alpha = opacity;
	}

	public void EndWorldSpace()
	{
		batch.End();
		alpha = 1f;
	}

	/// <summary>
	/// Same as BeginWorldSpace except for the anchor (camera X minus 8.25, Z of 20);
	/// EndWorldSpaceAlt closes it.
	/// </summary>
	public void BeginWorldSpaceAlt(Vector3 offset, float opacity)
	{
		basicEffect.TextureEnabled = true;
		basicEffect.VertexColorEnabled = true;
		Matrix centering = Matrix.CreateTranslation(-0.5f, -0.5f, 0f);
		basicEffect.World = Matrix.CreateScale(0.01f, -0.01f, 1f) * Matrix.CreateFromYawPitchRoll(0f, (float)Math.PI / 2f, 0f) * Matrix.CreateTranslation(new Vector3(camera.GetPosition().X - 8.25f, 0f, 20f) + offset);
		basicEffect.Projection = centering * camera.GetProjection();
		basicEffect.View = camera.GetViewMatrix();
		batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, basicEffect);
		alpha = opacity;
	}

	public void EndWorldSpaceAlt()
	{
		batch.End();
		alpha = 1f;
	}

	internal void DisposeResources()
	{
		batch.Dispose();
		basicEffect.Dispose();
	}

	public void DrawText(string text, float scale, float offsetY = 0f)
	{
		batch.Begin();
		// Opens a default batch of its own, so it must not be called while another Begin is
		// active.
		DrawStringAligned(text, new Vector2(4f, 4f + offsetY), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), scale);
		batch.End();
	}

	public void DrawRichText(string text, List<Entry> icons, float scale, float offsetY = 0f)
	{
		batch.Begin();
		DrawRichText2D(text, icons, new Vector2(10f, 10f + offsetY), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), scale, Color.White * alpha);
		batch.End();
	}

	public void FillScreen(float opacity, Color color)
	{
		batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, RasterizerState.CullNone, null);
		// The alpha is scaled as straight alpha, which is why NonPremultiplied blending is used:
		// color.A 255 with opacity 0.5 gives a half-transparent fill.
		Color fadedColor = new Color(color, color.A / 255f * opacity);
		DrawRectangleAt(0, 0, Device.Viewport.Width, Device.Viewport.Height, Vector2.Zero, fadedColor);
		batch.End();
	}

	public void ClearScreen(Color color)
	{
		// Depth is reset to 1, the far plane, so later depth tests pass.
		Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, color, 1f, 0);
	}

	public Vector2 ProjectToScreen(Vector3 position)
	{
		Matrix viewProjection = camera.GetViewMatrix() * camera.GetProjection();
		Vector3 projected = Vector3.Transform(position, viewProjection);
		// Treats the transformed X and Y as -1..1 and maps them to viewport pixels with Y
		// inverted: on a 1280x720 viewport, (0,0) gives (640,360) and (1,1) gives (1280,0).
		return new Vector2((float)Device.Viewport.Width * (projected.X + 1f) / 2f, (float)Device.Viewport.Height * (0f - projected.Y + 1f) / 2f);
	}

	public Vector2 ProjectToScreenScaled(Vector3 position)
	{
		Matrix viewProjection = camera.GetViewMatrix() * camera.GetProjection();
		Vector3 projected = Vector3.Transform(position, viewProjection);
		// The result is measured in viewport heights: X runs from 0 to width/height (0 to about
		// 1.78 at 1280x720) and Y from 0 to 1, all divided by Scale.
		return new Vector2((float)Device.Viewport.Width / (float)Device.Viewport.Height * (projected.X + 1f) / 2f, (0f - projected.Y + 1f) / 2f) / Scale;
	}

	public Vector3 TransformPoint(Vector3 position)
	{
		if (useGroundPlane)
		{
			return SwapYZ(position);
		}
		return FlipY(position);
	}

	public Vector3 SwapYZ(Vector3 position)
	{
		// Inverse of the ground-plane world matrix in BeginOverlay, so a point drawn after this
		// mapping returns to its original world position.
		return new Vector3(position.X, 0f - position.Z, 0f - position.Y);
	}

	public Vector3 FlipY(Vector3 position)
	{
		return new Vector3(position.X, 0f - position.Y, position.Z);
	}

	public void DrawModel(Countdown countdown, Vector3 position, StatusBar.BarStyle style = StatusBar.BarStyle.FillRight, int barAlpha = 255)
	{
		// Hands this renderer to the status bar so the bar draws through the open batch.
		statusBar.Draw3(this, countdown, position, style, barAlpha);
	}

	public void DrawModelScaled(float fraction, Vector3 position, StatusBar.BarStyle style = StatusBar.BarStyle.FillRight, int barAlpha = 255)
	{
		statusBar.Draw2(this, fraction, position, style, barAlpha);
	}

	public void DrawStringAligned(string text, Vector2 position, Vector2 offset, SpriteFont font, float scale = 1f, Axis alignment = Axis.Option0)
	{
		// Applies the current alpha to white before delegating.
		DrawStringAlignedColored(text, position, offset, font, scale, Color.White * alpha, alignment);
	}

	public void DrawStringAlignedColored(string text, Vector2 position, Vector2 offset, SpriteFont font, float scale, Color color, Axis alignment = Axis.Option0)
	{
		// Option0 and any other value leave shift at 0 (left-aligned), Option1 centers and Option2
		// right-aligns: a 120-pixel-wide string with Option2 ends at position.X + offset.X.
		float shift = 0f;
		switch (alignment)
		{
		case Axis.Option2:
			shift = MeasureText(font, text, scale).X;
			break;
		case Axis.Option1:
			shift = MeasureText(font, text, scale).X / 2f;
			break;
		}
		Vector2 vector = new Vector2(shift, 0f);
		batch.DrawString(font, text, position + offset - vector, color * alpha, 0f, Vector2.Zero, scale * LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage()), SpriteEffects.None, 0f);
	}

	public void DrawString3D(string text, Vector3 position, SpriteFont font, float scale, Color color, Axis alignment = Axis.Option1)
	{
		scale *= LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage());
		// The nudge is applied before TransformPoint; in ground-plane mode Y becomes Z, which is
		// passed as the layer depth below.
		position.Y -= 0.001f;
		position = TransformPoint(position);
		// The origin is half the unscaled text size, so the string is centered on the point, and
		// shift then moves it: Option0 with a 100-pixel width gives shift -50, placing the left
		// edge at the point.
		Vector2 origin = font.MeasureString(text) / 2f;
		float shift = 0f;
		if (alignment == Axis.Option2)
		{
			shift = MeasureText(font, text, scale).X / 2f;
		}
		else if (alignment == Axis.Option0)
		{
			shift = (0f - MeasureText(font, text, scale).X) / 2f;
		}
		batch.DrawString(font, text, new Vector2(position.X - shift, position.Y), color * alpha, 0f, origin, scale, SpriteEffects.None, position.Z);
	}

	/// <summary>
	/// Positions text exactly as DrawString3D does, but passes icons to DrawTextUniform and returns
	/// that call's count.
	/// </summary>
	public int DrawRichText3D(string text, List<Entry> icons, Vector3 position, SpriteFont font, float scale, Color color, Axis alignment = Axis.Option1)
	{
		scale *= LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage());
		position.Y -= 0.001f;
		position = TransformPoint(position);
		Vector2 origin = font.MeasureString(text) / 2f;
		float shift = 0f;
		if (alignment == Axis.Option2)
		{
			shift = MeasureText(font, text, scale).X / 2f;
		}
		else if (alignment == Axis.Option0)
		{
			shift = (0f - MeasureText(font, text, scale).X) / 2f;
		}
		return SpriteBatchExtensions.DrawTextUniform(batch, font, text, new Vector2(position.X - shift, position.Y), color * alpha, 0f, origin, scale, SpriteEffects.None, position.Z, icons);
	}

	/// <summary>
	/// The returned count comes from DrawTextUniform; DrawWrappedRichText uses it as the number of
	/// leading icons this line consumed.
	/// </summary>
	public int DrawRichText2D(string text, List<Entry> icons, Vector2 position, Vector2 offset, SpriteFont font, float scale, Color color, Axis alignment = Axis.Option0)
	{
		scale *= LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage());
		float shift = 0f;
		if (alignment == Axis.Option2)
		{
			shift = MeasureText(font, text, scale).X;
		}
		else if (alignment == Axis.Option1)
		{
			shift = MeasureText(font, text, scale).X / 2f;
		}
		return SpriteBatchExtensions.DrawTextUniform(batch, font, text, new Vector2(position.X - shift, position.Y) + offset, color * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, icons);
	}

	public void DrawWrappedText(string text, Vector2 position, Vector2 offset, Vector2 bounds, SpriteFont font, float scale, Color color, Axis alignment = Axis.Option0)
	{
		scale *= LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage());
		// Wraps with the language-adjusted scale so line breaks match the drawn glyph size.
		List<string> lines = SplitLines(text, font, scale, bounds);
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i];
			// Each line is moved down by i times its own measured height, so lines with taller
			// glyphs change the spacing.
			Vector2 lineOffset = new Vector2(0f, (float)i * MeasureText(font, line, scale).Y);
			DrawStringAlignedColored(line, position + lineOffset, offset, font, scale, color, alignment);
		}
	}

	public void DrawWrappedRichText(string text, List<Entry> icons, Vector2 position, Vector2 offset, Vector2 bounds, SpriteFont font, float scale, Color color, Axis alignment = Axis.Option0)
	{
		scale *= LanguageExtensions.GlyphScale(Strings.GetCurrentLanguage());
		List<string> lines = SplitLines(text, font, scale, bounds);
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i];
			Vector2 lineOffset = new Vector2(0f, (float)i * MeasureText(font, line, scale).Y);
			int usedIcons = DrawRichText2D(line, icons, position + lineOffset, offset, font, scale, color, alignment);
			// Removes the consumed icons from the front of the caller's list, so each line starts
			// with its own icons; the list is changed in place.
			icons.RemoveRange(0, usedIcons);
		}
	}

	public void DrawRectangleAt(int x, int y, int width, int height, Vector2 offset, Color color)
	{
		batch.Draw(pixel, new Rectangle(x + (int)offset.X, y + (int)offset.Y, width, height), color);
	}

	public void DrawScaledTexture(Vector2 position, Vector2 size, Vector2 offset, Color color)
	{
		// The 1x1 pixel is drawn with a source rectangle of size times 2 x Height pixels, then
		// shrunk by the same factor, so the drawn size equals size in batch units, rounded to 1/(2
		// x Height). With Height 1080, a width of 0.1 becomes 216 pixels drawn at 1/2160.
		float pixelScale = (float)(2 * OverlayTarget.Height);
		size *= pixelScale;
		int width = (int)Math.Round(size.X);
		int height = (int)Math.Round(size.Y);
		Vector2 vector = position + offset;
		batch.Draw(pixel, new Vector2(vector.X, vector.Y), new Rectangle(0, 0, width, height), color, 0f, Vector2.Zero, 1f / pixelScale, SpriteEffects.None, 0f);
	}

	public void DrawTriangle(Vector2 position, Vector2 size, Vector2 offset, Color color, FlipMode flip)
	{
		if (triangle == null)
		{
			// Loaded on first use and kept for later calls.
			triangle = GameContext.GetCurrent().GetScreenManager().LoadSettings("triangle");
		}
		SpriteEffects spriteEffects = SpriteEffects.None;
		switch (flip)
		{
		case FlipMode.Horizontal:
			spriteEffects = SpriteEffects.FlipHorizontally;
			break;
		case FlipMode.Vertical:
			spriteEffects = SpriteEffects.FlipVertically;
			break;
		case FlipMode.Both:
			spriteEffects = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
			break;
		}
		// Converts the wanted size into a per-axis scale factor, so the drawn triangle covers
		// exactly size whatever the texture dimensions.
		size.X /= triangle.GetWidth();
		size.Y /= triangle.GetHeight();
		triangle.Draw(batch, position + offset, new Rectangle(0, 0, triangle.GetWidth(), triangle.GetHeight()), color, 0f, Vector2.Zero, size, spriteEffects, 0f);
	}

	public void DrawPointMarker(Vector3 position, Vector2 size, float scale, Color color)
	{
		float pixelScale = OverlayTarget.Height;
		size *= pixelScale;
		int width = (int)Math.Round(size.X);
		int height = (int)Math.Round(size.Y);
		position = TransformPoint(position);
		// The origin is half the pixel size, so the marker is centered on the transformed point,
		// and its Z becomes the layer depth.
		batch.Draw(pixel, new Vector2(position.X, position.Y), new Rectangle(0, 0, width, height), color, 0f, size / 2f, scale / pixelScale, SpriteEffects.None, position.Z);
	}

	public void DrawRectangle(Rectangle rectangle, Color color)
	{
		batch.Draw(pixel, rectangle, color);
	}

	public void DrawLine(Vector2 start, Vector2 end, float thickness, Vector2 offset, Color color)
	{
		// The 1x1 pixel is rotated by this angle and stretched to (length, thickness); from (0,0)
		// to (0,10) the angle is pi/2 and the length 10.
		float angle = (float)Math.Atan2(end.Y - start.Y, end.X - start.X);
		DrawLineSegment(start, Vector2.Distance(start, end), angle, thickness, offset, color);
	}

	public void DrawLineSegment(Vector2 start, float length, float angle, float thickness, Vector2 offset, Color color)
	{
		// An origin of (0, 0.5) centers the thickness on the line instead of hanging it to one
		// side.
		batch.Draw(pixel, start + offset, null, color, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
	}

	public void DrawBox(Vector2 position, Vector2 size, Vector2 offset, float thickness, Color color)
	{
		// Draws the top, left, bottom and right edges in that order; edges meet at the corners.
		DrawLine(position, position + new Vector2(size.X, 0f), thickness, offset, color);
		DrawLine(position, position + new Vector2(0f, size.Y), thickness, offset, color);
		DrawLine(position + new Vector2(0f, size.Y), position + size, thickness, offset, color);
		DrawLine(position + new Vector2(size.X, 0f), position + size, thickness, offset, color);
	}

	public void DrawSpriteWorld(Entry sprite, Vector3 position, float scale, float opacity = 1f, Flags2 anchor = Flags2.Option1)
	{
		position = TransformPoint(position);
		// Starts centered using integer halves (width 5 gives 2); each flag then overrides one
		// axis. When both flags of an axis are set, the later check wins: Option16 over Option8,
		// Option4 over Option2.
		Vector2 origin = new Vector2(sprite.GetWidth() / 2, sprite.GetHeight() / 2);
		if (anchor.HasFlag(Flags2.Option8))
		{
			origin.X = 0f;
		}
		if (anchor.HasFlag(Flags2.Option16))
		{
			origin.X = sprite.GetWidth();
		}
		if (anchor.HasFlag(Flags2.Option2))
		{
			origin.Y = 0f;
		}
		if (anchor.HasFlag(Flags2.Option4))
		{
			origin.Y = sprite.GetHeight();
		}
		sprite.Draw(batch, new Vector2(position.X, position.Y), new Rectangle(0, 0, sprite.GetWidth(), sprite.GetHeight()), Color.White * opacity, 0f, origin, scale, SpriteEffects.None, position.Z);
	}

	public void DrawSprite(Entry sprite, Vector2 position, float scale, Color color, float opacity = 1f, Flags2 anchor = Flags2.Option1)
	{
		Vector2 origin = new Vector2(sprite.GetWidth() / 2, sprite.GetHeight() / 2);
		if (anchor.HasFlag(Flags2.Option8))
		{
			origin.X = 0f;
		}
		if (anchor.HasFlag(Flags2.Option16))
		{
			origin.X = sprite.GetWidth();
		}
		if (anchor.HasFlag(Flags2.Option2))
		{
			origin.Y = 0f;
		}
		if (anchor.HasFlag(Flags2.Option4))
		{
			origin.Y = sprite.GetHeight();
		}
		sprite.Draw(batch, position, new Rectangle(0, 0, sprite.GetWidth(), sprite.GetHeight()), color * opacity, 0f, origin, scale, SpriteEffects.None, 0f);
	}

	public void DrawSpriteAtWorld(Entry sprite, Vector3 position, float opacity = 1f)
	{
		DrawSpriteWorld(sprite, position, DefaultWorldSpriteScale, opacity);
	}

	public static string WrapText(string text, SpriteFont font, float scale, float maxWidth)
	{
		// MeasureString works in unscaled font units, so the limit is converted into those units
		// instead of scaling each measurement.
		maxWidth /= scale;
		StringBuilder line = new StringBuilder();
		StringBuilder word = new StringBuilder();
		StringBuilder result = new StringBuilder();
		bool atLineStart = true;
		int indent = 0;
		foreach (char c in text)
		{
			bool isBreak = false;
			switch (c)
			{
			// Spaces before any other character on a line count toward the indent; later spaces
			// end a word.
			case ' ':
				if (atLineStart)
				{
					indent++;
				}
				else
				{
					isBreak = true;
				}
				break;
			case '\n':
			case '-':
			case '/':
				isBreak = true;
				atLineStart = false;
				break;
			default:
				atLineStart = false;
				break;
			}
			// The break character stays with its word, so a '\n' is carried into the line and the
			// output needs no extra separator.
			word.Append(c);
			if (!isBreak)
			{
				continue;
			}
			if (font.MeasureString(line.ToString() + word.ToString()).X > maxWidth)
			{
				result.AppendLine(line.ToString());
				line.Clear();
				// A wrapped continuation line starts with one more space than the original indent:
				// two leading spaces give three.
				line.Append(' ', indent + 1);
				line.Append(word);
			}
			else
			{
				line.Append(word);
			}
			// After a newline the line is flushed and the indent count starts over for the next
			// line.
			if (c == '\n')
			{
				result.Append(line.ToString());
				line.Clear();
				atLineStart = true;
				indent = 0;
			}
			word.Clear();
		}
		result.Append(line.ToString());
		return result.ToString();
	}

	public static string WrapWords(string text, SpriteFont font, float scale, Vector2 bounds)
	{
		StringBuilder line = new StringBuilder();
		StringBuilder result = new StringBuilder();
		// StringSplitter splits on the first set and keeps separators from the second set at the
		// end of each piece, which lets the CJK and guillemet punctuation act as break points.
		List<string> words = StringSplitter.SplitAnyToList(text, new char[19]
		{
			' ', '/', '-', '\n', ',', '!', '«', '»', '！', '，',
			'，', '一', '。', '》', '《', 'ー', '『', '』', '、'
		}, new char[18]
		{
			'/', '-', '\n', ',', '!', '«', '»', '！', '，', '，',
			'一', '。', '》', '《', 'ー', '『', '』', '、'
		}, StringSplitter.SplitOptions.KeepSeparatorAtEnd);
		bool isFirst = true;
		foreach (string item in words)
		{
			string current = line.ToString();
			// The first piece is never moved to a new line, even if it alone is wider than
			// bounds.X. A piece ending in '\n' forces the break before the following piece.
			if (!isFirst && (MeasureText(font, current + item, scale).X > bounds.X || current.EndsWith("\n")))
			{
				if (current.EndsWith("\n"))
				{
					current = current.Remove(current.Length - 1);
				}
				result.AppendLine(current);
				line.Clear();
			}
			isFirst = false;
			line.Append(item);
			// Pieces ending in '/' or '-' join the next piece directly; all others get a
			// separating space.
			if (!item.EndsWith("/") && !item.EndsWith("-"))
			{
				line.Append(' ');
			}
		}
		// Empty input yields a single space rather than an empty string.
		if (words.Count == 0)
		{
			line.Append(' ');
		}
		result.Append(line);
		// Removes up to three spaces after each line break: with three, this pass leaves two and
		// the next pass removes both.
		result = result.Replace("\n ", "\n");
		result = result.Replace("\n  ", "\n");
		result = result.Replace("\n   ", "\n");
		return result.ToString();
	}

	public static List<string> SplitLines(string text, SpriteFont font, float scale, Vector2 bounds)
	{
		StringBuilder line = new StringBuilder();
		List<string> lines = new List<string>();
		// Unlike WrapWords, spaces are kept on their pieces, so no space is added back when
		// joining.
		List<string> words = StringSplitter.SplitAnyToList(text, new char[4] { ' ', '/', '-', '\n' }, new char[4] { ' ', '/', '-', '\n' }, StringSplitter.SplitOptions.KeepSeparatorAtEnd | StringSplitter.SplitOptions.RemoveEmptyEntries);
		foreach (string item in words)
		{
			string current = line.ToString();
			if (MeasureText(font, current + item, scale).X > bounds.X || current.EndsWith("\n"))
			{
				if (current.EndsWith("\n"))
				{
					current = current.Remove(current.Length - 1);
				}
				lines.Add(current);
				line.Clear();
			}
			line.Append(item);
		}
		// The last line is always added, so the list has at least one entry, an empty string for
		// empty input.
		lines.Add(line.ToString());
		return lines;
	}

	public static Vector2 MeasureText(SpriteFont font, string text, float scale)
	{
		Vector2 size = Vector2.Zero;
		try
		{
			// Any exception, such as a character the font cannot render, leaves the size at
			// Vector2.Zero.
			size = font.MeasureString(text) * scale;
		}
		catch (Exception)
		{
		}
		return size;
	}

	public static Vector2 MeasureLineHeight(SpriteFont font, float scale)
	{
		// Callers use the Y of this result as the height of one line.
		return MeasureText(font, "X", scale);
	}

	public void ClearOverlay()
	{
		// Later drawing goes into OverlayTarget until another render target is set, for example by
		// PresentOverlay.
		Device.SetRenderTargets(overlayBindings);
		Device.Clear(Color.Transparent);
	}

	public void PresentOverlay(RenderTarget2D target)
	{
		if (target == null)
		{
			Device.SetRenderTarget(null);
		}
		else
		{
			Device.SetRenderTarget(target);
		}
		batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, DepthStencilState.Default, RasterizerState.CullNone, null);
		// Copies the overlay at its own pixel size to the top-left of the chosen target.
		batch.Draw(OverlayTarget, new Rectangle(0, 0, OverlayTarget.Width, OverlayTarget.Height), Color.White);
		batch.End();
	}
}
