/*
 * Keeps a worker near the head of the first track. When it has no path, or has drifted more than 6
 * units from the head, it plans a new path there and follows it until the base step reports
 * arrival. After that it holds still with zero thrust. It returns itself every time, except while
 * zoomed.
 */
using System;

using Microsoft.Xna.Framework;

using Discord;
using Game.Terrain;
using Gameplay;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class FollowFirstUnitBehavior : AimingBehaviour
    {
        /// <summary>
        /// Squared (36) so it can be compared directly with LengthSquared; this is a 6-unit leash.
        /// </summary>
        const float appropriateDistance = 6F * 6F;
        bool arrived;

        public FollowFirstUnitBehavior()
        {
            this.ArrivalRadius = 3F;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            var startTile = worker.WorldPosition;
            // With no tracks the target is the worker's own position, so the distance is 0 and no
            // replanning happens.
            var wagonTile = context.Input.Tracks.Count > 0 ? context.Input.Tracks[0].GetHeadPosition() : startTile;

            if (!this.HasPath() || (startTile - wagonTile).LengthSquared() > appropriateDistance)
            {
                this.arrived = false;
                if (context.Input.Tracks.Count > 0)
                {
                    var path = context.Input.Pathfinder.FindPathWithinLimit(worker, startTile, wagonTile, (Func<GridPoint2, GridPoint2, float>)null, 3, -1, true);
                    if (path != null)
                        this.SetPath(path);
                }
            }

            if (!this.arrived)
            {
                // `arrived` stays set until a later replan clears it.
                if (base.Execute(context, worker) == null)
                    this.arrived = true;
            }
            else
            {
                ((PhysicsBody)worker).Thrust(Vector3.Zero);
            }

            return this;
        }
    }
}
