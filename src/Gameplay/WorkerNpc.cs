/*
 * A non-player worker that walks to goalPosition, turning toward each new heading a little at a
 * time, and shows a pill banner above itself. Apply steers it each update through FindNearby, Add
 * picks the banner and the animation every frame, Remove draws it, and Prepare sets visibility and
 * interactability from the current map. Apply and Remove both destroy the worker once its owner
 * button is Removed. The static turnStep, restDirection and pillFrames are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Screens;
using Statistics;
using Support;

namespace Gameplay
{
	public class WorkerNpc : PhysicsBody, IRenderContext, IMovement, Scripting.IUpdatable
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override bool IsVisibleToPlayer
		{
			get
			{
				return visible;
			}
		}

		public override bool IsInteractable
		{
			get
			{
				return interactable;
			}
		}

		/// <summary>
		/// Looked up through FindChild on each access, so it reflects whatever child the worker
		/// holds now and is null when it holds none.
		/// </summary>
		private SceneObject HeldPiece
		{
			get
			{
				return FindChild<SceneObject>();
			}
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public WorkerNpc(BackActionButton owner) : base(true, 2.2f, 1f, 0.9f, new Shape(0.4f), Priority.Medium, Switch.Off)
		{
			// Starting on restDirection matches the heading Apply turns back to once the worker
			// reaches goalPosition.
			this.DriftVector = restDirection;
			this.renderState = ((SceneObject) this).GetPrimaryService().LoadModel("Worker_44");
			this.owner = owner;
			// Newlines are stripped from the header so the banner reads as the header on one line,
			// then the watch-trailer message.
			this.message = Strings.GetText(Strings.Instance.TrailerMenuHeader).Replace("\n", "") + "\n" + Strings.GetText(Strings.Instance.WatchTrailerMessage);
		}

		protected override void OnActiveChanged(bool value)
		{
			base.OnActiveChanged(value);
		}

		public void Prepare(UpdateContext context)
		{
			if (!GameContext.GetCurrent().GetRenderer().IsEnabled())
			{
				return;
			}
			TrackMap map = context.Input;
			// A null map, a map with no parts or one whose cell (0, 0) is an EmptyTile counts as
			// empty: the worker shows but cannot be used. Any other map hides it and makes it
			// interactable.
			if (map == null || map.GetMapParts().GetCount() == 0 || map.GetTileAtCell(0, 0) is EmptyTile)
			{
				this.visible = true;
				this.interactable = false;
				return;
			}
			this.visible = false;
			this.interactable = true;
		}

		/// <summary>
		/// One correction either way maps the angle into [-pi, pi], which suffices for the
		/// difference of two Atan2 results; for example 4.0 becomes 4.0 - 6.283 = -2.283.
		/// </summary>
		protected static float WrapAngle(float angle)
		{
			float num = 3.1415927f;
			if (angle < -num)
			{
				angle += 2f * num;
			}
			if (angle > num)
			{
				angle -= 2f * num;
			}
			return angle;
		}

		protected void FindNearby(Vector3 direction, float speed)
		{
			direction.Z = 0f;
			if (direction.X == 0f && direction.Y == 0f)
			{
				return;
			}
			if (WorkerNpc.turnStep > 0f)
			{
				float val = (float) Math.Atan2((double) direction.Y, (double) direction.X);
				float val2 = (float) Math.Atan2((double) this.DriftVector.Y, (double) this.DriftVector.X);
				float num = WorkerNpc.WrapAngle(val2 - val);
				float num2 = WorkerNpc.WrapAngle(val - val2);
				// Within 0.1 rad the heading snaps to the target. Otherwise it rotates by turnStep
				// toward it and speed drops to 0, so the worker turns on the spot. Example:
				// heading 0, target pi/2 gives num -1.571 and num2 1.571, so the sign is +1 and
				// the turn is counterclockwise.
				if (Math.Abs(Math.Min(num, num2)) < 0.1f)
				{
					this.DriftVector = direction;
					this.DriftVector.Normalize();
				}
				else
				{
					float num3 = (float)((num < num2) ? 1 : -1);
					speed = 0f;
					this.DriftVector = Vector3.Transform(this.DriftVector, Matrix.CreateRotationZ(WorkerNpc.turnStep * num3));
					this.DriftVector.Normalize();
				}
			}
			else
			{
				this.DriftVector = direction;
				this.DriftVector.Normalize();
			}
			this.Thrust(this.DriftVector);
			this.Thrust(Thrust() * speed);
			rotation.Z = (float)Math.Atan2((double) this.DriftVector.Y, (double) this.DriftVector.X);
			this.zNotifier.Remove(this);
			InvalidateMatrix();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		private static FadeTransition CreateBanner(string text, bool centered)
		{
			if (WorkerNpc.pillFrames.Count == 0)
			{
				WorkerNpc.pillFrames.Add(GameContext.GetCurrent().GetScreenManager().FindNode("New_Pill"));
			}
			RichText label = new RichText(new ShapeTimeline(text, WorkerNpc.pillFrames), false);
			label.FontScale = 3f;
			label.Padding = new Vector4(0.025f, 0.035f, 0.025f, 0.025f);
			if (centered)
			{
				return LabelFactory.Wrap(label, true, global::GameEngine.Align.CenterH | global::GameEngine.Align.Down);
			}
			return LabelFactory.Wrap(label, true, global::GameEngine.Align.Left | global::GameEngine.Align.Down);
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			this.renderState.SetSpeed(0.06f);
			// The block runs only when !IsUnselected for the current units differs from
			// showingTrailer, so banners are swapped once per change, not every frame.
			if (!this.owner.GetTextBox().IsUnselected(frame.Input.GetUnits()) != this.showingTrailer)
			{
				this.showingTrailer = !this.showingTrailer;
				if (this.banner != null)
				{
					this.banner.BeginFadeOut();
				}
				if (this.showingTrailer)
				{
					this.banner = WorkerNpc.CreateBanner(this.message, false);
					foreach (Worker worker in this.owner.GetTextBox().GetWorkersInside(frame.Input.GetUnits(), null))
					{
						worker.SetJoinPromptVisible(false);
					}
				}
				else if (!GameContext.GetCurrent().GetSettings().GetBool("DisableAnnouncement", false) || GameContext.GetCurrent().GetShowCursor())
				{
					// The announcement needs the DisableAnnouncement setting off or the cursor
					// visible, and it turns join prompts back on for every unit.
					this.banner = WorkerNpc.CreateBanner("\uE000 " + Strings.GetText(Strings.Instance.Unrailed2), true);
					foreach (Worker worker in frame.Input.GetUnits())
					{
						worker.SetJoinPromptVisible(true);
					}
				}
				if (this.banner != null)
				{
					((SceneNode) this).Attach(this.banner);
				}
			}
			position.Z = 0f;
			// Rocks and barrels do not switch to the carry animations.
			if (HeldPiece != null && !(HeldPiece is Rock) && !(HeldPiece is Barrel))
			{
				this.carrying = true;
			}
			if (Velocity2().LengthSquared() > 0.1f)
			{
				if (this.carrying)
				{
					this.renderState.Play(AnimationData.Type.Carry);
				}
				else
				{
					this.renderState.Play(AnimationData.Type.Walk);
				}
				// The animation speed value is 0.15 divided by the horizontal speed, e.g. 0.1 at
				// speed 1.5, so it shrinks as the worker moves faster.
				this.renderState.SetSpeed(0.15f / Velocity2().Length());
			}
			else if (this.carrying)
			{
				this.renderState.Play(AnimationData.Type.IdleCarry);
			}
			else if (Vector3.Distance(this.WorldPosition, this.goalPosition) <= 0.1f)
			{
				// Waving needs the worker standing still, empty-handed and within 0.1 of
				// goalPosition.
				this.renderState.Play(AnimationData.Type.Wave);
			}
			else
			{
				this.renderState.Play(AnimationData.Type.Idle);
			}
			if (HeldPiece != null)
			{
				// Each child that IsSynced reports out of step is matched to the worker's current
				// animation.
				foreach (SceneObject child in GetChildren<SceneObject>())
				{
					if (!child.RenderState.IsSynced(29, RenderState.GetAnimationType(), RenderState))
					{
						child.RenderState.Match(this.renderState);
					}
				}
			}
		}

		public override void Remove(FrameContext frame)
		{
			// Once the owner is Removed, the worker removes itself instead of drawing.
			if (this.owner.Removed)
			{
				this.Destroy(true);
				return;
			}
			if (!this.IsSolid && !((SceneObject) this).IsInZoomArea)
			{
				return;
			}
			base.Remove(frame);
			if (this.emitter != null)
			{
				this.emitter.Draw(frame.Input2);
			}
		}

		public void Apply(UpdateContext context)
		{
			if (this.owner.Removed)
			{
				this.Destroy(true);
				return;
			}
			float num = Vector3.Distance(this.WorldPosition, this.goalPosition);
			if (num < 0.1f)
			{
				this.FindNearby(WorkerNpc.restDirection, 0f);
				return;
			}
			// Speed is ten times the remaining distance, capped at 10: 0.5 away gives 5 and 2 away
			// gives 10, so the worker slows on the final stretch.
			this.FindNearby(Vector3.Normalize(this.goalPosition - this.WorldPosition), Math.Min(10f, num * 10f));
		}

		/// <summary>
		/// Radians turned per FindNearby call; a value of 0 or less makes FindNearby snap straight
		/// to the new direction.
		/// </summary>
		private static float turnStep = 0.04f;

		private static Vector3 restDirection = new Vector3(0.2f, -0.7f, 0f);

		private static List<SpriteAnimation> pillFrames = new List<SpriteAnimation>();

		private static Loader random = new Loader();

		private bool visible = true;

		private bool carrying;

		private const int MaxCountdown = 30;

		private Contracts.ParticleEmitter emitter;

		private string message = "";

		private List<string> lines = new List<string>();

		public Vector3 goalPosition;

		private int countdown = 30;

		private FadeTransition banner;

		private bool showingTrailer = true;

		private BackActionButton owner;

		private bool interactable;
	}
}
