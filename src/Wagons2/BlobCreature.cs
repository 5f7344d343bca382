/*
 * Drives a small creature through a five-state machine that runs in Attach. Seek waits on a timer
 * and then picks the next state, Attack paths to a nearby wagon and calls SetBlocked on it on
 * contact, Search paths to a crater tile and re-arms aggression, Wander paths to tiles at or below
 * the view minimum in X, and Follow thrusts towards a leader body. A synchronised aggression flag
 * picks the model, decides whether a worker may feed the blob a filled Breakable, and gates fire
 * particles timed to the walk cycle. Every state change goes through ChangeState, which sets up
 * timers and paths and falls back to Seek or Wander when no path is found.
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
	public class BlobCreature : Gameplay.Creature, Game.Terrain.IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor, Statistics.IDrawable
	{
		/// <summary>
		/// Sender for the aggression flag; its getter and setter go through IsAggressive and
		/// SetAggressive, so a received value also runs SetAggressive's Remove call.
		/// </summary>
		private Profiles.Sender aggressiveSync;
		/// <summary>
		/// Set to Seek in Setup and applied by the first Attach that runs outside the zoom area;
		/// ChangeState clears it.
		/// </summary>
		private System.Nullable<BlobCreature.BlobState> pendingState;
		private Contracts.ParticleEmitter particleEmitter;
		/// <summary>
		/// Waypoints from the last pathfinding call; pathNode walks this list in MoveAlongPath, and
		/// destination holds the final target.
		/// </summary>
		private System.Collections.Generic.LinkedList<Microsoft.Xna.Framework.Vector3> path;
		private Microsoft.Xna.Framework.Vector3 destination;
		private System.Collections.Generic.LinkedListNode<Microsoft.Xna.Framework.Vector3> pathNode;
		/// <summary>
		/// Five-second countdown that a searching blob waits out before it walks its path; it is
		/// stopped again after each completed search.
		/// </summary>
		private Protocols.Countdown searchCooldown = new Protocols.Countdown(5f, Callbacks.Priority.Low, (System.Action)null, false);
		private Protocols.Countdown stateTimer;
		private Gameplay.WagonBase targetWagon;
		private Contracts.ModelAsset aggressiveModel;
		private Contracts.ModelAsset calmModel;
		private BlobCreature.BlobState currentState;
		public bool isCaptured;
		private Game.Terrain.PhysicsBody leader;
		private float attackRange = 12f;
		private float idleDuration = 2f;
		private float followDuration = 12f;
		private bool isAggressive = true;
		/// <summary>
		/// Search is chosen only while this is above zero, and each arrival at a crater takes one
		/// off, so a blob searches at most twice.
		/// </summary>
		private int searchesLeft = 2;
		public override void Serialize ( ref Callbacks.LqBuffer buffer ) {
			buffer.PushAll(aggressiveSync, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public override Microsoft.Xna.Framework.Vector3 GetLookOffset () {
			return new Microsoft.Xna.Framework.Vector3(0f, 0f, 0.7f);
		}
		[System.Runtime.CompilerServices.SpecialName]
		private bool IsAggressive () {
			return isAggressive;
		}
		[System.Runtime.CompilerServices.SpecialName]
		private void SetAggressive ( bool value ) {
			isAggressive = value;
			// Runs after every change of the flag, including values written through the
			// aggressiveSync setter.
			aggressiveSync.Remove((Scripting.Context)this);
		}
		private void Setup () {
			aggressiveModel = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Blob_1");
			calmModel = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Blob_2");
			renderState = aggressiveModel;
			turnRate = 0f;
			speed = 1.2f;
			// Starts with the two-second idle time; ChangeState resets the duration for Seek and
			// Follow.
			stateTimer = new Protocols.Countdown(idleDuration, Callbacks.Priority.Low, (System.Action)null, false);
			pendingState = new System.Nullable<BlobCreature.BlobState>(BlobCreature.BlobState.Seek);
			particleEmitter = new Contracts.ParticleEmitter(null, 0.2f);
			particleEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Fire);
			particleEmitter.Scale = Microsoft.Xna.Framework.Vector3.One * 0.5f;
			// Returns the offset from the blob to the origin, with its height set to 0.6, scaled
			// by four and shifted by the blob's velocity. For example, an origin one unit east of
			// a resting blob gives (4, 0, 2.4).
			particleEmitter.positionFunc = delegate(Microsoft.Xna.Framework.Vector3 origin, Profiles.Loader random) {
				Microsoft.Xna.Framework.Vector3 offset = origin - position;
				offset.Z = 0.6f;
				offset *= 4f;
				offset += this.Velocity2();
				return offset;
			}
			;
			// A particle that sinks below its tile's elevation is put back on that surface, with
			// its velocity cut to 90 percent and its vertical part reversed at 5 percent. A
			// vertical speed of -2 becomes -1.8 and then 0.09.
			particleEmitter.fadeAction = delegate(Statistics.UpdateContext context, Profiles.Loader random, Contracts.Particle particle) {
				Discord.GridPoint2 tile = Entities.TrackMap.ToTile(particle.position);
				float elevation = context.Input.GetTileAt(tile).Elevation();
				if (particle.position.Z < elevation) {
					particle.velocity *= 0.9f;
					particle.velocity.Z *= -0.05f;
					particle.position.Z = elevation;
				}
			}
			;
			movement = new Protocols.Countdown(0f, Callbacks.Priority.Low, (System.Action)null, false);
			((Components.SceneObject)this).Selectable = true;
			InvalidateMatrix();
		}
		public override void Initialize () {
			base.Initialize();
			aggressiveSync = Callbacks.LqFactory.Create<bool>(Callbacks.Priority.Medium, delegate(Scripting.Context entity) {
				return ((object)entity as BlobCreature).IsAggressive();
			}, delegate(Scripting.Context entity, bool value) {
				((object)entity as BlobCreature).SetAggressive(value);
			});
		}
		public BlobCreature () : base(1.5f, 1f, 0.9f, new Profiles.Shape(0.5f)) {
			Setup();
		}
		public override bool CanInteractWith ( Gameplay.Worker worker, Components.SceneObject target ) {
			// Only an aggressive blob accepts a Breakable that is filled; once fed, it turns
			// calm and stops accepting more.
			return IsAggressive() && (object)target is Gameplay.Breakable && ((object)target as Gameplay.Breakable).IsFilled();
		}
		/// <summary>
		/// Calm is set before the base call, so the blob turns calm as soon as feeding starts. The
		/// target is cast to Breakable as CanInteractWith required, and one BlobExtinguished is
		/// credited to the worker.
		/// </summary>
		protected override void OnActionStarted ( Statistics.UpdateContext context, Gameplay.Worker worker, Components.SceneObject target ) {
			this.SetAggressive(false);
			base.OnActionStarted(context, worker, target);
			((object)target as Gameplay.Breakable).ApplyState(false);
			base.ShowTooltip("sfx_blob_stone", (string)null);
			global::Effects.StatisticsUpdate.Schedule((Scripting.Context)this, GameEngine.StatisticsType.BlobExtinguished, global::Statistics.StatisticsCategory.Add, 1f, worker, (int[])null);
		}
		public void SetLeader ( Game.Terrain.PhysicsBody body ) {
			leader = body;
		}
		/// <summary>
		/// Clears pendingState, records the new state, and sets up that state's timer or path. When
		/// Attack or Search cannot start, it recurses into Seek or Wander, which overwrites
		/// currentState again.
		/// </summary>
		private void ChangeState ( Statistics.UpdateContext context, BlobCreature.BlobState newState ) {
			pendingState = default(System.Nullable<BlobCreature.BlobState>);
			Entities.TrackMap map = context.Input;
			currentState = newState;
			switch (newState) {
				default: {
					return;
				}
				case BlobCreature.BlobState.Seek: {
					stateTimer.Duration = idleDuration;
					stateTimer.Start();
					return;
				}
				case BlobCreature.BlobState.Follow: {
					stateTimer.Duration = followDuration;
					stateTimer.Start();
					return;
				}
				case BlobCreature.BlobState.Attack: {
					// Attack is tried only when a wagon lies within attackRange, 12 units, of the
					// blob.
					if ((Scripting.Context)map.TrackLocator.Invoke(Position2, (Components.SceneObject)this).FindNearestWagon(position, attackRange) == (Scripting.Context)null) {
						this.ChangeState(context, BlobCreature.BlobState.Seek);
					}
					else {
						// Goal tiles are those whose centre has a wagon within 2 units. Every step
						// costs 1, and -1 is passed where Search passes its limit of 20.
						path = map.Pathfinder.FindPathToPredicate((Components.SceneObject)this, Position2, (System.Func<Discord.GridPoint2, bool>)delegate(Discord.GridPoint2 tile) {
							return (Scripting.Context)map.TrackLocator.Invoke(Position2, (Components.SceneObject)this).FindNearestWagon(map.GetTileCenter(tile), 2f) != (Scripting.Context)null;
						}, (System.Func<Discord.GridPoint2, Discord.GridPoint2, float>)delegate(Discord.GridPoint2 from, Discord.GridPoint2 to) {
							return 1f;
						}, -1, -1, true);
						if (path == null) {
							this.ChangeState(context, BlobCreature.BlobState.Seek);
						}
						else {
							// The last waypoint becomes the destination at height 0, and walking
							// starts from the first waypoint.
							destination = System.Linq.Enumerable.Last(path);
							destination.Z = 0f;
							pathNode = path.First;
						}
					}
					return;
				}
				case BlobCreature.BlobState.Wander: {
					// Clearing the path makes the next Roam call compute a fresh one.
					path = null;
					pathNode = null;
					return;
				}
				case BlobCreature.BlobState.Search: {
					// Goal tiles are CraterTile ground of kind Option4.
					path = map.Pathfinder.FindPathToPredicate((Components.SceneObject)this, Position2, (System.Func<Discord.GridPoint2, bool>)delegate(Discord.GridPoint2 tile) {
						Entities.WorldObject ground = map.GetTileAt(tile);
						return (object)ground is Game.Terrain.CraterTile && ground.GetKind() == Contracts.Kind.Option4;
					}, (System.Func<Discord.GridPoint2, Discord.GridPoint2, float>)delegate(Discord.GridPoint2 from, Discord.GridPoint2 to) {
						return 1f;
					}, 20, -1, true);
					if (path == null) {
						// With no crater in reach, the blob stops searching and wanders instead.
						this.ChangeState(context, BlobCreature.BlobState.Wander);
					}
					else {
						destination = System.Linq.Enumerable.Last(path);
						pathNode = path.First;
					}
					return;
				}
			}
		}
		public override void Attach ( Statistics.UpdateContext context ) {
			// Blobs in the zoom area skip the whole update, including their timers and
			// base.Attach.
			if (((Components.SceneObject)this).IsInZoomArea) {
				return;
			}
			if (pendingState.HasValue) {
				this.ChangeState(context, pendingState.Value);
			}
			Entities.TrackMap map = context.Input;
			stateTimer.ApplyState(context);
			searchCooldown.ApplyState(context);
			((Game.Terrain.PhysicsBody)this).Thrust(Microsoft.Xna.Framework.Vector3.Zero);
			// While the blob has a parent, ChangeState(Seek) runs every update and calls Start on
			// the idle timer each time, so the wait only matters once the blob is set down.
			if (Parent != null) {
				this.ChangeState(context, BlobCreature.BlobState.Seek);
			}
			else if ((Scripting.Context)leader != (Scripting.Context)null && currentState != BlobCreature.BlobState.Follow) {
				// A leader overrides every other state. After Follow runs out and drops to Seek,
				// this check puts the blob straight back into Follow on the next update.
				this.ChangeState(context, BlobCreature.BlobState.Follow);
			}
			switch (currentState) {
				case BlobCreature.BlobState.Seek: {
					// When the idle wait ends, the next state is chosen in this order: Follow if
					// there is a leader, Attack if aggressive, Search if the cooldown has not
					// expired and searches remain, otherwise Wander.
					if (stateTimer.IsExpired) {
						if ((Scripting.Context)leader != (Scripting.Context)null) {
							this.ChangeState(context, BlobCreature.BlobState.Follow);
						}
						else if (IsAggressive()) {
							this.ChangeState(context, BlobCreature.BlobState.Attack);
						}
						else if (!searchCooldown.IsExpired && searchesLeft > 0) {
							this.ChangeState(context, BlobCreature.BlobState.Search);
						}
						else {
							this.ChangeState(context, BlobCreature.BlobState.Wander);
						}
					}
					break;
				}
				case BlobCreature.BlobState.Follow: {
					if ((Scripting.Context)leader == (Scripting.Context)null || stateTimer.IsExpired) {
						this.ChangeState(context, BlobCreature.BlobState.Seek);
					}
					else if ((Scripting.Context)leader != (Scripting.Context)null) {
						// The thrust is the full, unnormalised vector to the leader; ClampVelocity
						// at the end of Attach limits the resulting speed.
						base.Thrust(leader.WorldPosition - WorldPosition);
					}
					break;
				}
				case BlobCreature.BlobState.Wander: {
					// A captured blob in Wander gets no steering, and its thrust was already
					// zeroed earlier in Attach.
					if (!isCaptured) {
						this.Roam(context);
					}
					break;
				}
				case BlobCreature.BlobState.Attack: {
					if (!IsAggressive()) {
						this.ChangeState(context, BlobCreature.BlobState.Seek);
					}
					else {
						// The target is refreshed every update from wagons within 2 units, and
						// while one is found the destination follows it.
						targetWagon = map.TrackLocator.Invoke(Position2, (Components.SceneObject)this).FindNearestWagon(position, 2f);
						if ((Scripting.Context)targetWagon != (Scripting.Context)null) {
							destination = targetWagon.Position2;
							destination.Z = 0f;
						}
						// Touching any wagon ends the attack: it sets the wagon on fire, turns the
						// blob calm and returns it to Seek.
						foreach ( Contracts.ParticleSlot contact in ((Game.Terrain.PhysicsBody)this).Contacts ) {
							Layout.IEntity other = contact.OtherLink((Layout.IEntity)this);
							if ((object)other is Gameplay.WagonBase) {
								targetWagon = (Gameplay.WagonBase)other;
								targetWagon.SetBlocked(true);
								this.ChangeState(context, BlobCreature.BlobState.Seek);
								this.SetAggressive(false);
								base.ShowTooltip("sfx_blob_attacks", (string)null);
								this.ChangeState(context, BlobCreature.BlobState.Seek);
							}
						}
						// Reaching the destination within the 0.5 threshold also ends the attack,
						// even without any contact.
						if (this.MoveAlongPath(0.5f)) {
							this.ChangeState(context, BlobCreature.BlobState.Seek);
						}
					}
					break;
				}
				case BlobCreature.BlobState.Search: {
					// The cooldown starts on the first Search update, and the blob does not walk
					// its path until the cooldown expires.
					if (!searchCooldown.IsRunning) {
						searchCooldown.Start();
					}
					if (searchCooldown.IsExpired) {
						// Arriving at the crater makes the blob aggressive and sends it straight
						// into Attack.
						if (this.MoveAlongPath(0.5f)) {
							this.SetAggressive(true);
							this.ChangeState(context, BlobCreature.BlobState.Attack);
							if (searchesLeft > 0) {
								searchesLeft--;
								searchCooldown.Stop();
							}
						}
					}
					break;
				}
			}
			// Caps the velocity at speed, 1.2, after all the state steering above.
			this.ClampVelocity(speed);
			base.Attach(context);
		}
		/// <summary>
		/// Advances at most one waypoint per call, once the blob is within a squared distance of
		/// 0.5 (about 0.71 units) of it, and returns false while waypoints remain. After the last
		/// waypoint it steers at destination and returns true once the squared distance is below
		/// threshold, so 0.5 means about 0.71 units and 0.9 about 0.95.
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
			return (Position2 - destination).LengthSquared() < threshold;
		}
		public override void Add ( Interop2.FrameContext frame ) {
			base.Add(frame);
			// The emitter is moved and updated before the carried check, so this also runs for a
			// blob a worker is carrying.
			particleEmitter.Position = Position2;
			particleEmitter.Update((Statistics.UpdateContext)frame, true);
			// A blob carried by a worker skips the model and animation updates here; PlayOpenAnimation
			// and PlayCloseAnimation draw it instead.
			if ((object)Parent is Gameplay.Worker) {
				return;
			}
			Contracts.ModelAsset model = IsAggressive() ? aggressiveModel : calmModel;
			// When the aggression flag selects the other model, Match is called on the incoming
			// model with the outgoing one before it takes over.
			if ((object)model != (object)renderState) {
				model.Match(renderState);
				renderState = model;
			}
			renderState.SetSpeed(0.1f);
			int frameIndex = RenderState.GetFrame();
			// A squared speed above 0.02 (about 0.14 units) counts as walking. An aggressive
			// walking blob restarts its fire burst on walk frame 7 and resets the emitter counter
			// on frame 0.
			if ((this.Velocity2()).LengthSquared() > 0.02f) {
				RenderState.Play(Contracts.AnimationData.Type.Walk);
				if (IsAggressive()) {
					if (frameIndex == 7) {
						particleEmitter.Restart();
					}
					else if (frameIndex == 0) {
						particleEmitter.ResetCounter();
					}
				}
			}
			else {
				// Idle starts only at frame 0, so a blob that stops finishes its current cycle
				// first.
				if (frameIndex == 0) {
					RenderState.Play(Contracts.AnimationData.Type.Idle);
				}
			}
		}
		protected override void OnSpawn () {
			((Components.SceneObject)this).GetTertiaryService().PlaySoundByName("sfx_animal_pickup_blob", new System.Nullable<Microsoft.Xna.Framework.Vector3>(WorldPosition), CurrentTile, (string)null);
		}
		private void Roam ( Statistics.UpdateContext context ) {
			// The path is computed only when none is held. It stays after arrival, so Roam does
			// not search again until ChangeState clears it on entering Wander.
			if (null == path) {
				path = context.Input.Pathfinder.FindPathToPredicate((Components.SceneObject)this, Position2, (System.Func<Discord.GridPoint2, bool>)delegate(Discord.GridPoint2 tile) {
					// The roam goal is any tile whose X value is at or below the view minimum,
					// with no search limit.
					return tile.X <= context.Input.GetViewMin();
				}, (System.Func<Discord.GridPoint2, Discord.GridPoint2, float>)delegate(Discord.GridPoint2 from, Discord.GridPoint2 to) {
					return 1f;
				}, -1, -1, true);
				// If no tile at the view edge is reachable, the blob returns to Seek.
				if (path == null) {
					this.ChangeState(context, BlobCreature.BlobState.Seek);
					return;
				}
				else {
					destination = System.Linq.Enumerable.Last(path);
					destination.Z = 0f;
					pathNode = path.First;
				}
			}
			// On arrival within about 0.95 units, the blob is marked unsettled and its thrust is
			// zeroed.
			if (this.MoveAlongPath(0.9f)) {
				this.Settled = false;
				((Game.Terrain.PhysicsBody)this).Thrust(Microsoft.Xna.Framework.Vector3.Zero);
			}
		}
		public override void Remove ( Interop2.FrameContext frame ) {
			particleEmitter.Draw(frame.Input2);
			base.Remove(frame);
		}
		public int GetRenderLayer () {
			return 10;
		}
		public void PlayOpenAnimation ( Interop2.FrameContext frame ) {
			// The open and close hooks draw only while a worker carries the blob, matching the
			// early return in Add, and each passes a different permission value.
			if ((object)Parent is Gameplay.Worker) {
				renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo139);
			}
		}
		public void PlayCloseAnimation ( Interop2.FrameContext frame ) {
			if ((object)Parent is Gameplay.Worker) {
				renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo72);
			}
		}
		/// <summary>
		/// Seek is 0, so a default BlobState is Seek.
		/// </summary>
		private enum BlobState
		{
			Seek = 0,
			Attack = 1,
			Search = 2,
			Wander = 3,
			Follow = 4,
		}
	}
}
