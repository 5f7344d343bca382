/*
 * Searches a floor's tile grid outward from its stations to choose path goals. The constructor
 * copies each tile's connector kind and lock state into arrays indexed [row, column], with X as
 * the row and Y as the column. TryFindPath runs a best-first search using SearchNode.CreateNext
 * costs and keeps the highest-cost cell that passes IsValidEnd. It then checks a trace to that
 * cell from the first station and, on success, stores the cell in bestGoal. FindBestFrontier runs
 * a second search with constructor costs, avoids cells near bestGoal once it is set, and returns
 * the costliest unlocked cell below the switch price.
 */
using System;
using System.Collections.Generic;
using Contracts;
using Discord;
using Scripting;

namespace Rendering
{
    public class PathFinder2
    {
        private CullMode[,] TileProperties;
        private bool[,] MayEndFloor;
        private int Width;
        private int MaxSegments;
        private bool IsFairy;
        private bool IsFinalFloor;
        private int Height;
        private int FloorIndex;
        private bool IsHard;
        /// <summary>
        /// The searches start here; TryFindPath also traces from the first entry, so it needs at
        /// least one station.
        /// </summary>
        private List<GridPoint2> Stations;
        private Kind FloorLabelMaterial;

        public GridPoint2 bestGoal;

        /// <summary>
        /// int.MaxValue / 4 = 536,870,911, the cost a Road or Blocked step sets; FindBestFrontier
        /// accepts only costs below it.
        /// </summary>
        const int SwitchTrackPrice = int.MaxValue / 4;
        /// <summary>
        /// int.MaxValue / 2 = 1,073,741,823; CreateNext sets it on a Road or Blocked step taken
        /// after the cost has already passed SwitchTrackPrice. TryFindPath accepts only costs below
        /// it, so one such crossing is allowed there but a second is not.
        /// </summary>
        const int MovementPricePerTile = int.MaxValue / 2;

