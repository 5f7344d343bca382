/*
 * Describes a region's terrain as a CullMode kind with two flags and a radius, and turns that
 * description back into world objects. The two-argument constructor classifies an existing object
 * by its exact runtime type. CreateTile builds a new object of the matching type in the owning
 * Tile's style, drawing random details from the Loader. For Road regions, ComputeHeight sets the
 * new HardRock's height by scaling the radius with how deep the cell lies inside its region, using
 * the anchor and the borders with neighbouring regions.
 */
using System;
using App.Contracts;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Profiles;
using Protocols;
using Screens;

namespace Rendering
{
    public class TileBehavior
    {
        /// <summary>
        /// Holds the source object's elevation for Road kind and zero otherwise.
        /// </summary>
        public Scalar radius;
        public CullMode kind;
        public bool isHorizontal;
        public bool isVertical;
        private Tile owner;

        /// <summary>
        /// Copies the values onto a new owner, whose Style CreateTile then uses.
        /// </summary>
        public TileBehavior CloneFor(Tile a)
        {
            return new TileBehavior(a) { radius = radius, kind = kind, isHorizontal = isHorizontal, isVertical = isVertical };
        }

        public TileBehavior(Tile prop)
        {
            isHorizontal = true;
            isVertical = true;
            kind = CullMode.Forest;
            radius = Scalar.Zero();
            owner = prop;
        }

        public TileBehavior(WorldObject a, Tile prop)
        {
            owner = prop;
            Type t = a.GetType();
            isHorizontal = false;
            isVertical = true;
            radius = Scalar.Zero();
            // Types are matched exactly, so a subclass of a listed type reaches the throw; for
            // most kinds the two flags copy Locked and Hidden.
            if (t == typeof(TerrainTile) || t == typeof(PlaceholderProp))
            {
                kind = CullMode.Forest;
                isHorizontal = a.Locked;
                isVertical = a.Hidden;
            }
            else if (t == typeof(Game.Terrain.HardRock) || t == typeof(CellView))
            {
                this.kind = CullMode.Road;
                this.radius = (Scalar)a.Elevation();
                this.isVertical = false;
                this.isHorizontal = false;
            }
            else if (t == typeof(Game.Terrain.Rock))
            {
                this.kind = CullMode.Sand;
                this.isHorizontal = a.Locked;
                this.isVertical = a.Hidden;
            }
            else if (t == typeof(CraterTile))
            {
                this.kind = CullMode.Water;
                this.isHorizontal = a.Locked;
                this.isVertical = a.Hidden;
            }
            else if (t == typeof(Plant))
            {
                this.kind = CullMode.Stone;
                this.isHorizontal = a.Locked;
                this.isVertical = a.Hidden;
            }
            else if (t == typeof(BlockObject) || (t == typeof(EmptyTile)))
            {
                this.kind = CullMode.Blocked;
                this.isHorizontal = false;
                this.isVertical = false;
            }
            else
            {
                throw new InvalidOperationException("No such RandomTileProperty");
            }
        }

        public WorldObject CreateTile(GridPoint2 id, Loader rng, Tower b)
        {
            // Reverses the classification: Sand makes a Rock, Stone a Plant, Forest a TerrainTile,
            // Water a CraterTile, Road a HardRock and Blocked a BlockObject.
            Kind style = owner.Style;
            switch (kind)
            {
                case CullMode.Sand:
                    return new Game.Terrain.Rock(style, id);
                case CullMode.Stone:
                    if (rng.NextBool())
                        return new Plant(style, id, PropertyState.TreeOrigin.Planted);
                    else
                        return new Plant(style, id, PropertyState.TreeOrigin.Unset);
                case CullMode.Forest:
                    // The flag is drawn with a 0.1 threshold; the Water branch below uses 0.05,
                    // except on Option4, which flips a coin, and Option5, which is always false.
                    return new TerrainTile(style, id, rng.IsBelow((Scalar)0.1f));
                case CullMode.Water:
                    if (style == Kind.Option4)
                        return new CraterTile(style, id, rng.NextBool(), 0);
                    else if (style == Kind.Option5)
                        return new CraterTile(style, id, false, 0);
                    else
                        return new CraterTile(style, id, rng.IsBelow((Scalar)0.05f), 0);
                case CullMode.Road:
                    Scalar percentage = ComputeHeight(owner, id, b);
                    // Cheats replace the computed height with a flat 0.5.
                    if (GameContext.GetCurrent().GetEnableCheats())
                    {
                        percentage = (Scalar)0.5f;
                    }
                    return new Game.Terrain.HardRock(style, id, (float)percentage);
                case CullMode.Blocked:
                    return new BlockObject(style, id);
                default:
                    return null;
            }
        }

        private Scalar ComputeHeight(Tile group, GridPoint2 tile, Tower a)
        {
            // The cell centre, so tile (2,3) gives (2.5, 3.5).
            GridBounds myPoint = new GridBounds((Scalar)tile.X + (Scalar)0.5f, (Scalar)tile.Y + (Scalar)0.5f);
            Scalar rtD = GridBounds.Distance(myPoint, group.Anchor);

            Scalar a1 = Scalar.MaxValue();
            Scalar a2 = Scalar.MaxValue();
            foreach (var current in group.Neighbours)
            {
                // http://www.regentsprep.org/Regents/math/algtrig/ATP4/lineconic.htm
                // We have a line (the one splitting two groups) and a a line (the one from the center of the reference group to the tile)
                // and want to get the intersection points
                if (current == group)
                    continue;

                // The border with a neighbour is the perpendicular bisector of the two anchors,
                // with normal n = A − C and offset −n·(A + C)/2, so |n·p + offset| / |n| is the
                // point's distance to that border.
                var normalVector = group.Anchor - current.Anchor;
                var linePoint = -GridBounds.Dot(normalVector, (group.Anchor + current.Anchor) / (Scalar)2);
                var t1 = Scalar.Abs(GridBounds.Dot(normalVector, myPoint) + linePoint) / normalVector.Length();
                // t2 is computed exactly like t1, so a1 and a2 end up equal; a NaN result leaves
                // both minimums unchanged.
                var t2 = Scalar.Abs(GridBounds.Dot(normalVector, myPoint) + linePoint) / normalVector.Length();

                if (!t1.IsNaN())
                    a1 = Scalar.Min(a1, t1);

                if (!t2.IsNaN())
                    a2 = Scalar.Min(a2, t2);
            }

            // Without neighbours, the border distance becomes max(1, 5 − X): 3 for X = 2, and 1
            // from X = 4 on.
            if (group.Neighbours.Count == 0)
                a1 = Scalar.Max((Scalar)1, (Scalar)5 - (Scalar)tile.X);

            a1 = Scalar.Min(a1, a2);

            // Height is 1 plus the smaller of two values: the depth share times (radius − 1), and
            // strength times depth. With radius 5, depth 2 and anchor distance 2, the first is 2/4
            // × 4 = 2 and the second, with strength 3, is 3 × 2 = 6, giving 3.
            return Scalar.Min(a1 / (a1 + rtD) * (radius - (Scalar)1), a.GetStrength() * a1) + (Scalar)1;
        }
    }
}
