/*
 * Builds a 20-row grid that joins two generated maps into one stepped layout, optionally appended
 * to a previous map's tiles. The constructor first copies any previous tiles in at their own
 * positions. It then fills the empty cells from the join column onward with blocks, writes the
 * first map into the lower rows, and writes a clone of the second map Scale columns to the right
 * and 11 rows up. The width grows by the previous array's width, or by Scale when there is none.
 */
using System.Collections.Generic;
using Discord;
using Effects;
using Layout;
using Screens;

namespace Entities
{
    internal class MergedMap : WeightedGrid
    {
        private readonly bool isTerminal;

        public override bool IsTerminal() => isTerminal;

        /// <summary>
        /// Example with Scale 11 and a 15-column first map: a 30-column previous array gives 45
        /// columns, and no previous array gives 26.
        /// </summary>
        private static int ComputeWidth(int width, WorldObject[,] previousTiles)
        {
            if (previousTiles == null)
                return ErosionGenerator.Scale + width;
            return width + previousTiles.GetLength(0);
        }

        public MergedMap(WeightedGrid firstMap, WeightedGrid secondMap, WorldObject[,] previousTiles)
            : base(firstMap.GetTheme(), ComputeWidth(firstMap.GetColumns(), previousTiles), 20, firstMap.GetSpawnRadius())
        {
            int offset = 0;
            // Only when earlier tiles are given is the result terminal. Those tiles are
            // highlighted and placed by their own Position3, so their coordinates must fit inside
            // the new width.
            if (previousTiles != null) {
                isTerminal = true;
                // This is the column where the first map starts. In the 45-column example it is
                // 19, so the first map fills columns 19 to 33 and the second map's clone fills
                // columns 30 to 44, ending exactly at the last column.
                offset = previousTiles.GetLength(0) - ErosionGenerator.Scale;
                foreach (WorldObject tile in previousTiles) {
                    GetTiles()[tile.Position3.X, tile.Position3.Y] = tile;
                    tile.Highlight();
                }
            }

            SetEntities(new List<GridPoint2>());
            Tiles = firstMap.Tiles;

            // Blocks go only into cells that are still null from the offset onward, so the copied
            // previous tiles are kept.
            for (int x = offset; x < GetColumns(); x++)
                for (int y = 0; y < GetRows(); y++)
                    if (GetTiles()[x, y] == null)
                        GetTiles()[x, y] = new BlockObject(GetTheme(), (GridPoint2)PairFactory.Create(x, y));

            for (int x = offset; x < offset + firstMap.GetColumns(); x++)
                for (int y = 0; y < GetRows() - 11; y++) {
                    GetTiles()[x, y] = firstMap.GetTiles()[x - offset, y];
                    GetTiles()[x, y].Position3 = (GridPoint2)PairFactory.Create(x, y);
                    GetTiles()[x + ErosionGenerator.Scale, y + 11] = secondMap.GetTiles()[x - offset, y].Clone(new GridPoint2(x + ErosionGenerator.Scale, y + 11));
                }
        }
    }
}
