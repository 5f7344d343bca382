/*
 * A hostile creature that hunts the nearest living worker with four states: Idle, Search, Attack
 * and Pursue. Outside the zoom area, Attach runs the base update and then UpdateBehavior.
 * UpdateBehavior applies any pending state, advances the countdown, refreshes the target while
 * idle or searching, and handles the current state. SetState sets timers and movement for each
 * state: Search builds a path to the target, and Pursue hands the worker to a Pursuit child and
 * sleeps.
 */
using Microsoft.Xna.Framework;

using System.Collections.Generic;

using Callbacks;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons2
{
  public class Ghost : Creature
  {
    private Sender stateSender;

    private Sender targetSender;

    private const float BaseSpeed = 0.6f;

    private const float DetectionRadius = 8f;

    private const float IdleDuration = 3f;

    public const float ChaseRange = 20f;

    private const float AttackDuration = 3f;

    private const float SearchDuration = 1f;

    private LinkedList<Vector3> path;

    /// <summary>
    /// Points to the next path point to head for. It becomes null once the path is used up, after
    /// which FollowPath heads for destination.
    /// </summary>
    private LinkedListNode<Vector3> waypoint;

    private Vector3 destination;

    private Countdown timer;

    private GhostState state;

    private GhostState? pendingState;

    private Worker target;

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(stateSender, targetSender, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      // A received state is also queued as pending, so the next update runs SetState on it locally
      // and restarts its timer and movement.
      stateSender = LqFactory.Create<byte>(Priority.High, (ValueFactory<byte>)((Context q) => (byte)((Ghost)q).state), (ItemHandler<byte>)((Context q, byte r) =>
      {
        ((Ghost)q).state = (GhostState)r;
        ((Ghost)q).pendingState = (GhostState)r;
      }));
      targetSender = NetSerializers.CreateSender<Worker>(Priority.High, (ValueFactory<Worker>)((Context q) => ((Ghost)q).target), (ItemHandler<Worker>)((Context q, Worker r) => ((Ghost)q).target = r), base.FindById);
    }

    private void Setup()
    {
      renderState = base.GetPrimaryService().LoadModel("Ghost_1");
      ResetMovement();
      timer = new Countdown(3f, Priority.Low, null, false);
      renderState.Play(AnimationData.Type.Idle);
    }

    public Ghost()
      : base(0.6f, 1f, 0.9f, new Shape(0.4f))
    {
      rotation.Z = base.GetPrimaryService().NextAngle();
      pendingState = new GhostState?(GhostState.Idle);
      Setup();
    }

    /// <summary>
    /// SetState calls this first, so Attack's speed of 4 and zero turn rate do not carry into other
    /// states.
    /// </summary>
    private void ResetMovement()
    {
      speed = 0.8f;
      forwardSpeed = 8f;
      turnRate = 0.06f;
    }

    public override void Attach(UpdateContext q)
    {
      if (base.IsInZoomArea)
      {
        return;
      }
      base.Attach(q);
      UpdateBehavior(q);
    }

    private void UpdateBehavior(UpdateContext q)
    {
      if (pendingState.HasValue)
      {
        SetState(q, pendingState.Value);
      }
      timer.Update(q.Time);
      ((PhysicsBody)this).Thrust(Vector3.Zero);
      // While idle or searching, the target is refreshed each update to the nearest living worker
      // within 8. A change restarts Search. Finding no worker forces Idle and ends the update,
      // which restarts the 3 s Idle timer every update until a worker comes close.
      if (state == GhostState.Idle || state == GhostState.Search)
      {
        Worker worker = q.Input.FindNearestUnit(Position2, 8f, (Worker w) => !w.IsDead());
        if (worker != target)
        {
          target = worker;
          targetSender.Remove(this);
          SetState(q, GhostState.Search);
        }
        if (target == null)
        {
          SetState(q, GhostState.Idle);
          return;
        }
        // A squared distance under 1 means within 1 unit, which starts an attack.
        if ((Position2 - target.Position2).LengthSquared() < 1f)
        {
          SetState(q, GhostState.Attack);
        }
      }
      switch (state)
      {
        case GhostState.Idle:
        {
          if (timer.IsExpired)
          {
            SetState(q, GhostState.Search);
          }
          break;
        }
        case GhostState.Attack:
        {
          // Ends an attack after 3 s or when the target is gone or dead, and releases the pin.
          if (timer.IsExpired || target == null || target.IsDead())
          {
            Pinned = false;
            Settled = true;
            SetState(q, GhostState.Search);
            return;
          }
          if (base.FindNearby(target.Position2, 0.1f))
          {
            SetState(q, GhostState.Pursue);
            ShowTooltip("sfx_ghost_attacks", null);
          }
          Integrate((float)q.Time.ElapsedGameTime.TotalSeconds);
          break;
        }
        case GhostState.Search:
        {
          // Search ends on reaching within 1 unit of destination or after 1 s. Re-entering Search
          // finds the target again and rebuilds the path, so the path is refreshed about once a
          // second.
          if (FollowPath(1f) || timer.IsExpired)
          {
            SetState(q, GhostState.Search);
          }
          break;
        }
      }
    }

    private void SetState(UpdateContext q, GhostState r)
    {
      pendingState = null;
      Entities.TrackMap map = q.Input;
      state = r;
      stateSender.Remove(this);
      ResetMovement();
      switch (r)
      {
        case GhostState.Idle:
        {
          timer.Duration = 3f;
          timer.Start();
          break;
        }
        case GhostState.Attack:
        {
          speed = 4f;
          forwardSpeed = 8f;
          turnRate = 0f;
          Pinned = true;
          Settled = false;
          timer.Duration = 3f;
          timer.Start();
          break;
        }
        case GhostState.Pursue:
        {
          // Pursue hands the target to a Pursuit child with a range of 20 and puts the ghost to
          // sleep, and Remove is skipped while in this state. Without a target, the ghost falls
          // back to Idle.
          if (target != null)
          {
            AddChild(new Pursuit(target, ChaseRange));
            SetAwake(false);
            return;
          }
          SetState(q, GhostState.Idle);
          break;
        }
        case GhostState.Search:
        {
          target = map.FindNearestUnit(Position2, 8f, (Worker w) => !w.IsDead());
          targetSender.Remove(this);
          if (target != null)
          {
            // Every step costs 1, and a null path sends the ghost back to Idle.
            path = map.Pathfinder.FindPathWithinLimit(this, Position2, target.Position2, (a, b) => 1f, 1, -1, true);
            if (path == null)
            {
              SetState(q, GhostState.Idle);
              return;
            }
            // destination is the worker's position when the search starts and is not updated as
            // the worker moves.
            destination = target.Position2;
            waypoint = path.First;
            timer.Duration = 1f;
            timer.Start();
            return;
          }
          SetState(q, GhostState.Idle);
          break;
        }
      }
    }

    public override void Add(FrameContext q)
    {
      base.Add(q);
      // A squared threshold of 0.05 is a speed of about 0.22. At 0.3, the walk speed factor is
      // 0.15 / 0.3 = 0.5.
      if (Velocity2().LengthSquared() > 0.05f)
      {
        renderState.Play(AnimationData.Type.GhostWalk);
        renderState.SetSpeed(0.15f / Velocity2().Length());
      }
      else
      {
        renderState.Play(AnimationData.Type.Idle);
      }
      if (state == GhostState.Attack)
      {
        speed = 4f;
        forwardSpeed = 8f;
        turnRate = 0f;
        Pinned = true;
      }
    }

    private bool FollowPath(float q)
    {
      // Advances at most one waypoint per call, once within a squared distance of 0.5. Returns
      // true only after the path is used up and the ghost is within a squared distance q of
      // destination.
      if (waypoint != null && (Position2 - waypoint.Value).LengthSquared() < 0.5)
      {
        waypoint = waypoint.Next;
      }
      if (waypoint != null)
      {
        base.FindNearby(waypoint.Value, 0f);
        return false;
      }
      base.FindNearby(destination, 0f);
      return (Position2 - destination).LengthSquared() < q;
    }

    public override void Remove(FrameContext q)
    {
      if (state != GhostState.Pursue)
      {
        base.Remove(q);
      }
    }

    /// <summary>
    /// stateSender sends these as bytes, Search as 0 through Pursue as 3, so their order is part of
    /// the replicated state.
    /// </summary>
    private enum GhostState
    {
      Search,
      Idle,
      Attack,
      Pursue
    }
  }
}
