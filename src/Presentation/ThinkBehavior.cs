/*
 * Makes a worker wander while showing a "Thinking" emote. When it has no path, it searches for an
 * end tile more than 5 tiles from the start that also wins a random path-choice roll. Steps onto
 * tiles that fail the near-centre test cost 101 instead of 1. The path is followed with the
 * worker's planar speed capped at maxSpeed. It returns null while zoomed or when no path is found.
 */
using System;


using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    public class ThinkBehavior : AimingBehaviour
    {
        float maxSpeed = 1F;

        public ThinkBehavior() : base()
        {
            this.PathChoiceChance = 60;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            if (!this.HasPath())
            {
                worker.ShowEmote("Thinking");
                var pos = worker.WorldPosition;
                var startTile = TrackMap.ToTile(pos);
                var path = context.Input.Pathfinder.FindPathToPredicate(worker, pos, (end) =>
                {
                    // Wanders to a tile more than 5 tiles from where thinking began, each taken at PathChoiceChance.
                    return end.DistanceTo(startTile) > 5F && this.TakesPathChoice();
                }, (cur, next) => 1 + (TrackMap.IsNearCenter(context.Input.GetTileCenter(next), 0.9F) ? 0 : 100), 40, -1, true);

                if (path != null)
                    this.SetPath(path);
                else
                    return null;
            }

            var result = base.Execute(context, worker);

            var dir = worker.Velocity2();
            // Clamps the speed: for example, a velocity of (3, 4) has length 5 and becomes (0.6,
            // 0.8) × 1.
            if (dir.LengthSquared() > this.maxSpeed * this.maxSpeed)
            {
                dir.Normalize();
                ((PhysicsBody)worker).Velocity(dir * this.maxSpeed);
            }

            if (result == null)
                return null;
            return result;
        }
    }
}
