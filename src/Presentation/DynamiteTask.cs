/*
 * Sends a worker carrying Dynamite to the placeable tile with the most obstacle nodes around it,
 * and places the charge there. When there is no path, Execute runs one best-score search. Each
 * tile gains a point for every PropertyState or ObjectProperty node among its eight neighbours. On
 * arrival it places the item at the chosen tile's centre, shows an emote, and returns a
 * WagonBlockBehavior sized by the dynamite's radius.
 */
using System.Collections.Generic;
using Components;
using Discord;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class DynamiteTask : AimingBehaviour
    {
        private WagonWorkPlanner planner;

        private GridPoint2 targetTile;

        public DynamiteTask(WagonWorkPlanner q)
        {
            planner = q;
        }

        /// <summary>
        /// Does nothing; Execute reads the carried item again on every tick.
        /// </summary>
        public override void OnStart(Worker q, TrackMap r)
        {
        }

        /// <summary>
        /// True for either PropertyState or ObjectProperty; a tile with no node yields false,
        /// because null matches neither type.
        /// </summary>
        private bool IsObstacle(TrackMap q, GridPoint2 r)
        {
            SceneObject nn = q.GetNodeOnTile(r);
            return nn is PropertyState || nn is ObjectProperty;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            TrackMap world = q.Input;
            if (!(r.GetCarriedItem() is Dynamite))
            {
                return null;
            }
            // Plans only when no path exists; once a path is set, later ticks just steer along it.
            if (r.GetCarriedItem() is Dynamite && !HasPath())
            {
                LinkedList<Vector3> linkedList = world.Pathfinder.FindBestScorePath(r, r.WorldPosition, delegate(GridPoint2 q2)
                {
                    float num = 0f;
                    if (!TrackMap.IsNearCenter(TrackMap.TileToWorld(q2), 0.9f))
                    {
                        // Tiles rejected by IsNearCenter score -1. Tiles where the item can't be
                        // placed score 0, the same as a placeable tile with no obstacles. Example:
                        // a placeable tile with obstacles at X-1, X+1 and (X+1, Y-1) scores 3.
                        return -1f;
                    }
                    if (world.CanPlaceNode(q2, r.GetCarriedItem(), true, true, true))
                    {
                        if (IsObstacle(world, new GridPoint2(q2.X, q2.Y + 1)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X, q2.Y - 1)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X - 1, q2.Y)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X + 1, q2.Y)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X + 1, q2.Y + 1)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X - 1, q2.Y - 1)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X + 1, q2.Y - 1)))
                        {
                            num += 1f;
                        }
                        if (IsObstacle(world, new GridPoint2(q2.X - 1, q2.Y + 1)))
                        {
                            num += 1f;
                        }
                    }
                    return num;
                }, planner.EstimatePingStep, 25, -1);
                if (linkedList != null)
                {
                    SetPath(linkedList);
                    // The target is the path's final tile, so the charge goes where the search
                    // ended.
                    targetTile = TrackMap.ToTile(linkedList.Last.Value);
                }
                else
                {
                    // With no scoring path, the task hands over to a MoveToTask that has no target
                    // tile.
                    return new MoveToTask();
                }
            }
            BehaviorResult<Worker> jl = TryAim(q, r);
            // Places only when TryAim returns null and the path did not fail. The radius comes
            // from the reference captured before PlaceItem, not from whatever is carried
            // afterwards.
            if (jl == null && !PathFailed)
            {
                Vector3 target = q.Input.GetTileCenter(targetTile);
                Dynamite dynamite = r.GetCarriedItem() as Dynamite;
                r.PlaceItem(q.Input, target);
                r.ShowEmote("Dynamite");
                return new WagonBlockBehavior(dynamite.GetRadius());
            }
            return jl;
        }
    }
}
