/*
 * Builds one fixed 15 by 9 map by hand. The constructor passes fixed arguments to ControlBase and
 * then calls CellWidth. CellWidth sets the two dimensions and gives every cell a freshly made
 * tile, then creates the named objects that sit on some of those cells. Tiles are written column
 * by column, x from 0 to 14 and y from 0 to 8 within each column, so each of the 135 cells gets
 * one SetTile call. Next, 16 PropertyState trees, 17 ObjectProperty rocks and 12 ParamSetting
 * grass objects are built, stored in public fields and passed to PlaceContentAt. Each object lands
 * on a matching tile: trees on Plant tiles, rocks on Rock tiles, grass on TerrainTile cells made
 * with SetVariant(true).
 */
using Rendering;
using Discord;
using Presentation;
using Microsoft.Xna.Framework;
using Entities;
using Gameplay;
using Wagons;
using Contracts;
using Effects;
using Components;
using Game.Terrain;
using Rock = Game.Terrain.Rock;
using Tower = Wagons.Tower;

namespace Layout
{
    /// <summary>
    /// A ControlBase whose whole layout is built in its constructor. The public fields keep a
    /// reference to each tree, rock and grass object after it has been placed on the grid, so one
    /// object can be reached by field name rather than by cell coordinates.
    /// </summary>
    public class Level : ControlBase
    {
        /// <summary>
        /// The field list follows creation order, which is the same column-major walk used for the
        /// tiles. Tree0 sits at (0,3), Tree1 at (0,4), Grass0 at (0,7), Tree2 at (1,2) and so on,
        /// so the declarations read in the same order as the placement calls. Tree fields are
        /// PropertyState, grass fields are ParamSetting and rock fields are ObjectProperty.
        /// </summary>
        public PropertyState Tree0;
        public PropertyState Tree1;
        public ParamSetting Grass0;
        public PropertyState Tree2;
        public PropertyState Tree3;
        public PropertyState Tree4;
        public ParamSetting Grass1;
        public PropertyState Tree5;
        public PropertyState Tree6;
        public PropertyState Tree7;
        public ParamSetting Grass2;
        public PropertyState Tree8;
        public PropertyState Tree9;
        public PropertyState Tree10;
        public ParamSetting Grass3;
        public PropertyState Tree11;
        public PropertyState Tree12;
        public PropertyState Tree13;
        public PropertyState Tree14;
        /// <summary>
        /// Rock fields start here because the walk has reached column 5, the first column with Rock
        /// tiles. Tree15 is declared between Rock1 and Rock2 because its cell (5,2) comes after
        /// (5,0) and (5,1) in that walk.
        /// </summary>
        public ObjectProperty Rock0;
        public ObjectProperty Rock1;
        public PropertyState Tree15;
        public ObjectProperty Rock2;
        public ObjectProperty Rock3;
        public ObjectProperty Rock4;
        public ParamSetting Grass4;
        public ParamSetting Grass5;
        public ObjectProperty Rock5;
        public ObjectProperty Rock6;
        public ObjectProperty Rock7;
        public ObjectProperty Rock8;
        public ObjectProperty Rock9;
        public ObjectProperty Rock10;
        public ParamSetting Grass6;
        public ObjectProperty Rock11;
        public ObjectProperty Rock12;
        public ObjectProperty Rock13;
        public ParamSetting Grass7;
        public ObjectProperty Rock14;
        public ObjectProperty Rock15;
        public ObjectProperty Rock16;
        public ParamSetting Grass8;
        public ParamSetting Grass9;
        public ParamSetting Grass10;
        public Tower MainLayer;
        public Wall DecorLayer0;
        public Wall DecorLayer1;
        public Wall DecorLayer2;
        public Wall DecorLayer3;
        public Wall DecorLayer4;
        public Wall DecorLayer5;
        public Tower SecondLayer;
        /// <summary>
        /// Grass11 is the last object CellWidth creates. Its cell (14,7) is the final variant-true
        /// terrain cell in the column-major walk.
        /// </summary>
        public ParamSetting Grass11;

        /// <summary>
        /// The four base arguments, 20, 20, true and Kind.Option0, are passed to ControlBase
        /// unchanged. CellWidth runs afterwards, so every tile and content object is in place
        /// before the constructor returns.
        /// </summary>
        public Level() : base(20, 20, true, Kind.Option0)
        {
            // CellWidth is the only setup step here, so a Level built by this constructor always
            // has its tiles and contents already filled. Calling CellWidth a second time would
            // create a new set of tiles and objects and reassign every content field to new
            // instances.
            CellWidth();
        }

