/*
 * Base path-following behaviour for workers. Its routes use tile costs that favour free, centred
 * tiles. Execute and TryAim run the base path step, and while that step returns this behaviour
 * they let the worker dash if a bonus flag allows it. TryAim first looks for a nearby blocker and
 * hands over to a WagonBlockBehavior if it finds one. The random roller is static, so all
 * instances share it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Presentation;
using Protocols;
using Statistics;

namespace Scripting
{
    public abstract class AimingBehaviour : PathBehaviour<Worker>
    {
        /// <summary>
        /// Step limit passed to the pathfinder by the UpdateContext overload.
        /// </summary>
        private const int MaxPathLength = 35;

        public bool hasAimBonus;
        public bool hasRangeBonus;

        private static Profiles.Loader random = new Profiles.Loader();

        /// <summary>
        /// Percent chance that a path end the search reaches is taken (see TakesPathChoice); at 100
        /// the first end found is taken.
        /// </summary>
        public int PathChoiceChance = 100;

        protected bool TakesPathChoice()
        {
            return random.NextIntBelow(100) < PathChoiceChance;
        }

        public AimingBehaviour(LinkedList<Vector3> path, Vector3 destination) : base(path, destination)
        {
            // hasAimBonus is switched on whenever the game allows reconnects; both constructors
            // apply the same rule.
            if (GameContext.GetCurrent().AllowReconnect)
            {
                hasAimBonus = true;
            }
        }

        public AimingBehaviour()
        {
            if (GameContext.GetCurrent().AllowReconnect)
            {
                hasAimBonus = true;
            }
        }

        /// <summary>
        /// Every worker gets the same cost of 0.6.
        /// </summary>
        protected override float GetCost(Worker worker)
        {
            return 0.6f;
        }

        protected static LinkedList<Vector3> FindPath(UpdateContext context, Worker worker, Vector3 target, int scale = 1)
        {
            HashSet<GridPoint2> occupied = context.Input.GetOccupiedTiles(worker);

            // Each step costs 1, plus 10 if the tile is in the occupied set (else 1), plus 100 if
            // its centre is not near the middle. Example: a free centred tile costs 2 and an
            // occupied off-centre one costs 111, so routes keep to tile centres.
            return context.Input.Pathfinder.FindPathWithinLimit(worker, worker.WorldPosition, target,
                (from, to) => 1 + (occupied.Contains(to) ? 10 : 1) + (TrackMap.IsNearCenter(context.Input.GetTileCenter(to), 0.9f) ? 0 : 100),
                scale, MaxPathLength, true);
        }

        protected static LinkedList<Vector3> FindPath(TrackMap map, Worker worker, Vector3 target, float scale = 1f)
        {
            HashSet<GridPoint2> occupied = map.GetOccupiedTiles(worker);

            // Same cost rule as above, but the search is bounded by a radius of 35 instead of a
            // step count.
            return map.Pathfinder.FindPathWithinRadius(worker, worker.WorldPosition, target,
                (from, to) => 1 + (occupied.Contains(to) ? 10 : 1) + (TrackMap.IsNearCenter(map.GetTileCenter(to), 0.9f) ? 0 : 100),
                scale, 35f, true);
        }

        protected static LinkedList<Vector3> FindPath(UpdateContext context, Worker worker, Vector3 target, float scale = 1f)
        {
            // context.Input is the TrackMap, so this forwards to the radius-bounded overload.
            return FindPath(context.Input, worker, target, scale);
        }

        protected override void MoveTo(Worker worker, Vector3 target, bool immediate = false)
        {
            // The immediate flag is ignored; movement always goes through Thrust.
            worker.Thrust(target);
        }

        /// <summary>
        /// Turns the worker on the spot to look at the position.
        /// </summary>
        protected void FaceToward(Worker worker, Vector3 position)
        {
            Vector3 direction = position - worker.WorldPosition;
            // A position straight above or below gives no heading, so the facing is left
            // unchanged.
            if (direction.X != 0f || direction.Y != 0f)
            {
                worker.SetVelocity(new Vector3(0f, 0f, (float)System.Math.Atan2(direction.Y, direction.X)));
            }
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            BehaviorResult<Worker> result = base.Execute(context, worker);

            // A result equal to this means the behaviour carries on, and only then is a dash
            // tried.
            if (result == this && hasAimBonus)
            {
                worker.TryDash();
            }

            return result;
        }

        public BehaviorResult<Worker> TryAim(UpdateContext context, Worker worker)
        {
            BehaviorResult<Worker> result = TryAimAtOwner(context, worker);

            if (result != null)
            {
                return result;
            }

            result = base.Execute(context, worker);

            if (result == this && hasAimBonus)
            {
                worker.TryDash();
            }
            else if (result == this && hasRangeBonus && context.Input.HasUnitInRadius(worker.WorldPosition, 4f))
            {
                worker.TryDash();
            }

            return result;
        }

        public BehaviorResult<Worker> TryAimAtOwner(UpdateContext context, Worker worker)
        {
            ExplodingProjectile projectile = context.Input.FindBlockerNear(worker.WorldPosition, 1f);

            // A blocker within 1 unit replaces this behaviour; returning null tells TryAim to
            // carry on.
            if (projectile != null)
            {
                return new WagonBlockBehavior(projectile.GetRadius());
            }

            return null;
        }
    }
}