        public PathFinder2(Tile[,] tiles, List<GridPoint2> stations, Mode mode, int maxSegments, int floorIndex, bool isFairy, Kind material)
        {
            Height = tiles.GetLength(0);
            Width = tiles.GetLength(1);
            TileProperties = new CullMode[Height, Width];
            MayEndFloor = new bool[Height, Width];
            IsHard = DifficultyExtensions.IsLowDifficulty(mode);
            IsFinalFloor = mode == Mode.Option3;
            IsFairy = isFairy;
            MaxSegments = maxSegments;
            FloorIndex = floorIndex;
            FloorLabelMaterial = material;
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    // Only the first connector's kind is kept per cell, and only cells whose tile
                    // is unlocked may end a path.
                    TileProperties[i, j] = tiles[i, j].GetFirstConnector().kind;
                    MayEndFloor[i, j] = !tiles[i, j].IsLocked;
                }
            }
            Stations = stations;
        }

        public GridPoint2 FindBestFrontier()
        {
            PriorityQueue<SearchNode> open = new PriorityQueue<SearchNode>();
            foreach (var st in Stations)
                open.Enqueue(new SearchNode(CullMode.Forest, st, FloorLabelMaterial, MaxSegments, 0));

            var firstClosed = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
            float highestObstacle = 0;
            // Returned unchanged when no cell qualifies.
            GridPoint2 trackEnd = new GridPoint2(1, 1);

            while (open.GetCount() > 0)
            {
                // The queue orders nodes through SearchNode.CompareTo, which compares cost; a
                // point is expanded only the first time it is dequeued.
                var c = open.Dequeue();
                if (!firstClosed.Contains(c.point))
                {
                    firstClosed.Add(c.point);

                    // Road and non-space Blocked cells raise the cost to SwitchTrackPrice, so
                    // cells at or beyond such a crossing never become the result. Among the
                    // remaining cells, the unlocked one with the highest cost wins, and ties keep
                    // the earlier cell.
                    if (int.MaxValue / 4 > c.cost && c.cost > highestObstacle && MayEndFloor[c.point.X, c.point.Y])
                    {
                        highestObstacle = c.cost;
                        trackEnd = c.point;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        // i = 0..3 gives the offsets (1,0), (-1,0), (0,1) and (0,-1).
                        int x = i < 2 ? (i == 1 ? -1 : 1) : 0;
                        int y = i > 1 ? (i == 3 ? -1 : 1) : 0;
                        GridPoint2 other = c.point + new GridPoint2(x, y);
                        if (other.X < 0 || other.Y < 0 || other.X >= Height || other.Y >= Width || firstClosed.Contains(other))
                            continue;
                        var prop = TileProperties[other.X, other.Y];
                        // This constructor adds the parent's cost only while its own cost is below
                        // SwitchTrackPrice. A Road cell therefore costs exactly SwitchTrackPrice,
                        // and cells after it cost SwitchTrackPrice plus their own price.
                        SearchNode newVert = new SearchNode(c, prop, other, FloorLabelMaterial);
                        if (newVert.slack < 0)
                            continue;
                        // With IsHard set, a cell whose left neighbour is Road is closed without
                        // being queued, so the search never passes through it.
                        if (IsHard && other.Y > 0 && TileProperties[other.X, other.Y - 1] == CullMode.Road)
                        {
                            firstClosed.Add(other);
                            continue;
                        }

                        // bestGoal counts as set only when both coordinates are positive. Cells
                        // closer than 3 to it are closed here, which keeps this result away from
                        // the goal that TryFindPath chose.
                        if (bestGoal.X > 0 && bestGoal.Y > 0 && bestGoal.DistanceTo(other) < 3)
                        {
                            firstClosed.Add(other);
                            continue;
                        }
                        open.Enqueue(newVert);
                    }
                }
            }

            return trackEnd;
        }

        bool IsValidEnd(SearchNode currentVert, bool FinalFloor)
        {
            // A non-final end is a last-column Water cell below SwitchTrackPrice whose left
            // neighbour is also Water, with both unlocked and Water or Road directly above and
            // below. Row 0 and the last row always fail.
            if (!FinalFloor)
            {
                if (currentVert.point.Y == Width - 1 && int.MaxValue / 4 > currentVert.cost && MayEndFloor[currentVert.point.X, currentVert.point.Y - 1] && MayEndFloor[currentVert.point.X, currentVert.point.Y] && TileProperties[currentVert.point.X, currentVert.point.Y] == CullMode.Water && TileProperties[currentVert.point.X, currentVert.point.Y - 1] == CullMode.Water)
                {
                    if ((currentVert.point.X > 0 && TileProperties[currentVert.point.X - 1, currentVert.point.Y] == CullMode.Water) || (currentVert.point.X > 0 && TileProperties[currentVert.point.X - 1, currentVert.point.Y] == CullMode.Road))
                        if ((currentVert.point.X < Height - 1 && TileProperties[currentVert.point.X + 1, currentVert.point.Y] == CullMode.Water) || (currentVert.point.X < Height - 1 && TileProperties[currentVert.point.X + 1, currentVert.point.Y] == CullMode.Road))
                        {
                            return true;
                        }
                }
                return false;
            }
            else
            {
                // A final end is a Road cell with Road to its right, above and below, in a row
                // past Height/2 + Height/3 but not the last; with Height 30 that means rows 26 to
                // 28. Its left neighbour must be unlocked and neither Road nor Water, and it must
                // be Forest unless the floor mode is Option3.
                if (currentVert.point.X > Height / 2 + Height / 3 && currentVert.point.Y > 0 && currentVert.point.Y < Width - 1 && TileProperties[currentVert.point.X, currentVert.point.Y] == CullMode.Road && TileProperties[currentVert.point.X, currentVert.point.Y + 1] == CullMode.Road && MayEndFloor[currentVert.point.X, currentVert.point.Y - 1])
                {
                    if (this.IsFinalFloor || TileProperties[currentVert.point.X, currentVert.point.Y - 1] == CullMode.Forest)
                    {
                        if (TileProperties[currentVert.point.X, currentVert.point.Y - 1] != CullMode.Road
                            && TileProperties[currentVert.point.X, currentVert.point.Y - 1] != CullMode.Water
                            && currentVert.point.X > 0 && TileProperties[currentVert.point.X - 1, currentVert.point.Y] == CullMode.Road
                            && currentVert.point.X < Height - 1 && TileProperties[currentVert.point.X + 1, currentVert.point.Y] == CullMode.Road)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool TryFindPath(out GridPoint2 goal, bool finalFloor)
        {
            PriorityQueue<SearchNode> open = new PriorityQueue<SearchNode>();
            foreach (var st in Stations)
                open.Enqueue(SearchNode.CreateStart(CullMode.Forest, st, MaxSegments, FloorIndex));

            var firstClosed = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
            // 5 * 5 - 13 = 12, so only cells costing more than 12 can become the goal; the same
            // value later tells whether any goal was found.
            int highestSnake = 5 * 5 - 13;
            goal = default(GridPoint2);

            while (open.GetCount() > 0)
            {
                var c = open.Dequeue();
                if (!firstClosed.Contains(c.point))
                {
                    firstClosed.Add(c.point);
                    // Costs at MovementPricePerTile are refused. A final floor stops at the first
                    // valid end dequeued; otherwise the search keeps the highest-cost valid end.
                    if (int.MaxValue / 2 > c.cost && c.cost > highestSnake && IsValidEnd(c, finalFloor))
                    {
                        highestSnake = c.cost;
                        goal = c.point;
                        if (finalFloor)
                            break;
                    }

                    // On the last column only the vertical neighbours (X ± 1) are tried.
                    int nnn = c.point.Y == Width - 1 ? 2 : 4;
                    for (int i = 0; i < nnn; i++)
                    {
                        int x = i < 2 ? (i == 1 ? -1 : 1) : 0;
                        int y = i > 1 ? (i == 3 ? -1 : 1) : 0;
                        GridPoint2 other = c.point + new GridPoint2(x, y);
                        if (other.X < 0 || other.Y < 0 || other.X >= Height || other.Y >= Width || firstClosed.Contains(other))
                            continue;
                        var prop = TileProperties[other.X, other.Y];
                        SearchNode newVert = SearchNode.CreateNext(c, prop, other);
                        if (newVert.slack < 0 || newVert.extra < 0)
                            continue;
                        if (IsHard && other.Y > 0 && TileProperties[other.X, other.Y - 1] == CullMode.Road)
                        {
                            firstClosed.Add(other);
                            continue;
                        }

                        open.Enqueue(newVert);
                    }
                }
            }
            // A goal was found only if highestSnake rose above 12.
            if (highestSnake > 12)
            {
                GridPoint2 target = goal;

                // The lambda captures the variable target itself, so it sees whatever value target
                // holds when the predicate runs; it is false on Road cells and on that cell.
                BitmaskGrid newPredicate = new BitmaskGrid((q, r) =>
                {
                    return TileProperties[q, r] != CullMode.Road && !(target.X == q && target.Y == r);
                }, Height, Width);
                // The trace runs from the first station to the cell just left of the goal.
                target.Y--;
                // goal has already been written to the out parameter, so callers see it even when
                // this returns false.
                if (!newPredicate.TracePath(Stations[0], target, false))
                    return false;
                bestGoal = goal;
                return true;
            }
            return false;
        }

        private struct SearchNode : IComparable<SearchNode>
        {
            public int cost;
            public int slack;
            public int extra;
            public GridPoint2 point;

            public int CompareTo(SearchNode obj)
            {
                // Orders by cost alone and leaves ties to the queue.
                return cost.CompareTo(obj.cost);
            }

            /// <summary>
            /// Used by FindBestFrontier, where cost comes from the cell kind alone: Forest 0, Stone
            /// or Sand 1, Water 3, Road SwitchTrackPrice, and other kinds 0. Water and Blocked cost
            /// nothing on space-like biomes, Water also costs nothing on Option6, and costly Water
            /// sets slack to -1.
            /// </summary>
            public SearchNode(CullMode p, GridPoint2 t, Kind m, int walked = 0, int switches = 0)
            {
                this.slack = walked;
                point = t;
                cost = 0;
                extra = switches;

                switch (p)
                {
                    case CullMode.Blocked:
                        if (BiomeExtensions.IsSpaceLike(m))
                            this.cost = 0;
                        else
                            this.cost = SwitchTrackPrice;
                        break;
                    case CullMode.Road:
                        this.cost = SwitchTrackPrice;
                        break;
                    case CullMode.Forest:
                        this.cost = 0;
                        break;
                    case CullMode.Stone:
                    case CullMode.Sand:
                        this.cost = 1;
                        break;

                    case CullMode.Water:
                        if (BiomeExtensions.IsSpaceLike(m) || m == Kind.Option6)
                            this.cost = 0;
                        else
                        {
                            this.cost = 3;
                            slack = -1;
                        }
                        break;
                }
            }

            /// <summary>
            /// Starts from the cell's own values, then adds the parent's slack and extra, and the
            /// parent's cost only while below SwitchTrackPrice; a Sand cell after a parent costing
            /// 4 costs 5.
            /// </summary>
            public SearchNode(SearchNode other, CullMode p, GridPoint2 t, Kind m) : this(p, t, m)
            {
                this.slack += other.slack;
                this.extra += other.extra;
                if (this.cost < SwitchTrackPrice) this.cost += other.cost;
            }

            public static SearchNode CreateStart(CullMode p, GridPoint2 t, int walked, int switches)
            {
                return new SearchNode { slack = walked, extra = switches, cost = 0, point = t };
            }

            /// <summary>
            /// Each step costs 1, a Stone or Sand step 3 and a Water step 4. Road or Blocked sets
            /// SwitchTrackPrice, or MovementPricePerTile once the cost has already passed it;
            /// because these values are set rather than added, repeated crossings stay bounded.
            /// </summary>
            public static SearchNode CreateNext(SearchNode existingVertex, CullMode p, GridPoint2 t)
            {
                SearchNode val = default(SearchNode);
                val.slack = existingVertex.slack - 1;
                val.extra = existingVertex.extra - 1;
                val.point = t;
                val.cost = existingVertex.cost + 1;
                switch (p)
                {
                    case CullMode.Stone:
                    case CullMode.Sand:
                        val.cost += 2;
                        break;
                    case CullMode.Road:
                    case CullMode.Blocked:
                        if (val.cost > SwitchTrackPrice)
                            val.cost = MovementPricePerTile;
                        else
                            val.cost = SwitchTrackPrice;
                        break;

                    case CullMode.Water:
                        val.cost += 3;
                        // Subtracting -1 adds 1, which undoes this step's decrement, so Water
                        // costs no slack in this search.
                        val.slack -= -1;
                        break;
                }

                return val;
            }
        }
    }
}
