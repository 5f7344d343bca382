/*
 * Fills a grid with one kind of tile and reports a spawn row chosen by Level. The grid has Size
 * columns and a height fixed at construction, and uses crater tiles for Option5 and blocks
 * otherwise.
 */
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Rendering;
using Screens;
using LevelBase = Rendering.LevelBase;

namespace Layout
{
    internal class UniformGenerator : Generator
    {
        private int heightOfMap;
        /// <summary>
        /// The default -1 selects the middle row.
        /// </summary>
        public int Level = -1;

        public UniformGenerator(Kind kind_, int heightOfMap_)
        {
            heightOfMap = heightOfMap_;
            Kind = kind_;
        }

        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            // The width comes from the inherited Size, which is 20 unless changed.
            return new UniformMap(Size, heightOfMap, Kind, Level);
        }

        public class UniformMap : LevelBase
        {
            private int rowOffset;

            public UniformMap(int width_, int height_, Kind kind_, int rowOffset_) : base(kind_, width_, height_)
            {
                rowOffset = rowOffset_;
                // Any negative value picks the middle row, truncated: 15 rows give 7.
                if (rowOffset < 0)
                    rowOffset = (int)(GetRows() / 2f);

                SetTiles(new WorldObject[width_, height_]);
                for (int x = 0; x < width_; x++) {
                    for (int y = 0; y < height_; y++) {
                        if (kind_ == Kind.Option5)
                            GetTiles()[x, y] = new CraterTile(kind_, (GridPoint2)PairFactory.Create(x, y), false, 0);
                        else
                            GetTiles()[x, y] = new BlockObject(kind_, (GridPoint2)PairFactory.Create(x, y));
                    }
                }
            }

            public override bool IsTerminal() => false;

            public override int GetSpawnRadius() => rowOffset;
        }
    }
}
