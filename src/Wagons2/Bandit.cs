/*
 * State machine for a roaming thief. Attach waits 60 updates, applies any pending state and, while
 * Settled, runs UpdateBehavior. UpdateBehavior lets a carried item force Search and a nearby
 * worker force Pursue, then runs the handler for the current state. The usual cycle is: Patrol,
 * then Wait, then the stealing handler (shared by Escape and Idle), which paths to a block or
 * track piece on the bandit's own layer and picks up a stack. Next comes Search, which paths
 * beside a BlockObject, then Deliver, which throws the item there, and back to Wait. Steal walks
 * back to HomePosition.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine;

namespace Wagons2
{
    public class Bandit : Gameplay.Creature, Statistics.IDrawable, Game.Terrain.IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable
    {
        /// <summary>
        /// behaviorChannel sends the numeric values, so reordering members changes what a sent byte
        /// means.
        /// </summary>
        private enum BanditState
        {
            Pursue,
            Search,
            Escape,
            Deliver,
            Idle,
            Patrol,
            Wait,
            Steal
        }

        private Profiles.Sender homeCellChannel;
        private Profiles.Sender behaviorChannel;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            // Bandit-specific channels come first, then the health, state and motion channels and
            // the common notifier set.
            buffer.PushAll(homeCellChannel, behaviorChannel, healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        /// <summary>
        /// The carried item is the first SceneObject child; UpdateStealing makes picked-up items
        /// children of the bandit.
        /// </summary>
        private Components.SceneObject GetCarriedItem()
        {
            return FindChild<Components.SceneObject>();
        }

        /// <summary>
        /// Radius for noticing workers: a worker inside it switches the bandit to Pursue, and path
        /// steps into cells near a worker cost 400.
        /// </summary>
        private const float DetectRange = 4f;
        /// <summary>
        /// Larger radius for fleeing decisions: measured around the bandit after a patrol, and
        /// around HomePosition during Steal.
        /// </summary>
        private const float ThreatRange = 10f;
        /// <summary>
        /// Distance ahead along DriftVector where items are picked up and placed, and from where
        /// closeness to targetPosition is measured.
        /// </summary>
        private const float CarryOffset = 0.7f;
        private const float DropOffset = 0.5f;
        private const float ThrowHeight = 1.5f;
        /// <summary>
        /// Compared against a squared distance in FollowPath, so a pickup needs CarryPosition
        /// within about 0.77 of the target.
        /// </summary>
        private const float StealReach = 0.6f;
        private const float WalkSpeed = 1f;
        private const float ChaseSpeed = 1f;
        private const float IdleSpeed = 1f;

        protected override void OnActiveChanged(bool enabled)
        {
            base.OnActiveChanged(enabled);

            if (enabled)
            {
                // Home is wherever the bandit stands each time it becomes active, so it is
                // reassigned on every activation.
                HomePosition = Position2;
            }
        }

        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();
            switch (((Components.SceneObject)this).GetLayer())
            {
                // Only Option2 bandits use Bandit_3 and may take track pieces; every other kind
                // uses Bandit_1 and takes material blocks only.
                case Contracts.Kind.Option1:
                default:
                {
                    renderState = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Bandit_1");
                    canStealTrack = false;

                    break;
                }
                case Contracts.Kind.Option2:
                {
                    renderState = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Bandit_3");
                    canStealTrack = true;

                    break;
                }
            }
        }

        private void InitializeMovement()
        {
            speed = WalkSpeed;
            forwardSpeed = 15f;
            // Created with 2 s; every state that uses the timer restarts it with its own duration
            // in EnterState.
            stateTimer = new Protocols.Countdown(2f, Callbacks.Priority.Low, null, false);
        }

        /// <summary>
        /// Maximum distance from HomePosition at which a found item is still taken; beyond it the
        /// bandit walks home in Steal instead.
        /// </summary>
        protected const float PursuitLimit = 18f;
        protected Microsoft.Xna.Framework.Vector3 HomePosition;

        public Bandit()
            : this(Contracts.Kind.Option1)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // HomePosition travels as a grid tile and is rebuilt with TileToWorld, so a received
            // home snaps to the tile's world position, not the exact spot.
            homeCellChannel = Callbacks.LqFactory.Create<Discord.GridPoint2>(Callbacks.Priority.High,
                entity => Entities.TrackMap.ToTile((entity as Bandit).HomePosition),
                (entity, cell) => (entity as Bandit).HomePosition = Entities.TrackMap.TileToWorld(cell));
            // State travels as its byte value; setting it this way skips EnterState, so timers and
            // paths are not reset.
            behaviorChannel = Callbacks.LqFactory.Create<byte>(Callbacks.Priority.High,
                entity => (byte)(entity as Bandit).state,
                (entity, value) => (entity as Bandit).state = (BanditState)value);
        }

        public Bandit(Contracts.Kind kind)
            : base(1.2f, 1f, 0.9f, new Profiles.Shape(0.4f))
        {
            // Starts with a random heading. pendingState makes the first update after the delay
            // enter Patrol through EnterState, which sets its timer and turn rate.
            rotation.Z = ((Components.SceneObject)this).GetPrimaryService().NextAngle();
            pendingState = BanditState.Patrol;
            ((Components.SceneObject)this).SetLayer(kind);
            InitializeMovement();
        }

        private System.Collections.Generic.LinkedList<Microsoft.Xna.Framework.Vector3> path;
        private System.Collections.Generic.LinkedListNode<Microsoft.Xna.Framework.Vector3> nextWaypoint;
        private Microsoft.Xna.Framework.Vector3 targetPosition;
        private Components.SceneObject targetItem;
        private Gameplay.Worker pursuedWorker;
        private Protocols.Countdown stateTimer;
        private bool canStealTrack;
        private const float FlockSeparation = 0.1f,
        FlockAlignment = 0.5f,
        FlockCohesion = 2f,
        WaypointReach = 1f,
        PatrolTimeRange = 8f,
        MinWaitTime = 0.5f,
        WaitTimeRange = 2f;
        private BanditState state;
        private BanditState? pendingState;
        private bool statisticReported;
        /// <summary>
        /// Passed to IStatisticsFilter.Accepts when deciding whether the next item may be stacked
        /// on top during a pickup.
        /// </summary>
        private int stackLimit = 3;
        private System.Collections.Generic.List<Game.Terrain.PhysicsBody> flock = new System.Collections.Generic.List<Game.Terrain.PhysicsBody>();
        /// <summary>
        /// Both counters count updates. Nothing runs for the first 60 updates, and the tile check
        /// for the statistic runs once every 61 updates (60 decrements, then one check).
        /// </summary>
        private int statisticCheckDelay = 60;
        private int startDelay = 60;

        public void SetFlock(System.Collections.Generic.List<Game.Terrain.PhysicsBody> members)
        {
            // Copies the list, so later changes to the caller's list do not alter the flock.
            flock = new System.Collections.Generic.List<Game.Terrain.PhysicsBody>(members);
        }

        private Microsoft.Xna.Framework.Vector3 CarryPosition()
        {
            // Example: at (2,3,0) with heading (1,0,0), the carry point is (2.7,3,0).
            return Position2 + DriftVector * CarryOffset;
        }

        public override void Attach(Statistics.UpdateContext context)
        {
            // Nothing runs, not even base.Attach, while in the zoom area or during the start
            // delay.
            if (IsInZoomArea)
            {
                return;
            }

            if (startDelay > 0)
            {
                --startDelay;
                return;
            }

            if (pendingState.HasValue)
            {
                EnterState(context, pendingState.Value);
            }

            if (Settled)
            {
                UpdateBehavior(context);
            }

            if (!statisticReported && statisticCheckDelay <= 0)
            {
                // Reported at most once per bandit: standing on an Option4 tile schedules
                // BanditInHell and switches the check off.
                if (context.Input.GetTileAt(Entities.TrackMap.ToTile(WorldPosition)).GetKind() == Contracts.Kind.Option4)
                {
                    Effects.StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.BanditInHell, Statistics.StatisticsCategory.Add, 1f);

                    statisticReported = true;
                }

                statisticCheckDelay = 60;
            }
            else
            {
                statisticCheckDelay--;
            }

            base.Attach(context);
        }

        private void UpdateBehavior(Statistics.UpdateContext context)
        {
            ((Game.Terrain.PhysicsBody)this).Thrust(Microsoft.Xna.Framework.Vector3.Zero);

            // Carrying an item in Pursue, Escape, Patrol, Wait or Steal forces Search, so the item
            // gets delivered.
            if (GetCarriedItem() != null && state != BanditState.Search && state != BanditState.Deliver && state != BanditState.Idle)
            {
                EnterState(context, BanditState.Search);
            }

            Gameplay.Worker worker = context.Input.FindNearestUnit(Position2, DetectRange);
            if (worker != null)
            {
                // Re-entering Pursue on every update while a worker is in range restarts the 1 s
                // timer. Pursuit therefore ends only after the worker has been out of DetectRange
                // for 1 s, and it overrides any other state, including Deliver.
                if ((Position2 - worker.Position2).LengthSquared() < DetectRange*DetectRange)
                {
                    pursuedWorker = worker;
                    EnterState(context, BanditState.Pursue);
                }
            }

            switch (state)
            {
                case BanditState.Pursue:
                {
                    UpdatePursuing(context);

                    break;
                }
                case BanditState.Search:
                {
                    UpdateSearching(context);

                    break;
                }
                case BanditState.Escape:
                case BanditState.Idle:
                {
                    UpdateStealing(context);

                    break;
                }
                case BanditState.Deliver:
                {
                    UpdateDelivering(context);

                    break;
                }
                case BanditState.Patrol:
                {
                    UpdatePatrolling(context);

                    break;
                }
                case BanditState.Wait:
                {
                    UpdateWaiting(context);

                    break;
                }
                case BanditState.Steal:
                {
                    // In Steal, a worker within ThreatRange of HomePosition diverts the bandit to
                    // Escape; otherwise reaching home (reach 1, squared) returns it to Patrol.
                    if (context.Input.FindNearestUnit(HomePosition, ThreatRange) != null)
                    {
                        EnterState(context, BanditState.Escape);
                    }
                    else if (FollowPath(1f))
                    {
                        EnterState(context, BanditState.Patrol);
                    }

                    break;
                }
            }

            // Caps velocity at speed after whichever handler ran.
            ClampVelocity(speed);
        }

        private void EnterState(Statistics.UpdateContext context, BanditState newState)
        {
            // Clearing pendingState means the constructor's request is applied only once. turnRate
            // is reset so that only Patrol turns gradually.
            pendingState = null;
            state = newState;
            // Called after every state change, in the same way the position changes elsewhere are
            // followed by their notifier call.
            behaviorChannel.Remove(this);
            turnRate = 0f;

            switch (newState)
            {
                case BanditState.Search:
                case BanditState.Escape:
                {
                    // Dropping the path makes the Search or stealing handler plan a new one on its
                    // next call.
                    path = null;
                    nextWaypoint = null;

                    break;
                }
                case BanditState.Deliver:
                {
                    stateTimer.Restart(1f);

                    break;
                }
                case BanditState.Pursue:
                {
                    stateTimer.Restart(1f);

                    break;
                }
                case BanditState.Wait:
                {
                    // Wait lasts 0.5 to 2.5 s, e.g. a random 0.25 gives 1 s.
                    stateTimer.Restart(MinWaitTime + WaitTimeRange*(float)seededRandom.NextDouble());

                    break;
                }
                case BanditState.Patrol:
                {
                    turnRate = 0.03f;
                    // Patrol is the only state with a nonzero turnRate. It lasts 1 to 9 s, e.g. a
                    // random 0.5 gives 5 s.
                    stateTimer.Restart(1f + PatrolTimeRange*(float)seededRandom.NextDouble());

                    break;
                }
                case BanditState.Steal:
                {
                    // Plans a route to HomePosition. Without one the bandit patrols instead,
                    // returning early so path and targetPosition stay untouched.
                    path = context.Input.Pathfinder.FindPathWithinLimit(this, Position2, HomePosition, (from, to) => 1f,
                        1, -1, true);

                    if (path == null)
                    {
                        EnterState(context, BanditState.Patrol);
                        return;
                    }

                    targetPosition = HomePosition;
                    nextWaypoint = path.First;

                    break;
                }
            }
        }

        private void UpdatePatrolling(Statistics.UpdateContext context)
        {
            if (flock.Count > 0)
            {
                // Flocking uses separation 0.1, alignment 0.5 and cohesion 2; with an empty flock,
                // nothing steers the bandit in this state.
                var force = ComputeFlockForce(flock, FlockSeparation, FlockAlignment, FlockCohesion);
                Thrust(force);
            }

            stateTimer.Update(context.Time);

            if (stateTimer.IsExpired)
            {
                // When a patrol ends, a nearby worker sends the bandit to the stealing handler
                // through Escape; otherwise it stops in Wait.
                if (context.Input.FindNearestUnit(Position2, ThreatRange) != null)
                {
                    EnterState(context, BanditState.Escape);
                    return;
                }

                EnterState(context, BanditState.Wait);
            }
        }

        private void UpdateWaiting(Statistics.UpdateContext context)
        {
            ((Game.Terrain.PhysicsBody)this).Thrust(Microsoft.Xna.Framework.Vector3.Zero);
            stateTimer.Update(context.Time);

            if (stateTimer.IsExpired)
            {
                if (GetCarriedItem() != null)
                {
                    EnterState(context, BanditState.Search);
                    return;
                }

                EnterState(context, BanditState.Escape);
            }
        }

        private void UpdatePursuing(Statistics.UpdateContext context)
        {
            stateTimer.Update(context.Time);

            if (pursuedWorker == null)
            {
                EnterState(context, BanditState.Wait);
                return;
            }

            if (GetCarriedItem() != null)
            {
                // While children remain, tries to set carried items down at the carry point,
                // leaving the loop at the first refused placement.
                while (GetChildren<Components.SceneObject>().Count() > 0)
                {
                    if (!context.Input.CanPlaceOnPart(GetCarriedItem(), CarryPosition(), true, false))
                    {
                        break;
                    }
                }
            }

            // The worker is forgotten once the 1 s timer runs out without being renewed in
            // UpdateBehavior.
            if (stateTimer.IsExpired)
            {
                pursuedWorker = null;

                if (GetCarriedItem() != null)
                {
                    EnterState(context, BanditState.Search);
                    return;
                }

                EnterState(context, BanditState.Escape);

                return;
            }

            // No distance limit while chasing.
            TryApproach(pursuedWorker.Position2, float.MaxValue);
        }

        private void UpdateDelivering(Statistics.UpdateContext context)
        {
            if (GetCarriedItem() != null)
            {
                stateTimer.Update(context.Time);

                // Faces the drop point for 1 s before throwing.
                FindNearby(targetPosition, 0);

                if (stateTimer.IsExpired)
                {
                    // The carried item is wrapped in a projectile placed 0.5 above the target cell
                    // and added as a child of the bandit.
                    var projectile = new Effects.ThrownProjectile(GetCarriedItem(), true);

                    projectile.Position2 = targetPosition + new Microsoft.Xna.Framework.Vector3(0, 0, 0.5f);

                    AddChild(projectile);

                    EnterState(context, BanditState.Wait);
                }
            }
            else
            {
                EnterState(context, BanditState.Wait);
            }
        }

        private void UpdateSearching(Statistics.UpdateContext context)
        {
            Entities.TrackMap map = context.Input;

            if (path == null)
            {
                // The goal is a cell beside a BlockObject tile. The block may be above only when
                // the cell is at the part height, below only at row 0, or on either side. When
                // accepting a cell, the predicate stores the block cell's world position in
                // targetPosition. Steps into cells with a worker within DetectRange cost 400
                // instead of 1, so routes avoid workers where they can.
                path = map.Pathfinder.FindPathToPredicate(this,
                    base.Position2,
                    cell =>
                    {
                        if (cell.Y == map.GetPartHeight(cell.X) && map.GetTileAtCell(cell.X, cell.Y + 1).GetType() == typeof(Screens.BlockObject))
                        {
                            targetPosition = Entities.TrackMap.CellToWorld(cell.X, cell.Y + 1);
                            return true;
                        }

                        if (cell.Y == 0 && map.GetTileAtCell(cell.X, cell.Y - 1).GetType() == typeof(Screens.BlockObject))
                        {
                            targetPosition = Entities.TrackMap.CellToWorld(cell.X, cell.Y - 1);
                            return true;
                        }

                        if (map.GetTileAtCell(cell.X + 1, cell.Y).GetType() == typeof(Screens.BlockObject))
                        {
                            targetPosition = Entities.TrackMap.CellToWorld(cell.X + 1, cell.Y);
                            return true;
                        }

                        if (map.GetTileAtCell(cell.X - 1, cell.Y).GetType() == typeof(Screens.BlockObject))
                        {
                            targetPosition = Entities.TrackMap.CellToWorld(cell.X - 1, cell.Y);
                            return true;
                        }

                        return false;
                    },
                    (from, to) => map.FindNearestUnit(map.GetTileCenter(to), DetectRange) != null ? 400f : 1f,
                    -1,
                    -1,
                    true);

                // Height is zeroed so the target lies on the ground plane.
                targetPosition.Z = 0f;

                if (path == null)
                {
                    EnterState(context, BanditState.Patrol);
                    return;
                }

                nextWaypoint = path.First;
            }

            // Arrival uses reach 0.5 (squared), i.e. CarryPosition within about 0.71 of the block.
            if (FollowPath(0.5f))
            {
                EnterState(context, BanditState.Deliver);
            }
        }

        private void UpdateStealing(Statistics.UpdateContext context)
        {
            Entities.TrackMap map = context.Input;

            // Replans when there is no path or target, when the target is no longer Selectable, or
            // when another node now sits at targetPosition.
            if ((path == null || targetItem == null || !targetItem.Selectable || map.GetNodeAt(targetPosition, false) != targetItem))
            {
                path = map.Pathfinder.FindPathToPredicate(this, WorldPosition,
                    cell =>
                    {
                        // Accepts a cell holding a node on a tile of the bandit's own layer kind,
                        // where the node is a MaterialBlock, or a TrackPiece for bandits allowed
                        // to take track.
                        var node = map.GetNodeAt(map.GetTileCenter(cell), true);

                        return node != null && map.GetTileAt(Entities.TrackMap.ToTile(node.WorldPosition)).GetKind() == ((Components.SceneObject)this).GetLayer() &&
                               (node is Game.Terrain.MaterialBlock ||
                                (canStealTrack && node is Game.Terrain.TrackPiece));
                    },
                    (from, to) => map.FindNearestUnit(map.GetTileCenter(to), DetectRange) != null ? 400f : 1f,
                    37,
                    -1,
                    true);

                if (path == null)
                {
                    EnterState(context, BanditState.Patrol);
                    return;
                }

                // The chosen item is the node at the path's last waypoint.
                targetItem = map.GetNodeAt(path.Last.Value, true);

                if (targetItem != null)
                {
                    // Targets on another layer, or more than 18 from home, are dropped for the
                    // walk home in Steal; an item 20 away, for example, triggers this.
                    if (map.GetTileAt(Entities.TrackMap.ToTile(targetItem.WorldPosition)).GetKind() != ((Components.SceneObject)this).GetLayer() ||
                    (targetItem.WorldPosition - HomePosition).Length() > PursuitLimit)
                    {
                        EnterState(context, BanditState.Steal);
                        return;
                    }
                }

                if (targetItem == null)
                {
                    EnterState(context, BanditState.Patrol);
                    return;
                }

                targetPosition = targetItem.WorldPosition;
                nextWaypoint = path.First;
            }

            if (FollowPath(StealReach))
            {
                Microsoft.Xna.Framework.Vector3 carryPosition = CarryPosition();
                Components.SceneObject item = map.GetNodeForPlacement(carryPosition, false, false, this);
                bool stolen = false;

                // Parents the item at the carry point to the bandit. It keeps stacking further
                // items found there only while the current item is an IStatisticsFilter that
                // accepts the next one under stackLimit.
                while (item != null)
                {
                    item.Parent = this;
                    stolen = true;

                    Components.SceneObject next = map.GetNodeForPlacement(carryPosition, false, false, this);

                    if (next == null || !(item is Statistics.IStatisticsFilter) || !(item as Statistics.IStatisticsFilter).Accepts(next, stackLimit))
                    {
                        break;
                    }

                    item = next;
                }

                // The sound and the StolenCommodities statistic fire once per pickup, however many
                // items were stacked.
                if (stolen)
                {
                    Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_bandit_steals", WorldPosition, CurrentTile);

                    Effects.StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.StolenCommodities, Statistics.StatisticsCategory.Add, 1f);
                }
            }
        }

        /// <summary>
        /// Moves to the next waypoint once within about 0.71 (squared distance 0.5) and steers
        /// toward it, returning false. After the last waypoint it steers at targetPosition and
        /// returns true when CarryPosition is within the square root of reach; reach 1 means a
        /// distance under 1.
        /// </summary>
        private bool FollowPath(float reach)
        {
            if (nextWaypoint != null)
            {
                if ((Position2 - nextWaypoint.Value).LengthSquared() < 0.5f)
                {
                    nextWaypoint = nextWaypoint.Next;
                }
            }

            if (nextWaypoint != null)
            {
                FindNearby(nextWaypoint.Value, 0);
                return false;
            }

            FindNearby(targetPosition, 0);

            return ((CarryPosition() - targetPosition).LengthSquared() < reach);
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);

            bool carrying = false;

            // Base clip speed, replaced below while moving.
            renderState.SetSpeed(0.06f);

            // Rocks and barrels keep the plain walk and idle clips even while held.
            if (GetCarriedItem() != null && !(GetCarriedItem() is Gameplay.Rock) && !(GetCarriedItem() is Gameplay.Barrel))
            {
                carrying = true;
            }

            // Moving means squared speed over 0.5. Clip speed is then 0.15 divided by speed, e.g.
            // 0.15 at speed 1 and 0.1 at speed 1.5.
            if (Velocity2().LengthSquared() > 0.5f)
            {
                if (carrying)
                {
                    renderState.Play(Contracts.AnimationData.Type.Carry);
                }
                else
                {
                    renderState.Play(Contracts.AnimationData.Type.Walk);
                }

                renderState.SetSpeed(0.15f/Velocity2().Length());
            }
            else if (carrying)
            {
                renderState.Play(Contracts.AnimationData.Type.IdleCarry);
            }
            else
            {
                renderState.Play(Contracts.AnimationData.Type.Idle);
            }

            if (GetCarriedItem() != null)
            {
                foreach (var child in GetChildren<Components.SceneObject>())
                {
                    // Keeps each held child's animation matched to the bandit's current clip.
                    if (!child.RenderState.IsSynced(-1, RenderState.GetAnimationType(), RenderState))
                    {
                        child.RenderState.Match(renderState);
                    }
                }
            }
        }

        public override void Stop()
        {
            base.Stop();

            float height = -0.2f;

            // Stacks children upward from -0.2, each placed at the running total of the heights
            // below it; heights 0.4 then 0.3 give positions -0.2 and 0.2.
            foreach (Components.SceneObject child in Children)
            {
                child.SetVelocity(Microsoft.Xna.Framework.Vector3.Zero);
                child.RenderState.Play(Contracts.AnimationData.Type.Carry);
                child.Position2 = new Microsoft.Xna.Framework.Vector3(0, 0, height);
                height += child.RenderState.GetHeight();
            }
        }

        public int GetRenderLayer()
        {
            return 10;
        }

        /// <summary>
        /// Open and close draw the same model with different permission values, Combo139 here and
        /// Combo72 below.
        /// </summary>
        public void PlayOpenAnimation(Interop2.FrameContext frame)
        {
            renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo139);
        }

        public void PlayCloseAnimation(Interop2.FrameContext frame)
        {
            renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo72);
        }
    }
}
