/*
 * Searches the tile grid of a TrackMap for routes from a start position and returns tile centres
 * as a linked list ordered from start to goal. Every search clamps the start, sizes the shared
 * allmap grid to the map part holding the start plus its neighbouring parts, then expands four
 * neighbours for each popped node. A cell is updated when it holds no open node or is reached more
 * cheaply. The public methods differ in their goal test (predicate, best score, Manhattan or
 * squared distance) and in optional bounds on spread from the start. Because allmap, offsetX and
 * the range fields are rewritten by each search, BuildPath and DisplayRange reflect only the
 * latest search.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.Contracts;
using Components;
using Discord;
using Entities;
using Layout;
using Screens;
using Scripting;

namespace Rendering
{
    public class PathFinder
    {
        readonly TrackMap map;
        /// <summary>
        /// Column of allmap's left edge in map coordinates; draw adds it to a relative x.
        /// </summary>
        int offsetX;
        /// <summary>
        /// Set by setupAllmap and passed to the Graphviz dump in DisplayRange.
        /// </summary>
        int rangeXmin;
        int rangeXmax;
        /// <summary>
        /// Holds the best node found so far for each cell in the current search, indexed by map
        /// column. BuildPath follows the Parent links stored here.
        /// </summary>
        BoundedGrid<PathNode> allmap = new BoundedGrid<PathNode>();

        public PathFinder(TrackMap map)
        {
            this.map = map;
        }
        
        /// <summary>
        /// Covers the part holding the start column plus the parts on either side when they exist,
        /// using the start part's height. With parts 20, 30 and 25 wide and the start in the middle
        /// one, the grid is 75 wide and begins at the first part's OffsetX. If no part holds the
        /// column, the grid is left unchanged and the caller's InBounds check decides.
        /// </summary>
        private void setupAllmap(GridPoint2 bcursorNear)
        {
            RingBuffer<Screens.TileMap> plines = map.GetMapParts();
            int idx = map.FindPartIndex(bcursorNear.X);
            if (idx == -1)
            {
                return;
            }
            int ysize = plines[idx].GetHeight();
            int xsize = plines[idx].GetWidth();
            // The next part is added before idx is decremented, so it is measured from the start
            // part's index.
            if (idx < plines.GetCount() - 1)
            {
                xsize += plines[idx + 1].GetWidth();
            }
            if (idx > 0)
            {
                idx--;
                xsize += plines[idx].GetWidth();
            }
            this.allmap.originX = plines[idx].OffsetX;
            this.allmap.Resize(xsize, ysize);
            rangeXmax = ysize;
            rangeXmin = xsize;
            offsetX = this.allmap.originX;
        }

        /// <summary>
        /// Builds a debug cell for DisplayRange. xx is relative to the grid, so offsetX is added to
        /// reach map columns. Open cells are green, labelled with their cost and linked to their
        /// parent; all other cells are red.
        /// </summary>
        private GraphvizExporter.GraphNode draw(int xx, int y)
        {
            GraphvizExporter.GraphNode node = new GraphvizExporter.GraphNode("N" + (xx + offsetX).ToString() + "_" + y.ToString());
            node.Position = new Vector2(xx, y);
            node.Label = node.Id;
            PathNode re = allmap.Get(new GridPoint2(xx + offsetX, y));
            if (re.IsOpen)
            {
                node.FillColor = "green";
                node.Label = node.Label + "_" + re.Heuristic.ToString();
                node.Edges.Add(new GraphvizExporter.GraphEdge("N" + re.Parent.X.ToString() + "_" + re.Parent.Y.ToString()));
            }
            else
            {
                node.FillColor = "red";
            }
            return node;
        }
        /// <summary>
        /// Dumps the grid of the last search through draw, so call it only after a search has set
        /// the range fields.
        /// </summary>
        public void DisplayRange()
        {
            GraphvizExporter.ToDotGrid(draw, rangeXmin, rangeXmax, true);
        }

        /// <summary>
        /// Make path from the start to <paramref name="end"/> by following the parent links.
        /// </summary>
        /// <param name="reverse">Remove height value from path.</param>
        public LinkedList<Vector3> BuildPath(PathNode end, bool reverse = false)
        {
            // Nodes are prepended while walking back from end, so the list reads from start to
            // end. The walk stops when Parent is PathNode.Unreachable, or at a parent cell that is
            // not open in allmap. In that second case the parent's centre has already been added.
            LinkedList<Vector3> ret = new LinkedList<Vector3>();
            Vector3 poss = map.GetTileCenter(end.Position);
            if (reverse)
            {
                poss.Z = 0;
            }
            ret.AddFirst(poss);
            while (end.Parent != PathNode.Unreachable)
            {
                poss = map.GetTileCenter(end.Parent);
                if (reverse)
                {
                    poss.Z = 0;
                }
                ret.AddFirst(poss);
                end = allmap.Get(end.Parent);
                if (end.IsOpen == false)
                {
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// The search ends at the first popped node whose cost is at least notUsedPath (any cost
        /// when it is -1) and for which deternminEnd is true. With notUsedPath = 3 and unit costs,
        /// cells fewer than three steps away are never accepted as goals but are still expanded.
        /// There is no end tile, so pushed nodes get ResetCost instead of EstimateCost.
        /// </summary>
        public LinkedList<Vector3> FindPathToPredicate(SceneObject path, Vector3 sPos, Func<GridPoint2, bool> deternminEnd, Func<GridPoint2, GridPoint2, float> calDistance = null, int limit = -1, int notUsedPath = -1, bool isDrawpath = true)
        {
            // The start is clamped before conversion so that ToTile receives a position kept
            // within the map part bounds.
            ClampPosition(ref sPos);
            if (calDistance == null)
            {
                calDistance = new Func<GridPoint2, GridPoint2, float>(UnitCost);
            }
            GridPoint2 start = TrackMap.ToTile(sPos);
            PathNode lstart = new PathNode(start, 0.0f);
            OpenList<PathNode> backData_Array = new OpenList<PathNode>(10);
            backData_Array.Push(lstart);
            setupAllmap(start);
            // setupAllmap has already run, so this check uses the grid built around start.
            if (allmap.InBounds(start) == false)
            {
                return null;
            }
            // Seeding the start cell lets the update rule below treat it as already reached.
            allmap.Set(lstart.Position, lstart);
            while (backData_Array.Count() > 0)
            {
                PathNode temp = backData_Array.Pop();
                if (notUsedPath == -1 || temp.Heuristic >= notUsedPath)
                { 
                    if (deternminEnd(temp.Position) == true)
                    {
                        if (isDrawpath)
                        {
                            return BuildPath(temp, true);
                        }
                        // When isDrawpath is false, success is signalled by the shared static
                        // emptyl instead of a path; null still means no goal was reached.
                        return emptyl;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    GridPoint2 poss;
                    if (temp.TryGetPassableNeighbor(map, path, i, out poss) && 
                        allmap.InBounds(poss))
                    {
                        // Heuristic carries the accumulated path cost here. A calDistance result
                        // of positive infinity marks the step as blocked.
                        float c = temp.Heuristic + calDistance(temp.Position, poss);
                        if (float.IsPositiveInfinity(c))
                        {
                            continue;
                        }

                        // A cell is taken when it holds no open node yet or the new cost is lower,
                        // so a cell can be pushed again after a cheaper route is found.
                        if(allmap.Get(poss).IsOpen == false || c < allmap.Get(poss).Heuristic)
                        {
                            PathNode intery = new PathNode(poss, c, temp.Position);
                            // limit bounds the Manhattan distance from start, and -1 means no
                            // bound. Neighbours beyond the bound are neither pushed nor recorded.
                            if (limit == -1 || intery.ManhattanDistance(start) <= limit)
                            {
                                intery.ResetCost();
                                backData_Array.Push(intery);
                                allmap.Set(poss, intery);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Explores everything reachable within limit and returns the path to the node with the
        /// highest evalPoint. max_value starts at 0, so only scores above zero are kept, and on
        /// equal scores the first node popped wins. notUsedPath excludes nodes with a lower cost
        /// from scoring, as in FindPathToPredicate.
        /// </summary>
        public LinkedList<Vector3> FindBestScorePath(SceneObject path, Vector3 sPos, Func<GridPoint2, float> evalPoint, Func<GridPoint2, GridPoint2, float> calDistance = null, int limit = -1, int notUsedPath = -1)
        {
            ClampPosition(ref sPos);
            if (calDistance == null)
            {
                calDistance = new Func<GridPoint2, GridPoint2, float>(UnitCost);
            }
            bool is_decide = false;
            GridPoint2 start = TrackMap.ToTile(sPos);
            PathNode lstart = new PathNode(start, 0.0f);
            PathNode decide_que = default(PathNode);
            OpenList<PathNode> backData_Array = new OpenList<PathNode>(10);
            backData_Array.Push(lstart);
            setupAllmap(start);
            float max_value = 0.0f;
            if (allmap.InBounds(start) == false)
            {
                return null;
            }
            allmap.Set(lstart.Position, lstart);
            while (backData_Array.Count() > 0)
            {
                PathNode temp = backData_Array.Pop();
                if (notUsedPath == -1 || temp.Heuristic >= notUsedPath)
                {
                    float temp_max_value = evalPoint(temp.Position);
                    if (temp_max_value > max_value)
                    {
                        max_value = temp_max_value;
                        decide_que = temp;
                        is_decide = true;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    GridPoint2 poss;
                    if (temp.TryGetPassableNeighbor(map, path, i, out poss) &&
                        allmap.InBounds(poss))
                    {
                        float c = temp.Heuristic + calDistance(temp.Position, poss);
                        if (float.IsPositiveInfinity(c))
                        {
                            continue;
                        }

                        if (allmap.Get(poss).IsOpen == false || c < allmap.Get(poss).Heuristic)
                        {
                            PathNode intery = new PathNode(poss, c, temp.Position);
                            if (limit == -1 || intery.ManhattanDistance(start) <= limit)
                            {
                                intery.ResetCost();
                                backData_Array.Push(intery);
                                allmap.Set(poss, intery);
                            }
                        }
                    }
                }
            }
            // Returns null when no node scored above zero.
            if (is_decide == false)
            {
                return null;
            }
            return BuildPath(decide_que, true);
        }

        /// <summary>
        /// X below zero becomes 0. Otherwise the part at the rounded column is looked up, and an X
        /// at or past that part's right edge is pulled back to its last column. When no part holds
        /// the column, X becomes negative infinity and Y is left unchanged. Y is then kept between
        /// -1 and the height at X: with height 12, Y = 15 becomes 12 and Y = -3 becomes -1.
        /// </summary>
        private void ClampPosition(ref Vector3 vpos)
        {
            if (vpos.X < 0)
            {
                vpos.X = 0;
            }
            else
            {
                Screens.TileMap py = map.GetPartAtColumn((int)(vpos.X + 0.5));
                if (py == null)
                {
                    vpos.X = float.NegativeInfinity;
                    return;
                }

                if (vpos.X >= py.OffsetX + py.GetWidth())
                {
                    vpos.X = py.OffsetX + py.GetWidth() - 1;
                }
            }

            if (vpos.Y <= -1)
            {
                vpos.Y = -1;
            }
            else
            {
                int h = map.GetHeightAtX(vpos.X);
                if (vpos.Y >= h)
                {
                    vpos.Y = h;
                }
            }
        }

        /// <summary>
        /// Stepping into a tile that the map argument reports as occupied for path costs 5, and any
        /// other step costs 1. Routes therefore favour free tiles without excluding occupied ones.
        /// searchminx becomes the goal distance of FindPathWithinLimit, which runs on this finder's
        /// own map.
        /// </summary>
        public LinkedList<Vector3> FindPathWithCosts(SceneObject path, Vector3 sPos, Vector3 ePos, TrackMap map, int searchminx = 1)
        {
            HashSet<GridPoint2> preferredCells = map.GetOccupiedTiles(path);
            Func<GridPoint2, GridPoint2, float> calDistanceF = (s, e) =>
            {
                return preferredCells.Contains(e) ? 5 : 1;
            };
            return FindPathWithinLimit(path, sPos, ePos, calDistanceF, searchminx, -1, true);
        }

        /// <summary>
        /// Shared empty result returned by the searches when isDrawpath is false.
        /// </summary>
        private static LinkedList<Vector3> emptyl = new LinkedList<Vector3>();

        /// <summary>
        /// The node id comes from ToId, matching the ids that edges in FindPathWithVisualization
        /// point to.
        /// </summary>
        private static GraphvizExporter.GraphNode createGraphNode(GridPoint2 pos)
        {
            GraphvizExporter.GraphNode node = new GraphvizExporter.GraphNode(pos.ToId());
            node.Label = pos.ToString();
            node.Position = new Vector2(pos.X, pos.Y);
            return node;
        }

        /// <summary>
        /// Runs the search with no spread bound; the goal is any node within findnear Manhattan
        /// distance of ePos's tile. It records a Graphviz node for every cell popped or examined.
        /// Edges are labelled with their step cost and added before the infinity check, so blocked
        /// steps are drawn too. Cells on the found path get a red border, and visitNode then
        /// receives every recorded node. Nothing is reported when no path is found.
        /// </summary>
        public LinkedList<Vector3> FindPathWithVisualization(SceneObject path, Vector3 sPos, Vector3 ePos, Func<GridPoint2, GridPoint2, float> calDistance = null, float findnear = 1, Action<GridPoint2, GraphvizExporter.GraphNode> visitNode = null)
        {
            ClampPosition(ref sPos);
            Dictionary<GridPoint2, GraphvizExporter.GraphNode> nodes = new Dictionary<GridPoint2, GraphvizExporter.GraphNode>(DelegateEqualityComparer<GridPoint2>.Default());
            if (calDistance == null)
            {
                calDistance = new Func<GridPoint2, GridPoint2, float>(UnitCost);
            }
            GridPoint2 end = TrackMap.ToTile(ePos);
            GridPoint2 start = TrackMap.ToTile(sPos);
            PathNode lstart = new PathNode(start, 0.0f);
            PathNode lend = default(PathNode);
            bool found = false;
            OpenList<PathNode> backData_Array = new OpenList<PathNode>(10);
            backData_Array.Push(lstart);
            setupAllmap(start);
            if (allmap.InBounds(start) == false)
            {
                return null;
            }
            allmap.Set(lstart.Position, lstart);
            while (backData_Array.Count() > 0)
            {
                PathNode temp = backData_Array.Pop();
                GraphvizExporter.GraphNode node;
                // A neighbour examined earlier already has a node from the inner loop, so that
                // node is reused and keeps its edges.
                if (nodes.TryGetValue(temp.Position, out node) == false || node == null)
                {
                    node = createGraphNode(temp.Position);
                    nodes[temp.Position] = node;
                }
                if (temp.ManhattanDistance(end) <= findnear)
                {
                    lend = temp;
                    found = true;
                    break;
                }

                for (int i = 0; i < 4; i++)
                {
                    GridPoint2 poss;
                    if (temp.TryGetPassableNeighbor(map, path, i, out poss) &&
                        allmap.InBounds(poss))
                    {
                        float cost = calDistance(temp.Position, poss);
                        float c = temp.Heuristic + cost;
                        GraphvizExporter.GraphEdge edge = new GraphvizExporter.GraphEdge(poss.ToId());
                        edge.EdgeLabel = cost.ToString();
                        node.Edges.Add(edge);
                        if (nodes.ContainsKey(poss) == false)
                        {
                            nodes[poss] = createGraphNode(poss);
                        }
                        if (float.IsPositiveInfinity(c))
                        {
                            continue;
                        }

                        if (allmap.Get(poss).IsOpen == false || c < allmap.Get(poss).Heuristic)
                        {
                            PathNode intery = new PathNode(poss, c, temp.Position);
                            intery.EstimateCost(end);
                            backData_Array.Push(intery);
                            allmap.Set(poss, intery);
                        }
                    }
                }
            }
            if (found == false)
            {
                return null;
            }
            LinkedList<Vector3> ret = BuildPath(lend, true);
            foreach (Vector3 poss in ret)
            {
                // Each path point is mapped back to its cell with ToTile to find the node to mark.
                nodes[TrackMap.ToTile(poss)].BorderColor = "Red";
            }
            if (visitNode != null)
            {
                foreach (KeyValuePair<GridPoint2, GraphvizExporter.GraphNode> pair in nodes)
                {
                    visitNode(pair.Key, pair.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// The goal is the first popped node within limit Manhattan distance of ePos's tile; the
        /// default of 1 accepts the end tile or a tile next to it. Pushed nodes get EstimateCost
        /// toward end. A positive maxSpread drops neighbours farther than that from start.
        /// </summary>
        public LinkedList<Vector3> FindPathWithinLimit(SceneObject path, Vector3 sPos, Vector3 ePos, Func<GridPoint2, GridPoint2, float> calDistance = null, int limit = 1, int maxSpread = -1, bool isDrawpath = true)
        {
            ClampPosition(ref sPos);

            if (calDistance == null)
            {
                calDistance = new Func<GridPoint2, GridPoint2, float>(UnitCost);
            }
            GridPoint2 end = TrackMap.ToTile(ePos);
            GridPoint2 start = TrackMap.ToTile(sPos);
            PathNode lstart = new PathNode(start, 0.0f);
            PathNode lend;
            OpenList<PathNode> backData_Array = new OpenList<PathNode>(10);
            backData_Array.Push(lstart);
            setupAllmap(start);
            if (allmap.InBounds(start) == false)
            {
                return null;
            }
            allmap.Set(lstart.Position, lstart);
            while (backData_Array.Count() > 0)
            {
                PathNode temp = backData_Array.Pop();
                if (temp.ManhattanDistance(end) <= limit)
                {
                    lend = temp;
                    if (isDrawpath)
                    {
                        return BuildPath(lend, true);
                    }
                    return emptyl;
                }

                for (int i = 0; i < 4; i++)
                {
                    GridPoint2 poss;
                    if (temp.TryGetPassableNeighbor(map, path, i, out poss) &&
                        allmap.InBounds(poss))
                    {
                        float c = temp.Heuristic + calDistance(temp.Position, poss);
                        if (float.IsPositiveInfinity(c))
                        {
                            continue;
                        }

                        if(allmap.Get(poss).IsOpen == false || c < allmap.Get(poss).Heuristic)
                        {
                            PathNode intery = new PathNode(poss, c, temp.Position);
                            intery.EstimateCost(end);
                            if (maxSpread > 0 && intery.ManhattanDistance(start) > maxSpread)
                            {
                                continue;
                            }
                            backData_Array.Push(intery);
                            allmap.Set(poss, intery);
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// The goal test uses squared distance to ePos itself, so findnear and devidemax are
        /// squared once up front: findnear 3 accepts nodes with SquaredDistance up to 9. devidemax
        /// is squared only when positive; otherwise there is no spread bound.
        /// </summary>
        public LinkedList<Vector3> FindPathWithinRadius(SceneObject path, Vector3 sPos, Vector3 ePos, Func<GridPoint2, GridPoint2, float> calDistance = null, float findnear = 1, float devidemax = -1, bool isDrawpath = true)
        {
            ClampPosition(ref sPos);
            findnear *= findnear;
            if (devidemax > 0)
            {
                devidemax *= devidemax;
            }
            if (calDistance == null)
            {
                calDistance = new Func<GridPoint2, GridPoint2, float>(UnitCost);
            }
            GridPoint2 end = TrackMap.ToTile(ePos);
            GridPoint2 start = TrackMap.ToTile(sPos);
            PathNode lstart = new PathNode(start, 0.0f);
            PathNode lend;
            OpenList<PathNode> backData_Array = new OpenList<PathNode>(10);
            backData_Array.Push(lstart);
            setupAllmap(start);
            if (allmap.InBounds(start) == false)
            {
                return null;
            }
            allmap.Set(lstart.Position, lstart);
            while (backData_Array.Count() > 0)
            {
                PathNode temp = backData_Array.Pop();
                if (temp.SquaredDistance(ePos) <= findnear)
                {
                    lend = temp;
                    if (isDrawpath)
                    {
                        return BuildPath(lend, true);
                    }
                    return emptyl;
                }

                for (int i = 0; i < 4; i++)
                {
                    GridPoint2 poss;
                    if (temp.TryGetPassableNeighbor(map, path, i, out poss) &&
                        allmap.InBounds(poss))
                    {
                        float c = temp.Heuristic + calDistance(temp.Position, poss);
                        if (float.IsPositiveInfinity(c))
                        {
                            continue;
                        }

                        if (allmap.Get(poss).IsOpen == false || c < allmap.Get(poss).Heuristic)
                        {
                            PathNode intery = new PathNode(poss, c, temp.Position);
                            intery.EstimateCost(end);
                            if (devidemax > 0)
                            {
                                if (intery.SquaredDistance(start) > devidemax)
                                {
                                    continue;
                                }
                            }
                            backData_Array.Push(intery);
                            allmap.Set(poss, intery);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same goal test as FindPathWithinLimit, but takes neighbours from
        /// TryGetEnterableNeighbor instead of TryGetPassableNeighbor. It has no spread bound and no
        /// isDrawpath option.
        /// </summary>
        public LinkedList<Vector3> FindPathByDistance(SceneObject path, Vector3 sPos, Vector3 ePos,Func<GridPoint2, GridPoint2, float> calDistance=null, float findnear = 1)
        {
            ClampPosition(ref sPos);
            if (calDistance == null)
            {
                calDistance = new Func<GridPoint2, GridPoint2, float>(UnitCost);
            }
            GridPoint2 end = TrackMap.ToTile(ePos);
            GridPoint2 start = TrackMap.ToTile(sPos);
            PathNode lstart = new PathNode(start, 0.0f);
            PathNode lend;
            OpenList<PathNode> backData_Array = new OpenList<PathNode>(10);
            backData_Array.Push(lstart);
            setupAllmap(start);
            if (allmap.InBounds(start) == false)
            {
                return null;
            }
            allmap.Set(lstart.Position, lstart);
            while (backData_Array.Count() > 0)
            {
                PathNode temp = backData_Array.Pop();
                if (temp.ManhattanDistance(end) <= findnear)
                {
                    lend = temp;
                    return BuildPath(lend, true);
                }

                for (int i = 0; i<4; i++)
                {
                    GridPoint2 poss;
                    if (temp.TryGetEnterableNeighbor(map, path, i, out poss)  &&
                        allmap.InBounds(poss))
                    {
                        float c = temp.Heuristic + calDistance(temp.Position, poss);
                        // Infinite steps and costlier routes are filtered out in this single
                        // condition.
                        if(!float.IsPositiveInfinity(c) &&
                            (allmap.Get(poss).IsOpen == false || c < allmap.Get(poss).Heuristic))
                        {
                            PathNode intery = new PathNode(poss, c, temp.Position);
                            intery.EstimateCost(end);
                            backData_Array.Push(intery);
                            allmap.Set(poss, intery);
                        }
                    }
                }
            }
            return null;
        }
       
        /// <summary>
        /// Default step cost of 1, so a path's cost equals its length in steps; three steps cost 3.
        /// </summary>
        private float UnitCost(GridPoint2 f, GridPoint2 t)
        {
            return 1.0f;
        }
    }


}
