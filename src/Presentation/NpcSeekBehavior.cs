/*
 * Sends a worker carrying a barrel or a rock to the nearest creature that will accept an
 * interaction with that item. FindTarget scans a square around the worker, keeps the best-weighted
 * eligible creature and plans a path to it using the planner's step estimate. Execute searches
 * again whenever the target is missing or no longer accepts the item. After aiming completes it
 * faces the target, and it stays active only while the worker is close and the target is alive.
 */
using System;

using Microsoft.Xna.Framework;

using App.Contracts;
using Components;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Scripting;
using Statistics;
using Wagons2;

namespace Presentation
{
    internal class NpcSeekBehavior : AimingBehaviour
    {
        SceneObject target;
        WagonWorkPlanner planner;
        /// <summary>
        /// The query square has sides of 2 × 19 = 38, and only candidates whose weighted squared
        /// distance is under 19² = 361 qualify.
        /// </summary>
        float searchRadius = 19F;

        public NpcSeekBehavior(WagonWorkPlanner planner)
        {
            this.planner = planner;
        }

        private bool FindTarget(Worker worker, TrackMap map)
        {
            var pos = worker.WorldPosition;
            AreaQuery range = new AreaQuery(new Vector2(worker.WorldPosition.X, pos.Y), 2F * this.searchRadius, 2F * this.searchRadius);
            var closestDistance = this.searchRadius * this.searchRadius;
            this.target = null;
            map.Query((IEntity obj) =>
            {
                float dist = (obj.WorldPosition - pos).LengthSquared();
                // These types have their squared distance multiplied by 0.1, so they win over
                // nearer creatures: a bandit at 10 units (100 → 10) beats a creature at 4 units
                // (16).
                if (obj is Bandit || obj is BlobCreature || obj is RockTile)
                    dist *= 0.1F;

                // These animal types are skipped as candidates.
                if (obj is Duck || obj is Flamingo || obj is Bird || obj is Snowman)
                    return true;

                var creature = obj as Creature;
                // The test uses strict `<`, so a later creature at equal weighted distance does
                // not replace an earlier one. Hidden creatures, and those that refuse the carried
                // item, are ignored.
                if (creature != null && !((SceneObject)creature).Hidden && dist < closestDistance && creature.CanInteractWith(worker, worker.GetCarriedItem()))
                {
                    this.target = creature;
                    closestDistance = dist;
                }
                return true;
            }, ref range);

            if (this.target != null)
            {
                var path = map.Pathfinder.FindPathWithinLimit(worker, pos, this.target.WorldPosition, new Func<GridPoint2, GridPoint2, float>(this.planner.EstimatePingStep), 1, -1, true);
                if (path != null)
                {
                    this.SetPath(path, this.target.WorldPosition);
                    return true;
                }
            }
            return false;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            // Only a carried Barrel or Rock keeps this behaviour running; anything else ends it.
            if (worker.GetCarriedItem() == null || !(worker.GetCarriedItem() is Barrel) && !(worker.GetCarriedItem() is Gameplay.Rock))
                return null;

            // Motion is reset before searching, so the worker does not keep drifting along an old
            // path.
            if (this.target == null || !this.target.CanInteractWith(worker, worker.GetCarriedItem()))
            {
                worker.ResetMotion();
                if (!this.FindTarget(worker, context.Input))
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoNPCFound);
            }

            var result = this.TryAim(context, worker);

            // Arrived: the worker turns to face the target and the path is dropped.
            if (result == null)
            {
                this.FaceToward(worker, this.target.WorldPosition);
                this.ClearPath();
                // 3.5 is a squared distance, about 1.87 units; if the worker is farther than that,
                // or the creature is dead, the behaviour ends. Otherwise it keeps running.
                if ((worker.WorldPosition - this.target.WorldPosition).LengthSquared() > 3.5F)
                    return null;
                if (this.target is Creature && (this.target as Creature).IsDead)
                    return null;
                return this;
            }
            return result;
        }

        /// <summary>
        /// Stops the worker's motion when the behaviour ends.
        /// </summary>
        public override void OnEnd(Worker worker, TrackMap map)
        {
            base.OnEnd(worker, map);
            worker.ResetMotion();
        }
    }
}
