/*
 * A ghost enemy with the same Chase and Idle cycle as CreepEnemy but a 20-unit sight range, a
 * 2-second Chase and an Attack state. Attach runs UpdateState outside the zoom area, and a target
 * closer than 1 unit switches Chase or Idle to Attack. Attack pins the ghost, clears Settled,
 * steers at the target each update and integrates motion itself. Add re-pins the ghost every frame
 * while it attacks.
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
	public class GhostEnemy : Creature
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(stateSender, targetSender, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		private void SetUp()
		{
			renderState = ((SceneObject) this).GetPrimaryService().LoadModel("Ghost_1");
			ResetMovement();
			stateTimer = new Countdown(2f, Priority.Low, null, false);
			renderState.Play(AnimationData.Type.Idle);
		}

		public override void Initialize()
		{
			base.Initialize();
			// Received states are also put in pendingState, so the next UpdateState reruns
			// SetState for them.
			stateSender = LqFactory.Create<byte>(Priority.High, entity => (byte) ((GhostEnemy) entity).state, delegate(Context entity, byte value)
			{
				((GhostEnemy) entity).state = (GhostState) value;
				((GhostEnemy) entity).pendingState = new GhostState?((GhostState) value);
			});
			targetSender = NetSerializers.CreateSender<Worker>(Priority.High, entity => ((GhostEnemy) entity).target, delegate(Context entity, Worker value)
			{
				((GhostEnemy) entity).target = value;
			}, new Func<int, Context>(((Context) this).FindById));
		}

		public GhostEnemy() : base(0.6f, 1f, 0.9f, new Shape(0.4f))
		{
			rotation.Z = ((SceneObject) this).GetPrimaryService().NextAngle();
			// The first UpdateState applies Chase through SetState.
			pendingState = new GhostState?(GhostState.Chase);
			SetUp();
		}

		/// <summary>
		/// speed is not reset here, so it carries over from the previous state until Idle sets
		/// cruiseSpeed.
		/// </summary>
		private void ResetMovement()
		{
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
			if (state == GhostState.Chase || state == GhostState.Idle)
			{
				// A new nearest target, or losing it, restarts Idle to search and plan again; with
				// no target the ghost ends in Chase.
				Worker nearest = context.Input.FindNearestUnit(Position2, 20f, (Worker worker) => !worker.IsDead());
				if (nearest != target)
				{
					target = nearest;
					targetSender.Remove(this);
					this.SetState(context, GhostState.Idle);
				}
				if (target == null)
				{
					this.SetState(context, GhostState.Chase);
					return;
				}
				// A target flagged Removed is dropped and broadcast as null, and the next update then
				// picks a fresh target.
				if (target.Removed)
				{
					target = null;
					targetSender.Remove(this);
				}
				else if ((Position2 - target.Position2).LengthSquared() < 1f)
				{
					// Squared distance below 1 means closer than 1 unit, e.g. 0.8 away gives 0.64.
					this.SetState(context, GhostState.Attack);
				}
			}
			switch (state)
			{
				case GhostState.Chase:
					if (stateTimer.IsExpired)
					{
						this.SetState(context, GhostState.Idle);
						return;
					}
					break;
				case GhostState.Attack:
					// The attack ends on timeout, on losing the target, or when the target is
					// dead. In every case the Pinned and Settled flags set on entering Attack
					// are undone before the ghost returns to Idle.
					if (stateTimer.IsExpired || target == null || target.IsDead())
					{
						((SceneObject) this).Pinned = false;
						this.Settled = true;
						this.SetState(context, GhostState.Idle);
						return;
					}
					// A true result from base.FindNearby destroys the ghost and plays the attack
					// sound; Integrate still runs with this update's elapsed seconds.
					if (base.FindNearby(target.Position2, 0.1f))
					{
						this.Destroy(false);
						this.ShowTooltip("sfx_ghost_attacks", null);
					}
					this.Integrate((float) context.Time.ElapsedGameTime.TotalSeconds);
					return;
				case GhostState.Idle:
					// forwardSpeed drops to 0 only while speed is 0.
					if (speed == 0f)
					{
						forwardSpeed = 0f;
					}
					else
					{
						forwardSpeed = 8f;
					}
					// Arrival or the 1-second timer replans, so the path to a moving target is
					// refreshed at least once a second.
					if (this.FollowPath(1f) || stateTimer.IsExpired)
					{
						this.SetState(context, GhostState.Idle);
					}
					// From here on Idle moves at cruiseSpeed 2, replacing the attackSpeed of 5
					// left after an attack.
					this.speed = this.cruiseSpeed;
					return;
				default:
					return;
			}
		}

		private void SetState(UpdateContext context, GhostState newState)
		{
			// pendingState is cleared first so a received state is applied only once.
			pendingState = null;
			TrackMap map = context.Input;
			state = newState;
			stateSender.Remove(this);
			ResetMovement();
			switch (newState)
			{
				case GhostState.Chase:
					stateTimer.Duration = 2f;
					stateTimer.Start();
					return;
				// Attack sets speed 5, no turning and a 3-second limit.
				case GhostState.Attack:
					speed = attackSpeed;
					forwardSpeed = 8f;
					turnRate = 0f;
					((SceneObject) this).Pinned = true;
					this.Settled = false;
					stateTimer.Duration = 3f;
					stateTimer.Start();
					return;
				case GhostState.Idle:
					target = map.FindNearestUnit(Position2, 20f, (Worker worker) => !worker.IsDead());
					targetSender.Remove(this);
					// No target, or no path to it, falls back to Chase, which returns without
					// recursing.
					if (target != null)
					{
						path = map.Pathfinder.FindPathWithinLimit(this, Position2, target.Position2, (from, to) => 1f, 1, -1, true);
						if (path == null)
						{
							this.SetState(context, GhostState.Chase);
							return;
						}
						targetPosition = target.Position2;
						pathNode = path.First;
						stateTimer.Duration = 1f;
						stateTimer.Start();
						return;
					}
					else
					{
						this.SetState(context, GhostState.Chase);
					}
					return;
				default:
					return;
			}
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			renderState.Play(AnimationData.Type.Idle);
			if (state == GhostState.Attack)
			{
				((SceneObject) this).Pinned = true;
			}
		}

		/// <summary>
		/// Moves on to the next node within about 0.71 units (squared 0.5), at most one per call,
		/// and after the last node reports arrival when the squared distance to targetPosition is
		/// under arrivalDistance.
		/// </summary>
		private bool FollowPath(float arrivalDistance)
		{
			if (pathNode != null && (Position2 - pathNode.Value).LengthSquared() < 0.5)
			{
				pathNode = pathNode.Next;
			}
			if (pathNode != null)
			{
				base.FindNearby(pathNode.Value, 0f);
				return false;
			}
			base.FindNearby(targetPosition, 0f);
			return (Position2 - targetPosition).LengthSquared() < arrivalDistance;
		}

		public override void Remove(FrameContext frame)
		{
			base.Remove(frame);
		}

		private Sender stateSender;

		private Sender targetSender;

		private const float GhostSize = 0.6f;

		private const float SightRange = 20f;

		private const float WanderDuration = 2f;

		public const float AttackRange = 20f;

		private const float AttackDuration = 3f;

		private const float ArrivalDistance = 1f;

		private LinkedList<Vector3> path;

		private LinkedListNode<Vector3> pathNode;

		private Vector3 targetPosition;

		private Countdown stateTimer;

		private float cruiseSpeed = 2f;

		private GhostState state;

		private GhostState? pendingState;

		private float attackSpeed = 5f;

		private Worker target;

		private float idleFactor = 0.5f;

		private enum GhostState
		{
			Idle,
			Chase,
			Attack
		}
	}
}
