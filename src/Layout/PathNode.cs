/*
 * Represents one grid cell in a pathfinding search, holding its cell, its parent, a heuristic
 * taken from the constructor, a running Cost and an open flag. CompareTo and the IIndexedValue
 * index both order nodes by Cost, so a priority structure keyed on either returns the cheapest
 * node first. A search gets neighbours through TryGetPassableNeighbor or TryGetEnterableNeighbor,
 * which ask a TrackMap whether the step is allowed. It then sets Cost with EstimateCost or
 * ResetCost.
 */
using System;
using App.Contracts;
using Components;
using Discord;
using Entities;
using Microsoft.Xna.Framework;
using Support;

namespace Layout
{
    public struct PathNode : IComparable<PathNode>, IIndexedValue
    {
        public GridPoint2 Parent;
        /// <summary>
        /// Holds the constructor's cost argument; EstimateCost and ResetCost derive Cost from it.
        /// </summary>
        public float Heuristic;
        public GridPoint2 Position;
        /// <summary>
        /// Ordering key for both CompareTo and IIndexedValue.Index; each constructor leaves it at 0
        /// until EstimateCost or ResetCost runs.
        /// </summary>
        public float Cost;
        public bool IsOpen;
        int count;

        int IIndexedValue.Index
        {
            get
            {
                unsafe
                {
                    // Turns the float's bits into an int with the same ordering: & binds tighter
                    // than ^, so non-negative values keep their raw bits, while negative ones get
                    // their low 31 bits flipped and then 1 added back by subtracting m. For
                    // example 1.0f gives 1065353216, -1.0f gives -1065353216, and both +0.0f and
                    // -0.0f give 0.
                    float r = Cost;
                    uint i = *(uint*)(void*)&r;
                    uint m = (i >= 0x80000000U) ? 0xFFFFFFFFU : 0x0U;

                    return (int)(i ^ m & 0x7FFFFFFFU) - (int)m;
                }
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int Count
        {
            [SecondMarker]
            get
            {
                return count;
            }
            set
            {
                this.count = value;
            }
        }

        public object Tag
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Each constructor stores cost in Heuristic, zeroes Cost and Count and marks the node
        /// open; Parent is Unreachable unless a parent is passed in.
        /// </summary>
        public PathNode(int x, int y, float cost)
        {
            this.Parent = PathNode.Unreachable;
            this.Position = new GridPoint2(x, y);
            this.Heuristic = cost;
            this.Cost = 0;
            count = 0;
            IsOpen = true;
        }

        public PathNode(GridPoint2 coords, float cost)
        {
            this.Parent = PathNode.Unreachable;
            this.Position = coords;
            this.Heuristic = cost;
            this.Cost = 0;
            count = 0;
            IsOpen = true;
        }

        public PathNode(GridPoint2 coords, float cost, GridPoint2 from)
        {
            this.Parent = from;
            this.Position = coords;
            this.Heuristic = cost;
            this.Cost = 0;
            count = 0;
            IsOpen = true;
        }

        public int CompareTo(PathNode other)
        {
            // Only Cost decides the order; Heuristic and Position play no part.
            return Cost.CompareTo(other.Cost);
        }

        public bool TryGetPassableNeighbor(TrackMap field, SceneObject pipelineObjects, int dir, out GridPoint2 whereToMove)
        {
            // Direction codes: 0 is Y+1, 1 is Y-1, 2 is X-1 and 3 is X+1; any other value yields
            // Unreachable and false without asking the map.
            if (dir == 0)
            {
                whereToMove = new GridPoint2(Position.X, Position.Y + 1);
            }
            else if (dir == 1)
            {
                whereToMove = new GridPoint2(Position.X, Position.Y - 1);
            }
            else if (dir == 2)
            {
                whereToMove = new GridPoint2(Position.X - 1, Position.Y);
            }
            else if (dir == 3)
            {
                whereToMove = new GridPoint2(Position.X + 1, Position.Y);
            }
            else
            {
                whereToMove = Unreachable;
                return false;
            }
            // whereToMove keeps the candidate cell even when the map rejects it, so callers must
            // check the return value.
            if (field.CanPassTile(whereToMove, pipelineObjects))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Return true if success.
        /// </summary>
        public bool TryGetEnterableNeighbor(TrackMap field, SceneObject pipelineObjects, int dir, out GridPoint2 whereToMove)
        {
            if (dir == 0)
            {
                whereToMove = new GridPoint2(Position.X, Position.Y + 1);
            }
            else if (dir == 1)
            {
                whereToMove = new GridPoint2(Position.X, Position.Y - 1);
            }
            else if (dir == 2)
            {
                whereToMove = new GridPoint2(Position.X - 1, Position.Y);
            }
            else if (dir == 3)
            {
                whereToMove = new GridPoint2(Position.X + 1, Position.Y);
            }
            else
            {
                whereToMove = Unreachable;
                return false;
            }
            // Same direction table as TryGetPassableNeighbor; only the map test differs,
            // CanEnterTile instead of CanPassTile.
            if (field.CanEnterTile(whereToMove, pipelineObjects))
            {
                return true;
            }
            return false;
        }

        public int ManhattanDistance(GridPoint2 coords)
        {
            int xDecart = Math.Abs(coords.X - this.Position.X);
            int yDecart = Math.Abs(coords.Y - this.Position.Y);
            return xDecart + yDecart;
        }

        public float SquaredDistance(GridPoint2 coords)
        {
            float x = coords.X - this.Position.X;
            float y = coords.Y - this.Position.Y;
            return x * x + y * y;
        }

        public float SquaredDistance(Vector3 pos)
        {
            // Measures from the cell's centre, offset by 0.5 on each axis, and ignores Z; for
            // example, (2.5, 3.5, z) is at distance 0 from the node at (2, 3).
            float x = pos.X - (Position.X + 0.5f);
            float y = pos.Y - (Position.Y + 0.5f);
            return x * x + y * y;
        }

        public void EstimateCost(GridPoint2 coords)
        {
            // Example: Heuristic 4 at (0,0) towards (3,-2) gives Cost 4 + 3 + 2 = 9.
            Cost = Heuristic + ManhattanDistance(coords);
        }

        public void ResetCost()
        {
            Cost = Heuristic;
        }

        public override string ToString()
        {
            // Heuristic is truncated to an int, and the open flag prints as x when open and o when
            // closed.
            return string.Format("|{0,3}:{1,3}:{2,3}:{0,5}|", Parent, (int)Heuristic, IsOpen ? "x" : "o");
        }

        /// <summary>
        /// Sentinel used as the parent of nodes built without one and as the output for an invalid
        /// direction code.
        /// </summary>
        public static GridPoint2 Unreachable = new GridPoint2(-1000, -1000);
        /// <summary>
        /// These byte values are computed once from ObjectLookup.Log2, when the type is first
        /// initialised.
        /// </summary>
        public static byte Lookup1 = (byte)ObjectLookup.Log2(1ul);
        public static byte Lookup10 = (byte)ObjectLookup.Log2(10ul);
        public static byte Lookup100 = (byte)ObjectLookup.Log2(100ul);
        public static byte Lookup1000 = (byte)ObjectLookup.Log2(1000ul);
    }
}
