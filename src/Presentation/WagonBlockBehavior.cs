/*
 * Holds several worker behaviours that plan a path on demand and then step along it through the
 * base AimingBehaviour. They cover waiting off a blocker, carrying an item to a wagon, entering a
 * shield zone, wandering with heart eyes, chasing another worker and walking to bolt tiles. Each
 * one plans only when it has no path, and those that follow a moving target also replan when the
 * target moves. Task behaviours fall back with an ErrorReason when no path exists, while wandering
 * and chasing simply end. Most of them return null while the view is zoomed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Components;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Wagons2;

namespace Presentation
{
    /// <summary>
    /// Moves the worker to a tile with no blocker nearby, then stands there until its time runs
    /// out.
    /// </summary>
    internal class WagonBlockBehavior : AimingBehaviour
    {
        /// <summary>
        /// Seconds remaining. The counter drops by game time on every Execute, including while the
        /// worker is still walking.
        /// </summary>
        private double timeLeft;

        public WagonBlockBehavior(double time)
        {
            timeLeft = time;
            this.hasAimBonus = true;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            timeLeft -= context.Time.ElapsedGameTime.TotalSeconds;

            if (!this.HasPath())
            {
                var position = worker.WorldPosition;

                // A tile qualifies when FindBlockerNear finds nothing within 1 unit of its world
                // centre.
                var path = context.Input.Pathfinder.FindPathToPredicate(worker, position, (tile) => context.Input.FindBlockerNear(TrackMap.TileToWorld(tile), 1F) == null, (Func<GridPoint2, GridPoint2, float>)null, 35, -1, true);

                if (path != null)
                    this.SetPath(path);
                else
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoWagonAccess);
            }

            this.hasAimBonus = true;

            var result = base.Execute(context, worker);

            if (result == null)
                ((PhysicsBody)worker).Thrust(Vector3.Zero);

            // The behaviour ends only when the worker has arrived and the time is used up. For
            // example, with 2 s given and arrival after 0.5 s, it keeps returning itself for about
            // 1.5 s more.
            if (result == null && this.timeLeft <= 0)
                return null;

            return this;
        }
    }

    /// <summary>
    /// Walks the worker to a wagon and hands over the carried item once it is close enough.
    /// </summary>
    internal class CarryToWagonBehavior : AimingBehaviour
    {
        /// <summary>
        /// Radius around the wagon within which a path may end; used by both CanReach and Execute.
        /// </summary>
        private const float ReachDistance = 1.75F;

        private WagonBase wagon;
        /// <summary>
        /// The wagon position recorded at construction, used to detect a moving wagon.
        /// </summary>
        private Vector3 wagonPosition;
        private SceneObject item;
        /// <summary>
        /// Passed to DeliverTo; the two-argument constructor uses int.MaxValue.
        /// </summary>
        private int limit;

        /// <summary>
        /// Tests whether a path exists that ends within ReachDistance of the wagon, with the limit
        /// converted to float.
        /// </summary>
        public static bool CanReach(TrackMap map, Worker worker, WagonBase wagon, int limit)
        {
            return map.Pathfinder.FindPathWithinRadius(worker, worker.WorldPosition, wagon.WorldPosition, (Func<GridPoint2, GridPoint2, float>)null, ReachDistance, (float)limit, false) != null;
        }

        public CarryToWagonBehavior(SceneObject item, WagonBase wagon)
            : this(item, wagon, int.MaxValue)
        {
        }

        /// <summary>
        /// A precomputed path, when given, is used directly, so the first Execute does not plan
        /// again.
        /// </summary>
        public CarryToWagonBehavior(LinkedList<Vector3> path, SceneObject item, WagonBase wagon, int limit)
        {
            if (path != null)
                this.SetPath(path, wagon.WorldPosition);
            this.limit = limit;
            this.item = item;
            this.wagonPosition = wagon.WorldPosition;
            this.wagon = wagon;
            this.ArrivalRadius = 0.7F;
        }

        public CarryToWagonBehavior(SceneObject item, WagonBase wagon, int limit)
            : this(null, item, wagon, limit)
        {
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            // Ends if the wagon refuses the item or the worker now carries a different object.
            if (!this.wagon.CanTake(worker.GetCarriedItem()) || this.item != worker.GetCarriedItem())
                return null;

            // Replans when there is no path or the wagon is more than 0.25 units (0.0625 squared)
            // from the position recorded at construction.
            if (!this.HasPath() || (this.wagonPosition - this.wagon.WorldPosition).LengthSquared() > 0.0625F)
            {
                var path = FindPath(context.Input, worker, this.wagon.WorldPosition, ReachDistance);
                if (path != null)
                    this.SetPath(path, this.wagon.WorldPosition);
                else
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoWagonAccess);
            }

            var result = base.Execute(context, worker);

            if (result == null)
            {
                // Arrived: the item is delivered up to `limit` and the behaviour ends.
                worker.DeliverTo(this.wagon, this.limit);
                return null;
            }
            return result;
        }
    }

    /// <summary>
    /// Moves the worker to a tile inside a shield zone: either the active building's zone or one
    /// around any TankWagon on the first track.
    /// </summary>
    internal class ShieldGuardBehavior : AimingBehaviour
    {
        /// <summary>
        /// Shrinks each shield radius; for example, a strength of 5 gives a reach of 3.5, stored
        /// squared as 12.25.
        /// </summary>
        const float margin = 1.5F;

        public ShieldGuardBehavior()
        {
            this.ArrivalRadius = 0.1F;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            if (!this.HasPath())
            {
                var zones = new List<Effects.Pair<Vector3, float>>();
                var building = context.Input.GetActiveBuilding();
                if (building != null)
                {
                    var reach = building.GetShieldStrength() - margin;
                    zones.Add(Effects.PairFactory.Create(building.WorldPosition, reach * reach));
                }
                if (context.Input.Tracks.Count > 0)
                {
                    foreach (WagonBase wagon in context.Input.Tracks[0].GetWagons())
                    {
                        if (wagon is TankWagon)
                        {
                            var reach = (wagon as TankWagon).GetShieldStrength() - margin;
                            zones.Add(Effects.PairFactory.Create(wagon.WorldPosition, reach * reach));
                        }
                    }
                }

                // Accepts the first tile whose world centre lies within any of the zones, compared
                // by squared distance.
                var path = context.Input.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, (end) =>
                {
                    Vector3 endVec = TrackMap.TileToWorld(end);

                    for (int i = 0; i < zones.Count; i++)
                    {
                        var target = zones[i].Second;
                        if ((endVec - zones[i].First).LengthSquared() <= target)
                            return true;
                    }
                    return false;
                }, (Func<GridPoint2, GridPoint2, float>)null, -1, -1, true);

                if (path != null)
                    this.SetPath(path);
                else
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoShieldAccess);
            }

            var result = base.Execute(context, worker);

            if (result == null)
                return null;
            return result;
        }
    }

    /// <summary>
    /// Wanders while showing a "Hearteyes" emote, steadily raising the worker's vertical velocity
    /// component as it moves.
    /// </summary>
    public class HeartEyesBehavior : AimingBehaviour
    {
        float faceTarget;
        bool firsttime = true;

        public HeartEyesBehavior()
        {
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            if (!this.HasPath())
            {
                worker.ShowEmote("Hearteyes");
                var pos = worker.WorldPosition;
                var startTile = TrackMap.ToTile(pos);
                var random = new Loader();
                // A new distance threshold is drawn on each replan, so each trip ends at a
                // different distance.
                var distThreshold = random.NextIntInRange(4, 10);
                var path = context.Input.Pathfinder.FindPathToPredicate(worker, pos, (end) =>
                {
                    return end.DistanceTo(startTile) > distThreshold;
                }, (cur, next) => 1 + (TrackMap.IsNearCenter(context.Input.GetTileCenter(next), 0.9F) ? 0 : 100), 40, -1, true);

                if (path != null)
                    this.SetPath(path);
                else
                    return null;
            }

            var result = base.Execute(context, worker);

            // The first call seeds faceTarget from the current Z velocity. Each later call adds
            // 0.01 per elapsed millisecond, for example 0.16 in a 16 ms frame, and writes it back
            // as the velocity's Z.
            var faceDir = worker.Velocity();
            if (firsttime)
            {
                this.faceTarget = faceDir.Z;
                this.firsttime = false;
            }
            else
            {
                this.faceTarget += 0.01F * (float)context.Time.ElapsedGameTime.TotalMilliseconds;
            }
            faceDir.Z = this.faceTarget;
            ((SceneNode)worker).SetVelocity(faceDir);

            if (result == null)
                return null;
            return result;
        }
    }

    /// <summary>
    /// Chases another worker, replanning when the target moves, and dashes once it reaches it.
    /// </summary>
    public class AngryChaseBehavior : AimingBehaviour
    {
        Worker target;
        Vector3 lastTarget;

        public AngryChaseBehavior(Worker target)
        {
            this.target = target;
            this.lastTarget = target.WorldPosition;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            // Ends at once if the target has been removed or GetFirstUpdate returns false.
            if (this.target.Removed || !worker.GetFirstUpdate())
                return null;

            // Replans when the target is more than √5 ≈ 2.24 units from where the last path was
            // aimed, and records that new spot.
            if (!this.HasPath() || (this.lastTarget - this.target.WorldPosition).LengthSquared() > 5F)
            {
                worker.ShowEmote("Angry");
                var path = FindPath(context, worker, this.target.WorldPosition, 1);
                this.lastTarget = this.target.WorldPosition;
                if (path != null)
                    this.SetPath(path, this.target.WorldPosition);
                else
                    return null;
            }
            var result = base.Execute(context, worker);

            if (result == null)
            {
                // On reaching the target the worker tries a dash and the chase ends.
                worker.TryDash();
                return null;
            }
            return result;
        }
    }

    /// <summary>
    /// Walks the worker to one of the given tiles or, when none are given, to any tile holding a
    /// ScrewPart.
    /// </summary>
    internal class BoltTargetBehavior : AimingBehaviour
    {
        HashSet<GridPoint2> surroundings;

        public BoltTargetBehavior(HashSet<GridPoint2> s)
        {
            this.surroundings = s;

            this.ArrivalRadius = 0.1F;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            if (!this.HasPath())
            {
                LinkedList<Vector3> path = null;
                var occupied = context.Input.GetOccupiedTiles(worker);
                // Step cost: a free, centred tile costs 2, an occupied centred one 11, and a free
                // off-centre one 102. Occupied and off-centre tiles are therefore avoided.
                Func<GridPoint2, GridPoint2, float> cost = (cur, next) => 1 + (occupied.Contains(next) ? 10 : 1) + (TrackMap.IsNearCenter(context.Input.GetTileCenter(next), 0.9F) ? 0 : 100);
                // A null or empty tile set switches the goal to tiles that contain a ScrewPart
                // child.
                if (this.surroundings != null && this.surroundings.Count > 0)
                {
                    path = context.Input.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, (end) =>
                    {
                        return this.surroundings.Contains(end);
                    }, cost, 30, -1, true);
                }
                else
                {
                    path = context.Input.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, (end) => context.Input.GetTileAt(end).FindChild<ScrewPart>() != null, cost, 30, -1, true);
                }

                if (path != null)
                    this.SetPath(path);
                else
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoBoltAccess);
            }

            var result = base.Execute(context, worker);

            if (result == null)
                return null;
            return result;
        }
    }

}
