/*
 * A herd animal driven by a timed three-state machine of Wander, Herd and Flee. Attach runs each
 * update: it applies a pending state, advances the countdown, moves to the next state on expiry,
 * checks for threats, then applies the current state's movement before the base update. AssignHerd
 * supplies the flock and whether there is a leader. The herd list replicates through the Behavior
 * sender, and Add picks walk or idle animation from speed.
 */
using Microsoft.Xna.Framework;

using System;
using System.Collections.Generic;

using Callbacks;
using Components;
using Contracts;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Wagons;

namespace Wagons2
{
  public class Cow : Creature, IShopReceiver, IEntityMover, IAnimatable, Scripting.IUpdatable, IRenderVisitor, Statistics.IDrawable, IInteractive
  {
    private const float ThreatRadius = 4f;

    private const float ThreatRadiusSquared = 16f;

    private const float WalkSpeed = 0.1f;

    private const float SeparationWeight = 0.125f;

    private const float FlockRadius = 4f;

    /// <summary>
    /// SetState draws each duration as a minimum plus a random fraction of a range. Herd lasts 2 to
    /// 9 s and Wander 4 to 19 s; with a leader, Wander lasts 1 to 6 s and Herd 12 to 32 s.
    /// </summary>
    private const float HerdMinDuration = 2f;

    private const float HerdDurationRange = 7f;

    private const float WanderMinDuration = 4f;

    private const float WanderDurationRange = 15f;

    private const float LedWanderMinDuration = 1f;

    private const float LedWanderDurationRange = 5f;

    private const float LedHerdMinDuration = 12f;

    private const float LedHerdDurationRange = 20f;

    private Countdown timer;

    private List<PhysicsBody> herd;

    protected Sender Behavior;

    private readonly float fleeDuration = 1f;

    private CowState state;

    /// <summary>
    /// Holds the state to enter on the next Attach, and SetState clears it. Setup seeds Wander, so
    /// the first update starts the timer.
    /// </summary>
    private CowState? pendingState;

    private SceneObject threat;

    private bool statReported;

    /// <summary>
    /// Set by AssignHerd when a leader is given. It stretches herding, shortens wandering and turns
    /// off threat checks.
    /// </summary>
    private bool hasLeader;

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(Behavior, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
    }

    public override Vector3 GetLookOffset()
    {
      return new Vector3(0f, 0f, 1.1f);
    }

    private void Setup()
    {
      renderState = base.GetPrimaryService().LoadModel("Cow_1");
      soundName = "sfx_cow";
      turnRate = 0.01f;
      speed = WalkSpeed;
      pendingState = new CowState?(CowState.Wander);
      rotation.Z = base.GetPrimaryService().NextAngle();
      InvalidateMatrix();
      herd = new List<PhysicsBody>();
      timer = new Countdown(4f, Priority.Low, null, false);
      base.Selectable = true;
    }

    public override void Initialize()
    {
      base.Initialize();
      // The herd list is sent whole. A received list replaces the field, with entries looked up
      // through base.FindById.
      Behavior = NetSerializers.CreateSender<PhysicsBody>(Priority.High, (ValueFactory<List<PhysicsBody>>)((Context q) => ((Cow)q).herd), (ItemHandler<List<PhysicsBody>>)((Context q, List<PhysicsBody> r) => ((Cow)q).herd = r), base.FindById);
    }

    public Cow()
      : base(1.5f, 1f, 0.9f, new Shape(0.5f))
    {
      Setup();
    }

    private void SetState(UpdateContext q, CowState r)
    {
      pendingState = null;
      switch (r)
      {
        case CowState.Flee:
        {
          timer.Duration = fleeDuration;
          PlaySound(false, "cowFlee");
          break;
        }
        // Example without a leader: a NextDouble of 0.5 gives Wander 4 + 7.5 = 11.5 s and Herd 2 +
        // 3.5 = 5.5 s.
        case CowState.Wander:
        {
          if (hasLeader)
          {
            timer.Duration = 1f + 5f * (float)seededRandom.NextDouble();
          }
          else
          {
            timer.Duration = 4f + 15f * (float)seededRandom.NextDouble();
          }
          break;
        }
        case CowState.Herd:
        {
          if (hasLeader)
          {
            timer.Duration = 12f + 20f * (float)seededRandom.NextDouble();
          }
          else
          {
            timer.Duration = 2f + 7f * (float)seededRandom.NextDouble();
          }
          break;
        }
      }
      // Every call restarts the countdown, including a change into Flee, which lasts fleeDuration
      // (1 s).
      timer.Start();
      state = r;
    }

