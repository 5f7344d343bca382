/*
 * Drives a camel through a state machine run from Attach. It wanders on a random timer, looks for
 * a filled Breakable and drinks from it, and approaches a worker that comes within one unit. When
 * the active building is too far from home, or stands on a tile of another kind, it heads back to
 * where it was last enabled; in Return it flocks its followers. ChangeState remaps the drinking
 * and homeward states to Return whenever the camel has a leader, then starts the timer or path the
 * new state needs. The state, the state timer's sampler and the followers list are synchronised
 * through senders built in Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Callbacks;
using Layout;
using Effects;
using Scripting;
using Components;
using Game.Terrain;
using Wagons2;
using Gameplay;
using Statistics;
using Profiles;
using Discord;
using Entities;
using Support;
using Contracts;
using Protocols;

namespace Wagons2
{
	public class CamelCreature : Gameplay.Creature, Game.Terrain.IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor, Protocols.IInteractive, Statistics.IDrawable
	{
		protected Profiles.Sender bodyAnimation;
		protected Profiles.Sender animationSet;
		protected Profiles.Sender pathSearch;
		private System.Collections.Generic.LinkedList<Microsoft.Xna.Framework.Vector3> path;
		private Microsoft.Xna.Framework.Vector3 destination;
		private System.Collections.Generic.LinkedListNode<Microsoft.Xna.Framework.Vector3> pathNode;
		/// <summary>
		/// Distance along DriftVector to the look-ahead point, which decides arrival and which node
		/// counts as the drinking spot ahead.
		/// </summary>
		private const float LookAheadDistance = 0.8f;
		private Protocols.TimeTracker lifeTimer;
		/// <summary>
		/// Radius around homePosition that the active building must stay within; UpdateBehaviour
		/// and SeekWater check the same 18 units.
		/// </summary>
		protected const float HomeRadius = 18f;
		/// <summary>
		/// Set to Position2 whenever the camel is enabled.
		/// </summary>
		protected Microsoft.Xna.Framework.Vector3 homePosition;
		/// <summary>
		/// Tile kind given to the constructor; an active building on a tile of another kind sends
		/// the camel to Seek.
		/// </summary>
		private Contracts.Kind homeKind;
		private Gameplay.Worker nearbyWorker;
		private Gameplay.Breakable drinkSource;
		/// <summary>
		/// Set by SetFollowers; while true, ChangeState turns Grab, Seek and Rest into Return, and
		/// no worker can start Lead.
		/// </summary>
		private bool hasLeader;
		private System.Nullable<CamelCreature.CamelState> pendingState;
		private CamelCreature.CamelState previousState;
		private Protocols.Countdown stateTimer;
		private CamelCreature.CamelState currentState;
		private System.Collections.Generic.List<Game.Terrain.PhysicsBody> followers = new System.Collections.Generic.List<Game.Terrain.PhysicsBody>();
		public override void Serialize ( ref Callbacks.LqBuffer buffer ) {
			buffer.PushAll(bodyAnimation, animationSet, pathSearch, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public override Microsoft.Xna.Framework.Vector3 GetLookOffset () {
			return new Microsoft.Xna.Framework.Vector3(0f, 0f, 1.375f);
		}
		/// <summary>
		/// Copies the bodies into the existing list rather than keeping the caller's list, and
		/// records whether a leader was given.
		/// </summary>
		public void SetFollowers ( System.Collections.Generic.List<Game.Terrain.PhysicsBody> bodies, Game.Terrain.PhysicsBody leader ) {
			followers.Clear();
			followers.AddRange(bodies);
			hasLeader = ((Scripting.Context)leader != (Scripting.Context)null);
			pathSearch.Remove((Scripting.Context)this);
		}
		protected override void OnParentChanged ( Scripting.IMovable parent ) {
			base.OnParentChanged(parent);
		}
		protected override void OnActiveChanged ( bool enabled ) {
			base.OnActiveChanged(enabled);
			if (enabled) {
				// Home is taken where the camel stands when enabled, so it moves each time the
				// camel is re-enabled.
				homePosition = Position2;
			}
		}
		public CamelCreature ( Contracts.Kind kind ) : base(1.5f, 1f, 0.9f, new Profiles.Shape(0.5f)) {
			homeKind = kind;
			pendingState = new System.Nullable<CamelCreature.CamelState>(CamelCreature.CamelState.Wander);
			rotation.Z = ((Components.SceneObject)this).GetPrimaryService().NextAngle();
			renderState = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Camel_1");
			turnRate = 0.017f;
			speed = 0.35f;
			lifeTimer = new Protocols.TimeTracker(global::Callbacks.Priority.High);
			lifeTimer.Begin();
			soundName = "sfx_camel";
			// Three seconds is only the starting duration; each state restarts the timer with its
			// own length.
			stateTimer = new Protocols.Countdown(3f, global::Callbacks.Priority.High, (System.Action)null, false);
			((Components.SceneObject)this).Selectable = true;
		}
		public override void Initialize () {
			base.Initialize();
			// Sends the state as one byte; the receiving setter writes currentState directly,
			// without running ChangeState.
			animationSet = global::Callbacks.LqFactory.Create<byte>(global::Callbacks.Priority.High, delegate(Scripting.Context entity) {
				return (byte)(int)((object)entity as CamelCreature).currentState;
			}, delegate(Scripting.Context entity, byte value) {
				((object)entity as CamelCreature).currentState = (CamelCreature.CamelState)value;
			});
			// The state timer's own sampler serves as a sender, so the timer's progress is
			// synchronised as well.
			bodyAnimation = stateTimer.Sampler;
			pathSearch = global::Statistics.NetSerializers.CreateSender<Game.Terrain.PhysicsBody>(global::Callbacks.Priority.High, delegate(Scripting.Context entity) {
				return ((object)entity as CamelCreature).followers;
			}, delegate(Scripting.Context entity, System.Collections.Generic.List<Game.Terrain.PhysicsBody> value) {
				((object)entity as CamelCreature).followers = value;
			}, new System.Func<int, Scripting.Context>(((Scripting.Context)this).FindById));
		}
		private Microsoft.Xna.Framework.Vector3 GetLookAheadPoint () {
			return Position2 + DriftVector * LookAheadDistance;
		}
		public override void Attach ( Statistics.UpdateContext context ) {
			if (global::Protocols.GameContext.EnableReplays) {
				return;
			}
			if (((Components.SceneObject)this).IsInZoomArea) {
				return;
			}
			this.UpdateBehaviour(context);
			base.Attach(context);
		}
		private void UpdateBehaviour ( Statistics.UpdateContext context ) {
			if (pendingState.HasValue) {
				this.ChangeState(context, pendingState.Value);
			}
			Entities.TrackMap map = context.Input;
			((Game.Terrain.PhysicsBody)this).Thrust(Microsoft.Xna.Framework.Vector3.Zero);
			// A worker within 1 unit starts Lead. Because this runs every update, Lead's
			// one-second timer keeps restarting while the worker stays close, and it only runs out
			// a second after the worker leaves.
			Gameplay.Worker worker = map.FindNearestUnit(Position2, 1f, (System.Func<Gameplay.Worker, bool>)null);
			if (!hasLeader && (Scripting.Context)worker != (Scripting.Context)null) {
				if ((Position2 - ((Presentation.SceneNode)worker).Position2).LengthSquared() < 1f) {
					nearbyWorker = worker;
					this.ChangeState(context, CamelCreature.CamelState.Lead);
				}
			}
			// A carried camel is put back into Wander every update, which restarts its random
			// timer.
			if (Parent != null) {
				this.ChangeState(context, CamelCreature.CamelState.Wander);
			}
			switch (currentState) {
				case CamelCreature.CamelState.Lead: {
					this.UpdateLead(context);
					break;
				}
				case CamelCreature.CamelState.Grab: {
					this.UpdateDrinking(context);
					break;
				}
				case CamelCreature.CamelState.Rest: {
					this.SeekWater(context);
					break;
				}
				case CamelCreature.CamelState.Wander: {
					this.UpdateWander(context);
					break;
				}
				case CamelCreature.CamelState.Return: {
					stateTimer.ApplyState(context);
					if (followers.Count > 0) {
						// Followers are pulled together with flock weights 0.5, 0.125 and 2 while
						// the timer runs. On expiry the camel asks for Rest, which a camel with a
						// leader turns back into Return.
						Microsoft.Xna.Framework.Vector3 force = this.ComputeFlockForce(followers, 0.5f, 0.125f, 2f);
						this.Thrust(force);
					}
					if (stateTimer.IsExpired) {
						this.ChangeState(context, CamelCreature.CamelState.Rest);
					}
					break;
				}
				case CamelCreature.CamelState.Seek: {
					// If the active building is back within 18 units of home, the trip home is
					// dropped and the camel goes to Rest.
					if ((Scripting.Context)map.GetActiveBuilding() != (Scripting.Context)null) {
						if ((map.GetActiveBuilding().WorldPosition - homePosition).Length() <= 18f) {
							this.ChangeState(context, CamelCreature.CamelState.Rest);
							break;
						}
					}
					// With threshold 2, the look-ahead point must be within about 1.41 units of
					// home and the camel must roughly face it.
					if (this.MoveAlongPath(2f)) {
						this.ChangeState(context, CamelCreature.CamelState.Wander);
					}
					break;
				}
				// Reached only when currentState holds a value outside the six named states.
				default: {
					this.SeekWater(context);
					break;
				}
			}
			this.ClampVelocity(speed);
		}
		private void ChangeState ( Statistics.UpdateContext context, CamelCreature.CamelState newState ) {
			pendingState = default(System.Nullable<CamelCreature.CamelState>);
			Entities.TrackMap map = context.Input;
			// A led camel never drinks, rests or heads home. Because Rest becomes Return, an
			// expiring Return simply starts another Return with a new timer.
			if (hasLeader) {
				switch (newState) {
					case CamelCreature.CamelState.Grab:
					case CamelCreature.CamelState.Seek:
					case CamelCreature.CamelState.Rest: {
						newState = CamelCreature.CamelState.Return;
						break;
					}
				}
			}
			currentState = newState;
			// Runs after every state change, just as SetFollowers does for pathSearch.
			animationSet.Remove((Scripting.Context)this);
			switch (newState) {
				case CamelCreature.CamelState.Grab: {
					// Drinking starts only from a filled source that has no parent link; otherwise
					// the camel wanders.
					if (((Scripting.Context)drinkSource != (Scripting.Context)null) && drinkSource.IsFilled() && (!drinkSource.HasParentLink)) {
						drinkSource.PlayUseSound();
						stateTimer.Restart(2f);
					}
					else {
						this.ChangeState(context, CamelCreature.CamelState.Wander);
					}
					break;
				}
				case CamelCreature.CamelState.Rest: {
					// Clearing the path makes the next SeekWater call search for water again.
					path = null;
					pathNode = null;
					break;
				}
				case CamelCreature.CamelState.Lead: {
					stateTimer.Restart(1f);
					break;
				}
				case CamelCreature.CamelState.Wander: {
					// Wander lasts 2 to 10 seconds, since NextDouble is below 1; for example, a
					// draw of 0.5 gives 2 + 8 × 0.5 = 6.
					stateTimer.Restart(2f + 8f * (float)(seededRandom.NextDouble()));
					break;
				}
				case CamelCreature.CamelState.Return: {
					if (hasLeader) {
						// A led camel stays in Return twice as long, 4 to 20 seconds.
						stateTimer.Restart(2f * (2f + 8f * (float)(seededRandom.NextDouble())));
					}
					else {
						stateTimer.Restart(2f + 8f * (float)(seededRandom.NextDouble()));
					}
					break;
				}
				case CamelCreature.CamelState.Seek: {
					// Paths to homePosition at unit step cost; on success the waypoints are walked
					// and home itself is the final target.
					path = map.Pathfinder.FindPathWithinLimit((Components.SceneObject)this, Position2, homePosition, (System.Func<Discord.GridPoint2, Discord.GridPoint2, float>)delegate(Discord.GridPoint2 from, Discord.GridPoint2 to) {
						return 1f;
					}, 1, -1, true);
					if (path == null) {
						this.ChangeState(context, CamelCreature.CamelState.Wander);
					}
					else {
						pathNode = path.First;
						destination = homePosition;
					}
					break;
				}
			}
		}
		private void UpdateDrinking ( Statistics.UpdateContext context ) {
			stateTimer.Update(context.Time);
			// With the 2-second drink, ApplyState(false) is called on the source once one second
			// or less remains, and again on every later update while the source is unparented.
			if ((stateTimer.GetRemainingFraction() <= 0.5f) && ((Scripting.Context)drinkSource != (Scripting.Context)null) && (!drinkSource.HasParentLink)) {
				drinkSource.ApplyState(false);
			}
			// When the drink ends, the camel wanders, and ShouldUseAltStatus is called on a source
			// that is still unparented.
			if (stateTimer.IsExpired) {
				this.ChangeState(context, CamelCreature.CamelState.Wander);
				if (((Scripting.Context)drinkSource != (Scripting.Context)null) && (!drinkSource.HasParentLink)) {
					drinkSource.ShouldUseAltStatus();
				}
			}
		}
		private void UpdateWander ( Statistics.UpdateContext context ) {
			stateTimer.Update(context.Time);
			if (stateTimer.IsExpired) {
				this.ChangeState(context, CamelCreature.CamelState.Return);
			}
		}
		private void UpdateLead ( Statistics.UpdateContext context ) {
			stateTimer.Update(context.Time);
			if (stateTimer.IsExpired) {
				nearbyWorker = null;
				this.ChangeState(context, CamelCreature.CamelState.Rest);
			}
			else {
				// Steers towards the remembered worker with no distance limit.
				this.TryApproach((nearbyWorker.Position2), float.MaxValue);
			}
		}
		private void SeekWater ( Statistics.UpdateContext context ) {
			Entities.TrackMap map = context.Input;
			if ((Scripting.Context)map.GetActiveBuilding() != (Scripting.Context)null) {
				Contracts.Kind kind = map.GetTileAt(Entities.TrackMap.ToTile(map.GetActiveBuilding().WorldPosition)).GetKind();
				// For example, an active building 20 units from home, or one on a tile whose kind
				// differs from homeKind, sends the camel to Seek instead of to water.
				if (((map.GetActiveBuilding().WorldPosition - homePosition).Length() > 18f) || (kind != homeKind)) {
					this.ChangeState(context, CamelCreature.CamelState.Seek);
					return;
				}
			}
			if ((null == path) || ((Scripting.Context)drinkSource == (Scripting.Context)null)) {
				// A new search runs only when there is no path or no source. Goal tiles hold a
				// filled Breakable; stepping into a tile with a worker within 1 unit of its centre
				// costs 20 instead of 1, and 19 is passed as the limit.
				path = map.Pathfinder.FindPathToPredicate((Components.SceneObject)this, Position2, (System.Func<Discord.GridPoint2, bool>)delegate(Discord.GridPoint2 tile) {
					Components.SceneObject node = map.GetNodeOnTile(tile);
					return ((Scripting.Context)node != (Scripting.Context)null) && ((object)node is Gameplay.Breakable) && ((object)node as Gameplay.Breakable).IsFilled();
				}, (System.Func<Discord.GridPoint2, Discord.GridPoint2, float>)delegate(Discord.GridPoint2 from, Discord.GridPoint2 to) {
					if ((Scripting.Context)map.FindNearestUnit(map.GetTileCenter(to), 1f, (System.Func<Gameplay.Worker, bool>)null) != (Scripting.Context)null) {
						return 20f;
					}
					return 1f;
				}, 19, -1, true);
				if (path == null) {
					this.ChangeState(context, CamelCreature.CamelState.Wander);
					return;
				}
				// The path ends on the source's own tile. That last waypoint is dropped so the
				// camel stops short of it, and the source's world position becomes the final
				// target.
				Components.SceneObject target = map.GetNodeOnTile(Entities.TrackMap.ToTile(path.Last.Value));
				if (((object)target is Gameplay.Breakable) && ((object)target as Gameplay.Breakable).IsFilled()) {
					path.RemoveLast();
					drinkSource = (object)target as Gameplay.Breakable;
					destination = drinkSource.WorldPosition;
					pathNode = path.First;
				}
				else {
					this.ChangeState(context, CamelCreature.CamelState.Wander);
					return;
				}
			}
			// A source that is gone, parented or emptied switches the camel to Wander, and the
			// move below still runs in this update.
			if (((Scripting.Context)drinkSource == (Scripting.Context)null) || (drinkSource.HasParentLink) || (!drinkSource.IsFilled())) {
				this.ChangeState(context, CamelCreature.CamelState.Wander);
			}
			// Drinking starts only once the camel has arrived facing its destination and the node
			// under the look-ahead point is a Breakable.
			if (this.MoveAlongPath(1f)) {
				Components.SceneObject ahead = map.GetNodeAt(this.GetLookAheadPoint(), true);
				if (((Scripting.Context)ahead != (Scripting.Context)null) && ((object)ahead is Gameplay.Breakable)) {
					this.ChangeState(context, CamelCreature.CamelState.Grab);
				}
			}
		}
		/// <summary>
		/// Steps through waypoints as the blob does, but arrival needs two checks. The look-ahead
		/// point must be within the square root of threshold of destination, and the unit direction
		/// to destination must lie within a squared distance of 0.1 of DriftVector.
		/// </summary>
		private bool MoveAlongPath ( float threshold ) {
			if (null != pathNode) {
				if ((Position2 - pathNode.Value).LengthSquared() < 0.5) {
					pathNode = pathNode.Next;
				}
			}
			if (null != pathNode) {
				base.FindNearby(pathNode.Value, 0f);
				return false;
			}
			base.FindNearby(destination, 0f);
			Microsoft.Xna.Framework.Vector3 direction = (destination - Position2);
			direction.Normalize();
			bool facing = (direction - DriftVector).LengthSquared() < 0.1f;
			return ((this.GetLookAheadPoint() - destination).LengthSquared() < threshold) & facing;
		}
		public override void Add ( Interop2.FrameContext frame ) {
			base.Add(frame);
			if ((object)Parent is Gameplay.Worker) {
				return;
			}
			// Animation speed scales inversely with movement speed; at the full 0.35 it is about
			// 0.29.
			renderState.SetSpeed(0.1f / (this.Velocity2()).Length());
			// The drink animation plays once and is synced to stateTimer, so it spans the drinking
			// time.
			if (currentState == CamelCreature.CamelState.Grab) {
				renderState.Play(Contracts.AnimationData.Type.Drink);
				renderState.SetLooping(false);
				renderState.SyncTo(stateTimer, false);
				// The bucket sound plays whenever Add sees the drink timer expired while the camel
				// is still in Grab.
				if (stateTimer.IsExpired) {
					((Components.SceneObject)this).GetTertiaryService().PlaySoundByName("sfx_bucket_ripped", new System.Nullable<Microsoft.Xna.Framework.Vector3>(WorldPosition), CurrentTile, (string)null);
				}
			}
			else {
				renderState.SetLooping(true);
				if ((this.Velocity2()).LengthSquared() > 0.02f) {
					RenderState.Play(Contracts.AnimationData.Type.Walk);
				}
				else {
					RenderState.Play(Contracts.AnimationData.Type.Idle);
				}
			}
			// previousState is updated only here, so the camel sound plays once, on the frame Add
			// first sees Grab.
			if ((previousState != CamelCreature.CamelState.Grab) && (currentState == CamelCreature.CamelState.Grab)) {
				this.PlaySound(true, (string)null);
			}
			previousState = currentState;
		}
		protected override void OnSpawn () {
			((Components.SceneObject)this).GetTertiaryService().PlaySoundByName("sfx_animal_pickup_camel", new System.Nullable<Microsoft.Xna.Framework.Vector3>(WorldPosition), CurrentTile, (string)null);
		}
		public int GetRenderLayer () {
			return 10;
		}
		/// <summary>
		/// Draws only while a worker carries the camel, since Add returns early in that case.
		/// </summary>
		public void PlayOpenAnimation ( Interop2.FrameContext frame ) {
			if ((object)Parent is Gameplay.Worker) {
				renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo139);
			}
		}
		public void PlayCloseAnimation ( Interop2.FrameContext frame ) {
			if ((object)Parent is Gameplay.Worker) {
				renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo72);
			}
		}
		private enum CamelState
		{
			Lead = 0,
			Grab = 1,
			Rest = 2,
			Wander = 3,
			Return = 4,
			Seek = 5,
		}
	}
}
