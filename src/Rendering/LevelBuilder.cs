/*
 * Builds a small track level. Generate draws sizes and a track row from the Loader and lays flat
 * ground on a fixed 7 by 10 world. It raises a disc of HardRock tiles whose heights fall off from
 * the centre and sets low rocks beside both track ends. It then places a mine cart, four links and
 * two track segments along one line. PositionAbsToRel turns the track's along and across
 * coordinates into grid cells, swapping them when the level is vertical.
 */
namespace Rendering
{
    using System;
    using Components;
    using Contracts;
    using Discord;
    using Effects;
    using Entities;
    using Game.Terrain;
    using Profiles;

    public class LevelBuilder
    {
        private Loader rand;

        /// <summary>
        /// Source of the random draws in Generate.
        /// </summary>
        public LevelBuilder()
        {
            rand = new Loader();
        }

        /// <summary>
        /// Returns the location with its X and Y swapped when requested.
        /// </summary>
        private GridPoint2 PositionAbsToRel(GridPoint2  loc, bool swap)
        {
            if(swap)
            {
                // For example, (3, 5) becomes (5, 3) when swap is set.
                return (GridPoint2)PairFactory.Create(loc.Y, loc.X);
            }

            return loc;
        }

        /// <summary>
        /// Returns the location with its X and Y swapped when requested.
        /// </summary>
        private GridPoint2 PositionAbsToRel(int x, int y, bool swap)
        {
            return this.PositionAbsToRel((GridPoint2)PairFactory.Create(x, y), swap);
        }

        public ControlBase Generate()
        {
            bool vertical = rand.NextDouble() > 0.5;
            vertical = true;

            Kind layer = Kind.Option0;
            TrackSegment locA = new TrackSegment();
            TrackSegment locB = new TrackSegment();
            if (vertical)
            {
                locA.FaceLeft();
                locB.ShouldUseAltStatus();
            }
            else
            {
                locA.TurnAround();
                locB.Refresh2();
            }

            // All four links share the same cart.
            MineCart cart = new MineCart(locA, locB);
            CartLink link1 = new CartLink(cart);
            CartLink link2 = new CartLink(cart);
            CartLink link3 = new CartLink(cart);
            CartLink link4 = new CartLink(cart);

            int width = rand.NextIntInRange(7, 10);
            int depth = rand.NextIntInRange(width, 13);
            // Integer division happens before the conversion, so depth 11 gives radius 5, not 5.5.
            float radius = depth / 2;

            if (vertical)
            {
                // For example, width 8 and depth 11 become width 11 and depth 8.
                int tmp = width;
                width = depth;
                depth = tmp;
            }

            // Centre of the rock disc: with width 11 and depth 8 after the swap, halfDepth 5 is
            // its x and halfWidth 4 its y.
            int halfWidth = depth / 2;
            int halfDepth = width / 2;

            // The lower bound of 2 keeps baseY - 1, used for the side rocks, at 1 or more.
            int baseY = rand.NextIntInRange(2, depth - 2);

            // Length of the track line; when vertical it is depth, e.g. 8, which puts the ends at
            // indexes 0 to 2 and 5 to 7.
            int ExtremeWidth = vertical ? depth : width;

            // The world is 7 by 10 whatever sizes were drawn, and SetTile skips cells outside it.
            ControlBase world = new ControlBase(width: 7, depth: 10, generateFlatGround: true, Kind.Option0);
            
            // Shows the six track cells; when vertical, (0, baseY) maps to column baseY, row 0.
            world.GetTile(PositionAbsToRel(0, baseY, vertical)).Hidden = false;
            world.GetTile(PositionAbsToRel(1, baseY, vertical)).Hidden = false;
            world.GetTile(PositionAbsToRel(2, baseY, vertical)).Hidden = false;
            world.GetTile(PositionAbsToRel(ExtremeWidth - 3, baseY, vertical)).Hidden = false;
            world.GetTile(PositionAbsToRel(ExtremeWidth - 2, baseY, vertical)).Hidden = false;
            world.GetTile(PositionAbsToRel(ExtremeWidth - 1, baseY, vertical)).Hidden = false;

            // Leaves a margin along the track axis: with depth 8, rows 0, 1, 6 and 7 get no disc
            // rock.
            int startX = vertical ? 0 : 2;
            int startY = vertical ? 2 : 0;

            for (int x = startX; x < width - 1 - startX; ++x)
            {
                for (int y = startY; y < depth - startY; ++y)
                {
                    float dist = (float)Math.Sqrt((x - halfDepth) * (x - halfDepth) + (y - halfWidth) * (y - halfWidth));

                    // Height is 2.7 at the centre and about 2.31 at distance 1, tending to 1.7
                    // further out.
                    float fHeight = 1.7f + (float)Math.Exp(-0.5f * dist * dist);
                    if (dist <= radius)
                    {
                        // Every rock is built at (0, 0) and gets its cell only from SetTile; x of
                        // 7 or more falls outside the world and is skipped.
                        world.SetTile(x, y, new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), fHeight));
                    }
                }
            }

            // Low rocks of height 1.2 across the track at index 2, under and beside locA,
            // replacing any disc rock there.
            world.SetTile(PositionAbsToRel(2, baseY - 1, vertical), new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), 1.2f));
            world.SetTile(PositionAbsToRel(2, baseY + 0, vertical), new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), 1.2f));
            world.SetTile(PositionAbsToRel(2, baseY + 1, vertical), new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), 1.2f));

            // The same low rocks at ExtremeWidth - 3, under and beside locB.
            world.SetTile(PositionAbsToRel(ExtremeWidth - 3, baseY - 1, vertical), new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), 1.2f));
            world.SetTile(PositionAbsToRel(ExtremeWidth - 3, baseY - 0, vertical), new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), 1.2f));
            world.SetTile(PositionAbsToRel(ExtremeWidth - 3, baseY + 1, vertical), new HardRock(layer, (GridPoint2)PairFactory.Create(0, 0), 1.2f));

            // The cart is added to the free list on the first track cell, at the same position as
            // the track pieces placed below.
            world.AddContent(PositionAbsToRel(0, baseY, vertical), cart);
            // All tiles are set before content is placed because PlaceContent parents each piece
            // to the tile present at that moment. link1 takes the cart's grid cell while the cart
            // stays in the content list.
            world.PlaceContent(PositionAbsToRel(0, baseY, vertical), link1);
            world.PlaceContent(PositionAbsToRel(1, baseY, vertical), link2);
            world.PlaceContent(PositionAbsToRel(2, baseY, vertical), locA);
            world.PlaceContent(PositionAbsToRel(ExtremeWidth - 3, baseY, vertical), locB);
            world.PlaceContent(PositionAbsToRel(ExtremeWidth - 2, baseY, vertical), link4);
            // link3 goes on the last cell and link4 on the one before it.
            world.PlaceContent(PositionAbsToRel(ExtremeWidth - 1, baseY, vertical), link3);

            return world;
        }
    }
}
