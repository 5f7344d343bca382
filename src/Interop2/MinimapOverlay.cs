/*
 * Draws a minimap overlay of the world around the camera. Draw samples a 36×20 grid of tiles,
 * starting ten columns behind a view start derived from the camera, into an unmanaged colour
 * buffer and uploads it to a texture. It then stretches 35 of those columns into a styled panel
 * and plots dots for resources, workers and train heads. Initialize must run first because it
 * creates the filters, texture, buffer and layout that Draw reads. Update rearranges the layout
 * every tick, and Destroy releases the texture and buffer.
 */
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;
using System;
using Wagons;

namespace Interop2
{
	public class MinimapOverlay : Context, Rendering.IEventListener, Support.IUpdatable
	{
		public enum Size
		{
			Small,
			Medium,
			Big
		}

		/// <summary>
		/// Columns shown at once; the texture is one column wider so the picture can slide by a
		/// fraction of a column.
		/// </summary>
		public const int ViewportWidth = 35;

		public const int ViewportHeight = 20;

		/// <summary>
		/// Matches the 10 columns that Draw samples to the left of the view start.
		/// </summary>
		private const int ColumnsBehind = 10;

		private StackPanel layout;

		/// <summary>
		/// DrawIcon divides this by the texture height to get panel units per world cell: 0.15 / 20
		/// = 0.0075.
		/// </summary>
		private float iconScale = 0.15f;

		/// <summary>
		/// Limits full tile rebuilds to one per 0.5 seconds unless the integer column changes.
		/// </summary>
		private Countdown refreshTimer = new Countdown(0.5f, Priority.Low, null, false);

		private FadeTransition transition;

		private EntityFilter<Effects.LevelBase> levels;

		private EntityFilter<CompassWagon> compassWagons;

		private EntityFilter<Game.Terrain.MaterialBlock> resources;

		/// <summary>
		/// Column of the last rebuild; a different column forces an immediate rebuild.
		/// </summary>
		private float lastColumn;

		private static Entry iconEntry;

		/// <summary>
		/// Camera X rounded up to 1/8 and pushed ahead by compass level; Draw, DrawIcon and DrawDot
		/// all measure from it.
		/// </summary>
		private float viewStart;

		/// <summary>
		/// An X of -1 marks "none found this rebuild", and DrawIcon and DrawDot skip negative X.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3 screwPosition = Microsoft.Xna.Framework.Vector3.Zero;

		private Microsoft.Xna.Framework.Vector3 hubPosition = Microsoft.Xna.Framework.Vector3.Zero;

		private Microsoft.Xna.Framework.Graphics.Texture2D texture;

		private PuzzleBoard puzzleBoard;

		/// <summary>
		/// Holds 36×20 colours, owned by this object: allocated in Initialize and freed in Destroy.
		/// </summary>
		private unsafe Microsoft.Xna.Framework.Color* pixels;

		private static Microsoft.Xna.Framework.Vector2 iconOffset = new Microsoft.Xna.Framework.Vector2(7f, 0f);

		/// <summary>
		/// Sub-column scroll used by the last draw; reset to 0 on each rebuild.
		/// </summary>
		private float scrollOffset;

		public MinimapOverlay()
			: base(Switch.Off)
		{
		}

		/// <summary>
		/// Stride 36 is the texture width, and rows are flipped so world row 19 lands in the top
		/// row: (0,19) gives 0 and (2,0) gives 2 + 19×36 = 686.
		/// </summary>
		public static int GetPixelIndex(int x, int y)
		{
			return x + (19 - y) * 36;
		}

		/// <summary>
		/// Exits through Destroy when telemetry is off. Otherwise it fills the buffer with
		/// transparent pixels and uploads them once, so frames before the first rebuild show an
		/// empty map.
		/// </summary>
		public override unsafe void Initialize()
		{
			base.Initialize();
			if (!GameContext.AllowTelemetry)
			{
				Destroy(false);
				return;
			}
			levels = CreateFilter<Effects.LevelBase>(false);
			levels.Refresh();
			compassWagons = CreateFilter<CompassWagon>(false);
			compassWagons.Refresh();
			resources = CreateFilter<Game.Terrain.MaterialBlock>(false);
			resources.Refresh();
			texture = new Microsoft.Xna.Framework.Graphics.Texture2D(GameContext.GetCurrent().GetGraphicsDevice(), 36, 20);
			// Colour is 4 bytes, so this is 4 × 36 × 20 = 2880 bytes of unmanaged memory.
			pixels = (Microsoft.Xna.Framework.Color*)(void*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(Microsoft.Xna.Framework.Color) * texture.Width * texture.Height);
			for (int i = 0; i < texture.Width * texture.Height; i++)
			{
				pixels[i] = Microsoft.Xna.Framework.Color.Transparent;
			}
			texture.SetData(new Span<Microsoft.Xna.Framework.Color>(pixels, texture.Width * texture.Height).ToArray());
			ApplySettings();
			puzzleBoard = new PuzzleBoard();
			base.AddChild(puzzleBoard);
		}

