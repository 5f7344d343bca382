/*
 * Base for cameras that keeps a position, look direction, horizontal axis and roll angle. It
 * rebuilds the view, view-projection and inverse matrices only when the dirty flag is set.
 * Subclasses supply the projection through SetProjection, usually from OnViewChanged, and call
 * base Update so the shake offset advances. A Sender created in Initialize syncs the X offset from
 * baseOffset, so Initialize must run before Serialize, MoveX or Refresh use it. Unproject,
 * ScreenToWorld and the bounds methods turn screen corners into world or view-space areas.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scripting;
using Entities;
using Protocols;
using Callbacks;
using App.Contracts;
using Statistics;
using Support;

namespace Profiles
{
	public abstract class CameraBase : Context
	{
		private float zoom = 1f;

		/// <summary>
		/// Created in Initialize; it reads GetOffsetX, applies received values through MoveX, and
		/// is given ShouldSync, which reports the enabled flag.
		/// </summary>
		protected Sender Updater;

		private bool enabled;

		/// <summary>
		/// Set by SetPosition and by subclass code such as OrthographicCamera.SetZoom;
		/// UpdateMatrices clears it after rebuilding.
		/// </summary>
		protected bool dirty = true;

		private Vector3 position;

		/// <summary>
		/// MoveX keeps Y and Z from this vector and offsets only X.
		/// </summary>
		protected Vector3 baseOffset = new Vector3(0f, -11f, 20f);

		protected Vector3 lookOffset = Vector3.Zero;

		private Vector3 lookDirection;

		private Matrix view;

		private Matrix inverseViewProjection;

		private Matrix viewProjection;

		private Matrix projection;

		private Vector3 horizontalAxis;

		private Vector3 shakeOffset;

		/// <summary>
		/// Used as a sine argument in radians across progress 0 to 1, so one shake makes about 8
		/// full swings.
		/// </summary>
		private float shakeFrequency = 50f;

		private Countdown shakeTimer;

		private float shakeStrength = 0.3f;

		protected GraphicsDevice graphicsDevice;

		private bool lookMatrixDirty = true;

		private float angle;

		private Matrix lookMatrix;

		/// <summary>
		/// Built at the origin from the look direction, unlike view, which sits at the target;
		/// GetViewBounds uses it.
		/// </summary>
		public Matrix ViewMatrix;

		public CameraBase(GraphicsDevice graphicsDevice) : base(Switch.On)
		{
			this.graphicsDevice = graphicsDevice;
			this.SetLookDirection(new Vector3(0f, 0.5f, -1f));
			this.SetHorizontalAxis(new Vector3(0f, 1f, -0.5f));
			this.shakeTimer = new Countdown(1f, Priority.Low);
			this.ViewMatrix = Matrix.CreateLookAt(Vector3.Zero, this.GetLookDirection(), this.ComputeUpVector());
		}

		public override void Initialize()
		{
			base.Initialize();
			this.Updater = NetSerializers.CreateSender(Priority.High, new ValueFactory<float>(context => (context as CameraBase).GetOffsetX()), new ItemHandler<float>((context, value) => (context as CameraBase).MoveX(value)), new Func<bool>(this.ShouldSync));
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.Updater, Slot);
		}

		public override bool IsRemote()
		{
			return true;
		}

		public bool GetEnabled()
		{
			return this.enabled;
		}

		public void SetEnabled(bool value)
		{
			this.enabled = value;
		}

		public virtual float GetZoom()
		{
			return this.zoom;
		}

		public virtual void SetZoom(float value)
		{
			this.zoom = value;
		}

		public Vector3 GetPosition()
		{
			return this.position;
		}

		public void SetPosition(Vector3 value)
		{
			this.dirty = true;
			this.position = value;
		}

		public Vector3 GetHorizontalAxis()
		{
			return this.horizontalAxis;
		}

		protected void SetHorizontalAxis(Vector3 value)
		{
			this.horizontalAxis = value;
		}

		public Vector3 GetLookDirection()
		{
			return this.lookDirection;
		}

		protected void SetLookDirection(Vector3 value)
		{
			this.lookDirection = value;
		}

		public Matrix GetProjection()
		{
			return this.projection;
		}

		protected void SetProjection(Matrix value)
		{
			this.projection = value;
		}

		public Vector3 ComputeUpVector()
		{
			// Angle 0 gives the horizontal axis itself; angle π/2 gives (1, 0, 0).
			return this.GetHorizontalAxis() * (float)Math.Cos((double)this.GetAngle()) + new Vector3(1f, 0f, 0f) * (float)Math.Sin((double)this.GetAngle());
		}

		public void Refresh()
		{
			this.Updater.Remove(this);
		}

		public float GetOffsetX()
		{
			return this.GetPosition().X - this.baseOffset.X;
		}

		/// <summary>
		/// With baseOffset (0,-11,20) and offsetX 3 the position becomes (3,-11,20), and GetOffsetX
		/// then returns 3.
		/// </summary>
		public void MoveX(float offsetX)
		{
			this.SetPosition(this.baseOffset + new Vector3(offsetX, 0f, 0f));
			this.Updater.Remove(this);
		}

		public float GetAngle()
		{
			return this.angle;
		}

		public void SetAngle(float value)
		{
			this.angle = value;
			this.lookMatrixDirty = true;
		}

		public void Shake(float duration = 0.7f)
		{
			// Calling again during a shake restarts it with the new duration.
			this.shakeTimer.Duration = duration;
			this.shakeTimer.Start();
		}

		public Matrix GetViewMatrix()
		{
			this.UpdateMatrices();
			return this.view;
		}

		protected virtual Vector3 ComputeTarget()
		{
			return this.GetPosition() + this.shakeOffset + this.lookOffset;
		}

		private void UpdateMatrices()
		{
			if (this.dirty)
			{
				Vector3 target = this.ComputeTarget();
				// The eye sits at the target point and looks one look-direction step ahead of it.
				this.view = Matrix.CreateLookAt(target, this.GetLookDirection() + target, this.ComputeUpVector());
				// The inverse feeds Unproject; the plain product feeds ToViewProjection.
				this.inverseViewProjection = Matrix.Invert(this.view * this.GetProjection());
				this.viewProjection = this.view * this.GetProjection();
				this.dirty = false;
			}
		}

		public Matrix GetLookMatrix()
		{
			if (this.lookMatrixDirty)
			{
				this.lookMatrix = Matrix.CreateLookAt(Vector3.Zero, this.GetLookDirection(), this.ComputeUpVector());
			}
			return this.lookMatrix;
		}

		public virtual void Update(BlueprintRenderer renderer, TrackMap map, GameTime gameTime)
		{
			this.shakeTimer.Update(gameTime);
			if (this.shakeTimer.IsRunning)
			{
				float progress = this.shakeTimer.GetElapsedFraction();
				// Quadratic falloff: at progress 0.5 the amplitude is 0.25 before the
				// shakeStrength scaling. X and Y get the same value, so the shake runs diagonally.
				float falloff = (1f - progress) * (1f - progress);
				this.shakeOffset.X = (float)Math.Sin((double)(this.shakeFrequency * progress)) * falloff;
				this.shakeOffset.Y = (float)Math.Sin((double)(this.shakeFrequency * progress)) * falloff;
				this.shakeOffset *= this.shakeStrength;
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			this.Refresh();
		}

		public virtual void OnViewChanged()
		{
		}

		public AreaQuery GetWorldBounds()
		{
			// The four NDC corners are intersected with the ground plane and combined into an
			// axis-aligned box. An extra X margin is added when the zoom area is open: a zoom level below
			// 12 widens the left side, and one above 12 widens the right side, each by half
			// the difference.
			Vector3 topLeft = this.ScreenToWorld(new Vector2(-1f, 1f));
			Vector3 topRight = this.ScreenToWorld(new Vector2(1f, 1f));
			Vector3 bottomLeft = this.ScreenToWorld(new Vector2(-1f, -1f));
			Vector3 bottomRight = this.ScreenToWorld(new Vector2(1f, -1f));
			Vector3 min = Vector3.Min(topLeft, Vector3.Min(bottomLeft, Vector3.Min(topRight, bottomRight)));
			Vector3 max = Vector3.Max(topLeft, Vector3.Max(bottomLeft, Vector3.Max(topRight, bottomRight)));
			float leftMargin = 0.5f;
			float rightMargin = 0.5f;
			if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
			{
				// Zoom level 8 gives overflow -4 and a left margin of 2.5; level 16 gives a right
				// margin of 2.5.
				float overflow = GameContext.GetCurrent().GetViewManager().ZoomLevel - 12f;
				if (overflow < 0f)
				{
					leftMargin -= overflow / 2f;
				}
				if (overflow > 0f)
				{
					rightMargin += overflow / 2f;
				}
			}
			min.X -= leftMargin;
			max.X += rightMargin;
			return new AreaQuery(new Vector2(min.X, min.Y), new Vector2(max.X, max.Y));
		}

		/// <summary>
		/// Uses the same corner and margin steps as GetWorldBounds, but the corners stay at their
		/// unprojected depth and are taken through ViewMatrix instead of onto the ground.
		/// </summary>
		public AreaQuery GetViewBounds()
		{
			Vector3 topLeft = this.Unproject(new Vector2(-1f, 1f));
			Vector3 topRight = this.Unproject(new Vector2(1f, 1f));
			Vector3 bottomLeft = this.Unproject(new Vector2(-1f, -1f));
			Vector3 bottomRight = this.Unproject(new Vector2(1f, -1f));
			Vector3 transformedTopLeft = Vector3.Transform(topLeft, this.ViewMatrix);
			topRight = Vector3.Transform(topRight, this.ViewMatrix);
			bottomLeft = Vector3.Transform(bottomLeft, this.ViewMatrix);
			bottomRight = Vector3.Transform(bottomRight, this.ViewMatrix);
			Vector3 min = Vector3.Min(transformedTopLeft, Vector3.Min(bottomLeft, Vector3.Min(topRight, bottomRight)));
			Vector3 max = Vector3.Max(transformedTopLeft, Vector3.Max(bottomLeft, Vector3.Max(topRight, bottomRight)));
			float leftMargin = 0.5f;
			float rightMargin = 0.5f;
			if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
			{
				float overflow = GameContext.GetCurrent().GetViewManager().ZoomLevel - 12f;
				if (overflow < 0f)
				{
					leftMargin -= overflow / 2f;
				}
				if (overflow > 0f)
				{
					rightMargin += overflow / 2f;
				}
			}
			min.X -= leftMargin;
			max.X += rightMargin;
			return new AreaQuery(new Vector2(min.X, min.Y), new Vector2(max.X, max.Y));
		}

		public Vector3 Unproject(Vector2 screenPoint)
		{
			this.UpdateMatrices();
			// The NDC point at depth 0.5 is taken through the inverse view-projection.
			return Vector3.Transform(new Vector3(screenPoint.X, screenPoint.Y, 0.5f), this.inverseViewProjection);
		}

		public Vector3 ScreenToWorld(Vector2 screenPoint)
		{
			Vector3 worldPoint = this.Unproject(screenPoint);
			return this.ProjectToGround(worldPoint);
		}

		public Vector3 ProjectToGround(Vector3 point)
		{
			// Slides the point along the look direction until Z is 0: point (0,0,5) with direction
			// (0,0.5,-1) moves 5 steps to (0,2.5,0). The look direction needs a nonzero Z.
			return point + -point.Z / this.GetLookDirection().Z * this.GetLookDirection();
		}

		public Vector3 ToViewProjection(Vector3 point)
		{
			this.UpdateMatrices();
			return Vector3.Transform(point, this.viewProjection);
		}

		private bool ShouldSync()
		{
			return this.GetEnabled();
		}
	}
}
