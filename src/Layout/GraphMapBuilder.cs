using Rendering;
using System;

namespace Layout
{
    using App.Contracts;
    using Contracts;
    using Discord;
    using Effects;
    using Profiles;
    using Protocols;
    using Screens;
    using LevelBase = Rendering.LevelBase;

    /// <summary>
    /// Grows terrain regions from 13 fixed seed points: each cell takes the region of the nearest
    /// seed, like a Voronoi map.
    /// </summary>
    public class GraphMapBuilder : Generator {      

        /// <summary>
        /// The constructor fills all 13 slots with Add; FindC reads every slot and would fail on a
        /// null entry.
        /// </summary>
        private readonly Tile[] graph = new Tile[13];

        private int index;

        private int height;

        private Kind _color = Contracts.Kind.Option0;

        public Kind IsOpenEnded () {
            return _color;
        }

        public void SetTheme (Kind value) {
            _color = value;
        }

        /// <summary>
        /// The seed coordinates are fixed, so the region layout depends only on Size and mapHeight.
        /// Some seeds have negative y or lie past any small width and still pull nearby cells to
        /// them.
        /// </summary>
        public GraphMapBuilder (int mapHeight) {

            height = mapHeight;

            Add (14.61f, 13.59f, CullMode.Forest);
            Add (15.02f, 18.1f, CullMode.Sand);
            Add (12.57f, -1.52f, CullMode.Sand);
            Add (17.29f, 9.77f, CullMode.Forest);
            Add (19.29f, 8.77f, CullMode.Forest);
            // This is the only seed with a nonzero radius (4).
            Add (11.03f, 22.59f, CullMode.Road,4);
            Add (11.5f, 4.7f, CullMode.Water);
            Add (18.68f, -2.66f, CullMode.Stone);
            Add (16.74f, 20.11f, CullMode.Stone);
            Add (12.74f, 9.5f, CullMode.Forest);
            Add (0f, -2f, CullMode.Forest);
            Add (0f, 5f, CullMode.Forest);
            Add (0f, 22f, CullMode.Stone);
        }

        private void Add (float x, float y, CullMode c, float height = 0) {

            graph [index] = new Tile ();
            graph [index].Anchor = new GridBounds ((Scalar)x, (Scalar)y);
            // The style is read when Add runs, so SetTheme called after construction does not
            // change these seeds.
            graph [index].Style = IsOpenEnded ();

            var a = new TileBehavior (graph [index]);
            a.kind = c;
            a.radius = (Scalar)height;

            graph [index].SetFirstConnector (a);

            index++;
        }


        /// <summary>
        /// Finds the nearest seed by Euclidean distance. Ties keep the seed added first, because
        /// the comparison is strict.
        /// </summary>
        private Tile FindC (GridBounds point) {

            var min = Scalar.MaxValue ();
            Tile minB = null;      

            foreach (var i in graph) {

                var dist = GridBounds.Distance (i.Anchor, point);

                if (dist < min) {
                    min = dist;
                    minB = i;
                }
            }

            return minB;
        }

        public override LevelBase Generate (LevelBase last, Screens.TileMap map) {

            Loader bo = new Loader ();

            // Both adjacency links are recorded per cell, so two regions that touch along several
            // cells list each other once per shared edge.
            var blocks = new Tile[Size, height];

            for (var x = 0; x < Size; x++) {

                for (int y = 0; y < height; y++) {

                    var block = FindC (new GridBounds ((Scalar)x, (Scalar)y));
                    blocks [x, y] = block;

                    block.Cells.Add (new GridPoint2 (x, y));

                    if (x > 0) {
                        blocks[x - 1,y].Neighbours.Add (block);
                        block.Neighbours.Add (blocks[x - 1,y]);
                    }

                    if (y > 0) {
                        block.Neighbours.Add (blocks[x,y - 1]);
                        blocks[x, y - 1].Neighbours.Add (block);
                    }
                }
            }

            var logic = new WeightedGrid (Contracts.Kind.Option0, Size, height, 8);
            var bricks = logic.GetTiles ();

            for (var y = 0; y < height; y++) {
               
                for (var x = 0; x < Size; x++) {

                    var boat = blocks [x, y].GetFirstConnector ();
                    bricks [x, y] = boat.CreateTile ((GridPoint2)PairFactory.Create (x, y), bo, new Tower(height));

                    // Only the last column goes into Tiles; those tiles are the seam that the next
                    // level grows from.
                    if (x == Size-1)
                        logic.Tiles.Add (blocks [x, y]);

                }
            }

            foreach (var b in logic.Tiles) {
                b.Anchor.X = Scalar.Half;
                b.SetLocation (b.Anchor);
            }

            return logic;
            
        }

    }
}