		/// <summary>
		/// When a stored value fails to parse, TryParse leaves size at its default, Small. Each
		/// call builds a new layout and arranges it at once.
		/// </summary>
		public void ApplySettings()
		{
			SavedSettings sizeSettings = GameContext.GetCurrent().GetSettings();
			Enum.TryParse(sizeSettings.GetSetting("MinimapSize", Size.Small.ToString()), out Size size);
			SavedSettings orientationSettings = GameContext.GetCurrent().GetSettings();
			Enum.TryParse(orientationSettings.GetSetting("MinimapOrientation", (GameEngine.Align.Left | GameEngine.Align.Down).ToString()), out GameEngine.Align orientation);
			float scale = 0f;
			switch (size)
			{
				case Size.Small:
					scale = 0.08f;
					break;
				case Size.Medium:
					scale = 0.14f;
					break;
				case Size.Big:
					scale = 0.2f;
					break;
			}
			// The spacer keeps a 1.75:1 shape scaled by the size choice; Medium gives 0.245 ×
			// 0.14. The saved orientation sets where the panel sits.
			layout = (StackPanel)NodeBuilder.CreateStyled(null, null, null, null, null, null, new global::System.Nullable<GameEngine.Align>(GameEngine.Align.Left | GameEngine.Align.Up), new global::System.Nullable<GameEngine.AxisMatch>(GameEngine.AxisMatch.Horizontal | GameEngine.AxisMatch.Vertical), null, null).WithStyle(new Profiles.Spacer(scale * new Microsoft.Xna.Framework.Vector2(1.75f, 1f)), new global::System.Nullable<Microsoft.Xna.Framework.Vector4>(new Microsoft.Xna.Framework.Vector4(0.01f)), new global::System.Nullable<Microsoft.Xna.Framework.Vector4>(new Microsoft.Xna.Framework.Vector4(0.01f)), new global::System.Nullable<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color(30, 30, 30, 200)), null, null, null, new global::System.Nullable<GameEngine.Align>(orientation), new global::System.Nullable<GameEngine.AxisMatch>(GameEngine.AxisMatch.None));
			ArrangeLayout();
		}

		/// <summary>
		/// The available area is the screen aspect ratio by 1, divided by the batcher scale;
		/// 1920×1080 gives about 1.78 × 1 before scaling. Measure and arrange passes repeat until
		/// the layout reports itself arranged.
		/// </summary>
		private void ArrangeLayout()
		{
			float aspect = (float)GameContext.GetCurrent().GetViewManager().ViewportWidth / (float)GameContext.GetCurrent().GetViewManager().ViewportHeight;
			LayoutElement.LayoutContext context = new LayoutElement.LayoutContext(new Microsoft.Xna.Framework.Vector2(aspect, 1f) / GameContext.GetCurrent().GetViewManager().Batcher.Scale);
			while (!layout.IsArranged)
			{
				((LayoutElement)layout).EnsureMeasured(context);
				((LayoutElement)layout).ArrangeHorizontal(context.AvailableSize.X);
				((LayoutElement)layout).ArrangeVertical(context.AvailableSize.Y);
			}
		}

