/*
 * Guides a worker carrying a material block to an open crater tile beside its path and aims it
 * there to place the block as a bridge. Execute checks the carried item, keeps the cached target
 * while that tile is still a crater whose walkability matches the block kind, and otherwise
 * searches again. Two searches exist: a scored one driven by SmarterPoint and GivePatience, and a
 * predicate one driven by IsOpenBridgeTile that honours the target areas. Both write the shared
 * `target` field while probing neighbours, so each search sets it to the chosen tile only after
 * the pathfinder returns. Once aiming completes without a failed path, the map is asked about
 * placing the item on the target tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Microsoft.Xna.Framework;

using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Scripting;
using Statistics;

namespace Presentation
{
    /// <summary>
    /// Selects a bridge tile and walks the worker beside it; `target.X == -1` is the marker for "no
    /// target chosen".
    /// </summary>
    internal class BridgeBuildBehavior : AimingBehaviour
    {
        /// <summary>
        /// Tiles the bridge may be built on; an empty set means any suitable tile is allowed.
        /// </summary>
        HashSet<GridPoint2> targetAreas;
        GridPoint2 target;
        WagonWorkPlanner planner;
        /// <summary>
        /// Refreshed from the carried block on every Execute and search, because the tile tests
        /// compare against it.
        /// </summary>
        bool carryingWood = true;

        public BridgeBuildBehavior(WagonWorkPlanner planner, HashSet<GridPoint2> targetAreas)
        {
            this.planner = planner;
            // A null argument becomes an empty set, so IsOpenBridgeTile can call Count and
            // Contains without a null check.
            if (targetAreas == null)
            {
                targetAreas = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
            }
            this.targetAreas = targetAreas;
        }

        /// <summary>
        /// Scores a tile only if it is a crater, its walkability equals carryingWood and it has no
        /// BridgeSupport child; planner route distance d up to 1.5 gives 10 / (1 + d), so d = 0
        /// scores 10, d = 1 scores 5, d = 1.5 scores 4, and anything else scores 0.
        /// </summary>
        private float GivePatience(WorldObject cur, GridPoint2 point)
        {
            float score = 0;
            if (cur is CraterTile && this.carryingWood == BiomeExtensions.IsWalkable(cur.GetKind()) && !(cur.Child is BridgeSupport))
            {
                var rel = this.planner.GetRouteDistance(point);
                if (rel <= 1.5F)
                {
                    score = 10 / (1 + rel);
                }
            }
            return score;
        }


        /// <summary>
        /// Probes the four neighbours in the order Y+1, Y-1, X-1, X+1 and keeps the first with the
        /// strictly highest score, so ties go to the earlier one; if none qualifies it returns the
        /// Y+1 tile with score 0. It leaves `target` at the X+1 neighbour as a side effect.
        /// </summary>
        private Pair<GridPoint2, float> SmarterPoint(TrackMap map, GridPoint2 cur)
        {
            this.target = (GridPoint2)PairFactory.Create(cur.X, cur.Y + 1);
            var tile = map.GetTileAt(this.target);
            var t1 = new Pair<GridPoint2, float>(this.target, this.GivePatience(tile, this.target));

            this.target = (GridPoint2)PairFactory.Create(cur.X, cur.Y - 1);
            tile = map.GetTileAt(this.target);
            var t2 = this.GivePatience(tile, this.target);
            if (t2 > t1.Second)
                t1 = new Pair<GridPoint2, float>(this.target, t2);

            this.target = (GridPoint2)PairFactory.Create(cur.X - 1, cur.Y);
            tile = map.GetTileAt(this.target);
            t2 = this.GivePatience(tile, this.target);
            if (t2 > t1.Second)
                t1 = new Pair<GridPoint2, float>(this.target, t2);

            this.target = (GridPoint2)PairFactory.Create(cur.X + 1, cur.Y);
            tile = map.GetTileAt(this.target);
            t2 = this.GivePatience(tile, this.target);
            if (t2 > t1.Second)
                t1 = new Pair<GridPoint2, float>(this.target, t2);

            return t1;
        }

        private bool FindSuitableBridgeArea(Worker worker, TrackMap map)
        {
            // The cast is only safe because Execute has already rejected a carried item that is
            // not a MaterialBlock.
            this.carryingWood = (worker.GetCarriedItem() as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Wood;
            this.target.X = -1;

            // Each candidate end tile is scored by its best neighbour, and the planner's
            // EstimatePingStep gives the step cost.
            var path = map.Pathfinder.FindBestScorePath(worker, worker.WorldPosition, (end) => this.SmarterPoint(map, end).Second, new Func<GridPoint2, GridPoint2, float>(this.planner.EstimatePingStep), 40, -1);

            if (path != null)
            {
                // The lambda leaves `target` at the last probed neighbour, so the best neighbour
                // of the final path node is recomputed here.
                this.target = this.SmarterPoint(map, TrackMap.ToTile(path.Last.Value)).First;
                // A candidate is accepted only if its world centre passes IsNearCenter at 0.9; the
                // path then aims at that centre.
                if (TrackMap.IsNearCenter(TrackMap.TileToWorld(this.target), 0.9F))
                {
                    this.SetPath(path, TrackMap.TileToWorld(this.target));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same tile tests as GivePatience but without the distance limit, and adds
        /// target-area membership whenever areas are given.
        /// </summary>
        private bool IsOpenBridgeTile(TrackMap map)
        {
            var tile = map.GetTileAt(this.target);
            return tile is CraterTile && this.carryingWood == BiomeExtensions.IsWalkable(tile.GetKind()) && !(tile.Child is BridgeSupport)
                && (this.targetAreas.Count == 0 || this.targetAreas.Contains(this.target));
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            // Without a carried MaterialBlock nothing can be placed, so the behaviour falls back
            // with LostCarriedItem.
            if (worker.GetCarriedItem() == null || !(worker.GetCarriedItem() is MaterialBlock))
            {
                return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.LostCarriedItem);
            }

            this.carryingWood = (worker.GetCarriedItem() as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Wood;
            WorldObject surrounding = null;

            if (this.target.X != -1)
            {
                surrounding = context.Input.GetTileAt(this.target);
            }

            // A new search runs when there is no target, or the target tile is no longer a crater,
            // or its walkability no longer matches the block kind.
            if (this.target.X == -1 || !(surrounding is CraterTile) || BiomeExtensions.IsWalkable(surrounding.GetKind()) != this.carryingWood)
            {
                // Without target areas only the scored search runs. With them, the area-restricted
                // predicate search runs first and the scored search, which ignores the areas, is
                // the fallback.
                if (this.targetAreas == null || this.targetAreas.Count == 0)
                {
                    if (!this.FindSuitableBridgeArea(worker, context.Input))
                        return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoBuildBridgeAccess);
                }
                else if (!this.FindSuitableBridgeVoid(worker, context.Input) && !this.FindSuitableBridgeArea(worker, context.Input))
                {
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoBuildBridgeAccess);
                }
            }

            var rest = this.TryAim(context, worker);

            // A null aim result with no failed path is taken as arrival at the tile.
            if (rest == null && !this.PathFailed)
            {
                surrounding = context.Input.GetTileAt(this.target);
                // The boolean returned by CanPlaceOnPart is not used; the method then returns
                // null, as the other behaviours here do once their work is finished.
                context.Input.CanPlaceOnPart(worker.GetCarriedItem(), surrounding.WorldPosition, false, false, null);
                return null;
            }
            return rest;
        }

        /// <summary>
        /// Searches with a uniform step cost of 1 for the first reachable tile that has an open
        /// bridge tile beside it, probing neighbours in the same order as SmarterPoint.
        /// </summary>
        private bool FindSuitableBridgeVoid(Worker worker, TrackMap map)
        {
            this.carryingWood = (worker.GetCarriedItem() as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Wood;
            this.target.X = -1;

            var path = map.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, (end) =>
            {
                this.target = (GridPoint2)PairFactory.Create(end.X, end.Y + 1);
                if (this.IsOpenBridgeTile(map))
                    return true;

                this.target = (GridPoint2)PairFactory.Create(end.X, end.Y - 1);
                if (this.IsOpenBridgeTile(map))
                    return true;

                this.target = (GridPoint2)PairFactory.Create(end.X - 1, end.Y);
                if (this.IsOpenBridgeTile(map))
                    return true;

                this.target = (GridPoint2)PairFactory.Create(end.X + 1, end.Y);
                if (this.IsOpenBridgeTile(map))
                    return true;

                return false;
            }, (cur, next) => 1F, 60, -1, true);

            // `target` still holds the neighbour left by the last predicate call, and it must also
            // pass the near-centre test before the path is used.
            if (path != null && this.target.X != -1 && TrackMap.IsNearCenter(TrackMap.TileToWorld(this.target), 0.9F))
            {
                this.SetPath(path, TrackMap.TileToWorld(this.target));
                return true;
            }

            return false;
        }
    }
}
