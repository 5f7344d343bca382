/*
 * Partitions a MazeWidth by MazeHeight grid, read cell by cell through the tile-creator delegate,
 * into regions held as Tile groups, and can then split regions that spread too far. BuildRegions
 * seeds flood fills at HardRock cells that Precedes all their neighbours, or at (0,0) when no such
 * cell exists. Each fill takes in the neighbours that IsSeparated finds joined and queues the
 * others as seeds for later regions, so every cell is assigned. For HardRock, Precedes ranks cells
 * by EnsureOccupant with a position tie-break, so a region grows only toward cells that do not
 * outrank the cell it comes from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Protocols;
using Screens;
using Scripting;

namespace Rendering
{
    public class RegionPartitioner
    {
        private Dictionary<GridPoint2, Tile> TileCache;
        private Func<int, int, WorldObject> TileCreator;
        private int MazeWidth;
        private int MazeHeight;

        /// <summary>
        /// Overwritten by each BuildRegions call.
        /// </summary>
        private int AcceptableHeightDifference = 5;

        public RegionPartitioner(Func<int, int, WorldObject> tileCreator, int width, int height)
        {
            TileCreator = tileCreator;
            MazeWidth = width;
            MazeHeight = height;
        }

        /// <summary>
        /// Cells belong to separate regions when their objects differ in concrete type, kind,
        /// Hidden or Locked, or when a does not precede b. For two non-HardRock objects of one type
        /// Precedes is true, so only those properties decide.
        /// </summary>
        private bool IsSeparated(GridPoint2 a, GridPoint2 b)
        {
            var meh1 = TileCreator.Invoke(a.X, a.Y);
            var meh2 = TileCreator.Invoke(b.X, b.Y);
            if (meh1.GetType() != meh2.GetType())
                return true;
            if (meh1.GetKind() != meh2.GetKind())
                return true;
            if (meh1.Hidden != meh2.Hidden)
                return true;
            if (meh1.Locked != meh2.Locked)
                return true;
            return !Precedes(meh1, meh2);
        }

        /// <summary>
        /// For two HardRocks, a precedes b when its EnsureOccupant is higher by more than 0.1. When
        /// the values are within 0.1, as with 0.50 and 0.45, a precedes b unless a's Position3
        /// comes before b's by X and then by Y. Any other pair precedes unless b is a HardRock.
        /// </summary>
        private bool Precedes(WorldObject a, WorldObject b)
        {
            if (a is HardRock && b is HardRock)
            {
                var aa = (HardRock)a;
                var bb = (HardRock)b;
                var meh = Math.Abs(aa.EnsureOccupant() - bb.EnsureOccupant());
                if (meh > 0.1)
                {
                    if (aa.EnsureOccupant() < bb.EnsureOccupant())
                        return false;
                }
                else if (meh <= 0.1)
                {
                    if (a.Position3.X < b.Position3.X || (a.Position3.X == b.Position3.X && a.Position3.Y < b.Position3.Y))
                        return false;
                }
                return true;
            }
            else
                return !(b is HardRock);
        }

        public Dictionary<GridPoint2, Tile> BuildRegions(bool optimizeTrains = true, bool redistribute = true, int AcceptableHeightDifferenceP = 5, bool force = false)
        {
            AcceptableHeightDifference = AcceptableHeightDifferenceP;
            // A cached result is returned whatever the other arguments are; with force set, the
            // new map is built but not cached.
            if (TileCache != null && !force)
                return TileCache;
            var result = new Dictionary<GridPoint2, Tile>(DelegateEqualityComparer<GridPoint2>.Default());
            if (!force)
                TileCache = result;

            Queue<GridPoint2> normal = new Queue<GridPoint2>();
            Queue<GridPoint2> completelyRandom = new Queue<GridPoint2>();
            // Seeds are HardRock cells for which Precedes holds toward every in-bounds neighbour;
            // non-HardRock neighbours never block this, because Precedes is true toward them.
            for (int i = 0; i < MazeWidth; i++)
            {
                for (int j = 0; j < MazeHeight; j++)
                {
                    if (TileCreator.Invoke(i, j).GetType() != typeof(HardRock))
                        continue;
                    bool anyOtherWays = false;
                    for (int ii = 0; ii < 4; ii++)
                    {
                        int x = i - (ii == 0 ? 1 : 0) + (ii == 1 ? 1 : 0);
                        int y = j - (ii == 2 ? 1 : 0) + (ii == 3 ? 1 : 0);
                        if (x < 0 || y < 0 || x >= MazeWidth || y >= MazeHeight)
                            continue;
                        if (!Precedes(TileCreator.Invoke(i, j), TileCreator.Invoke(x, y)))
                        {
                            anyOtherWays = true;
                            break;
                        }
                    }
                    if (!anyOtherWays)
                        completelyRandom.Enqueue(new GridPoint2(i, j));
                }
            }
            // With no seed, the fill starts at (0,0).
            if (completelyRandom.Count == 0)
                completelyRandom.Enqueue(new GridPoint2(0, 0));

            while (completelyRandom.Count > 0)
            {
                var currentBaseTile = completelyRandom.Dequeue();
                // Seeds already reached by an earlier fill are skipped, so each cell starts at
                // most one region.
                if (!result.ContainsKey(currentBaseTile))
                {
                    normal.Enqueue(currentBaseTile);
                    var baseTile = TileCreator.Invoke(currentBaseTile.X, currentBaseTile.Y);
                    Tile currentGroup = new Tile();
                    currentGroup.IsLocked = true;
                    currentGroup.Cells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
                    currentGroup.Style = baseTile.GetKind();
                    // With optimizeTrains set, BlockObject regions get no connector and their
                    // cells map to null, which SplitLargeRegions filters out.
                    if (!(baseTile.GetType() == typeof(BlockObject) && optimizeTrains))
                    {
                        currentGroup.SetFirstConnector(new TileBehavior(baseTile, currentGroup));
                        currentGroup.SetThirdConnector(currentGroup.GetFirstConnector());
                    }
                    int total = 0;
                    while (normal.Count > 0)
                    {
                        var c = normal.Dequeue();
                        if (!result.ContainsKey(c))
                        {
                            if (!(baseTile.GetType() == typeof(BlockObject) && optimizeTrains))
                            {
                                result[c] = currentGroup;
                            }
                            else
                                result[c] = null;
                            // Anchor collects the sum of the cell coordinates here and is turned
                            // into a position after the fill.
                            currentGroup.Anchor += new GridBounds((Scalar)c.X, (Scalar)c.Y);
                            total++;
                            currentGroup.Cells.Add(new GridPoint2(c.X, c.Y));
                            for (int ii = 0; ii < 4; ii++)
                            {
                                int x = c.X - (ii == 0 ? 1 : 0) + (ii == 1 ? 1 : 0);
                                int y = c.Y - (ii == 2 ? 1 : 0) + (ii == 3 ? 1 : 0);
                                if (x < 0 || y < 0 || x >= MazeWidth || y >= MazeHeight)
                                    continue;
                                var current = new GridPoint2(x, y);
                                // A neighbour that is not joined is queued as a future seed; a
                                // neighbour already in a region is skipped when dequeued.
                                if (IsSeparated(c, current))
                                {
                                    completelyRandom.Enqueue(current);
                                }
                                else
                                    normal.Enqueue(current);
                            }
                        }
                    }
                    if (!(baseTile.GetType() == typeof(BlockObject) && optimizeTrains))
                    {
                        // HardRock regions are anchored at their seed cell and the others at the
                        // mean of their cells; cells (0,0) and (2,0) give (1,0).
                        if (baseTile.GetType() == typeof(HardRock))
                            currentGroup.Anchor = new GridBounds((Scalar)currentBaseTile.X, (Scalar)currentBaseTile.Y);
                        else
                            currentGroup.Anchor /= (Scalar)total;
                        currentGroup.SetLocation(currentGroup.Anchor);
                    }
                }
            }
            if (redistribute)
            {
                // Splitting edits result in place, so when it is cached the cache also holds the
                // split groups.
                SplitLargeRegions(result, AcceptableHeightDifferenceP);
            }
            return result;
        }

        /// <summary>
        /// Only non-null groups whose connector kind is not Road take part, and each anchor is
        /// expected to be the mean of its group's cells, which is how BuildRegions leaves those
        /// groups.
        /// </summary>
        public static void SplitLargeRegions(Dictionary<GridPoint2, Tile> horizontalLevels, int threshold = 5)
        {
            Scalar real_threshold = (Scalar)threshold;

            Queue<Tile> pairings = new Queue<Tile>();
            foreach (var group in horizontalLevels.Values.Distinct().Where(q => q != null && q.GetFirstConnector().kind != CullMode.Road))
                pairings.Enqueue(group);
            while (pairings.Count > 0)
            {
                var group = pairings.Dequeue();
                GridPoint2 initial = new GridPoint2(-1, -1);
                Scalar distance = Scalar.Zero();

                // Finds the cell farthest from the anchor by squared distance.
                foreach (var tile in group.Cells)
                {
                    var current = (new GridBounds((Scalar)tile.X, (Scalar)tile.Y) - group.Anchor).LengthSquared();
                    if (distance < current)
                    {
                        initial = tile;
                        distance = current;
                    }
                }

                // The comparison is squared, so threshold 5 splits a group whose farthest cell
                // lies 5 or more from its anchor.
                if (distance >= (real_threshold * real_threshold))
                {
                    Tile newGroup = new Tile();
                    newGroup.SetFirstConnector(group.GetFirstConnector());

                    GridBounds center = group.Anchor;
                    // Turns the mean back into a sum so that cells can move between the two sums
                    // before both are divided again below.
                    group.Anchor *= (Scalar)group.Cells.Count;

                    newGroup.IsLocked = true;
                    // Cells on the far cell's side of the centre, with a positive dot product,
                    // move to the new group. Offsets from a mean sum to zero and the far cell's
                    // offset is positive, so some cell stays behind and neither count below is
                    // zero.
                    var other = new GridBounds((Scalar)initial.X, (Scalar)initial.Y) - center;
                    foreach (var current in new List<GridPoint2>(group.Cells))
                    {
                        var cc = new GridBounds((Scalar)current.X, (Scalar)current.Y) - center;
                        if (GridBounds.Dot(cc, other) > Scalar.Zero())
                        {
                            group.Cells.Remove(current);
                            newGroup.Cells.Add(current);
                            newGroup.Anchor += new GridBounds((Scalar)current.X, (Scalar)current.Y);
                            group.Anchor -= new GridBounds((Scalar)current.X, (Scalar)current.Y);

                            // The map entry is repointed so lookups find the new group.
                            horizontalLevels[current] = newGroup;
                        }
                    }

                    // Both halves are queued again, so splitting repeats until every remaining
                    // group is within the threshold.
                    pairings.Enqueue(newGroup);
                    pairings.Enqueue(group);

                    group.Anchor /= (Scalar)group.Cells.Count;
                    newGroup.Anchor /= (Scalar)newGroup.Cells.Count;

                    group.SetLocation(group.Anchor);
                    newGroup.SetLocation(newGroup.Anchor);
                }
            }
        }
    }
}
