/*
 * Orthographic camera whose projection OnViewChanged rebuilds from the viewport aspect and the
 * zoom. While the static TargetLocked flag is set, a timed blend changes the scale, and a 92/8
 * smoothing step moves it from the previous result. Update runs the base shake and notices changes
 * of TargetLocked. It calls OnViewChanged while the timer runs or easing continues. When fitToMap
 * is set, it replaces the projection with one sized to the map's tracks and units. lastZoom and
 * lastLookOffset carry each OnViewChanged result into the next call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Callbacks;
using App.Contracts;
using Profiles;
using Entities;
using Gameplay;
using Support;

namespace Effects
{
	public class OrthographicCamera : CameraBase
	{
		private const float MaxFitHeight = 20f;

		/// <summary>
		/// When the height at full width would be 19 or less, height is pinned to 19 and width
		/// follows the aspect: aspect 2 gives 17.78, so the view becomes 38 by 19 at scale 1.
		/// </summary>
		private const float MinViewHeight = 19f;

		private const float ViewWidth = 35.55555f;

		/// <summary>
		/// Static, so every instance shares it; Update compares it with wasTargetLocked to detect
		/// changes.
		/// </summary>
		public static bool TargetLocked = false;

		private Countdown transitionTimer = new Countdown(0.5f, Priority.Low);

		/// <summary>
		/// When set, the locked blend runs from the default scale and offset toward the focused
		/// ones instead of the reverse.
		/// </summary>
		private bool zoomReversed;

		private bool targetChanged;

		private float zoom = 1f;

		private bool wasTargetLocked;

		private bool fitToMap;

		private const float DefaultZoomScale = 0.9f;

		private const float MinZoomScale = 0.5f;

		private static readonly Vector3 FocusOffset = new Vector3(0f, 0f, 0f);

		private static readonly Vector3 DefaultOffset = new Vector3(0f, 0f, 0f);

		private const float LockedZoomScale = 0.9f;

		private const float FocusedZoomScale = 0.7f;

		private bool easingToDefault;

		private Vector3 initialLookDirection;

		private bool isEasing;

		private float lastZoom;

		/// <summary>
		/// The previous results, used as the starting point for smoothing in OnViewChanged.
		/// </summary>
		private Vector3 lastLookOffset;

		public OrthographicCamera(GraphicsDevice graphicsDevice) : base(graphicsDevice)
		{
			this.SetEnabled(false);
		}

		/// <summary>
		/// Hides CameraBase.SetEnabled, so through a CameraBase reference the base flag setter runs
		/// instead of this orientation setup.
		/// </summary>
		public new void SetEnabled(bool topDown)
		{
			if (topDown)
			{
				this.SetLookDirection(new Vector3(0f, 0f, -1f));
				this.SetHorizontalAxis(new Vector3(0f, 1f, 0f));
				// Top-down mode looks straight down -Z and also moves baseOffset, which MoveX uses
				// to place the camera.
				this.baseOffset = new Vector3(0f, 10f, MaxFitHeight);
			}
			else
			{
				this.SetLookDirection(new Vector3(0.2f, 1f, -1f));
				this.SetHorizontalAxis(new Vector3(0f, 0f, 1f));
			}
			this.initialLookDirection = this.GetLookDirection();
			this.GetLookDirection().Normalize();
			this.ViewMatrix = Matrix.CreateLookAt(Vector3.Zero, this.GetLookDirection(), this.ComputeUpVector());
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.Updater, Slot);
		}

		public override float GetZoom()
		{
			return this.zoom;
		}

		public override void SetZoom(float value)
		{
			if (this.zoom != value)
			{
				this.dirty = true;
				this.zoom = value;
				this.OnViewChanged();
			}
		}

		protected override Vector3 ComputeTarget()
		{
			return base.ComputeTarget();
		}

		public override void Update(BlueprintRenderer renderer, TrackMap map, GameTime gameTime)
		{
			base.Update(renderer, map, gameTime);
			if (OrthographicCamera.TargetLocked != this.wasTargetLocked)
			{
				this.wasTargetLocked = OrthographicCamera.TargetLocked;
				this.targetChanged = true;
				this.OnViewChanged();
			}
			// Easing toward the default stays on while the renderer has a positive zoom level and
			// the map has more than two parts.
			this.easingToDefault = (renderer.ZoomLevel > 0f && map.GetMapParts().GetCount() > 2);
			if (this.transitionTimer.IsRunning)
			{
				this.transitionTimer.Update(gameTime);
				this.OnViewChanged();
			}
			else if (this.easingToDefault || this.isEasing)
			{
				this.OnViewChanged();
			}
			if (this.fitToMap)
			{
				AreaQuery area = this.ComputeMapArea(map);
				// Twice the larger side keeps the area centered: min X -5 and max X 8 give width
				// 16, which then clamps up to 17.
				float width = Math.Max(-area.Min.X, area.Max.X) * 2f;
				float height = Math.Max(-area.Min.Y, area.Max.Y) * 2f;
				float minWidth = 17f;
				float minHeight = 30.222221f;
				if (width < minWidth)
				{
					width = minWidth;
				}
				else if (width > ViewWidth)
				{
					width = ViewWidth;
				}
				if (height < minHeight)
				{
					height = minHeight;
				}
				else if (height > MaxFitHeight)
				{
					height = MaxFitHeight;
				}
				float targetAspect = 1.7777774f;
				if (targetAspect != 0f)
				{
					float aspect = width / height;
					// Stretches one side to reach 16:9: width 17 and height 20 give aspect 0.85,
					// so width becomes 35.56.
					if (aspect > targetAspect)
					{
						height = width / targetAspect;
					}
					else if (aspect < targetAspect)
					{
						width = height * targetAspect;
					}
				}
				base.SetProjection(Matrix.CreateOrthographic(width, height, 0.1f, 100f));
			}
		}

		/// <summary>
		/// Cosine ease from 1 at progress 0 to 0 at progress 1, with 0.5 at the midpoint.
		/// </summary>
		private float Ease(float progress)
		{
			return (float)Math.Cos(3.1415926535897931 * (double)progress) / 2f + 0.5f;
		}

		public override void OnViewChanged()
		{
			float aspectRatio = 1.7777778f;
			if (this.graphicsDevice != null)
			{
				aspectRatio = this.graphicsDevice.Viewport.AspectRatio;
			}
			float viewHeight = ViewWidth / aspectRatio;
			float scale = this.zoom;
			if (this.wasTargetLocked)
			{
				bool overlayActive = GameContext.GetCurrent().GetRenderer().IsOverlayActive();
				bool useDefault = !overlayActive && !this.zoomReversed;
				if (overlayActive)
				{
					this.lookOffset = Vector3.Zero;
					scale *= 0.9f;
				}
				else
				{
					float fromScale = FocusedZoomScale;
					float toScale = 0.9f;
					Vector3 fromOffset = OrthographicCamera.FocusOffset;
					Vector3 toOffset = OrthographicCamera.DefaultOffset;
					if (!useDefault)
					{
						fromScale = 0.9f;
						toScale = FocusedZoomScale;
						fromOffset = OrthographicCamera.DefaultOffset;
						toOffset = OrthographicCamera.FocusOffset;
					}
					// With elapsed fraction 0 and remaining 1, Ease puts weight 1 on the from
					// value and 0 on the to value; the weights swap as the fractions swap.
					this.lookOffset = this.Ease(this.transitionTimer.GetRemainingFraction()) * toOffset + this.Ease(this.transitionTimer.GetElapsedFraction()) * fromOffset;
					scale *= (this.Ease(this.transitionTimer.GetRemainingFraction()) * toScale + this.Ease(this.transitionTimer.GetElapsedFraction()) * fromScale);
				}
			}
			else
			{
				this.lookOffset = Vector3.Zero;
			}
			// Each call moves the scale 8% toward 1 and shrinks the offset by 8%: a last scale of
			// 0.7 gives 0.724.
			if (this.easingToDefault)
			{
				this.lookOffset = 0.92f * this.lastLookOffset;
				scale = 0.92f * this.lastZoom + 0.07999998f;
				this.isEasing = true;
			}
			else if (this.isEasing)
			{
				if (this.lastZoom != scale || this.lastLookOffset != this.lookOffset)
				{
					this.isEasing = true;
					// Easing stops once the gap is under 0.01; otherwise a last scale of 0.9 and a
					// target of 0.7 give 0.884.
					if (Math.Abs(this.lastZoom - scale) < 0.01f)
					{
						this.isEasing = false;
					}
					else
					{
						scale = 0.92f * this.lastZoom + 0.07999998f * scale;
						this.lookOffset = 0.92f * this.lastLookOffset + 0.07999998f * this.lookOffset;
					}
				}
				else
				{
					this.isEasing = false;
				}
			}
			else
			{
				this.isEasing = false;
			}
			this.lastZoom = scale;
			this.lastLookOffset = this.lookOffset;
			if (viewHeight <= MinViewHeight)
			{
				base.SetProjection(Matrix.CreateOrthographic(scale * MinViewHeight * aspectRatio, scale * MinViewHeight, 0.1f, 100f));
				return;
			}
			base.SetProjection(Matrix.CreateOrthographic(scale * ViewWidth, scale * viewHeight, 0.1f, 100f));
		}

		private AreaQuery ProjectBounds(BoundingBox bounds)
		{
			Vector3 size = bounds.Max - bounds.Min;
			// The two corners are (max X, min Y, min Z) and (min X, max Y, max Z) of the box, each
			// taken into look space.
			Vector3 corner = Vector3.Transform(bounds.Min + new Vector3(size.X, 0f, 0f), this.GetLookMatrix());
			Vector3 oppositeCorner = Vector3.Transform(bounds.Max - new Vector3(size.X, 0f, 0f), this.GetLookMatrix());
			return new AreaQuery(new Vector2(oppositeCorner.X, corner.Y), new Vector2(corner.X, oppositeCorner.Y));
		}

		/// <summary>
		/// Returns a fixed default area when there is no map, no track or no unit. Otherwise it
		/// starts from the first track's first and last wagons, adds every unit, and expands by 10
		/// and 4. It then subtracts the camera position in look space. The first track needs at
		/// least one wagon.
		/// </summary>
		private AreaQuery ComputeMapArea(TrackMap map)
		{
			if (map == null || map.Tracks.Count == 0 || map.GetUnits().Count == 0)
			{
				return new AreaQuery(new Vector2(-17.777775f, -10f), 17.777775f, 10f);
			}
			AreaQuery area = this.ProjectBounds(map.GetUnits()[0].GetBounds());
			if (map.Tracks.Count > 0)
			{
				area = this.ProjectBounds(map.Tracks[0].GetWagons()[0].GetBounds());
				AreaQuery lastSegment = this.ProjectBounds(map.Tracks[0].GetWagons()[map.Tracks[0].GetWagons().Count - 1].GetBounds());
				area.Include(ref lastSegment);
			}
			foreach (Worker current in map.GetUnits())
			{
				AreaQuery unitArea = this.ProjectBounds(current.GetBounds());
				area.Include(ref unitArea);
			}
			area.Expand(10f, 4f);
			Vector3 offset = Vector3.Transform(this.GetPosition(), this.GetLookMatrix());
			area.Min.X -= offset.X;
			area.Min.Y -= offset.Y;
			area.Max.X -= offset.X;
			area.Max.Y -= offset.Y;
			return area;
		}
	}
}
