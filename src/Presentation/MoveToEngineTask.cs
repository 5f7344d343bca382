/*
 * Walks a worker to the tile nearest the head of the track it is on, and ends on arrival. OnStart
 * stores the head position. Execute plans again when there is no path or when the head has moved
 * more than 0.25 units (squared 0.0625). If no path can be found, it falls back with
 * NoEngineAccess.
 */
using System.Collections.Generic;
using Discord;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class MoveToEngineTask : AimingBehaviour
    {
        private Vector3 lastEnginePosition;

        public MoveToEngineTask()
        {
        }

        public override void OnStart(Worker q, TrackMap r)
        {
            lastEnginePosition = r.TrackLocator(q.Position2, q).GetHeadPosition();
            base.OnStart(q, r);
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            Vector3 enginePosition = q.Input.TrackLocator(r.Position2, r).GetHeadPosition();
            if (!HasPath() || (lastEnginePosition - enginePosition).LengthSquared() > 0.0625f)
            {
                // Each tile scores 1/(1+squared distance) from its centre to that point, so the
                // nearest reachable tile wins.
                LinkedList<Vector3> linkedList = q.Input.Pathfinder.FindBestScorePath(r, r.WorldPosition, (GridPoint2 q2) => 1f / (1f + (enginePosition - q.Input.GetTileCenter(q2)).LengthSquared()), null, 30, -1);
                if (linkedList != null)
                {
                    // The head position is stored only after a successful plan, so the movement
                    // check compares against the last planned target.
                    lastEnginePosition = enginePosition;
                    SetPath(linkedList, enginePosition);
                }
                else
                {
                    return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoEngineAccess);
                }
            }
            BehaviorResult<Worker> jl = base.Execute(q, r);
            // Ends on a path failure as well as when base.Execute returns null.
            if (jl == null || PathFailed)
            {
                return null;
            }
            return jl;
        }
    }
}