		/// <summary>
		/// Maps world X, and negated world Y, into the 35×20 window from viewStart − 10. Points
		/// outside it are dropped. The rest are scaled by iconScale/20, offset to the panel's
		/// content corner and centred by half the icon size. A back square is drawn, then the
		/// sprite.
		/// </summary>
		private void DrawIcon(Microsoft.Xna.Framework.Vector3 position, Entry icon, BlueprintRenderer renderer, Microsoft.Xna.Framework.Color iconColor, Microsoft.Xna.Framework.Color backColor, float size = 1.5f)
		{
			size *= iconScale / (float)texture.Height;
			if (position.X < 0f)
			{
				return;
			}
			float scale = iconScale / (float)texture.Height;
			// The layout's first element is the map panel; margin, spacing and padding together
			// give its content origin.
			LayoutElement panel = ((ContainerBase)layout).elements[0];
			float left = panel.Margin.X + panel.Spacing.X + panel.Padding.X;
			float top = panel.Margin.Y + panel.Spacing.Y + panel.Padding.Y;
			Microsoft.Xna.Framework.Vector2 origin = new Microsoft.Xna.Framework.Vector2(viewStart - 10f, -20f);
			Microsoft.Xna.Framework.Vector2 point = new Microsoft.Xna.Framework.Vector2(position.X, 0f - position.Y) - origin;
			if (!(point.X < 0f) && !(point.Y < 0f) && !(point.X > 35f) && !(point.Y > 20f))
			{
				point *= scale;
				point += new Microsoft.Xna.Framework.Vector2(left, top);
				point -= new Microsoft.Xna.Framework.Vector2(size / 2f, size / 2f);
				renderer.Batcher.DrawScaledTexture(point, new Microsoft.Xna.Framework.Vector2(size, size), Microsoft.Xna.Framework.Vector2.Zero, backColor);
				renderer.Batcher.DrawSprite(icon, point, size / (float)icon.GetWidth(), iconColor, 1f, (Flags2)10);
			}
		}

		/// <summary>
		/// Unlike DrawIcon, this scales by the panel's arranged size, 35 columns across its width
		/// and 20 rows down its height. With a width of 0.245, column 17.5 lands 0.1225 in.
		/// </summary>
		private void DrawDot(Microsoft.Xna.Framework.Vector3 position, BlueprintRenderer renderer, Microsoft.Xna.Framework.Color color, float size = 1.5f)
		{
			if (position.X < 0f)
			{
				return;
			}
			LayoutElement panel = ((ContainerBase)layout).elements[0];
			float left = panel.Margin.X + panel.Spacing.X + panel.Padding.X;
			float top = panel.Margin.Y + panel.Spacing.Y + panel.Padding.Y;
			Microsoft.Xna.Framework.Vector2 origin = new Microsoft.Xna.Framework.Vector2(viewStart - 10f, -20f);
			Microsoft.Xna.Framework.Vector2 point = new Microsoft.Xna.Framework.Vector2(position.X, 0f - position.Y) - origin;
			if (!(point.X < 0f) && !(point.Y < 0f) && !(point.X > 35f) && !(point.Y > 20f))
			{
				float scaleX = panel.ArrangedSize.X / 35f;
				float scaleY = panel.ArrangedSize.Y / (float)texture.Height;
				point.X *= scaleX;
				point.Y *= scaleY;
				size *= panel.ArrangedSize.Y / (float)texture.Height;
				point += new Microsoft.Xna.Framework.Vector2(left, top);
				point -= new Microsoft.Xna.Framework.Vector2(size / 2f, size / 2f);
				renderer.Batcher.DrawScaledTexture(point, new Microsoft.Xna.Framework.Vector2(size, size), Microsoft.Xna.Framework.Vector2.Zero, color);
			}
		}

