/*
 * Returns a 15-column map made of two Level chunks, one shifted 11 rows up, with a two-row strip
 * of blocks at rows 9 and 10 across every column.
 */
using Contracts;
using Discord;
using Effects;
using Entities;
using Protocols;
using Rendering;
using Screens;
using LevelBase = Rendering.LevelBase;

namespace Layout
{
    internal class StripeGenerator : Generator
    {
        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            return new StripeMap(inputState_.GetHeight());
        }

        private class StripeMap : LevelBase
        {
            public StripeMap(int height_) : base(Kind.Option1, 15, height_)
            {
                // The array is always 15 by 20, even though the base size takes height_ from the
                // input.
                SetTiles(new WorldObject[15, 20]);
                Level lowerPart = new Level();
                Level upperPart = new Level();
                upperPart.Overlay.Y = (Scalar)11;
                PlaceChunk(lowerPart, false);
                PlaceChunk(upperPart, false);

                // These are written after both chunks, so rows 9 and 10 end up as blocks whatever
                // the chunks placed there.
                for (int x = 0; x < 15; x++) {
                    GetTiles()[x, 9] = new BlockObject(Kind.Option1, (GridPoint2)PairFactory.Create(x, 9));
                    GetTiles()[x, 10] = new BlockObject(Kind.Option1, (GridPoint2)PairFactory.Create(x, 10));
                }
            }

            public override bool IsTerminal() => false;

            public override int GetSpawnRadius() => 5;
        }
    }
}
