/*
 * Directs a worker carrying a Barrel or Rock to a node beside its path and works that node until
 * it is exhausted. A Barrel targets PropertyState nodes; anything else targets ObjectProperty
 * nodes. FindTarget first searches for a reachable tile with a valid neighbour in allowedTiles. If
 * that finds nothing, it runs a best-score search ranked by FindBestNeighbor and ScoreTarget.
 * Execute calls FindTarget again whenever the target is missing or stops accepting the carried
 * item, and counts those failures. After TryAim reports arrival it calls UpdateSurfaceAction and
 * drops an exhausted target's tile from allowedTiles.
 */
using System;
using System.Collections.Generic;
using Components;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class ChopTask : AimingBehaviour
    {
        private SceneObject target;

        private int failures;

        private WagonWorkPlanner planner;

        /// <summary>
        /// The constructor replaces this with the caller's set. Execute removes tiles from that
        /// same set as targets are exhausted, so the caller sees the changes.
        /// </summary>
        private HashSet<GridPoint2> allowedTiles = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());

        /// <summary>
        /// True while the worker carries a Barrel. It chooses which node type IsTarget and
        /// ScoreTarget accept.
        /// </summary>
        private bool chopping;

        /// <summary>
        /// Tile of the last piece in the worker's track chain. ScoreTarget measures distances from
        /// it when the planner has no route.
        /// </summary>
        private GridPoint2 frontTile;

        public ChopTask(WagonWorkPlanner q, HashSet<GridPoint2> r)
        {
            planner = q;
            allowedTiles = r;
        }

        /// <summary>
        /// A node counts only if all three hold: its type matches the mode, it accepts the carried
        /// item, and its tile is in allowedTiles.
        /// </summary>
        private bool IsTarget(Worker q, SceneObject r, GridPoint2 s)
        {
            if ((chopping && r is PropertyState || !chopping && r is ObjectProperty) && r.CanInteractWith(q, q.GetCarriedItem()) && allowedTiles.Contains(s))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scores 0 for a node of the wrong type or one that rejects the carried item. With a
        /// planner route the score is 1 over the route distance, or 10 when that distance is 0.
        /// Without a route it is 200 minus the row offset from frontTile and column penalties
        /// around a point two columns short of the front.
        /// </summary>
        private float ScoreTarget(Worker q, SceneObject r, GridPoint2 s)
        {
            if (chopping && r is PropertyState || !chopping && r is ObjectProperty)
            {
                if (r.CanInteractWith(q, q.GetCarriedItem()))
                {
                    float num;
                    if (planner.HasPingRoute())
                    {
                        num = planner.GetRouteDistance(s);
                        if (num == 0f)
                        {
                            return 10f;
                        }
                        return 1f / num;
                    }
                    // Example: a front at X 10 gives num2 = 8. A node on the same row at X 12
                    // gives num3 = 4/8 = 0.5 and scores 199.5. At X 20, num3 = 12 becomes 1 + 4 =
                    // 5 and scores 195. At X 5, num4 = 3 and the score is 197.
                    int num2 = frontTile.X - 2;
                    float num3 = Math.Max(0f, s.X - num2);
                    if (num3 <= 8f)
                    {
                        num3 /= 8f;
                    }
                    else
                    {
                        num3 = 1f + (num3 - 8f);
                    }
                    float num4 = Math.Max(0f, num2 - s.X);
                    float num5 = Math.Abs(frontTile.Y - s.Y);
                    return 200f - (num5 + num3 + num4);
                }
            }
            return 0f;
        }

        /// <summary>
        /// Returns a null node with score 0 when IsNearCenter rejects the tile. Otherwise it checks
        /// the neighbours in the order Y+1, Y-1, X-1, X+1 and replaces the best only on a strictly
        /// higher score, so ties keep the earlier neighbour. If every neighbour scores 0, the Y+1
        /// node comes back with 0.
        /// </summary>
        private Pair<SceneObject, float> FindBestNeighbor(TrackMap q, Worker r, GridPoint2 s)
        {
            float num = 0f;
            if (!TrackMap.IsNearCenter(TrackMap.TileToWorld(s), 0.9f))
            {
                return new Pair<SceneObject, float>(null, 0f);
            }
            GridPoint2 kF = new GridPoint2(s.X, s.Y + 1);
            SceneObject nn = q.GetNodeOnTile(kF);
            num = ScoreTarget(r, nn, kF);
            Pair<SceneObject, float> mv = new Pair<SceneObject, float>(nn, num);
            kF = new GridPoint2(s.X, s.Y - 1);
            nn = q.GetNodeOnTile(kF);
            num = ScoreTarget(r, nn, kF);
            if (num > mv.Second)
            {
                mv = new Pair<SceneObject, float>(nn, num);
            }
            kF = new GridPoint2(s.X - 1, s.Y);
            nn = q.GetNodeOnTile(kF);
            num = ScoreTarget(r, nn, kF);
            if (num > mv.Second)
            {
                mv = new Pair<SceneObject, float>(nn, num);
            }
            kF = new GridPoint2(s.X + 1, s.Y);
            nn = q.GetNodeOnTile(kF);
            num = ScoreTarget(r, nn, kF);
            if (num > mv.Second)
            {
                mv = new Pair<SceneObject, float>(nn, num);
            }
            return mv;
        }

        private bool FindTarget(Worker q, TrackMap r)
        {
            chopping = (q.GetCarriedItem() is Barrel);
            SceneObject candidate = null;
            // The chain must hold at least one piece, because its last element sets frontTile.
            List<TrackPiece> list = r.GetTrackChain(r.TrackLocator(q.Position2, q), null);
            frontTile = TrackMap.ToTile(list[list.Count - 1].WorldPosition);
            LinkedList<Vector3> linkedList = null;
            // The predicate search runs only while allowed tiles remain. It stops at the first
            // tile that has a target neighbour and hands that node back through the captured
            // candidate.
            if (allowedTiles.Count > 0)
            {
                linkedList = r.Pathfinder.FindPathToPredicate(q, q.WorldPosition, delegate(GridPoint2 q2)
                {
                    if (!TrackMap.IsNearCenter(TrackMap.TileToWorld(q2), 0.9f))
                    {
                        return false;
                    }
                    // Cleared for each tile so a node from a rejected tile is never kept.
                    // Neighbours are tried in the order Y-1, X-1, X+1, Y+1, unlike
                    // FindBestNeighbor.
                    candidate = null;
                    GridPoint2 kF = new GridPoint2(q2.X, q2.Y - 1);
                    candidate = r.GetNodeOnTile(kF);
                    if (IsTarget(q, candidate, kF))
                    {
                        return true;
                    }
                    kF = new GridPoint2(q2.X - 1, q2.Y);
                    candidate = r.GetNodeOnTile(kF);
                    if (IsTarget(q, candidate, kF))
                    {
                        return true;
                    }
                    kF = new GridPoint2(q2.X + 1, q2.Y);
                    candidate = r.GetNodeOnTile(kF);
                    if (IsTarget(q, candidate, kF))
                    {
                        return true;
                    }
                    kF = new GridPoint2(q2.X, q2.Y + 1);
                    candidate = r.GetNodeOnTile(kF);
                    if (IsTarget(q, candidate, kF))
                    {
                        return true;
                    }
                    candidate = null;
                    return false;
                }, planner.EstimatePingStep, 40, -1, true);
            }
            if (linkedList == null)
            {
                // Used when the predicate search found nothing or was skipped. The score lambda
                // keeps only the score, so the node is looked up again from the path's final tile.
                // ScoreTarget ignores allowedTiles, so this search can pick nodes outside the set.
                linkedList = r.Pathfinder.FindBestScorePath(q, q.WorldPosition, (GridPoint2 q2) => FindBestNeighbor(r, q, q2).Second, planner.EstimatePingStep, 40, -1);
                if (linkedList != null)
                {
                    candidate = FindBestNeighbor(r, q, TrackMap.ToTile(linkedList.Last.Value)).First;
                }
            }
            // Both a path and a node are required, and the path is set toward the node's position.
            if (linkedList != null && candidate != null)
            {
                target = candidate;
                SetPath(linkedList, candidate.WorldPosition);
                return true;
            }
            return false;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            // Only a worker carrying a Barrel or a Rock continues; any other item, or none,
            // returns null.
            if (r.GetCarriedItem() == null || !(r.GetCarriedItem() is Barrel) && !(r.GetCarriedItem() is Gameplay.Rock))
            {
                return null;
            }
            // A null target only triggers a search. A target that stopped accepting the carried
            // item also counts as a failure, and the fourth such failure returns null.
            if (target == null || !target.CanInteractWith(r, r.GetCarriedItem()))
            {
                r.ResetMotion();
                if (target != null && !target.CanInteractWith(r, r.GetCarriedItem()))
                {
                    failures++;
                }
                if (failures > 3)
                {
                    return null;
                }
                // The error reason follows the carried item: a Barrel gives NoTreeAccess, and
                // anything else gives NoRockAccess.
                if (!FindTarget(r, q.Input))
                {
                    if (r.GetCarriedItem() is Barrel)
                    {
                        return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoTreeAccess);
                    }
                    return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoRockAccess);
                }
            }
            BehaviorResult<Worker> jl = TryAim(q, r);
            if (jl == null)
            {
                ClearPath();
                r.UpdateSurfaceAction(q);
                // An exhausted target's tile leaves allowedTiles so later searches skip it, and
                // the task still returns itself.
                if ((target is PropertyState && ((PropertyState)target).IsFullyChopped) || (target is ObjectProperty && ((ObjectProperty)target).IsDepleted))
                {
                    allowedTiles.Remove(TrackMap.ToTile(target.WorldPosition));
                }
                else if (r.GetCarriedItem() == null && PathFailed)
                {
                    return null;
                }
                return this;
            }
            return jl;
        }

        public override void OnEnd(Worker q, TrackMap r)
        {
            base.OnEnd(q, r);
            q.ResetMotion();
        }

    }

}
