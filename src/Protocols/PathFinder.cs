/*
 * Finds a grid path inside one map part. X values are made part-local by subtracting that part's
 * OffsetX, and a BitmaskGrid is built from walkability and terrain-cost functions. The path is
 * searched and built, then reversed. Finally OffsetX is added back to each point, so callers get
 * map-wide cells. It returns null when the search area is empty or the goal cannot be reached.
 */
namespace Protocols {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Discord;
    using Effects;
    using Entities;
    using Game.Terrain;
    using Gameplay;
    using Layout;
    using Rendering;
    using Screens;
    using TileMap = Screens.TileMap;

    internal class PathFinder
    {
        public static GridPoint2[] FindPath(TrackMap map, int partIndex, GridPoint2 start, GridPoint2 targetOffset, GridPoint2 target)
        {
            // The height comes from the start's map-wide X, read before start is shifted to local
            // X.
            int height = map.GetPartHeight(start.X);
            TileMap lastPart = map.GetMapParts().Last();
            // num is one past the right edge of the whole map.
            int num = lastPart.OffsetX + lastPart.GetWidth();
            int offset = map.GetMapParts()[partIndex].OffsetX;
            Func<int, int, bool> isWalkable = (x, y) =>
            {
                WorldObject tile = map.GetTileAtCell(x + offset, y);
                // A cell is walkable only when its tile is both Locked and Hidden, is not hard
                // rock or a block object, and holds no disabled track.
                bool walkable = tile.Locked && tile.Hidden && !(tile is Game.Terrain.HardRock) && !(tile is BlockObject);
                TrackPiece track = map.GetTrackAt((GridPoint2)PairFactory.Create<int, int>(x + offset, y));
                if ((track != null && track.IsDisabled) || !walkable)
                    return false;
                return true;
            };
            Func<int, int, PathSearchBase.Terrain2> getTileCost = delegate (int x, int y)
            {
                // Any track, enabled or not, is given Blocked terrain here.
                if (map.GetTrackAt((GridPoint2)PairFactory.Create<int, int>(x + offset, y)) != null)
                    return PathSearchBase.Terrain2.Blocked;
                WorldObject tile = map.GetTileAtCell(x + offset, y);
                if (tile is Game.Terrain.HardRock || tile is BlockObject)
                    return PathSearchBase.Terrain2.Blocked;
                if (tile is Plant && (tile as Plant).GetComponent<PropertyState>() != null)
                    return PathSearchBase.Terrain2.Rough;
                if (tile is Game.Terrain.Rock && (tile as Game.Terrain.Rock).GetComponent<ObjectProperty>() != null)
                    return PathSearchBase.Terrain2.Rough;
                if (tile is CraterTile && tile.GetComponent<BridgeSupport>() == null)
                    return PathSearchBase.Terrain2.Steep;
                return PathSearchBase.Terrain2.Open;
            };
            // The default goal is the map's last column, nudged by targetOffset, at the last
            // part's layer. For example, with offset 20 and num 70, its local X is 49 +
            // targetOffset.X and the width is 50.
            GridPoint2 goal = new GridPoint2(num - offset - 1 + targetOffset.X, lastPart.GetLayer() + targetOffset.Y);
            int width = num - offset;
            start.X -= offset;
            // A target inside the map replaces the default goal, and the grid is narrowed to just
            // cover the start and the goal.
            if (target.X >= 0 && target.Y >= 0 && target.X < num)
            {
                goal = target;
                goal.X -= offset;
                width = Math.Max(start.X, goal.X) + 1;
            }
            if (width <= 0)
            {
                return null;
            }
            BitmaskGrid astar2 = new BitmaskGrid(isWalkable, width, height);
            astar2.Initialize(getTileCost, new int[]
            {
            1,
            2,
            4,
            0
            });

            // A negative cost means no route, so nothing is built.
            if (((GridBase<byte>)astar2).FindCostTo(start, goal, true, null) < 0)
            {
                return null;
            }
            List<GridPoint2> list = astar2.BuildPath(start, goal);
            // Reversed so the returned order is the opposite of BuildPath's.
            list.Reverse();
            GridPoint2[] array = list.ToArray();
            for (int i = 0; i < array.Count(); i++)
            {
                array[i].X = array[i].X + offset;
            }
            return array;
        }
    }
}
