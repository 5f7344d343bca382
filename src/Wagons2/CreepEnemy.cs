/*
 * A creep enemy driven by a state machine that runs in Attach while it is outside the zoom area.
 * Chase is a 3-second wander; Idle looks for the nearest live worker within 8 units, plans a path
 * to it and follows the nodes. Initialize's senders replicate state and target, and received
 * states also go into pendingState so the next UpdateState reruns SetState. Add chooses the walk
 * or idle animation and plays footsteps.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Components;
using Contracts;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons2
{
	public class CreepEnemy : Creature
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(stateSender, targetSender, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			// Storing the value in pendingState as well makes the receiving copy rerun SetState,
			// so its speeds, timer and path match the new state.
			stateSender = LqFactory.Create<byte>(Priority.High, entity => (byte) ((CreepEnemy) entity).state, delegate(Context entity, byte value)
			{
				((CreepEnemy) entity).state = (CreepState) value;
				((CreepEnemy) entity).pendingState = new CreepState?((CreepState) value);
			});
			targetSender = NetSerializers.CreateSender<Worker>(Priority.High, entity => ((CreepEnemy) entity).target, delegate(Context entity, Worker value)
			{
				((CreepEnemy) entity).target = value;
			}, new Func<int, Context>(((Context) this).FindById));
		}

		private void SetUp()
		{
			renderState = ((SceneObject) this).GetPrimaryService().LoadModel("Creep");
			ResetMovement();
			stateTimer = new Countdown(3f, Priority.Low, null, false);
			renderState.Play(AnimationData.Type.Idle);
		}

		public CreepEnemy() : base(0.6f, 1f, 0.9f, new Shape(0.4f))
		{
			rotation.Z = ((SceneObject) this).GetPrimaryService().NextAngle();
			pendingState = new CreepState?(CreepState.Chase);
			SetUp();
			health = 3;
		}

		private void ResetMovement()
		{
			speed = 0.8f;
			forwardSpeed = 8f;
			turnRate = 0.06f;
		}

		public override void Attach(UpdateContext context)
		{
			if (((SceneObject) this).IsInZoomArea)
			{
				return;
			}
			base.Attach(context);
			this.UpdateState(context);
		}

		private void UpdateState(UpdateContext context)
		{
			if (pendingState != null)
			{
				this.SetState(context, pendingState.Value);
			}
			stateTimer.Update(context.Time);
			((PhysicsBody) this).Thrust(Vector3.Zero);
			if (state == CreepState.Chase || state == CreepState.Idle)
			{
				// A change of nearest target, including to null, restarts Idle, which searches
				// again and plans a new path; no target at all ends in Chase.
				Worker nearest = context.Input.FindNearestUnit(Position2, 8f, (Worker worker) => !worker.IsDead());
				if (nearest != target)
				{
					target = nearest;
					targetSender.Remove(this);
					this.SetState(context, CreepState.Idle);
				}
				if (target == null)
				{
					this.SetState(context, CreepState.Chase);
					return;
				}
			}
			switch (state)
			{
				case CreepState.Chase:
					if (stateTimer.IsExpired)
					{
						this.SetState(context, CreepState.Idle);
						return;
					}
					break;
				case CreepState.Idle:
				{
					Worker current = target;
					if (current != null)
					{
						// A target that moved more than 2 units from where the path was planned
						// triggers a replan: a move from (0, 0) to (1.5, 1.5) gives 4.5 > 4.
						if ((targetPosition - current.WorldPosition).LengthSquared() > 4f)
						{
							this.SetState(context, CreepState.Idle);
						}
					}
					// On arrival the creep replans at once and then calls base.FindNearby on the
					// target.
					if (this.FollowPath(1f))
					{
						this.SetState(context, CreepState.Idle);
						base.FindNearby(target.Position2, 0.1f);
						return;
					}
					break;
				}
				default:
					return;
			}
		}

		private void SetState(UpdateContext context, CreepState newState)
		{
			// pendingState is cleared first so a received state is applied only once.
			pendingState = null;
			TrackMap map = context.Input;
			state = newState;
			stateSender.Remove(this);
			ResetMovement();
			// Chase only restarts the 3-second timer; Idle takes speed 6, forwardSpeed 10 and
			// turnRate 0, and falls back to Chase with no target or no path, where the recursion
			// stops.
			switch (newState)
			{
				case CreepState.Chase:
					stateTimer.Duration = 3f;
					stateTimer.Start();
					return;
				case CreepState.Idle:
					break;
				default:
					return;
			}
			speed = 6f;
			forwardSpeed = 10f;
			turnRate = 0f;
			target = map.FindNearestUnit(Position2, 8f, (Worker worker) => !worker.IsDead());
			targetSender.Remove(this);
			if (target != null)
			{
				path = map.Pathfinder.FindPathWithinLimit(this, Position2, target.Position2, (from, to) => 1f, 1, -1, true);
				if (path == null)
				{
					this.SetState(context, CreepState.Chase);
					return;
				}
				targetPosition = target.Position2;
				pathNode = path.First;
				stateTimer.Duration = 1f;
				stateTimer.Start();
				return;
			}
			this.SetState(context, CreepState.Chase);
		}

		public override void Add(FrameContext frame)
		{
			if (Removed)
			{
				return;
			}
			base.Add(frame);
			this.PlayFootsteps(frame);
			renderState.SetSpeed(0.06f);
			// Horizontal speed squared above 0.5 (about 0.71) or the Idle state plays the walk
			// animation, whose speed value is 0.25 over the current speed.
			if (Velocity2().X * Velocity2().X + Velocity2().Y * Velocity2().Y > 0.5f || state == CreepState.Idle)
			{
				renderState.Play(AnimationData.Type.Walk);
				renderState.SetSpeed(0.25f / Velocity2().Length());
				return;
			}
			renderState.Play(AnimationData.Type.Idle);
		}

		private void PlayFootsteps(UpdateContext context)
		{
			stepTimer.Update(context.Time);
			// A step sound plays while thrusting in the walk animation once stepTimer passes half
			// a walk cycle: speed value 0.1 with 8 frames gives 0.4.
			if (Thrust().LengthSquared() > 0f && renderState.GetAnimationType() == AnimationData.Type.Walk && stepTimer.Elapsed > renderState.GetSpeed() * renderState.GetFrames(AnimationData.Type.Walk).Count / 2f)
			{
				// Tiles of Kind.Option5 stay silent, but the timer is still reset.
				if (context.Input.GetTileAt(TrackMap.ToTile(Position2)).GetKind() != Kind.Option5)
				{
					if (((SceneObject) this).IsInZoomArea)
					{
						this.ShowTooltip("sfx_shop_footsteps", null);
					}
					else
					{
						this.ShowTooltip("sfx_steps", null);
					}
				}
				this.stepTimer.Reset();
			}
		}

		private bool FollowPath(float arrivalDistance)
		{
			// Within about 0.71 units (squared 0.5) of the current node the creep moves to the
			// next; it advances at most one node per call.
			if (pathNode != null && (Position2 - pathNode.Value).LengthSquared() < 0.5)
			{
				pathNode = pathNode.Next;
			}
			if (pathNode != null)
			{
				base.FindNearby(pathNode.Value, 0f);
				return false;
			}
			// After the last node it heads for targetPosition and reports arrival when the squared
			// distance is under arrivalDistance; with 1 that is also 1 unit.
			base.FindNearby(targetPosition, 0f);
			return (Position2 - targetPosition).LengthSquared() < arrivalDistance;
		}

		public override void Remove(FrameContext frame)
		{
			base.Remove(frame);
		}

		private Sender stateSender;

		private Sender targetSender;

		private const float CreepSize = 0.6f;

		private const float SightRange = 8f;

		private const float WanderDuration = 3f;

		private const float StartingHealth = 3f;

		private const float ArrivalDistance = 1f;

		private TimeTracker stepTimer = new TimeTracker(Priority.High);

		private LinkedList<Vector3> path;

		private LinkedListNode<Vector3> pathNode;

		private Vector3 targetPosition;

		private Countdown stateTimer;

		private CreepState state;

		private CreepState? pendingState;

		private Worker target;

		private enum CreepState
		{
			Idle,
			Chase,
			Wait,
			Stunned
		}
	}
}
