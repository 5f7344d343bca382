/*
 * Finds a long, thin run of filled grid cells and builds a pair of linked three-cell bases, one at
 * each end of it. The constructor samples two boolean layers from callbacks: the filled layer that
 * most queries read, and a second layer that IsCorridorBetween checks beyond each corridor end.
 * FindLargestRegion flood-fills filled cells, keeps the region with the most border cells, and
 * passes it to TraceOutline, which returns an ordered walk of the empty cells around it.
 * TryBuildLoop searches that walk for aligned pairs whose distance along the outline far exceeds
 * their straight distance, then anchors the bases just before each end.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Protocols;
using Scripting;

namespace Rendering {
    class TileGrid {
        private int width, height;
        /// <summary>
        /// All three use row-major order, one bit per cell at x + y * width. jsLevel marks filled
        /// cells, bwLevel holds the second layer, and jsCorridorMap holds flood-fill visited marks.
        /// </summary>
        private BitArray jsLevel, bwLevel, jsCorridorMap;
        /// <summary>
        /// An outline path must exceed 5 steps, and a corridor's long axis must span more than 5 -
        /// 3 = 2 cells.
        /// </summary>
        private const int CORRIDOR_MAX = 5;
        private const float MIN_RATIO_FOR_CHANGEOVER_TO_2_3_ELEMENT = 1;
        private int Index(int x, int y) {
            return y * width + x;
        }
        private bool IsBwCell(GridPoint2 pos) {
            if (pos.X < 0 || pos.X >= width || pos.Y < 0 || pos.Y >= height) {
                return false;
            }
            return bwLevel[pos.X + pos.Y * width];
        }
        private bool IsEmpty(GridPoint2 pos) {
            if (pos.X < 0 || pos.X >= width || pos.Y < 0 || pos.Y >= height) {
                return false;
            }
            return !jsLevel[pos.X + pos.Y * width];
        }
        private bool InBounds(int x, int y) {
            return 
                x >= 0 && x < width &&
                y >= 0 && y < height;
        }
        private bool IsFilled(GridPoint2 k) {
            return IsFilled(k.X, k.Y);
        }
        /// <summary>
        /// Off-grid points read as unfilled, so TraceOutline can collect points just outside the
        /// grid.
        /// </summary>
        private bool IsFilled(int x, int y) {
            if(x < 0 || x >= width || y < 0 || y >= height) {
                return false;
            }
            return jsLevel[x + y * width];
        }
        /// <summary>
        /// Off-grid points report visited, so the flood fill never pushes them. MarkVisited ignores
        /// them too.
        /// </summary>
        private bool IsVisited(int x, int y) {
            if (x < 0 || x >= width || y < 0 || y >= height) {
                return true;
            }
            return jsCorridorMap[x + y * width];
        }
        private void MarkVisited(int x, int y) {
            if (x < 0 || x >= width || y < 0 || y >= height) {
                return;
            }
            jsCorridorMap[x + y * width] = true;
        }
        /// <summary>
        /// Determine if a filled cell has a nearby cell in any cardinal direction that is not filled
        /// </summary>
        private bool HasOpenNeighbour(int x, int y, bool countEdges = true) {
            if(x < 0 || x >= width || y < 0 || y >= height || !IsFilled(x, y)) {
                return false;
            }
            if(countEdges) {
                if(x == 0 || y == 0 || x == width - 1 || y == height - 1) {
                    return true; // blocks on the very edge are considered border cells
                }
            }
            // This returns false only when the x + 1, x - 1 and y - 1 neighbours are each filled
            // or past the grid, and the y + 1 neighbour is too. With countEdges false, a filled
            // cell at x = width - 1 with those other three filled therefore returns false.
            if (IsFilled(x + 1, y) || x >= width - 1) {
                if (IsFilled(x - 1, y) || x <= 0) {
                    if (IsFilled(x, y - 1) || y <= 0) {
                        return !IsFilled(x, y + 1) && y < height - 1;
                    }
                }
            }
            return true;
        }
        private bool IsCorridorBetween(GridPoint2 from, GridPoint2 to) {
            // The longer axis sets the step direction, and equal spans choose vertical.
            GridPoint2 span = to - from;
            GridPoint2 dirV = new GridPoint2(0, 1);
            if(Math.Abs(span.X) > Math.Abs(span.Y)) {
                dirV = new GridPoint2(1, 0);
            }
            if(Math.Max(Math.Abs(span.X), Math.Abs(span.Y)) <= CORRIDOR_MAX - 3) {
                return false;
            }
            // A negative span.X + span.Y means to lies before from, so the ends swap and the walk
            // can step forward by dirV. Only the absolute values of span were used, so it needs no
            // recomputing.
            if(span.Dot(new GridPoint2(1, 1)) < 0) {    // standardized order lowest -> highest
                GridPoint2 swap = from;
                from = to;
                to = swap;
            }
            // Every cell strictly between the ends must be filled. The ends themselves are checked
            // only in bwLevel below.
            GridPoint2 cell = from + dirV;
            while (to != cell) {
                if(!IsFilled(cell)) { // not all cells in between are filled
                    return false;
                }
                cell += dirV;
            }
            // Each end, plus two cells past it outward, must be set in bwLevel. For from (2,5) and
            // to (8,5): (3,5) to (7,5) must be filled, and (0,5) to (2,5) and (8,5) to (10,5) must
            // be bw cells.
            for(int n = 0; n < 3; n++) {
                if(!IsBwCell(from - dirV * n) || !IsBwCell(to + dirV * n)) {
                    return false;
                }
            }
            return true;
        }
        public TileGrid(Func<int, int, bool> checkTypeFunc, Func<int, int, bool> bwFunc, int w, int h) {
            width = w;
            height = h;
            jsCorridorMap = new BitArray(height * width);
            jsLevel = new BitArray(height * width);
            bwLevel = new BitArray(height * width);
            for(int i = 0; i < width; i++) {
                for(int j = 0; j < height; j++) {
                    jsLevel[i + j * width] = checkTypeFunc(i, j);
                    bwLevel[i + j * width] = bwFunc(i, j);
                }
            }
        }
        public bool TryBuildLoop(out Pair<ControlBase, ControlBase> pair) {
            // these are pretty conservative and you arent gonna snag diagonal or small corridors from it
            List<GridPoint2> outline = FindLargestRegion();
            // Because bestRatio starts at 1, a chosen pair needs more than one outline step per
            // unit of straight distance.
            int bestStart = 0, bestEnd = 0;
            float bestRatio = 1;
            for (int i = 0; i < outline.Count; i++) {
                // Outline points can lie just outside the grid, so both ends are bounds-checked.
                if (InBounds(outline[i].X, outline[i].Y)) {
                    for (int j = i + 1; j < outline.Count; j++) {
                        if (InBounds(outline[j].X, outline[j].Y)) {
                            if (outline[i].X == outline[j].X || outline[i].Y == outline[j].Y) {
                                // The outline is a closed walk, so the shorter way round is used.
                                // With 100 points, i = 10 and j = 30 give min(20, 80) = 20. If the
                                // distance is 4, the ratio is 5.
                                float pathLength = Math.Min(j - i, (outline.Count - j) + i);
                                float distance = outline[i].DistanceTo(outline[j]);
                                float ratio = pathLength / distance;
                                if (ratio > bestRatio && pathLength > CORRIDOR_MAX && IsCorridorBetween(outline[i], outline[j]))
                                {
                                    bestStart = i;
                                    bestEnd = j;
                                    bestRatio = ratio;
                                }
                            }
                        }
                    }
                }
            }
            // Any chosen pair has j > i, so equal indices mean nothing qualified, including when
            // the outline is empty.
            if (bestStart == bestEnd) {
                pair = default(Pair<ControlBase, ControlBase>);
                return false;
            }
            GridPoint2 start = outline[bestStart];
            GridPoint2 end = outline[bestEnd];
            GridPoint2 span = end - start;
            // This repeats IsCorridorBetween's direction and ordering rule, so start is the lower
            // end and dir points toward end.
            GridPoint2 dir = new GridPoint2(0, 1);
            bool horizontal = false;
            if(Math.Abs(span.X) > Math.Abs(span.Y)) {
                dir = new GridPoint2(1, 0);
                horizontal = true;
            }
            if(span.Dot(new GridPoint2(1, 1)) < 0) {    // standardized order lowest -> highest
                GridPoint2 swap = start;
                start = end;
                end = swap;
            }
            TrackSegment[] segments = new TrackSegment[2];
            for (int i = 0; i < 2; i++)
                segments[i] = new TrackSegment();
            // Both bases share one cart built over the two segments, and all four links refer to
            // it.
            MineCart cart = new MineCart(segments[0], segments[1]);
            CartLink[] links = new CartLink[4];
            for (int i = 0; i < 4; i++)
                links[i] = new CartLink(cart);
            ControlBase second;
            ControlBase first;
            if(horizontal) {
                // Each base is 3 by 1. The first holds segments[0] in its rock at x = 2, with
                // links at x = 0 and 1. The second mirrors this, with its rock at x = 0. The cart
                // starts on the first base's middle cell.
                first = new ControlBase(3, 1, true, Kind.Option0);
                second = new ControlBase(3, 1, true, Kind.Option0);
                HardRock rock = new HardRock(Kind.Option0, new GridPoint2(2, 0), 1.2f);
                rock.Occupant = segments[0];
                first.SetTile(2, 0, rock);
                first.SetTile(1, 0, new TerrainTile(Kind.Option0, new GridPoint2(1, 0), false));
                first.SetTile(0, 0, new TerrainTile(Kind.Option0, new GridPoint2(0, 0), false));
                first.PlaceContentAt(0, 0, links[0]);
                first.PlaceContentAt(1, 0, links[1]);
                first.PlaceContentAt(2, 0, segments[0]);
                first.TileAt(0, 0).Hidden = false;
                first.TileAt(1, 0).Hidden = false;
                segments[0].TurnAround();
                segments[1].Refresh2();
                rock = new HardRock(Kind.Option0, new GridPoint2(0, 0), 1.2f);
                rock.Occupant = segments[1];
                second.SetTile(0, 0, rock);
                second.SetTile(1, 0, new TerrainTile(Kind.Option0, new GridPoint2(1, 0), false));
                second.SetTile(2, 0, new TerrainTile(Kind.Option0, new GridPoint2(2, 0), false));
                second.PlaceContentAt(2, 0, links[2]);
                second.PlaceContentAt(1, 0, links[3]);
                second.PlaceContentAt(0, 0, segments[1]);
                second.TileAt(1, 0).Hidden = false;
                second.TileAt(2, 0).Hidden = false;
                first.AddContentAt(1, 0, cart);
            } else {
                // This is the same layout laid along y in 1 by 3 bases.
                first = new ControlBase(1, 3, true, Kind.Option0);
                second = new ControlBase(1, 3, true, Kind.Option0);
                HardRock rock = new HardRock(Kind.Option0, new GridPoint2(0, 2), 1.2f);
                rock.Occupant = segments[0];
                first.SetTile(0, 2, rock);
                first.SetTile(0, 1, new TerrainTile(Kind.Option0, new GridPoint2(0, 1), false));
                first.SetTile(0, 0, new TerrainTile(Kind.Option0, new GridPoint2(0, 0), false));
                first.TileAt(0, 1).Hidden = false;
                first.TileAt(0, 0).Hidden = false;
                first.PlaceContentAt(0, 0, links[0]);
                first.PlaceContentAt(0, 1, links[1]);
                first.PlaceContentAt(0, 2, segments[0]);
                rock = new HardRock(Kind.Option0, new GridPoint2(0, 0), 1.2f);
                rock.Occupant = segments[1];
                second.SetTile(0, 0, rock);
                second.SetTile(0, 1, new TerrainTile(Kind.Option0, new GridPoint2(0, 1), false));
                second.SetTile(0, 2, new TerrainTile(Kind.Option0, new GridPoint2(0, 2), false));
                second.PlaceContentAt(0, 2, links[2]);
                second.PlaceContentAt(0, 1, links[3]);
                second.PlaceContentAt(0, 0, segments[1]);
                second.TileAt(0, 1).Hidden = false;
                second.TileAt(0, 2).Hidden = false;
                segments[0].FaceLeft();
                segments[1].ShouldUseAltStatus();
                first.AddContentAt(0, 1, cart);
            }
            foreach(WorldObject tile in first.GetTiles().Concat(second.GetTiles())) {
                tile.Label = "T";
            }
            // Each base is anchored one step before its end along dir. A horizontal start (4,7)
            // and end (12,7) give overlays at (3,7) and (11,7).
            start -= dir;
            first.Overlay = new GridBounds((Scalar)start.X, (Scalar)start.Y);
            end -= dir;
            second.Overlay = new GridBounds((Scalar)end.X, (Scalar)end.Y);
            cart.UpdatePosition();
            pair = PairFactory.Create<ControlBase, ControlBase>(first, second);
            return true;
        }
        public List<GridPoint2> FindLargestRegion() {
            // The visited map is cleared so each call starts fresh.
            jsCorridorMap.SetAll(false);
            HashSet<GridPoint2> fullSet = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
            Stack<GridPoint2> linesToCheck = new Stack<GridPoint2>();
            for(int x = 0; x < width; x++) {
                for(int y = 0; y < height; y++) {
                    if(IsFilled(x, y) && !IsVisited(x, y)) {   // unvisited filled cell
                        // Cells are marked when pushed, not when popped, so none enters the stack
                        // twice.
                        linesToCheck.Push(new GridPoint2(x, y));
                        MarkVisited(x, y);
                        HashSet<GridPoint2> region = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
                        while (linesToCheck.Count > 0) {
                            GridPoint2 cell = linesToCheck.Pop();
                            // Only cells with an open side, or on the grid rim, join the region,
                            // so regions are compared by border size rather than area.
                            if(HasOpenNeighbour(cell.X, cell.Y, true)) {
                                region.Add(cell); // only add border cells, not the interior
                            }
                            // The nine offsets cover the cell and its eight neighbours, so
                            // diagonally touching cells share a region. The centre is already
                            // visited.
                            for (int i = 0; i < 9; i++) {
                                int dx = (i % 3) - 1;
                                int dy = (i / 3) - 1;
                                if(IsFilled(cell.X + dx, cell.Y + dy) && !IsVisited(cell.X + dx, cell.Y + dy)) {
                                    MarkVisited(cell.X + dx, cell.Y + dy);
                                    linesToCheck.Push(new GridPoint2(cell.X + dx, cell.Y + dy));
                                }
                            }
                        }
                        // Strict greater-than keeps the earliest region scanned when counts tie.
                        // With no filled cells, the empty set is traced.
                        if (region.Count > fullSet.Count) {
                            fullSet = region;
                        }
                    }
                }
            }
            return TraceOutline(fullSet);
        }
        /// <summary>
        /// Bit i selects the cell at dx = i % 3 - 1, dy = i / 3 - 1, so bit 0 is (-1,-1) and bit 8
        /// is (1,1). The check stops at the first selected filled cell.
        /// </summary>
        private bool HasFilledInMask(GridPoint2 center, int mask) {
            for(int i = 0; i < 9; i++) {
                if(((mask >> i) & 1) > 0) {
                    int dx = (i % 3) - 1;
                    int dy = (i / 3) - 1;
                    if(IsFilled(center.X + dx, center.Y + dy)) {
                        return true;
                    }
                }
            }
            return false;
        }
        private List<GridPoint2> TraceOutline(HashSet<GridPoint2> region) {
            // Collects the unfilled four-way neighbours of border cells, including off-grid
            // points. The values i = 0 to 3 give offsets (-1,0), (1,0), (0,-1) and (0,1).
            HashSet<GridPoint2> outside = new HashSet<GridPoint2>();
            foreach(GridPoint2 cell in region) {
                for(int i = 0; i < 4; i++) {
                    int x = i == 1 ? 1 : (i == 0 ? -1 : 0);
                    int y = i == 3 ? 1 : (i == 2 ? -1 : 0);
                    GridPoint2 pt = cell;
                    pt.X += x;
                    pt.Y += y;
                    if(!IsFilled(pt.X, pt.Y)) {     // not a filled in cell
                        outside.Add(pt);
                    }
                }
            }
            List<GridPoint2> out2 = new List<GridPoint2>();
            // The walk starts at an arbitrary outside point. With none, the default point equals
            // the empty list's default last element, so the loop never runs.
            GridPoint2 start = outside.FirstOrDefault();
            // Visited points leave outside, so none repeats. When no step is found, start stays
            // equal to the last added point and the walk ends.
            while (out2.LastOrDefault() != start) {
                out2.Add(start);
                outside.Remove(start);
                for (int i = 0; i < 9; i++) {
                    // Step i moves by the same offset scheme, but only if NeighbourMasks[i] covers
                    // a filled cell, which keeps the walk beside the region. The lowest qualifying
                    // index wins.
                    if (HasFilledInMask(start, NeighbourMasks[i]) && i != 4) {
                        int x = (i % 3) - 1;
                        int y = (i / 3) - 1;
                        GridPoint2 pt = start;
                        pt.X += x;
                        pt.Y += y;
                        if (outside.Contains(pt)) {
                            start = pt;
                            break;
                        }
                    }
                }
            }
            return out2.ToList();
        }
        /// <summary>
        /// Entry i is the mask tested before step i. Entry 4, the zero step, selects nothing.
        /// </summary>
        private static int[] NeighbourMasks = {
            0b01010,
            0b00101,
            0b100010,
            0b1000001,
            0b00000,
            0b100000100,
            0b010001000,
            0b101000000,
            0b010100000,
        };
    }
}