        /// <summary>
        /// Works in two passes. The first pass sets the size and gives every cell its own newly
        /// created tile; no tile instance is shared between cells. The second pass creates each
        /// content object, configures it with its setters, and then hands it to PlaceContentAt for
        /// a cell already filled in the first pass. Because of this order, every placement targets
        /// a cell whose tile has already been chosen.
        /// </summary>
        public void CellWidth()
        {
            // Height gets 9 and Width gets 15, and the SetTile calls stay within those counts: the
            // first coordinate runs 0 to 14 (15 values) and the second 0 to 8 (9 values). Adding a
            // column or row means changing these two calls as well as adding the new SetTile
            // blocks.
            Height(9);
            Width(15);
            {
                // Every cell goes through the same steps: create a new tile, store its own
                // coordinates in Position3, choose a Kind with SetKind, and pass it to SetTile
                // with the same coordinates. Position3 and the SetTile arguments must agree.
                // Editing one pair of numbers without the other leaves a tile whose stored
                // position differs from the cell that holds it.
                CraterTile tile = new CraterTile();
                // PairFactory.Create<int, int>(0, 0) builds an int pair that an explicit cast
                // turns into GridPoint2. The first number is the column x and the second the row
                // y, in the same order as the SetTile arguments below.
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 0);
                // Kind.Option1 is used by every crater, plant and rock tile and by most terrain
                // tiles. Kind.Option0 appears on only eighteen terrain tiles, which are pointed
                // out where they occur.
                tile.SetKind(Kind.Option1);
                // No CraterTile cell receives content later. The seven craters are (0,0), (0,1),
                // (0,2), (1,0), (1,1), (2,0) and (3,0), grouped at the low x, low y corner, and no
                // PlaceContentAt call names any of them.
                SetTile(0, 0, tile);
            }
            {
                CraterTile tile = new CraterTile();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 1);
                tile.SetKind(Kind.Option1);
                SetTile(0, 1, tile);
            }
            {
                CraterTile tile = new CraterTile();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 2);
                tile.SetKind(Kind.Option1);
                SetTile(0, 2, tile);
            }
            {
                // Plant tiles add one step that craters lack: a TreeOrigin value is set before the
                // position and Kind. Each of the sixteen Plant cells later gets exactly one
                // PropertyState tree whose TreeOrigin matches. For example, this cell (0,3) is
                // Unset, and Tree0 placed on it is Unset too.
                Plant tile = new Plant();
                // SetKind is called twice on this tile with different argument types. Overload
                // resolution picks a TreeOrigin version here and a Kind version in the block
                // below, and both values are applied to the same tile.
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    // The inner braces only limit scope and change nothing at run time. The calls
                    // inside run straight after the TreeOrigin call, in the same order as in the
                    // crater blocks.
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(0, 3, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(0, 4, tile);
                }
            }
            {
                // TerrainTile cells take a boolean through SetVariant instead of a TreeOrigin.
                // Twelve of the 95 terrain tiles get true, and exactly those twelve cells receive
                // a ParamSetting grass object later. The other 83 terrain cells receive no
                // content.
                TerrainTile tile = new TerrainTile();
                // Set to false here, so no grass is placed at (0,5). Compare (0,7) below, which is
                // set to true and receives Grass0.
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(0, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(0, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (0,7) is the first variant-true cell in the walk; the second pass places Grass0
                // on it.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(0, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(0, 8);
                    // (0,8) is the first cell given Kind.Option0. The others are (8,3), (10,7),
                    // (11,0), (11,3), (12,0), (12,2), (12,4), (13,0), (13,3), (13,4), (14,0) to
                    // (14,5) and (14,8). All of them are TerrainTile cells with SetVariant(false),
                    // so no content object sits on an Option0 cell. Every placed object is given
                    // Kind.Option1 through SetLayer.
                    tile.SetKind(Kind.Option0);
                    SetTile(0, 8, tile);
                }
            }
            {
                // Column 1 starts here and repeats the crater, plant, terrain pattern with fewer
                // craters. Column 0 has three craters, column 1 has two, columns 2 and 3 have one
                // each, and later columns have none.
                CraterTile tile = new CraterTile();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 0);
                tile.SetKind(Kind.Option1);
                SetTile(1, 0, tile);
            }
            {
                CraterTile tile = new CraterTile();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 1);
                tile.SetKind(Kind.Option1);
                SetTile(1, 1, tile);
            }
            {
                // This is the first Planted tile in the walk, and Tree2, placed at (1,2), is also
                // given TreeOrigin.Planted. The six Planted cells are (1,2), (2,1), (2,3), (3,1),
                // (4,1) and (4,3); the other ten Plant cells use Unset.
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Planted);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 2, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 3, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (1,8) is the only variant-true cell in column 1 and receives Grass1 in the
                // second pass.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(1, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(1, 8, tile);
                }
            }
            {
                // Column 2 has only one crater, so its Plant tiles begin at row 1 and Tree5 later
                // sits at (2,1).
                CraterTile tile = new CraterTile();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 0);
                tile.SetKind(Kind.Option1);
                SetTile(2, 0, tile);
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Planted);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 1);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 1, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 2, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Planted);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 3, tile);
                }
            }
            {
                // In column 2 the terrain run starts at y 4, one row earlier than in columns 0 and
                // 1, because the Plant cells here end at y 3.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (2,6) is variant true and receives Grass2.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(2, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(2, 8, tile);
                }
            }
            {
                // (3,0) is the last CraterTile. From column 4 onward, row 0 holds a Plant, a Rock
                // or a TerrainTile.
                CraterTile tile = new CraterTile();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 0);
                tile.SetKind(Kind.Option1);
                SetTile(3, 0, tile);
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Planted);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 1);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 1, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 2, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (3,8) is variant true and receives Grass3, the last content object placed in
                // columns 0 to 3.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(3, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(3, 8, tile);
                }
            }
            {
                // Column 4 is the only column with Plant tiles in all of rows 0 to 3. Its origins
                // alternate Unset, Planted, Unset, Planted, and Tree11 to Tree14 repeat that
                // sequence in the second pass.
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 0);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 0, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Planted);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 1);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 1, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 2, tile);
                }
            }
            {
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Planted);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 3, tile);
                }
            }
            {
                // Column 4's five terrain tiles are all variant false and Option1, so this column
                // receives only its four trees.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(4, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(4, 8, tile);
                }
            }
            {
                // Rock tiles start here and have no variant or origin step, only the position and
                // Kind. Column 5 has Rock tiles only at y 0 and 1 because (5,2) is a Plant cell.
                // Columns 6 to 10 each have Rock tiles at y 0, 1 and 2.
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 0);
                tile.SetKind(Kind.Option1);
                SetTile(5, 0, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 1);
                tile.SetKind(Kind.Option1);
                SetTile(5, 1, tile);
            }
            {
                // (5,2) is the last Plant cell in the walk and receives Tree15, the only tree
                // outside columns 0 to 4.
                Plant tile = new Plant();
                tile.SetKind(PropertyState.TreeOrigin.Unset);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 2, tile);
                }
            }
            {
                // Column 5's terrain runs from y 3 to y 8 and is all variant false, so nothing is
                // placed on rows 3 to 8 of this column.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(5, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(5, 8, tile);
                }
            }
            {
                // Columns 6 to 10 all open with three Rock tiles in rows 0 to 2. They receive
                // Rock2 to Rock16 in groups of three, with Rock0 and Rock1 already taken by column
                // 5.
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 0);
                tile.SetKind(Kind.Option1);
                SetTile(6, 0, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 1);
                tile.SetKind(Kind.Option1);
                SetTile(6, 1, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 2);
                tile.SetKind(Kind.Option1);
                SetTile(6, 2, tile);
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(6, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(6, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(6, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (6,6) and (6,7) are the only variant-true cells in the same column that are next
                // to each other. They receive Grass4 and Grass5.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(6, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(6, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(6, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(6, 8, tile);
                }
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 0);
                tile.SetKind(Kind.Option1);
                SetTile(7, 0, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 1);
                tile.SetKind(Kind.Option1);
                SetTile(7, 1, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 2);
                tile.SetKind(Kind.Option1);
                SetTile(7, 2, tile);
            }
            {
                // Column 7's six terrain tiles are all variant false and Option1, so column 7
                // receives only its three rocks.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(7, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(7, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(7, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(7, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(7, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(7, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(7, 8, tile);
                }
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 0);
                tile.SetKind(Kind.Option1);
                SetTile(8, 0, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 1);
                tile.SetKind(Kind.Option1);
                SetTile(8, 1, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 2);
                tile.SetKind(Kind.Option1);
                SetTile(8, 2, tile);
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 3);
                    // (8,3) is an Option0 terrain cell that comes straight after column 8's Rock
                    // tiles; nothing is placed on it.
                    tile.SetKind(Kind.Option0);
                    SetTile(8, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(8, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (8,5) is the only variant-true cell in column 8 and receives Grass6.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(8, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(8, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(8, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(8, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(8, 8, tile);
                }
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 0);
                tile.SetKind(Kind.Option1);
                SetTile(9, 0, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 1);
                tile.SetKind(Kind.Option1);
                SetTile(9, 1, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 2);
                tile.SetKind(Kind.Option1);
                SetTile(9, 2, tile);
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(9, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(9, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(9, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(9, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (9,7) is the only variant-true cell in column 9 and receives Grass7.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(9, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(9, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(9, 8, tile);
                }
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 0);
                tile.SetKind(Kind.Option1);
                SetTile(10, 0, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 1);
                tile.SetKind(Kind.Option1);
                SetTile(10, 1, tile);
            }
            {
                Rock tile = new Rock();
                tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 2);
                tile.SetKind(Kind.Option1);
                SetTile(10, 2, tile);
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(10, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(10, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(10, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(10, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 7);
                    // (10,7) uses Kind.Option0, while every other tile in column 10 uses Option1.
                    tile.SetKind(Kind.Option0);
                    SetTile(10, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(10, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(10, 8, tile);
                }
            }
            {
                // Columns 11 to 14 hold only TerrainTile cells, so no trees or rocks appear beyond
                // x 10. The only content there is Grass8 to Grass11.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 0);
                    tile.SetKind(Kind.Option0);
                    SetTile(11, 0, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (11,1) is variant true and receives Grass8. (11,6) further down is also true and
                // receives Grass9.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 1);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 1, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 2, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 3);
                    tile.SetKind(Kind.Option0);
                    SetTile(11, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 4);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(11, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(11, 8, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 0);
                    tile.SetKind(Kind.Option0);
                    SetTile(12, 0, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 1);
                    tile.SetKind(Kind.Option1);
                    SetTile(12, 1, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 2);
                    tile.SetKind(Kind.Option0);
                    SetTile(12, 2, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (12,3) is variant true and Option1 and receives Grass10. It sits between the
                // Option0 cells at (12,2) and (12,4).
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 3);
                    tile.SetKind(Kind.Option1);
                    SetTile(12, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 4);
                    tile.SetKind(Kind.Option0);
                    SetTile(12, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(12, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(12, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(12, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(12, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(12, 8, tile);
                }
            }
            {
                // Column 13 has no variant-true cell, so it holds no content at all. Its Option0
                // cells are rows 0, 3 and 4.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 0);
                    tile.SetKind(Kind.Option0);
                    SetTile(13, 0, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 1);
                    tile.SetKind(Kind.Option1);
                    SetTile(13, 1, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 2);
                    tile.SetKind(Kind.Option1);
                    SetTile(13, 2, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 3);
                    tile.SetKind(Kind.Option0);
                    SetTile(13, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 4);
                    tile.SetKind(Kind.Option0);
                    SetTile(13, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 5);
                    tile.SetKind(Kind.Option1);
                    SetTile(13, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(13, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(13, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(13, 8);
                    tile.SetKind(Kind.Option1);
                    SetTile(13, 8, tile);
                }
            }
            {
                // Column 14 is mostly Option0: rows 0 to 5 and row 8, seven of its nine cells.
                // Only (14,6) and (14,7) use Option1.
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 0);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 0, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 1);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 1, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 2);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 2, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 3);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 3, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 4);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 4, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 5);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 5, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 6);
                    tile.SetKind(Kind.Option1);
                    SetTile(14, 6, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                // (14,7) is the last variant-true cell in the walk. Grass11, the last object
                // CellWidth places, goes here.
                tile.SetVariant(true);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 7);
                    tile.SetKind(Kind.Option1);
                    SetTile(14, 7, tile);
                }
            }
            {
                TerrainTile tile = new TerrainTile();
                tile.SetVariant(false);
                {
                    tile.Position3 = (GridPoint2)PairFactory.Create<int, int>(14, 8);
                    tile.SetKind(Kind.Option0);
                    SetTile(14, 8, tile);
                }
            }
            // The second pass starts here. Every SetTile call has already run, so each
            // PlaceContentAt below targets a cell whose tile is set. Content objects are created
            // in the same column-major order as the tiles, so their creation order follows their
            // coordinates.
            Tree0 = new PropertyState();
            // The growth stage is chosen per tree and is not taken from the Plant tile. Nine trees
            // are Grown (Tree0, 2, 5, 6, 11, 12, 13, 14 and 15) and seven are Young (Tree1, 3, 4,
            // 7, 8, 9 and 10).
            Tree0.SetGrowthStage(PropertyState.GrowthStage.Grown);
            // This must agree with the TreeOrigin given to the Plant tile at the same cell. (0,3)
            // was built with Unset, so Tree0 is Unset too. All sixteen trees match their tiles
            // this way, so a change to one origin should be made in both places.
            Tree0.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            // Mass 0, Friction 0.2, Drag 0 and zero vectors for Velocity and Drift are the same
            // for every tree and every rock. Only the grass objects skip these five calls.
            Tree0.Mass(0f);
            Tree0.Friction(0.2f);
            Tree0.Drag(0f);
            // Velocity gets a zero vector here, while SetVelocity in the block below gets a vector
            // with a nonzero z. They are separate calls on the object, and both run.
            Tree0.Velocity(new Vector3(0f, 0f, 0f));
            Tree0.Drift(new Vector3(0f, 0f, 0f));
            {
                // Each label is the field name as a string, such as "Tree0" for Tree0, so the
                // label identifies which field holds the object.
                Tree0.SetLabel("Tree0");
                Tree0.SetLayer(Kind.Option1);
                // Only the z component varies among the trees; x and y are 0 for all of them.
                // Rocks and grass pass an all-zero vector to this call.
                Tree0.SetVelocity(new Vector3(0f, 0f, 5.801649f));
                // Every placed object, whether tree, rock or grass, gets the same (1, 1, 1) vector
                // here. This value therefore does not depend on the cell; the cell comes only from
                // PlaceContentAt.
                Tree0.SetPosition(new Vector3(1f, 1f, 1f));
                // Placement is the last step for each object, after all its setters, so the object
                // is fully configured when PlaceContentAt receives it. For a tree the coordinates
                // must name a Plant cell, and (0,3) is the first Plant cell in the walk.
                PlaceContentAt(0, 3, Tree0);
            }
            // Tree1 fills the second Plant cell of column 0, (0,4). It is Young, and its Unset
            // origin matches its tile.
            Tree1 = new PropertyState();
            Tree1.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree1.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree1.Mass(0f);
            Tree1.Friction(0.2f);
            Tree1.Drag(0f);
            Tree1.Velocity(new Vector3(0f, 0f, 0f));
            Tree1.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree1.SetLabel("Tree1");
                Tree1.SetLayer(Kind.Option1);
                Tree1.SetVelocity(new Vector3(0f, 0f, 1.359468f));
                Tree1.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(0, 4, Tree1);
            }
            // Grass objects are ParamSetting instances. They get only a label, a layer, a zero
            // SetVelocity and the shared position, with no Mass, Friction, Drag, Velocity or Drift
            // call.
            Grass0 = new ParamSetting();
            {
                Grass0.SetLabel("Grass0");
                Grass0.SetLayer(Kind.Option1);
                Grass0.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass0.SetPosition(new Vector3(1f, 1f, 1f));
                // (0,7) is the TerrainTile in column 0 that was built with SetVariant(true).
                PlaceContentAt(0, 7, Grass0);
            }
            // Tree2 is Planted because the tile at (1,2) was built with TreeOrigin.Planted. It is
            // the first of the six Planted trees.
            Tree2 = new PropertyState();
            Tree2.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree2.SetTreeOrigin(PropertyState.TreeOrigin.Planted);
            Tree2.Mass(0f);
            Tree2.Friction(0.2f);
            Tree2.Drag(0f);
            Tree2.Velocity(new Vector3(0f, 0f, 0f));
            Tree2.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree2.SetLabel("Tree2");
                Tree2.SetLayer(Kind.Option1);
                Tree2.SetVelocity(new Vector3(0f, 0f, 1.414207f));
                Tree2.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(1, 2, Tree2);
            }
            Tree3 = new PropertyState();
            Tree3.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree3.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree3.Mass(0f);
            Tree3.Friction(0.2f);
            Tree3.Drag(0f);
            Tree3.Velocity(new Vector3(0f, 0f, 0f));
            Tree3.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree3.SetLabel("Tree3");
                Tree3.SetLayer(Kind.Option1);
                Tree3.SetVelocity(new Vector3(0f, 0f, 4.440139f));
                Tree3.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(1, 3, Tree3);
            }
            Tree4 = new PropertyState();
            Tree4.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree4.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree4.Mass(0f);
            Tree4.Friction(0.2f);
            Tree4.Drag(0f);
            Tree4.Velocity(new Vector3(0f, 0f, 0f));
            Tree4.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree4.SetLabel("Tree4");
                Tree4.SetLayer(Kind.Option1);
                Tree4.SetVelocity(new Vector3(0f, 0f, 2.161554f));
                Tree4.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(1, 4, Tree4);
            }
            Grass1 = new ParamSetting();
            {
                Grass1.SetLabel("Grass1");
                Grass1.SetLayer(Kind.Option1);
                Grass1.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass1.SetPosition(new Vector3(1f, 1f, 1f));
                // (1,8) is the variant-true terrain cell of column 1.
                PlaceContentAt(1, 8, Grass1);
            }
            Tree5 = new PropertyState();
            Tree5.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree5.SetTreeOrigin(PropertyState.TreeOrigin.Planted);
            Tree5.Mass(0f);
            Tree5.Friction(0.2f);
            Tree5.Drag(0f);
            Tree5.Velocity(new Vector3(0f, 0f, 0f));
            Tree5.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree5.SetLabel("Tree5");
                Tree5.SetLayer(Kind.Option1);
                Tree5.SetVelocity(new Vector3(0f, 0f, 1.419353f));
                Tree5.SetPosition(new Vector3(1f, 1f, 1f));
                // (2,1) is a Planted tile, the first Plant cell of column 2, so Tree5 is Planted
                // as well.
                PlaceContentAt(2, 1, Tree5);
            }
            Tree6 = new PropertyState();
            Tree6.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree6.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree6.Mass(0f);
            Tree6.Friction(0.2f);
            Tree6.Drag(0f);
            Tree6.Velocity(new Vector3(0f, 0f, 0f));
            Tree6.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree6.SetLabel("Tree6");
                Tree6.SetLayer(Kind.Option1);
                Tree6.SetVelocity(new Vector3(0f, 0f, 0.2802175f));
                Tree6.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(2, 2, Tree6);
            }
            Tree7 = new PropertyState();
            Tree7.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree7.SetTreeOrigin(PropertyState.TreeOrigin.Planted);
            Tree7.Mass(0f);
            Tree7.Friction(0.2f);
            Tree7.Drag(0f);
            Tree7.Velocity(new Vector3(0f, 0f, 0f));
            Tree7.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree7.SetLabel("Tree7");
                Tree7.SetLayer(Kind.Option1);
                Tree7.SetVelocity(new Vector3(0f, 0f, 3.695242f));
                Tree7.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(2, 3, Tree7);
            }
            Grass2 = new ParamSetting();
            {
                Grass2.SetLabel("Grass2");
                Grass2.SetLayer(Kind.Option1);
                Grass2.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass2.SetPosition(new Vector3(1f, 1f, 1f));
                // (2,6) is the variant-true terrain cell of column 2.
                PlaceContentAt(2, 6, Grass2);
            }
            Tree8 = new PropertyState();
            Tree8.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree8.SetTreeOrigin(PropertyState.TreeOrigin.Planted);
            Tree8.Mass(0f);
            Tree8.Friction(0.2f);
            Tree8.Drag(0f);
            Tree8.Velocity(new Vector3(0f, 0f, 0f));
            Tree8.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree8.SetLabel("Tree8");
                Tree8.SetLayer(Kind.Option1);
                Tree8.SetVelocity(new Vector3(0f, 0f, 2.782584f));
                Tree8.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(3, 1, Tree8);
            }
            Tree9 = new PropertyState();
            Tree9.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree9.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree9.Mass(0f);
            Tree9.Friction(0.2f);
            Tree9.Drag(0f);
            Tree9.Velocity(new Vector3(0f, 0f, 0f));
            Tree9.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree9.SetLabel("Tree9");
                Tree9.SetLayer(Kind.Option1);
                Tree9.SetVelocity(new Vector3(0f, 0f, 0.2226761f));
                Tree9.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(3, 2, Tree9);
            }
            Tree10 = new PropertyState();
            Tree10.SetGrowthStage(PropertyState.GrowthStage.Young);
            Tree10.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree10.Mass(0f);
            Tree10.Friction(0.2f);
            Tree10.Drag(0f);
            Tree10.Velocity(new Vector3(0f, 0f, 0f));
            Tree10.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree10.SetLabel("Tree10");
                Tree10.SetLayer(Kind.Option1);
                // Each tree has its own seven-digit z value. Tree10 has the largest, 5.818739, and
                // Tree13 the smallest, 0.1142472.
                Tree10.SetVelocity(new Vector3(0f, 0f, 5.818739f));
                Tree10.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(3, 3, Tree10);
            }
            Grass3 = new ParamSetting();
            {
                Grass3.SetLabel("Grass3");
                Grass3.SetLayer(Kind.Option1);
                Grass3.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass3.SetPosition(new Vector3(1f, 1f, 1f));
                // (3,8) is the variant-true cell of column 3, and Grass3 is the last object in
                // columns 0 to 3.
                PlaceContentAt(3, 8, Grass3);
            }
            Tree11 = new PropertyState();
            Tree11.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree11.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree11.Mass(0f);
            Tree11.Friction(0.2f);
            Tree11.Drag(0f);
            Tree11.Velocity(new Vector3(0f, 0f, 0f));
            Tree11.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree11.SetLabel("Tree11");
                Tree11.SetLayer(Kind.Option1);
                Tree11.SetVelocity(new Vector3(0f, 0f, 2.358406f));
                Tree11.SetPosition(new Vector3(1f, 1f, 1f));
                // Tree11 starts column 4 at (4,0). Column 4 has no crater, so its trees start at
                // row 0.
                PlaceContentAt(4, 0, Tree11);
            }
            Tree12 = new PropertyState();
            Tree12.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree12.SetTreeOrigin(PropertyState.TreeOrigin.Planted);
            Tree12.Mass(0f);
            Tree12.Friction(0.2f);
            Tree12.Drag(0f);
            Tree12.Velocity(new Vector3(0f, 0f, 0f));
            Tree12.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree12.SetLabel("Tree12");
                Tree12.SetLayer(Kind.Option1);
                Tree12.SetVelocity(new Vector3(0f, 0f, 0.7894257f));
                Tree12.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(4, 1, Tree12);
            }
            Tree13 = new PropertyState();
            Tree13.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree13.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree13.Mass(0f);
            Tree13.Friction(0.2f);
            Tree13.Drag(0f);
            Tree13.Velocity(new Vector3(0f, 0f, 0f));
            Tree13.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree13.SetLabel("Tree13");
                Tree13.SetLayer(Kind.Option1);
                Tree13.SetVelocity(new Vector3(0f, 0f, 0.1142472f));
                Tree13.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(4, 2, Tree13);
            }
            Tree14 = new PropertyState();
            Tree14.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree14.SetTreeOrigin(PropertyState.TreeOrigin.Planted);
            Tree14.Mass(0f);
            Tree14.Friction(0.2f);
            Tree14.Drag(0f);
            Tree14.Velocity(new Vector3(0f, 0f, 0f));
            Tree14.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree14.SetLabel("Tree14");
                Tree14.SetLayer(Kind.Option1);
                Tree14.SetVelocity(new Vector3(0f, 0f, 0.2116868f));
                Tree14.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(4, 3, Tree14);
            }
            // Rocks are ObjectProperty objects and take a SetSuspended flag in place of a growth
            // stage and origin. The Rock tiles have no matching setting, since all seventeen are
            // built the same way, so this flag is the only thing that differs between rocks.
            Rock0 = new ObjectProperty();
            // SetSuspended follows a pattern by column. In columns 6 to 9, rows 0 and 1 get true
            // and row 2 gets false. Column 5 has true at row 0 and false at row 1. Column 10 has
            // true at row 0 and false at rows 1 and 2. That makes ten rocks true and seven false.
            Rock0.SetSuspended(true);
            Rock0.Mass(0f);
            Rock0.Friction(0.2f);
            Rock0.Drag(0f);
            Rock0.Velocity(new Vector3(0f, 0f, 0f));
            Rock0.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock0.SetLabel("Rock0");
                Rock0.SetLayer(Kind.Option1);
                Rock0.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock0.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(5, 0, Rock0);
            }
            // Rock1 at (5,1) is the first rock with SetSuspended(false).
            Rock1 = new ObjectProperty();
            Rock1.SetSuspended(false);
            Rock1.Mass(0f);
            Rock1.Friction(0.2f);
            Rock1.Drag(0f);
            Rock1.Velocity(new Vector3(0f, 0f, 0f));
            Rock1.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock1.SetLabel("Rock1");
                Rock1.SetLayer(Kind.Option1);
                Rock1.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock1.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(5, 1, Rock1);
            }
            // Tree15 is created between Rock1 and Rock2 because creation follows the cell walk and
            // (5,2) comes after (5,0) and (5,1). It is the only tree outside columns 0 to 4.
            Tree15 = new PropertyState();
            Tree15.SetGrowthStage(PropertyState.GrowthStage.Grown);
            Tree15.SetTreeOrigin(PropertyState.TreeOrigin.Unset);
            Tree15.Mass(0f);
            Tree15.Friction(0.2f);
            Tree15.Drag(0f);
            Tree15.Velocity(new Vector3(0f, 0f, 0f));
            Tree15.Drift(new Vector3(0f, 0f, 0f));
            {
                Tree15.SetLabel("Tree15");
                Tree15.SetLayer(Kind.Option1);
                Tree15.SetVelocity(new Vector3(0f, 0f, 0.57275f));
                Tree15.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(5, 2, Tree15);
            }
            Rock2 = new ObjectProperty();
            Rock2.SetSuspended(true);
            Rock2.Mass(0f);
            Rock2.Friction(0.2f);
            Rock2.Drag(0f);
            Rock2.Velocity(new Vector3(0f, 0f, 0f));
            Rock2.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock2.SetLabel("Rock2");
                Rock2.SetLayer(Kind.Option1);
                Rock2.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock2.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(6, 0, Rock2);
            }
            Rock3 = new ObjectProperty();
            Rock3.SetSuspended(true);
            Rock3.Mass(0f);
            Rock3.Friction(0.2f);
            Rock3.Drag(0f);
            Rock3.Velocity(new Vector3(0f, 0f, 0f));
            Rock3.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock3.SetLabel("Rock3");
                Rock3.SetLayer(Kind.Option1);
                Rock3.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock3.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(6, 1, Rock3);
            }
            Rock4 = new ObjectProperty();
            Rock4.SetSuspended(false);
            Rock4.Mass(0f);
            Rock4.Friction(0.2f);
            Rock4.Drag(0f);
            Rock4.Velocity(new Vector3(0f, 0f, 0f));
            Rock4.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock4.SetLabel("Rock4");
                Rock4.SetLayer(Kind.Option1);
                Rock4.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock4.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(6, 2, Rock4);
            }
            // Grass4 and Grass5 sit on (6,6) and (6,7), the two variant-true cells of column 6.
            // They are created after Rock4 because the walk reaches rows 6 and 7 after row 2.
            Grass4 = new ParamSetting();
            {
                Grass4.SetLabel("Grass4");
                Grass4.SetLayer(Kind.Option1);
                Grass4.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass4.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(6, 6, Grass4);
            }
            Grass5 = new ParamSetting();
            {
                Grass5.SetLabel("Grass5");
                Grass5.SetLayer(Kind.Option1);
                Grass5.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass5.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(6, 7, Grass5);
            }
            Rock5 = new ObjectProperty();
            Rock5.SetSuspended(true);
            Rock5.Mass(0f);
            Rock5.Friction(0.2f);
            Rock5.Drag(0f);
            Rock5.Velocity(new Vector3(0f, 0f, 0f));
            Rock5.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock5.SetLabel("Rock5");
                Rock5.SetLayer(Kind.Option1);
                Rock5.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock5.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(7, 0, Rock5);
            }
            Rock6 = new ObjectProperty();
            Rock6.SetSuspended(true);
            Rock6.Mass(0f);
            Rock6.Friction(0.2f);
            Rock6.Drag(0f);
            Rock6.Velocity(new Vector3(0f, 0f, 0f));
            Rock6.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock6.SetLabel("Rock6");
                Rock6.SetLayer(Kind.Option1);
                Rock6.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock6.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(7, 1, Rock6);
            }
            Rock7 = new ObjectProperty();
            Rock7.SetSuspended(false);
            Rock7.Mass(0f);
            Rock7.Friction(0.2f);
            Rock7.Drag(0f);
            Rock7.Velocity(new Vector3(0f, 0f, 0f));
            Rock7.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock7.SetLabel("Rock7");
                Rock7.SetLayer(Kind.Option1);
                Rock7.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock7.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(7, 2, Rock7);
            }
            Rock8 = new ObjectProperty();
            Rock8.SetSuspended(true);
            Rock8.Mass(0f);
            Rock8.Friction(0.2f);
            Rock8.Drag(0f);
            Rock8.Velocity(new Vector3(0f, 0f, 0f));
            Rock8.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock8.SetLabel("Rock8");
                Rock8.SetLayer(Kind.Option1);
                Rock8.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock8.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(8, 0, Rock8);
            }
            Rock9 = new ObjectProperty();
            Rock9.SetSuspended(true);
            Rock9.Mass(0f);
            Rock9.Friction(0.2f);
            Rock9.Drag(0f);
            Rock9.Velocity(new Vector3(0f, 0f, 0f));
            Rock9.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock9.SetLabel("Rock9");
                Rock9.SetLayer(Kind.Option1);
                Rock9.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock9.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(8, 1, Rock9);
            }
            // Rock10 at (8,2) follows the row-2 rule of columns 6 to 9 and gets
            // SetSuspended(false).
            Rock10 = new ObjectProperty();
            Rock10.SetSuspended(false);
            Rock10.Mass(0f);
            Rock10.Friction(0.2f);
            Rock10.Drag(0f);
            Rock10.Velocity(new Vector3(0f, 0f, 0f));
            Rock10.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock10.SetLabel("Rock10");
                Rock10.SetLayer(Kind.Option1);
                Rock10.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock10.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(8, 2, Rock10);
            }
            Grass6 = new ParamSetting();
            {
                Grass6.SetLabel("Grass6");
                Grass6.SetLayer(Kind.Option1);
                Grass6.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass6.SetPosition(new Vector3(1f, 1f, 1f));
                // (8,5) is the variant-true cell of column 8.
                PlaceContentAt(8, 5, Grass6);
            }
            Rock11 = new ObjectProperty();
            Rock11.SetSuspended(true);
            Rock11.Mass(0f);
            Rock11.Friction(0.2f);
            Rock11.Drag(0f);
            Rock11.Velocity(new Vector3(0f, 0f, 0f));
            Rock11.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock11.SetLabel("Rock11");
                Rock11.SetLayer(Kind.Option1);
                Rock11.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock11.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(9, 0, Rock11);
            }
            Rock12 = new ObjectProperty();
            Rock12.SetSuspended(true);
            Rock12.Mass(0f);
            Rock12.Friction(0.2f);
            Rock12.Drag(0f);
            Rock12.Velocity(new Vector3(0f, 0f, 0f));
            Rock12.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock12.SetLabel("Rock12");
                Rock12.SetLayer(Kind.Option1);
                Rock12.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock12.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(9, 1, Rock12);
            }
            Rock13 = new ObjectProperty();
            Rock13.SetSuspended(false);
            Rock13.Mass(0f);
            Rock13.Friction(0.2f);
            Rock13.Drag(0f);
            Rock13.Velocity(new Vector3(0f, 0f, 0f));
            Rock13.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock13.SetLabel("Rock13");
                Rock13.SetLayer(Kind.Option1);
                Rock13.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock13.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(9, 2, Rock13);
            }
            // Grass7 goes on (9,7), the only variant-true cell of column 9.
            Grass7 = new ParamSetting();
            {
                Grass7.SetLabel("Grass7");
                Grass7.SetLayer(Kind.Option1);
                Grass7.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass7.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(9, 7, Grass7);
            }
            Rock14 = new ObjectProperty();
            Rock14.SetSuspended(true);
            Rock14.Mass(0f);
            Rock14.Friction(0.2f);
            Rock14.Drag(0f);
            Rock14.Velocity(new Vector3(0f, 0f, 0f));
            Rock14.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock14.SetLabel("Rock14");
                Rock14.SetLayer(Kind.Option1);
                Rock14.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock14.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(10, 0, Rock14);
            }
            Rock15 = new ObjectProperty();
            Rock15.SetSuspended(false);
            Rock15.Mass(0f);
            Rock15.Friction(0.2f);
            Rock15.Drag(0f);
            Rock15.Velocity(new Vector3(0f, 0f, 0f));
            Rock15.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock15.SetLabel("Rock15");
                Rock15.SetLayer(Kind.Option1);
                Rock15.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock15.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(10, 1, Rock15);
            }
            // Rock16 at (10,2) is the last rock. Column 10 differs from columns 6 to 9 because
            // both (10,1) and (10,2) get SetSuspended(false).
            Rock16 = new ObjectProperty();
            Rock16.SetSuspended(false);
            Rock16.Mass(0f);
            Rock16.Friction(0.2f);
            Rock16.Drag(0f);
            Rock16.Velocity(new Vector3(0f, 0f, 0f));
            Rock16.Drift(new Vector3(0f, 0f, 0f));
            {
                Rock16.SetLabel("Rock16");
                Rock16.SetLayer(Kind.Option1);
                Rock16.SetVelocity(new Vector3(0f, 0f, 0f));
                Rock16.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(10, 2, Rock16);
            }
            // The last four objects are all grass because columns 11 to 14 have no Plant or Rock
            // tiles: Grass8 at (11,1), Grass9 at (11,6), Grass10 at (12,3) and Grass11 at (14,7).
            Grass8 = new ParamSetting();
            {
                Grass8.SetLabel("Grass8");
                Grass8.SetLayer(Kind.Option1);
                Grass8.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass8.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(11, 1, Grass8);
            }
            Grass9 = new ParamSetting();
            {
                Grass9.SetLabel("Grass9");
                Grass9.SetLayer(Kind.Option1);
                Grass9.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass9.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(11, 6, Grass9);
            }
            Grass10 = new ParamSetting();
            {
                Grass10.SetLabel("Grass10");
                Grass10.SetLayer(Kind.Option1);
                Grass10.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass10.SetPosition(new Vector3(1f, 1f, 1f));
                PlaceContentAt(12, 3, Grass10);
            }
            // Grass11 is created last and ends the second pass. After it, each of the twelve
            // variant-true cells holds exactly one grass object.
            Grass11 = new ParamSetting();
            {
                Grass11.SetLabel("Grass11");
                Grass11.SetLayer(Kind.Option1);
                Grass11.SetVelocity(new Vector3(0f, 0f, 0f));
                Grass11.SetPosition(new Vector3(1f, 1f, 1f));
                // After this call CellWidth returns with all 135 tiles set and 45 objects placed:
                // 16 trees, 17 rocks and 12 grass.
                PlaceContentAt(14, 7, Grass11);
            }
        }
    }
}