		/// <summary>
		/// Tiles are only resampled while a tender exists outside the zoom area; otherwise pending
		/// puzzle board output is copied into the buffer. Without an unblocked compass wagon it
		/// returns after updating the texture and draws nothing.
		/// </summary>
		public unsafe void Draw(FrameContext frame)
		{
			if (!GameContext.AllowTelemetry)
			{
				Destroy(false);
				return;
			}
			bool noCompass = false;
			if (compassWagons.Items.Count == 0)
			{
				noCompass = true;
			}
			int compassLevel = -1;
			foreach (CompassWagon wagon in compassWagons.Items)
			{
				if (!wagon.IsBlocked())
				{
					// The best boosted level among unblocked compass wagons sets how far the view
					// looks ahead.
					compassLevel = Math.Max(compassLevel, wagon.GetBoostedLevel());
				}
			}
			if (compassLevel < 0)
			{
				noCompass = true;
				compassLevel = 0;
			}
			viewStart = frame.Input2.Camera.GetOffsetX();
			// Rounds up to the next eighth: 12.3 gives 12.375, and an exact 12.25 also moves to
			// 12.375.
			viewStart += 0.125f - viewStart % 0.125f;
			// Lookahead is 3, 7 or 10 columns for levels 1, 2 and 3 or more.
			if (compassLevel == 1)
			{
				viewStart += 3f;
			}
			else if (compassLevel == 2)
			{
				viewStart += 7f;
			}
			else if (compassLevel >= 3)
			{
				viewStart += 10f;
			}
			refreshTimer.Update(frame.Time);
			int column = (int)viewStart;
			// The fractional part later becomes the source X of the stretched texture, sliding the
			// map smoothly.
			float offset = viewStart - (float)column;
			// False when the first track has no tender or the tender is inside the zoom area.
			bool tenderOffScreen = frame.Input.Tracks[0].GetTender() != null && !((SceneObject)frame.Input.Tracks[0].GetTender()).IsInZoomArea;
			if ((refreshTimer.IsExpired || !refreshTimer.IsRunning || (float)column != lastColumn) && tenderOffScreen)
			{
				refreshTimer.Stop();
				refreshTimer.Start();
				bool grayscale = !GameContext.GetCurrent().GetViewManager().ObjectRenderer.IsDaytime();
				Microsoft.Xna.Framework.Color* buffer = pixels;
				scrollOffset = 0f;
				screwPosition.X = -1f;
				hubPosition.X = -1f;
				lastColumn = column;
				for (int x = 0; x < texture.Width; x++)
				{
					for (int y = 0; y < 20; y++)
					{
						// Column column − 10 + x matches the origin that DrawDot and DrawIcon use.
						WorldObject tile = frame.Input.GetTileAtCell(column - 10 + x, y);
						int index = GetPixelIndex(x, y);
						Microsoft.Xna.Framework.Color* pixel = buffer + index;
						TrackPiece track = frame.Input.GetTrackAt(TrackMap.ToTile(tile.WorldPosition));
						Microsoft.Xna.Framework.Color color = tile.TintColor();
						if (tile.GetKind() == Kind.Option6)
						{
							// Adds (0, 0.0045, 0.015) × 255, truncated to (0, 1, 3), to the tile
							// colour.
							Microsoft.Xna.Framework.Vector3 tint = 0.05f * (new Microsoft.Xna.Framework.Vector3(0f, 0.3f, 1f) * 0.3f);
							color.R += (byte)(tint.X * 255f);
							color.G += (byte)(tint.Y * 255f);
							color.B += (byte)(tint.Z * 255f);
						}
						*pixel = color;
						if (track != null)
						{
							if (track.ConnectedRail != null)
							{
								if (track.IsDisabled)
								{
									*pixel = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[22]);
								}
								else
								{
									*pixel = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[22]);
								}
							}
							else if (track is Hub)
							{
								hubPosition = track.WorldPosition;
							}
						}
						// The later checks overwrite earlier ones, so a torch shows over a screw
						// and a screw shows over rail.
						if (tile.FindChild<ScrewPart>() != null)
						{
							*pixel = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[36]);
							screwPosition = tile.WorldPosition;
						}
						if (tile.FindChild<Torch>() != null)
						{
							*pixel = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[1]);
						}
						// At night, coloured pixels become luma (0.3 R + 0.59 G + 0.11 B) computed
						// in linear space and converted back to gamma.
						if (grayscale && pixel->A > 0)
						{
							color = AssetLibrary.GammaToLinear(pixel->ToVector3());
							Microsoft.Xna.Framework.Vector3 gray = new Microsoft.Xna.Framework.Vector3((0.3f * (float)(int)color.R + 0.59f * (float)(int)color.G + 0.11f * (float)(int)color.B) / 255f);
							*pixel = AssetLibrary.LinearToGamma(gray);
						}
					}
				}
				texture.SetData(new Span<Microsoft.Xna.Framework.Color>(pixels, texture.Width * texture.Height).ToArray());
			}
			else if (!tenderOffScreen && puzzleBoard.NeedsRedraw)
			{
				Microsoft.Xna.Framework.Color* buffer = pixels;
				puzzleBoard.NeedsRedraw = false;
				// The second argument shifts the board's columns by its depth relative to the
				// sampled start, column − 10.
				puzzleBoard.CopyToBuffer(buffer, puzzleBoard.Depth - column + 10);
				texture.SetData(new Span<Microsoft.Xna.Framework.Color>(pixels, texture.Width * texture.Height).ToArray());
			}
			if (noCompass)
			{
				return;
			}
			// Between rebuilds the offset only grows, so the map never scrolls backward inside one
			// column.
			if (scrollOffset > offset)
			{
				offset = scrollOffset;
			}
			scrollOffset = offset;
			OverlayRenderer overlay = frame.Input2.Batcher;
			// The open sprite batch is ended here and restarted at the end, so it is open again
			// when this returns.
			overlay.GetSpriteBatch().End();
			overlay.DrawOverlayTarget(Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, null);
			layout.Draw(overlay, frame.Time, Microsoft.Xna.Framework.Vector2.Zero, 1f);
			LayoutElement panel = ((ContainerBase)layout).elements[0];
			float left = panel.Margin.X + panel.Spacing.X + panel.Padding.X;
			float top = panel.Margin.Y + panel.Spacing.Y + panel.Padding.Y;
			// Source rectangle (offset, 0, 35, 20) of the 36-wide texture is stretched over the
			// panel's arranged content area.
			overlay.GetSpriteBatch().DrawStretched(texture, new Microsoft.Xna.Framework.Vector2(offset, 0f), new Microsoft.Xna.Framework.Vector2(35f, texture.Height), new Microsoft.Xna.Framework.Vector2(left, top), panel.ArrangedSize, Microsoft.Xna.Framework.Color.White, 0f);
			if (tenderOffScreen)
			{
				foreach (Game.Terrain.MaterialBlock resource in resources.Items)
				{
					// Resources held by a worker are skipped.
					if (!(resource.Parent is Worker))
					{
						DrawDot(resource.WorldPosition, frame.Input2, AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[15]), 0.9f);
					}
				}
				foreach (Worker worker in frame.Input.GetUnits())
				{
					// The larger dark dot drawn first leaves a ring around the smaller coloured
					// one.
					DrawDot(worker.WorldPosition, frame.Input2, new Microsoft.Xna.Framework.Color(64, 64, 64), 2f);
					DrawDot(worker.WorldPosition, frame.Input2, AssetLibrary.ConvertColorToGamma(worker.GetWorkerColor()), 1.5f);
				}
			}
			foreach (Train train in frame.Input.Tracks)
			{
				// Trains that are not reversed are drawn at their head, in palette colour 22
				// brightened by 0.1 per channel.
				if (!train.IsReversed())
				{
					Microsoft.Xna.Framework.Color trainColor = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[22]);
					trainColor = new Microsoft.Xna.Framework.Color(trainColor.ToVector3() + new Microsoft.Xna.Framework.Vector3(0.1f));
					DrawDot(train.GetHeadPosition(), frame.Input2, trainColor, 2f);
				}
			}
			overlay.EndBatch();
			overlay.GetSpriteBatch().Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend);
		}

		/// <summary>
		/// Returns (ring coverage, fill coverage) for a circle of the given diameter whose box
		/// starts at the origin. distance is negative inside; deeper than thickness × diameter
		/// counts as fill. Near the tested boundaries it averages nine subsamples at offsets of
		/// −1/3, 0 and +1/3; for example, i = 5 gives (0, 1/3).
		/// </summary>
		private static Microsoft.Xna.Framework.Vector2 SampleCircle(Microsoft.Xna.Framework.Vector2 point, float diameter = 1f, float thickness = 0.01f, bool antialias = true)
		{
			Microsoft.Xna.Framework.Vector2 fromCenter = point - new Microsoft.Xna.Framework.Vector2(diameter / 2f, diameter / 2f);
			float distance = fromCenter.Length() - diameter / 2f;
			if (antialias)
			{
				float edgeWidth = 0.5f;
				if (Math.Abs(distance) < edgeWidth || Math.Abs(distance - thickness * diameter) < edgeWidth)
				{
					Microsoft.Xna.Framework.Vector2 sum = default(Microsoft.Xna.Framework.Vector2);
					for (int i = 0; i < 9; i++)
					{
						float dx = i / 3 - 1;
						float dy = i % 3 - 1;
						dx /= 3f;
						dy /= 3f;
						sum += SampleCircle(point + new Microsoft.Xna.Framework.Vector2(dx, dy), diameter, thickness, antialias: false);
					}
					return sum / 9f;
				}
			}
			if (distance < 0f)
			{
				if (0f - distance > thickness * diameter)
				{
					return new Microsoft.Xna.Framework.Vector2(0f, 1f);
				}
				return new Microsoft.Xna.Framework.Vector2(1f, 0f);
			}
			return new Microsoft.Xna.Framework.Vector2(0f, 0f);
		}

		/// <summary>
		/// Both handles are nulled after release, so a second Destroy frees nothing twice.
		/// </summary>
		public override unsafe void Destroy()
		{
			base.Destroy();
			if (texture != null)
			{
				texture.Dispose();
				texture = null;
			}
			if (pixels != null)
			{
				global::System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)pixels);
				pixels = null;
			}
		}

		public Layer GetCategory()
		{
			return Layer.Back;
		}

		/// <summary>
		/// Rearranging every tick picks up viewport size changes before the next Draw.
		/// </summary>
		public void Update()
		{
			ArrangeLayout();
		}
	}
}