    private CowState NextState()
    {
      // Flee and Wander both lead to Herd, and Herd leads back to Wander. Flee is entered only
      // from the threat check.
      switch (state)
      {
        case CowState.Wander:
        {
          return CowState.Herd;
        }
        case CowState.Flee:
        {
          return CowState.Herd;
        }
        case CowState.Herd:
        default:
        {
          return CowState.Wander;
        }
      }
    }

    public void AssignHerd(List<PhysicsBody> q, PhysicsBody r)
    {
      // The list's contents are copied in, so later changes to q do not reach this cow.
      herd.Clear();
      herd.AddRange(q);
      hasLeader = r != null;
      Behavior.Remove(this);
    }

    public override void Attach(UpdateContext q)
    {
      // In the zoom area or while parented, for example tethered to a worker, the whole update is
      // skipped, base.Attach included, so timers and movement freeze.
      if (base.IsInZoomArea || base.Parent != null)
      {
        return;
      }
      if (pendingState.HasValue)
      {
        SetState(q, pendingState.Value);
      }
      timer.Update(q.Time);
      if (timer.IsExpired)
      {
        SetState(q, NextState());
        // Checked only when the timer expires. A non-Walrus cow whose tile under its world
        // position is of kind Option5 schedules CowsInSpace once.
        if (!(this is Walrus))
        {
          if (!statReported)
          {
            if (q.Input.GetTileAt(TrackMap.ToTile(this.WorldPosition)).GetKind() == Kind.Option5)
            {
              StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.CowsInSpace, StatisticsCategory.Add, 1f, null, null);
              statReported = true;
            }
          }
        }
      }
      // A threat is any Worker, Bandit or RockTile within 4. A cow with a leader never flees, and
      // a fleeing cow does not check again until the 1 s flee ends and Herd begins.
      if (state != CowState.Flee && !hasLeader)
      {
        SceneObject sceneObject = q.Input.FindNearestNode(this.Position2, (Func<SceneObject, bool>)((SceneObject s) => s is Worker || s is Bandit || s is RockTile), 4f);
        if (sceneObject != null)
        {
          threat = sceneObject;
          SetState(q, CowState.Flee);
        }
      }
      switch (state)
      {
        case CowState.Flee:
        {
          TryApproach(threat.Position2, 4f);
          break;
        }
        case CowState.Herd:
        {
          // With an empty herd nothing is applied, so the cow keeps its current velocity, which is
          // still capped below.
          if (herd.Count > 0)
          {
            Vector3 u = ComputeFlockForce(this.herd, 0.1f, 0.125f, 4f);
            Thrust(u);
          }
          break;
        }
        // Wander zeroes thrust and velocity, so a wandering cow stands still.
        case CowState.Wander:
        {
          ((PhysicsBody)this).Thrust(Vector3.Zero);
          ((PhysicsBody)this).Velocity(Vector3.Zero);
          break;
        }
      }
      ClampVelocity(speed);
      base.Attach(q);
    }

    public override void Destroy()
    {
      base.Destroy();
    }

    public override void Add(FrameContext q)
    {
      base.Add(q);
      if (base.Parent is Worker)
      {
        return;
      }
      UpdateAnimation(q);
    }

    protected virtual void UpdateAnimation(FrameContext q)
    {
      // At 0.1 units per step the speed factor is 0.12 / 0.1 = 1.2. At 0 the float division gives
      // infinity, but Idle is played in that case.
      float num = Velocity2().Length();
      renderState.SetSpeed(0.12f / num);
      if (num > 0.002f)
      {
        RenderState.Play(AnimationData.Type.Walk);
      }
      else
      {
        RenderState.Play(AnimationData.Type.Idle);
      }
    }

    protected override void OnSpawn()
    {
      base.GetTertiaryService().PlaySoundByName("sfx_animal_pickup_cow", new Vector3?(WorldPosition), CurrentTile, (string)null);
    }

    public int GetRenderLayer()
    {
      return 10;
    }

    public void PlayOpenAnimation(FrameContext q)
    {
      renderState.Draw(TransformMatrix, q.Input2, Permissions.Combo139);
    }

    public void PlayCloseAnimation(FrameContext q)
    {
      renderState.Draw(TransformMatrix, q.Input2, Permissions.Combo72);
    }

    private enum CowState
    {
      Wander,
      Herd,
      Flee
    }
  }
}
