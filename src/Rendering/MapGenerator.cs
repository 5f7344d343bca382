/*
 * Generates a seeded tile map by splitting the grid into regions around movable anchors, then
 * checking the result. AdvanceTurn raises Turn and runs PlaceAnchors, which scatters and relaxes
 * the region anchors and gives each cell to a tile. PlaceAnchors then assigns kinds, marks a route
 * of complete regions and carves river chains with GeneratePaths, after which AdvanceTurn checks
 * the route cost from the start cell to the exit cell. TryConnectPath rerolls the kinds under a
 * fresh tick, runs route, bottleneck, resource and water checks, and keeps the accepted route and
 * cost. BuildMap and the text renderers read the shared cells array, which stays null until
 * PlaceAnchors has run through AdvanceTurn.
 */
using App.Contracts;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Wagons;
using Wagons2;
using Mode = Contracts.Mode;

namespace Rendering
{
    public partial class MapGenerator
    {
        /// <summary>
        /// Configuration read throughout. Range is the x extent and Rank the y extent of cells,
        /// which is indexed [x, y].
        /// </summary>
        private Tower settings;

        public Tower Settings() {
            return settings;
        }
        /// <summary>
        /// Combined with a turn or tick value to build each Loader stream, so every step draws from
        /// a stream tied to that pair.
        /// </summary>
        private ulong seed;
        public ulong Seed() {
            return seed;
        }
        /// <summary>
        /// Raised by AdvanceTurn before PlaceAnchors. PlaceAnchors seeds its stream with it, and
        /// GeneratePaths seeds its stream with Turn + 1.
        /// </summary>
        public ulong Turn;
        /// <summary>
        /// Tick() is tickOffset + Turn. Under C#'s default unchecked arithmetic, SetTick(value)
        /// makes Tick() return value until Turn or tickOffset changes. Example: with Turn 3,
        /// SetTick(10) stores 7, and after the next AdvanceTurn Tick() is 11. A value below Turn
        /// wraps tickOffset, but the sum wraps back to value.
        /// </summary>
        private ulong tickOffset;
        public ulong Tick() {
            return tickOffset + Turn;
        }

        public void SetTick(ulong value) {
            tickOffset = value - Turn;
        }
        /// <summary>
        /// BuildMap seeds its stream with this value, one past the tick that TryConnectPath last
        /// used for kinds.
        /// </summary>
        public ulong NextTick() {
            return Tick() + 1;
        }
        /// <summary>
        /// Set only by TryConnectPath when slowing, stunning or buffing is on. BuildMap places the
        /// goal and exit occupants only when it is non-null.
        /// </summary>
        private PathFinder2 waterPlan;
        public PathFinder2 WaterPlan() {
            return waterPlan;
        }

        private void SetWaterPlan(PathFinder2 plan) {
            waterPlan = plan;
        }
        /// <summary>
        /// Distinct tiles holding river cells after GeneratePaths has split them. WaterCost tests
        /// membership here, and AdvanceTurn turns their kind to Water.
        /// </summary>
        private Tile[] waterTiles = new Tile[0];
        /// <summary>
        /// Tiles that own a cell in the last column. AssignCells gathers them and PlaceAnchors
        /// empties the set each turn.
        /// </summary>
        private HashSet<Tile> edgeTiles = new HashSet<Tile>();
        /// <summary>
        /// The free regions, created once in the constructor. Their anchors move every turn while
        /// the same Tile objects are reused.
        /// </summary>
        private readonly Tile[] regions;
        /// <summary>
        /// Clones of the template's tiles. They come first among the AssignCells candidates, so any
        /// later candidate at equal distance takes the cell from them.
        /// </summary>
        private readonly Tile[] presetTiles = new Tile[0];
        /// <summary>
        /// Exit row in the last column. MarkRoute sets it to the middle matching row of the reached
        /// region, and SetEndY can set it directly.
        /// </summary>
        private int endY;
        /// <summary>
        /// Start row, read at column settings.Distance. It is 10 unless a template supplies its
        /// spawn radius.
        /// </summary>
        private int startY = 10;
        private readonly ControlBase[] patches;
        /// <summary>
        /// One map per patch, from patch-local cell to tile, in patch order. PlaceAnchors shifts
        /// the keys by the matching patchOffsets entry.
        /// </summary>
        private Dictionary<GridPoint2, Tile>[] patchRegions;
        /// <summary>
        /// Patch placements taken from each patch's Overlay in the constructor. BuildMap copies
        /// them back onto the patches before placing them.
        /// </summary>
        private GridBounds[] patchOffsets;
        /// <summary>
        /// Every distinct non-null tile of the patch regions, leaving out the first patch when the
        /// level is sold.
        /// </summary>
        private Tile[] patchTiles;
        private int patchWidth;
        /// <summary>
        /// Starts at int.MinValue, so the first TryConnectPath accepts any non-negative cost. Each
        /// success stores its cost, so a later route must cost at least as much: after an accepted
        /// cost of 7, a cost of 5 fails with PathCostTooLow.
        /// </summary>
        private int? minCost = int.MinValue;
        /// <summary>
        /// Route of the last accepted TryConnectPath, from the start cell to the exit cell.
        /// BuildMap keeps blockers off these cells and hands the list to the grid.
        /// </summary>
        public List<GridPoint2> PathCells = new List<GridPoint2>();
        /// <summary>
        /// Which tile owns each cell, indexed [x, y]. PlaceAnchors rebuilds it each turn, and it is
        /// null before the first turn.
        /// </summary>
        private Tile[,] cells;
        private HashSet<GridPoint2> visitedCells;
        private TileGrid loopGrid;
        private StringBuilder logBuilder = new StringBuilder();
        private object tag;
        private StringBuilder traceBuilder = new StringBuilder();
        /// <summary>
        /// Reused result array of GetCorners, so each call overwrites the previous corners. Callers
        /// must read them before calling again.
        /// </summary>
        private Tile[] cornerBuffer = new Tile[4];
        /// <summary>
        /// Ordered cell chains, one per river. GeneratePaths writes them and BuildMap turns them
        /// into pieces when chaining is on.
        /// </summary>
        private List<LinkedList<GridPoint2>> waterPaths = new List<LinkedList<GridPoint2>>();
        /// <summary>
        /// Weighted (corner point, heading) pairs for river starts. It is rebuilt at the start of
        /// every GeneratePaths call.
        /// </summary>
        private WeightedTable<Pair<GridPoint2, Direction>> edgeTable = new WeightedTable<Pair<GridPoint2, Direction>>();
        /// <summary>
        /// Scratch (distance, index) pairs used to rank edges by closeness. It is emptied after
        /// each use.
        /// </summary>
        private List<Pair<int, int>> rankBuffer = new List<Pair<int, int>>();
        /// <summary>
        /// Tolerance used in AssignCells: a locked horizontal candidate may take a cell even when
        /// it is up to a hundredth of a unit farther from the cell centre than the current owner.
        /// </summary>
        private static Scalar closerBias = Scalar.FromInt(-100);
        private static DebugEventLog eventLog = new DebugEventLog();
        /// <summary>
        /// Reused candidate list for AssignCells, in the order presets, regions, patch tiles. The
        /// order settles ties, because a later candidate wins them.
        /// </summary>
        private List<Tile> candidateTiles = new List<Tile>();
        private bool strictChecks = false;
        /// <summary>
        /// Symbols for unflagged regions in ToLabeledText, and for flagged ones once the uppercase
        /// set runs out.
        /// </summary>
        private const string LowerSymbols = "abcdefghijklmnopqrstuvwxyz@#0123456789~$%&'()*+,-./:;<=?[]\\^_-`{|}!\"";
        private const string UpperSymbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Fill colours for RenderLabeledMap, handed out in the order tiles are first met.
        /// </summary>
        private static string[] Palette = new string[] { "#9a474b", "#60cb4d", "#a037b4", "#439e23", "#d568e4", "#45c66a", "#c9299c", "#a8c439", "#7748bd", "#bdbc21", "#5f77f3", "#75a52a", "#a16de7", "#89c45e", "#3659cb", "#daae36", "#554baa", "#bfbb50", "#e95fc8", "#3d9844", "#e43588", "#38cc94", "#b7358d", "#30752d", "#c572d4", "#4f791f", "#a43c95", "#9a9d2c", "#5385e8", "#e29230", "#6567c5", "#767c16", "#86449c", "#79c082", "#e43f69", "#58d2c2", "#cc2738", "#39bfdf", "#d5471e", "#67afe9", "#ed4c4d", "#279161", "#e36dbc", "#516615", "#d894e6", "#545608", "#9a8ee7", "#a17c1c", "#6b4fa0", "#6e9850", "#c44a89", "#53b292", "#a22764", "#569160", "#ef71a6", "#306a3c", "#c94879", "#31a8ad", "#ec704c", "#2d62a8", "#da7431", "#4189c3", "#b03e28", "#5d5ca7", "#d1ac5f", "#a26dbe", "#849141", "#704889", "#acb670", "#af5b9c", "#415a1f", "#a6a3e4", "#a45a21", "#7081c0", "#6e6e23", "#7e65a3", "#597236", "#b12e4b", "#37846c", "#db5f71", "#1a6447", "#ec776e", "#505b8f", "#eb9f78", "#864e78", "#787b43", "#dd94c7", "#585c26", "#b16e9b", "#756121", "#964168", "#96864a", "#8b4a5f", "#765113", "#eb92a2", "#8c6633", "#c1697a", "#bb8754", "#c46b5b", "#925131" };

        /// <summary>
        /// Builds the fixed parts of the generator from the seed, the patch list and the settings.
        /// A maximum level first gets two generated border pieces. Template tiles are cloned with
        /// their third connector set to their first, and the template's spawn radius becomes
        /// startY. The number of free regions comes from ComputeBonus of the total patch area:
        /// patches of 4x3 and 5x2 on an unsold level give ComputeBonus(22) regions, each styled
        /// with settings.State.
        /// </summary>
        public MapGenerator(ulong seedValue, ControlBase[] patchList, Tower config, WeightedGrid template = null)
        {
            seed = seedValue;
            settings = config;
            // A null list becomes empty so that the sums and selections below work. patchWidth
            // then stays 0.
            if (patchList == null) {
                patchList = new ControlBase[0];
            }
            // Runs before patches is set, so the border pieces become ordinary patches with
            // offsets and regions of their own.
            if (settings.IsLevelMax()) {
                List<ControlBase> list = new List<ControlBase>(patchList);
                AddBorderPieces(list, seedValue);
                patchList = list.ToArray();
            }
            patches = patchList;
            if (template != null) {
                HashSet<Tile> hashSet = new HashSet<Tile>();
                foreach (Tile presetTile in template.Tiles) {
                    if (presetTile != null) {
                        var clone = presetTile.Clone();
                        clone.SetThirdConnector(clone.GetFirstConnector());
                        hashSet.Add(clone);
                    }
                }
                presetTiles = hashSet.ToArray();
                startY = template.GetSpawnRadius();
            }
            if (patchList.Length != 0) {
                patchWidth = patches.Sum((ControlBase patch) => patch.Width());
            }
            // The patches must fit side by side within the map width: widths of 12 and 20 fail
            // when Range is 30.
            if (patchWidth > config.Range) {
                throw new ArgumentOutOfRangeException("MapPatches too long");
            }
            patchOffsets = patchList.Select((ControlBase patch) => patch.Overlay).ToArray();
            patchRegions = patches.Select((ControlBase patch) => patch.Neighbors.BuildRegions(true, true, 5, true)).ToArray();
            // Distinct reduces a tile that covers several patch cells to one candidate.
            patchTiles = patchRegions.Skip(config.GetIsSold() ? 1 : 0).SelectMany((Dictionary<GridPoint2, Tile> region) => region.Values).Distinct().Where((Tile tile) => tile != null)
                .ToArray();
            // The first patch is left out of the area when the level is sold, matching patchTiles
            // and PlaceAnchors.
            int num = config.ComputeBonus(patches.Skip(config.GetIsSold() ? 1 : 0).Sum((ControlBase patch) => patch.Width() * patch.Height()));
            regions = new Tile[num];
            for (int i = 0; i < num; i++) {
                regions[i] = new Tile();
                regions[i].Style = config.State;
            }
        }

        /// <summary>
        /// The reporting hooks have empty bodies, so the counts, values and failure reasons passed
        /// in by the generation steps have no effect here.
        /// </summary>
        public void ReportValue(Scalar value, int precision = 10)
        {
        }

        public void ReportCount(int value)
        {
        }

        public void ReportFailure(bool fatal, string reason, int value)
        {
        }

        public void ResetMarks(bool value)
        {
        }

        /// <summary>
        /// MarkRoute overwrites this value whenever it finds a route.
        /// </summary>
        public void SetEndY(int value)
        {
            endY = value;
        }

        /// <summary>
        /// Every route search and path check starts from column Distance at this row.
        /// </summary>
        public void SetStartY(int value)
        {
            startY = value;
        }

        /// <summary>
        /// Draws a region anchor by rejection, using separate draws for x and y. For an x draw f, x
        /// is f * Range + 3; for a y draw g, y is 2g * Rank - Rank / 2. With Rank 20, a y draw of
        /// 0.25 gives 0. A point inside or on the edge of any counted patch rectangle is drawn
        /// again, so no free anchor starts on a patch.
        /// </summary>
        private GridBounds FindSpawnPoint(Loader random)
        {
            Scalar sampleX = Scalar.Zero();
            Scalar sampleY = Scalar.Zero();
            IEnumerable<int> indices;
            int skip;
            do {
                sampleX = Scalar.One() + (random.NextFloat() * (Scalar)settings.Range + (Scalar)2);
                sampleY = random.NextFloat() * (Scalar)settings.Rank * (Scalar)2 - (Scalar)settings.Rank / (Scalar)2;
                indices = Enumerable.Range(0, patches.Length);
                skip = settings.GetIsSold() ? 1 : 0;
            }
            while (indices.Skip(skip).Any(index => { return patchOffsets[index].X <= sampleX && patchOffsets[index].Y <= sampleY && patchOffsets[index].Y + (Scalar)patches[index].Height() >= sampleY && patchOffsets[index].X + (Scalar)patches[index].Width() >= sampleX; }));
            return new GridBounds(sampleX, sampleY);
        }

        /// <summary>
        /// Turns the current cells into a WeightedGrid, using a stream seeded with NextTick.
        /// Patches are placed first, and each empty cell then gets the object its tile's first
        /// connector creates. Blockers follow, then river pieces when chaining is on, then the
        /// water plan's goal and exit. It reads cells, PathCells and the water plan, so it expects
        /// an AdvanceTurn and, for those last two, an accepted TryConnectPath.
        /// </summary>
        public WeightedGrid BuildMap()
        {
            Loader random = new Loader(seed, NextTick());
            WeightedGrid grid = new WeightedGrid(settings.State, settings.Range, settings.Rank, endY);
            WorldObject[,] objects = grid.GetTiles();
            int num = 0;
            ControlBase[] board = patches;
            // Overlay is restored from patchOffsets before placement, so each patch goes where the
            // constructor recorded it.
            foreach (ControlBase patch in board) {
                patch.Overlay = this.patchOffsets[num];
                num++;
                grid.PlaceChunk(patch, false);
            }
            Pair<ControlBase, ControlBase> result;
            if (loopGrid != null && loopGrid.TryBuildLoop(out result)) {
                grid.PlaceChunk(result.First, false);
                grid.PlaceChunk(result.Second, false);
            }
            // A lifted comparison that is false while minCost is null. After an accepted
            // TryConnectPath with a positive cost, each region's first connector is set back to
            // the second connector saved at that acceptance.
            if (minCost > 0) {
                Tile[] tiles = regions;
                foreach (Tile tile in tiles) {
                    tile.SetFirstConnector(tile.GetSecondConnector());
                }
            }
            // Identity comparison, so each world object is its own entry whatever its equality.
            WeightedTable<WorldObject> halfNodes = new WeightedTable<WorldObject>(IdentityComparer<WorldObject>.Instance);
            for (var j = 0; j < settings.Rank; j++) {
                for (var i = 0; i < settings.Range; i++) {
                    // Cells already filled by a patch keep their object.
                    if (objects[i, j] == null) {
                        Tile tile = cells[i, j];
                        TileBehavior behavior = tile.GetFirstConnector();
                        Kind style = tile.Style;
                        WorldObject worldObject = behavior.CreateTile((GridPoint2)PairFactory.Create(i, j), random, settings);
                        objects[i, j] = worldObject;
                        // Only cells of Option6-style tiles that lie off the accepted route become
                        // blocker candidates, and only when their object is a crater or a terrain
                        // tile.
                        if (style == Kind.Option6 && !PathCells.Contains(new GridPoint2(i, j))) {
                            if (worldObject is CraterTile) {
                                halfNodes.Add(worldObject);
                            }
                            if (worldObject is TerrainTile) {
                                halfNodes.Add(worldObject);
                            }
                        }
                    }
                    // Once per row, the tile of the last column is added to grid.Tiles. The loop
                    // near the end moves and locks these tiles.
                    if (i == settings.Range - 1) {
                        grid.Tiles.Add(cells[i, j]);
                    }
                }
            }
            {
                // One blocker per ten candidates, at most five: 37 candidates give 3 and 120 give
                // 5. Fewer than ten give none.
                int num2 = Math.Min(5, halfNodes.Keys().Count / 10);
                for (var k = 0; k < num2; k++) {
                    WorldObject node = halfNodes.PickFrom(random);
                    halfNodes.Disable(node);
                    var nodeBlocker = new OptionSetting();
                    node.Occupant = nodeBlocker;
                    TerrainTile terrainTile = node as TerrainTile;
                    if (terrainTile != null) {
                        terrainTile.SetVariant(false);
                    }
                }
            }
            // Each river chain becomes pieces. Node 0 gets nothing at first, and the step to node
            // 1 puts a Pickup on node 0. From node 2 on, the previous node gets a piece shaped by
            // its two exits. A one-node chain gets nothing, and a two-node chain gets only that
            // first Pickup.
            if (settings.GetIsChaining()) {
                foreach (var waterStreets in this.waterPaths) {
                    Direction last = Direction.South;
                    Direction lastButOne = Direction.South;
                    GridPoint2 lastStreet = GridPoint2.InvalidTile;
                    int num3 = -1;
                    foreach (var waterStreet in waterStreets) {
                        num3++;
                        Direction dir = Direction.South;
                        // The first node is compared against InvalidTile. Its heading reaches
                        // lastButOne only at node 1, where a Pickup is placed and no direction is
                        // read.
                        if (lastStreet.X < waterStreet.X) {
                            dir = Direction.East;
                        } else if (lastStreet.X > waterStreet.X) {
                            dir = Direction.West;
                        } else if (lastStreet.Y > waterStreet.Y) {
                            dir = Direction.South;
                        } else if (lastStreet.Y < waterStreet.Y) {
                            dir = Direction.North;
                        }
                        // The reverse of the previous step's heading, which is lastStreet's exit
                        // back toward the node before it. Direction runs counter-clockwise, so
                        // adding 2 turns it round.
                        lastButOne = (Direction)(((int)last + 2) % 4);
                        last = dir;
                        if (num3 == 0) {
                            lastStreet = waterStreet;
                        } else if (num3 == 1) {
                            objects[lastStreet.X, lastStreet.Y].Occupant = new Pickup();
                            lastStreet = waterStreet;
                        } else {
                            SceneObject piece = null;
                            // A one-in-twenty draw puts a Pickup in place of the segment.
                            bool useRandomPiece = random.NextFloat() < Scalar.Ratio(1, 20);
                            if (useRandomPiece) {
                                piece = new Pickup();
                            } else {
                                Direction first = last;
                                Direction second = lastButOne;
                                // Sorting the pair lets each shape need one check. East 0 < North
                                // 1 < West 2 < South 3 gives six ordered pairs. Example: (2,5) to
                                // (3,5) to (3,6) gives last North and lastButOne West, so (3,5)
                                // gets a corner turned by pi/2.
                                if (first > second) {
                                    first = lastButOne;
                                    second = last;
                                }
                                if (first == Direction.North && second == Direction.South) {
                                    piece = new StraightSegment();
                                    piece.SetVelocity(new Vector3(0f, 0f, (float)Math.PI / 2f));
                                } else if (first == Direction.East && second == Direction.West) {
                                    piece = new StraightSegment();
                                } else if (first == Direction.East && second == Direction.South) {
                                    piece = new CornerSegment();
                                    piece.SetVelocity(new Vector3(0f, 0f, (float)(-Math.PI / 2f)));
                                } else if (first == Direction.East && second == Direction.North) {
                                    piece = new CornerSegment();
                                    piece.SetVelocity(new Vector3(0f, 0f, 0f));
                                } else if (first == Direction.North && second == Direction.West) {
                                    piece = new CornerSegment();
                                    piece.SetVelocity(new Vector3(0f, 0f, (float)Math.PI / 2f));
                                } else if (first == Direction.West && second == Direction.South) {
                                    piece = new CornerSegment();
                                    piece.SetVelocity(new Vector3(0f, 0f, (float)Math.PI));
                                }
                            }
                            objects[lastStreet.X, lastStreet.Y].Occupant = piece;
                            lastStreet = waterStreet;
                            // The last node also gets a Pickup and the walk ends, so a chain of
                            // three or more nodes has a Pickup at each end.
                            if (num3 == waterStreets.Count - 1) {
                                objects[waterStreet.X, waterStreet.Y].Occupant = new Pickup();
                                break;
                            }
                        }
                    }
                }

            }
            // The goal and the exit come from the plan stored by the accepted TryConnectPath.
            if (WaterPlan() != null) {
                if (settings.GetIsBuffed()) {
                    objects[WaterPlan().bestGoal.X, WaterPlan().bestGoal.Y].Occupant = new UnitProperty(true, true);
                    if (settings.State == Kind.Option6 && objects[WaterPlan().bestGoal.X, WaterPlan().bestGoal.Y] is Game.Terrain.HardRock) {
                        (objects[WaterPlan().bestGoal.X, WaterPlan().bestGoal.Y] as Game.Terrain.HardRock).SetBaseHeight(1f);
                    }
                }
                GridPoint2 exit = WaterPlan().FindBestFrontier();
                // The exit cell gets a new TerrainTile of the same kind, replacing the object made
                // there earlier. Its occupant then depends on the slowing and poisoning settings.
                objects[exit.X, exit.Y] = new TerrainTile(objects[exit.X, exit.Y].GetKind(), (GridPoint2)PairFactory.Create(exit.X, exit.Y), false);
                if (settings.GetIsSlowing()) {
                    if (settings.GetIsPoisoning()) {
                        TotemPiece totem = new TotemPiece();
                        totem.SetLayer(Settings().State);
                        objects[exit.X, exit.Y].Occupant = totem;
                    } else {
                        objects[exit.X, exit.Y].Occupant = new ScrewPart();
                    }
                } else {
                    objects[exit.X, exit.Y].Occupant = new WorldEntity();
                }
            }
            // The last-column tiles get an anchor X of Scalar.MaxValue, take that point as their
            // location, and are locked.
            foreach (Tile item in grid.Tiles) {
                item.Anchor.X = Scalar.MaxValue();
                item.SetLocation(item.Anchor);
                item.IsLocked = true;
            }
            grid.GetEntities().AddRange(patches.SelectMany((ControlBase patch) => patch.ContentList()));
            grid.SetEntities(PathCells);
            // The label seed:Turn:Tick names the values behind the streams of this map.
            grid.Label = seed.ToString() + ":" + Turn.ToString() + ":" + Tick().ToString();
            return grid;
        }

        /// <summary>
        /// Returns the four cells around the corner point shared by cells (x, y) and (x + 1, y +
        /// 1), numbered by the heading: 0 back-right, 1 back-left, 2 front-left, 3 front-right. For
        /// East, (x, y) is 0 and (x + 1, y) is 3, and each quarter turn adds 1 to every index, mod
        /// 4. It needs x + 1 &lt; Range and y + 1 &lt; Rank.
        /// </summary>
        private Tile[] GetCorners(GridPoint2 point, Direction direction)
        {
            int num = (int)direction;
            int[,] array = new int[2, 2]
            {
            {
                0,
                1
            },
            {
                3,
                2
            }
            };
            Tile[] corners = cornerBuffer;
            for (int i = 0; i < 2; i++) {
                for (int j = 0; j < 2; j++) {
                    int num2 = (array[i, j] + num) % 4;
                    corners[num2] = cells[point.X + i, point.Y + j];
                }
            }

            return corners;
        }


        /// <summary>
        /// Lists the headings a river can take from a corner point. It returns false outside the
        /// points that have four cells around them, and true with an empty list when the heading
        /// leaves the map border, which ends the walk. Otherwise straight ahead is listed three
        /// times when the two front cells belong to different tiles. A left turn is listed once
        /// when back-left and front-left differ, and a right turn once when back-right and
        /// front-right differ. With all three borders present, going straight is drawn 3 times in
        /// 5.
        /// </summary>
        private bool TryGetTurns(GridPoint2 point, Direction compass, List<Direction> list)
        {
            list.Clear();
            int num = point.Y;
            if (num < 0 || point.X < 0 || num >= settings.Rank - 1 || point.X >= settings.Range - 1) {
                return false;
            }
            if (point.Y == 0 && compass == Direction.South) {
                return true;
            }
            if (point.Y == settings.Rank - 2 && compass == Direction.North) {
                return true;
            }
            if (point.X == 0 && compass == Direction.West) {
                return true;
            }
            if (point.X == settings.Range - 2 && compass == Direction.East) {
                return true;
            }
            Tile[] array = GetCorners(point, compass);
            if (array[2] != array[3]) {
                list.Add(compass);
                list.Add(compass);
                list.Add(compass);
            }
            if (array[1] != array[2]) {
                list.Add((Direction)(((int)compass + 1) % 4));
            }
            if (array[0] != array[3]) {
                list.Add((Direction)(((int)compass + 3) % 4));
            }
            return true;
        }
        /// <summary>
        /// True when the two back cells belong to different tiles, so the segment behind the point
        /// lies on a region border.
        /// </summary>
        private bool IsEdge(GridPoint2 point, Direction direction)
        {
            Tile[] array = GetCorners(point, direction);
            return array[0] != array[1];
        }

        /// <summary>
        /// Carves GetCooldown rivers along region borders. Each attempt picks a start segment by
        /// weight, walks forward from it, then walks back from the same point the other way, so the
        /// chain grows at both ends. An attempt starts again when it meets a cell that a non-water
        /// tile reports through ContainsCell, or when it crosses its own path. It also repeats
        /// while both ends head the same way or the path has Rank cells or fewer. It returns false
        /// once the step count passes Tower.GetFixedLimit().
        /// </summary>
        public bool GeneratePaths()
        {
            edgeTable.Reset();
            var num = 0;
            var num2 = 0;
            // Every border edge gets an equal starting weight. After each river, the weights
            // nearest its start point are cut to a tenth.
            for (var j = 0; j < settings.Range - 1; j++) {
                for (var k = 0; k < settings.Rank - 1; k++) {
                    for (var dir = 0; dir < 4; dir++) {
                        if (IsEdge(new GridPoint2(j, k), (Direction)dir)) {
                            num++;
                            num2 = (num2 ^ (k << 16 + j) << 2 + dir);
                            edgeTable.Add(PairFactory.Create(new GridPoint2(j, k), (Direction)dir));
                        }
                    }
                }
            }
            ReportCount(num);
            ReportCount(num2);
            Loader rand = new Loader(seed, Turn + 1);
            // A single shared tile for every river cell. It is locked, so wherever it stays the
            // owner after splitting, AssignCells(true) leaves its cells in place.
            Tile terrainWasteys = new Tile();
            terrainWasteys.IsLocked = true;
            terrainWasteys.SetFirstConnector(new TileBehavior(terrainWasteys));
            terrainWasteys.GetFirstConnector().isHorizontal = true;
            terrainWasteys.GetFirstConnector().kind = CullMode.Forest;
            waterPaths.Clear();
            var newDict = new Dictionary<GridPoint2, Tile>(DelegateEqualityComparer<GridPoint2>.Default());
            var numWaters = settings.GetCooldown();
            ReportCount(numWaters);
            for (var waterCounter = 0; waterCounter < numWaters; waterCounter++) {
                LinkedList<GridPoint2> currentWaterNodes = new LinkedList<GridPoint2>();
                var count = 0;
                HashSet<GridPoint2> thisWay = new HashSet<GridPoint2>();
                var currentCompass = Direction.North;
                var oldDir = Direction.North;
                bool startAgain = false;
                List<Direction> candidates = new List<Direction>();

                // currentCompass and oldDir both start at North, so the first attempt always runs.
                while (currentCompass == oldDir || !(thisWay.Count > settings.Rank) || startAgain) {
                    currentWaterNodes.Clear();
                    Scalar thisHeight = rand.NextFloat();
                    ReportValue(thisHeight * (Scalar)100, 10);
                    var frontPoints = edgeTable.Pick(thisHeight);
                    ReportCount(frontPoints.First.X);
                    ReportCount(frontPoints.First.Y);
                    thisWay.Clear();
                    startAgain = false;

                    // Pass 0 walks forward and appends. Pass 1 turns the start heading round and
                    // prepends, and flag stops it from adding the start point a second time.
                    for (var lastOne = 0; lastOne < 2; lastOne++) {
                        Pair<GridPoint2, Direction> pptWayFront = frontPoints;
                        bool flag = false;
                        if (lastOne == 1) {
                            pptWayFront = PairFactory.Create(pptWayFront.First, (Direction)(((int)pptWayFront.Second + 2) % 4));
                            flag = true;
                        }
                        do {
                            count += 1;
                            // count is not reset between attempts, so the limit covers all
                            // attempts of one river together. Reaching it fails the whole call,
                            // leaving cells with the rivers carved so far unwritten.
                            if (count > Tower.GetFixedLimit()) {
                                return false;
                            }
                            if (TryGetTurns(pptWayFront.First, pptWayFront.Second, candidates)) {
                                if (cells[pptWayFront.First.X, pptWayFront.First.Y].ContainsCell(pptWayFront.First) && cells[pptWayFront.First.X, pptWayFront.First.Y].GetFirstConnector().kind != CullMode.Water) {
                                    startAgain = true;
                                    break;
                                }
                                if (flag) {
                                    flag = false;
                                } else {
                                    if (thisWay.Contains(pptWayFront.First)) {
                                        startAgain = true;
                                        break;
                                    }
                                    thisWay.Add(pptWayFront.First);
                                    if (lastOne == 1) {
                                        currentWaterNodes.AddFirst(pptWayFront.First);
                                    } else {
                                        currentWaterNodes.AddLast(pptWayFront.First);
                                    }
                                }
                                // Moves one corner point along the chosen heading. North is +1 on
                                // Y and South is -1, matching BuildMap.
                                if (candidates.Count() > 0) {
                                    int choice = rand.NextIntBelow(candidates.Count());
                                    ReportCount(choice);
                                    Direction direction = candidates[choice];
                                    GridPoint2 dirA = pptWayFront.First;
                                    dirA.X += direction == Direction.West ? -1 : (direction == Direction.East ? 1 : 0);
                                    dirA.Y += direction == Direction.South ? -1 : (direction == Direction.North ? 1 : 0);
                                    pptWayFront = PairFactory.Create(dirA, direction);
                                }
                            }
                        } while (candidates.Count() > 0);
                        if (startAgain) {
                            break;
                        }

                        // A walk that stops while heading East or North also takes the cell one
                        // step past its final point, so a river reaching those borders touches the
                        // last column or row. If that cell belongs to a non-water tile that
                        // reports it through ContainsCell, the for loop ends at once and the end
                        // headings keep their earlier values.
                        GridPoint2 v = pptWayFront.First;
                        if (pptWayFront.Second == Direction.East) {
                            v.X += 1;
                        }
                        if (pptWayFront.Second == Direction.North) {
                            v.Y += 1;
                        }

                        if (v.X >= 0 && v.Y >= 0 && v.X < settings.Range && v.Y < settings.Rank) {
                            if (cells[v.X, v.Y].ContainsCell(v) && cells[v.X, v.Y].GetFirstConnector().kind != CullMode.Water) {
                                break;
                            }
                            thisWay.Add(v);
                            if (lastOne == 1) {
                                currentWaterNodes.AddFirst(v);
                            } else {
                                currentWaterNodes.AddLast(v);
                            }
                        }
                        // These end headings feed the while condition.
                        if (lastOne == 0) {
                            currentCompass = pptWayFront.Second;
                        } else {
                            oldDir = pptWayFront.Second;
                        }
                    }
                    // Lowers the weight of the closest half (plus one) of the edges to this start
                    // point. Ties go to the higher index first. rankBuffer must be cleared each
                    // time because it is a shared field.
                    int num4 = 0;
                    foreach (Pair<GridPoint2, Direction> item in edgeTable.Keys()) {
                        rankBuffer.Add(PairFactory.Create((int)item.First.DistanceTo(frontPoints.First), num4));
                        num4++;
                    }
                    rankBuffer.Sort((Pair<int, int> lhs, Pair<int, int> rhs) =>
                    {
                        if (lhs.First > rhs.First) {
                            return 1;
                        }
                        if (lhs.First < rhs.First) {
                            return -1;
                        }
                        return (lhs.Second > rhs.Second) ? (-1) : 1;
                    });
                    // Example: with 9 edges, 9 / 2 + 1 = 5 entries are scaled. This runs after
                    // every attempt, restarts included, so repeated failures near one spot keep
                    // scaling the same nearby weights.
                    num4 = 0;
                    foreach (Pair<int, int> item2 in rankBuffer) {
                        edgeTable.ScaleWeightAt(item2.Second, Scalar.FromInt(10));
                        num4++;
                        if (num4 >= rankBuffer.Count / 2 + 1) {
                            break;
                        }
                    }
                    rankBuffer.Clear();
                }
                // Every cell of the final attempt maps to the shared tile. Rivers that overlap
                // just write the same entry again.
                foreach (GridPoint2 item3 in thisWay) {
                    newDict[item3] = terrainWasteys;
                }
                waterPaths.Add(currentWaterNodes);
            }
            // The shared tile's anchor is the mean of all river cells: cells (2,4) and (4,6) give
            // (3,5).
            GridBounds e = new GridBounds(Scalar.Zero(), Scalar.Zero());
            foreach (GridPoint2 item4 in newDict.Keys) {
                e.X += (Scalar)item4.X;
                e.Y += (Scalar)item4.Y;
            }
            e /= (Scalar)newDict.Keys.Count;
            ReportCount(newDict.Keys.Count);
            terrainWasteys.Anchor = e;
            terrainWasteys.Cells = new HashSet<GridPoint2>(newDict.Keys);
            terrainWasteys.SetLocation(terrainWasteys.Anchor);
            terrainWasteys.Style = settings.State;
            // The split threshold is 2 at level Option0 and 5 otherwise. waterTiles then holds
            // each distinct tile of the result.
            RegionPartitioner.SplitLargeRegions(newDict, settings.Level == Mode.Option0 ? 2 : 5);
            foreach (KeyValuePair<GridPoint2, Tile> item5 in newDict) {
                cells[item5.Key.X, item5.Key.Y] = item5.Value;
            }
            waterTiles = newDict.Values.Distinct().ToArray();
            // Frees every unlocked cell and hands it out again, so regions rebuild their cells and
            // neighbours around the rivers.
            AssignCells(true);
            return true;
        }

        /// <summary>
        /// Gives each free cell to the candidate whose anchor is nearest the cell centre (i + 0.5,
        /// j + 0.5), and rebuilds Cells and Neighbours. With flag false, only null cells are
        /// filled, so the patch cells set by PlaceAnchors stay. With flag true, every unlocked cell
        /// is cleared first and all candidate tiles start with no cells, neighbours or parent.
        /// Neighbours are linked in both directions with the cell to the left and the cell below.
        /// </summary>
        private void AssignCells(bool flag = false)
        {
            candidateTiles.Clear();
            candidateTiles.AddRange(presetTiles);
            candidateTiles.AddRange(regions);
            candidateTiles.AddRange(patchTiles);
            if (flag) {
                foreach (Tile candidate in candidateTiles) {
                    candidate.Cells.Clear();
                    candidate.Neighbours.Clear();
                    candidate.Parent = null;
                }
            }
            for (int i = 0; i < settings.Range; i++) {
                for (int j = 0; j < settings.Rank; j++) {
                    if (flag && !cells[i, j].IsLocked) {
                        cells[i, j] = null;
                    }
                    if (cells[i, j] == null) {
                        GridBounds center = new GridBounds((Scalar)i + Scalar.Half, (Scalar)j + Scalar.Half);
                        foreach (Tile item in candidateTiles) {
                            if (cells[i, j] == null) {
                                cells[i, j] = item;
                            } else {
                                // Example: an owner at distance 2.0 and a candidate at 1.5 give
                                // 0.5, which is not negative, so the candidate takes the cell.
                                Scalar difference = GridBounds.Distance(cells[i, j].Anchor, center) - GridBounds.Distance(item.Anchor, center);
                                // A later candidate wins a tie, because only a strictly negative
                                // difference keeps the current owner. A locked horizontal tile
                                // also wins when it is less than a hundredth of a unit farther away.
                                if (!difference.IsNegative() || (difference > closerBias && item.IsLocked && item.GetFirstConnector().isHorizontal)) {
                                    cells[i, j] = item;
                                }
                            }
                        }
                    }
                    // Runs for every cell, pre-filled or not, so patch and locked tiles also
                    // record their own cells.
                    cells[i, j].Cells.Add(new GridPoint2(i, j));
                    if (i > 0 && cells[i - 1, j] != cells[i, j]) {
                        cells[i, j].Neighbours.Add(cells[i - 1, j]);
                        cells[i - 1, j].Neighbours.Add(cells[i, j]);
                    }
                    if (j > 0 && cells[i, j - 1] != cells[i, j]) {
                        cells[i, j].Neighbours.Add(cells[i, j - 1]);
                        cells[i, j - 1].Neighbours.Add(cells[i, j]);
                    }
                    if (settings.Range - 1 == i) {
                        edgeTiles.Add(cells[i, j]);
                    }
                }
            }
        }


        /// <summary>
        /// Lays out the regions for a turn. Patch regions take their own cells at the patch
        /// offsets (a sold first patch left out, as everywhere else), with their anchors moved to
        /// the centre of those cells on the map. Every other region gets an anchor drawn from the
        /// turn's stream by FindSpawnPoint; the anchors are relaxed GetAttackSpeed() times, each
        /// free cell goes to the nearest anchor, the regions get their kinds, the route is marked
        /// and the rivers are carved around it. False when a relaxation, the route or the rivers fail.
        /// </summary>
        private bool PlaceAnchors(ulong turn)
        {
            Loader random = new Loader(seed, turn);
            // A fresh array each turn, so no ownership carries over from the previous turn.
            cells = new Tile[settings.Range, settings.Rank];
            edgeTiles.Clear();
            waterPaths.Clear();
            for (int p = settings.GetIsSold() ? 1 : 0; p < patches.Length; p++) {
                int offsetX = (int)patchOffsets[p].X;
                int offsetY = (int)patchOffsets[p].Y;
                // Grouping by tile gathers the cells of each patch region. Null tiles are skipped.
                foreach (IGrouping<Tile, GridPoint2> region in patchRegions[p].GroupBy(entry => entry.Value, entry => entry.Key)) {
                    if (region.Key == null) {
                        continue;
                    }
                    region.Key.Neighbours.Clear();
                    GridBounds centre = new GridBounds(Scalar.Zero(), Scalar.Zero());
                    foreach (GridPoint2 cell in region) {
                        centre.X += (Scalar)(cell.X + offsetX);
                        centre.Y += (Scalar)(cell.Y + offsetY);
                        // Cells past the map edge are not written but still count toward the
                        // centre. Example: cells (0,0) and (1,0) at offset (5,3) give an anchor of
                        // (5.5, 3).
                        if (cell.X + offsetX >= 0 && cell.Y + offsetY >= 0 && cell.X + offsetX < settings.Range && cell.Y + offsetY < settings.Rank) {
                            cells[cell.X + offsetX, cell.Y + offsetY] = region.Key;
                        }
                    }
                    region.Key.Anchor = centre / (Scalar)region.Count();
                }
            }
            // Reset comes before the new anchor is set, and SetLocation then takes the same point.
            foreach (Tile region in regions) {
                region.Reset();
                region.Anchor = FindSpawnPoint(random);
                region.SetLocation(region.Anchor);
            }
            // Each step moves the anchors toward the centres of their areas. A single failed step
            // ends the turn.
            for (int i = 0; i < settings.GetAttackSpeed(); i++) {
                if (!RelaxAnchors()) {
                    return false;
                }
            }
            // Flag false keeps the patch cells placed above. UpdateAnchors runs before MarkRoute
            // sets IsComplete this turn, and TryConnectPath rerolls the kinds after the route is
            // marked.
            AssignCells(false);
            UpdateAnchors(Tick());
            // Short-circuit: rivers are carved only after a route has been found.
            return MarkRoute() && GeneratePaths();
        }

        /// <summary>
        /// Marks the regions a route runs through complete: a breadth-first search over the region
        /// neighbours from the start cell's region to the nearest region holding a cell of the right
        /// column, followed back by Parent. Complete regions are the only open cells of AdvanceTurn's
        /// checks and never get mountains; their cells are marked, so GeneratePaths' rivers go round them. The exit row is the middle of that region's rows on the
        /// right column, kept Rank - Ammo rows off either edge (TimeAttackLevel.ProcessJob locks
        /// the tiles two rows above and one below it). False when no region there can be reached.
        /// </summary>
        private bool MarkRoute()
        {
            // The search starts at the region that owns the start cell in column Distance.
            Tile start = cells[settings.Distance, startY];
            Queue<Tile> open = new Queue<Tile>();
            HashSet<Tile> reached = new HashSet<Tile>(IdentityComparer<Tile>.Instance) { start };
            open.Enqueue(start);
            while (open.Count > 0) {
                Tile tile = open.Dequeue();
                // Candidate exit rows run from Rank - Ammo to Ammo - 1: Rank 20 and Ammo 14 give
                // rows 6 to 13. When 2 * Ammo < Rank the count is negative and Enumerable.Range
                // throws.
                List<int> exitRows = Enumerable.Range(settings.Rank - settings.GetAmmo(), 2 * settings.GetAmmo() - settings.Rank).Where(y => cells[settings.Range - 1, y] == tile).ToList();
                if (exitRows.Count > 0) {
                    // Picks the middle of the matching rows: rows 6, 7, 8 give 7, and rows 6 to 9
                    // give 8.
                    endY = exitRows[exitRows.Count / 2];
                    // This search set the Parent links, so the chain leads back to start. Start
                    // itself is marked after the loop.
                    for (; tile != start; tile = tile.Parent) {
                        tile.IsComplete = true;
                    }
                    start.IsComplete = true;
                    // Only free regions copy their cells into Marked. Patch and preset tiles on
                    // the route are flagged complete but not marked.
                    foreach (Tile region in regions.Where(tile => tile.IsComplete)) {
                        region.Marked.UnionWith(region.Cells);
                    }
                    return true;
                }
                // Breadth-first order reaches the region with the fewest region hops first.
                foreach (Tile next in tile.Neighbours) {
                    if (reached.Add(next)) {
                        next.Parent = tile;
                        open.Enqueue(next);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves to the next turn and lays out a fresh map, then rejects it when the route cost
        /// across the rivers falls outside the level's range. The cost search runs over cells of
        /// complete regions only, with river tiles costing more than the others. On success,
        /// non-chaining maps have their river tiles turned to Water.
        /// </summary>
        public bool AdvanceTurn()
        {
            Turn++;
            ReportCount((int)Turn);
            Tile[] preset = presetTiles;
            // Preset clones are reset before PlaceAnchors hands the cells out again.
            foreach (Tile item in preset) {
                item.Reset();
            }
            if (!PlaceAnchors(Turn)) {
                return false;
            }
            BitmaskGrid pathFinder;
            // Only cells of complete regions are walkable in this search.
            pathFinder = new BitmaskGrid(IsCompleteAt, settings.Range, settings.Rank);
            if (strictChecks) {
                if (!pathFinder.TracePath(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY), true)) {
                    this.ReportFailure(false, "NoPathCost", 0);
                }
                if (pathFinder.TracePath(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY), true)) {
                    this.ReportFailure(false, "NoNarrowPath", 0);
                }
                pathFinder.ResetCells();
            }


            // WaterCost marks river tiles Rough and all other cells Open. The array passed with it
            // sets the costs.
            pathFinder.Initialize(WaterCost, new int[] { 0, 1, 0, 0 });
            if (!settings.GetIsChaining()) {
                if ((settings.Level == Mode.Option4 || settings.Level == Mode.Option0 || settings.Level == Mode.Option1) && settings.State != Kind.Option5) {
                    if (!pathFinder.TracePath(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY), true)) {
                        this.ReportFailure(false, "NoPathCost", 0);
                    }
                } else if (settings.Level == Mode.Option3) {
                    // Option3 without chaining drops the water cost: every cell is Open, with an
                    // all-zero array.
                    pathFinder.Initialize((int x, int y) => PathSearchBase.Terrain2.Open, new int[4]);
                }
            }

            // A negative result means the exit cannot be reached.
            int cost = pathFinder.FindCostTo(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY), false, null);
            if (cost < 0) {
                ReportFailure(false, "NoWay", cost);
                return false;
            }
            if (settings.GetIsChaining()) {
                // Chaining at Option2 or Option3 needs a cost from 2 to 4. Other chaining levels
                // need a cost of at most 1.
                if (settings.Level == Mode.Option2 || settings.Level == Mode.Option3) {
                    if (cost > 4 || cost < 2) {
                        ReportFailure(false, "Not Hard enough", cost);
                        return false;
                    }
                }
                else if (cost > 1) {
                    ReportFailure(false, "Not Hard enough", cost);
                    return false;
                }
            }
            else if (cost >= 25 || settings.Level != Mode.Option0 || settings.State != Kind.Option5) {
                if (cost >= 5 || settings.State != Kind.Option4) {
                    if (cost > 1 && (settings.Level == Mode.Option0 || settings.Level == Mode.Option1)) {
                        this.ReportFailure(false, "CostToHigh", cost);
                        return false;
                    }
                }
            }
            // River tiles become Water only after the cost checks pass.
            if (!settings.GetIsChaining()) {
                Tile[] water = waterTiles;
                foreach (Tile waterToRemove in water) {
                    waterToRemove.GetFirstConnector().kind = CullMode.Water;
                }
            }

            return true;
        }
        /// <summary>
        /// Cost classes for the nearest-cell search in TryConnectPath, used there with the array
        /// {1, 2, 4, int.MaxValue}.
        /// </summary>
        private PathSearchBase.Terrain2 TerrainCost(int x, int y)
        {
            var thisOne = cells[x, y].GetFirstConnector().kind;
            switch (thisOne) {
                case CullMode.Road:
                    return PathSearchBase.Terrain2.Blocked;
                case CullMode.Stone:
                case CullMode.Sand:
                    return PathSearchBase.Terrain2.Rough;
                case CullMode.Water:
                    return PathSearchBase.Terrain2.Steep;
                default:
                    return PathSearchBase.Terrain2.Open;
            }
        }

        /// <summary>
        /// Rerolls the kind and radius of every free region from a Loader built from seed and tick.
        /// Preset, patch and river tiles keep theirs.
        /// </summary>
        public void UpdateAnchors(ulong tick)
        {
            Loader rand = new Loader(seed, tick);
            Tile[] tiles = regions;
            foreach (Tile region in tiles) {
                AssignKind(region, rand);
            }
        }

        /// <summary>
        /// Copies each cell's kind into a new array, so later changes to the tiles do not show in
        /// it.
        /// </summary>
        internal CullMode[,] SnapshotStates()
        {
            CullMode[,] result = new CullMode[settings.Range, settings.Rank];
            for (var i = 0; i < settings.Range; i++) {
                for (var j = 0; j < settings.Rank; j++) {
                    result[i, j] = cells[i, j].GetFirstConnector().kind;
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts two generated border pieces built from fixed stream indices, each with its tile
        /// (0, 0) labelled "G". num2 is taken before the first insert. With [a, b, c], firing on
        /// and upgrading off, the list becomes [a, G1, b, G2, c]. With firing off and upgrading on,
        /// it becomes [G1, a, G2, b, c].
        /// </summary>
        public void AddBorderPieces(List<ControlBase> list, ulong baseSeed)
        {
            int num = 0;
            if (settings.GetIsFiring() || settings.GetIsSold()) {
                num = 1;
            }
            var num2 = list.Count;
            if (settings.GetIsUpgrading()) {
                num2--;
            }
            ControlBase vormap = MapGenerator2.Generate(new Loader(baseSeed, 1000000000uL), settings.State);
            vormap.TileAt(0, 0).Label = "G";
            list.Insert(num, vormap);
            ControlBase vormap2 = MapGenerator2.Generate(new Loader(baseSeed, 1000000001uL), settings.State);
            list.Insert(num2, vormap2);
            vormap2.TileAt(0, 0).Label = "G";
        }

        /// <summary>
        /// Rerolls the region kinds under the next tick and runs the acceptance checks on the
        /// current layout. A route must exist, and its cost may not fall below the last accepted
        /// one. The bottleneck must be within GetMaxUpgrades, and stone and sand must suffice along
        /// the route and toward each patch. Water must be reachable when Slots is not negative, and
        /// the water plan must find an entrance when buffed. On success, the route, its cost and
        /// each region's first connector (saved as its second) are kept for BuildMap.
        /// </summary>
        public bool TryConnectPath()
        {
            // Raising tickOffset keeps Turn but gives the kinds a fresh stream, so repeated calls
            // try new kinds on the same layout.
            tickOffset++;
            UpdateAnchors(Tick());
            BitmaskGrid TestPathCostFinderFinder = new BitmaskGrid(cells);
            if (!TestPathCostFinderFinder.TracePath(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY), settings.GetIsSniping())) {
                this.ReportFailure(true, "NoPathFound", endY);
                return false;
            }
            // cost is the FindNearest result from the start cell under TerrainCost. It is the
            // value that the minimum check and minCost use.
            TestPathCostFinderFinder.Initialize(TerrainCost, new int[] { 1, 2, 4, int.MaxValue });
            int cost = TestPathCostFinderFinder.FindNearest(new GridPoint2(Settings().Distance, startY), out GridPoint2 result, false);
            if (cost < 0) {
                this.ReportFailure(true, "NoPathFound1", cost);
                return false;
            }
            int? minimum = minCost;
            // Written as a lifted comparison. minCost is never null in this class, so this amounts
            // to cost < minCost.
            if (cost < minimum.GetValueOrDefault() && minimum.HasValue) {
                this.ReportFailure(true, "PathCostTooLow", cost);
                return false;
            }
            List<GridPoint2> list = TestPathCostFinderFinder.FindPath(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY));
            // The nearest edge cell may be reached while the exit is not (a one-cell passage the
            // traced route already takes); FindPath then gives no route.
            if (list.Count == 0) {
                this.ReportFailure(true, "NoPathFound2", endY);
                return false;
            }
            // The shore selector treats a cell as filled when its tile is vertical or locked.
            // ClassifyCell then gives each cell a state that the searches below read.
            CellGrid shore = settings.CreateTargetSelector();
            shore.SetPredicate((int x, int y) =>
            {
                return cells[x, y].GetFirstConnector().isVertical || cells[x, y].IsLocked;

            });
            // Bottleneck search: locked cells and the first and last columns are Steep, Empty
            // cells are Blocked, Quad and Full cells are Rough, and all other states are Steep.
            // The FindNearest result is compared with GetMaxUpgrades, and with strict checks a
            // result of 0 also fails.
            BitmaskGrid TestPathCostFinderFinder2 = new BitmaskGrid(cells);
            TestPathCostFinderFinder2.Initialize((int x, int y) =>
            {
                if (cells[x, y].IsLocked || x == 0 || x == settings.Range - 1) {
                    return PathSearchBase.Terrain2.Steep;
                }
                switch (shore.ClassifyCell(x, y)) {
                    case CellGrid.CellState.Empty:
                        return PathSearchBase.Terrain2.Blocked;
                    case CellGrid.CellState.Quad:
                    case CellGrid.CellState.Full:
                        return PathSearchBase.Terrain2.Rough;
                    default:
                        return PathSearchBase.Terrain2.Steep;
                }
            },
            new int[] { 1000, 1, 0, int.MaxValue });
            int mustBeBottleneck = TestPathCostFinderFinder2.FindNearest(new GridPoint2(Settings().Distance, startY), out GridPoint2 bottle, false);
            if (strictChecks) {
                if (mustBeBottleneck == 0) {
                    this.ReportFailure(true, "NoBottleneck", mustBeBottleneck);
                    return false;
                }
            }
            if (settings.GetMaxUpgrades() < mustBeBottleneck) {
                this.ReportFailure(true, "StrongBottleneck", mustBeBottleneck);
                return false;
            }
            bool restrictResources = false;
            // The Stone and Sand searches take opposite flags from HasNoState. Both start from the
            // accepted route.
            ResourceSet.ResourceSearch pathFromWoodControl = new ResourceSet.ResourceSearch(cells, CullMode.Stone, !settings.HasNoState(), restrictResources);
            ResourceSet.ResourceSearch softlyFromIron = new ResourceSet.ResourceSearch(cells, CullMode.Sand, settings.HasNoState(), restrictResources);
            if (strictChecks && settings.Level == Mode.Option2) {
                pathFromWoodControl.SearchLimit = 15u;
                softlyFromIron.SearchLimit = 15u;
            }
            pathFromWoodControl.AddPath(list, true);
            softlyFromIron.AddPath(list, true);
            // Sniping measures how far a second route must stray from the first. Route cells
            // beyond column 0 are blocked, except interior cells whose shore state is not Empty,
            // Quad or Full, and except both route ends. The eight neighbours of each route cell
            // are Open and all other cells Rough, with costs {0, 1}. A result that is unreachable
            // or above GetReload fails.
            if (settings.GetIsSniping()) {
                HashSet<GridPoint2> cornerCells = new HashSet<GridPoint2>();
                HashSet<GridPoint2> blockedCells = new HashSet<GridPoint2>();
                foreach (GridPoint2 item2 in list) {
                    if (item2.X > 0) {
                        blockedCells.Add(item2);
                    }
                    cornerCells.Add(item2 + new GridPoint2(0, 1));
                    cornerCells.Add(item2 - new GridPoint2(0, 1));
                    cornerCells.Add(item2 + new GridPoint2(1, 0));
                    cornerCells.Add(item2 - new GridPoint2(1, 0));
                    cornerCells.Add(item2 + new GridPoint2(1, 0) + new GridPoint2(0, 1));
                    cornerCells.Add(item2 - new GridPoint2(1, 0) - new GridPoint2(0, 1));
                    cornerCells.Add(item2 + new GridPoint2(1, 0) - new GridPoint2(0, 1));
                    cornerCells.Add(item2 - new GridPoint2(1, 0) + new GridPoint2(0, 1));
                    if (item2.Y > 0 && item2.Y < settings.Rank - 1 && item2.X > 0 && item2.X < settings.Range - 1) {
                        var cellState = shore.ClassifyCell(item2.X, item2.Y);
                        switch (cellState) {
                            case CellGrid.CellState.Empty:
                            case CellGrid.CellState.Quad:
                            case CellGrid.CellState.Full:
                                break;
                            default:
                                blockedCells.Remove(item2);
                                break;
                        }
                    }
                }
                blockedCells.Remove(list.Last());
                blockedCells.Remove(list.First());
                // One column wider than the map. x is clamped to Range - 1 when reading cells.
                BitmaskGrid TestPathCostDivergenceFinder = new BitmaskGrid((int x, int y) =>
                {
                    return cells[Math.Min(x, settings.Range - 1), y].GetFirstConnector().isVertical && !blockedCells.Contains(new GridPoint2(x, y));
                }, settings.Range + 1, settings.Rank);
                TestPathCostDivergenceFinder.Initialize((int x, int y) =>
                {
                    if (!cornerCells.Contains(new GridPoint2(x, y))) {
                        return PathSearchBase.Terrain2.Rough;
                    }
                    return PathSearchBase.Terrain2.Open;
                }, new int[] { 0, 1 });
                var before = TestPathCostDivergenceFinder.FindCostTo(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY), true, null);
                if (before < 0 || before > settings.GetReload()) {
                    this.ReportFailure(true, "DivergenceToHigh", before);
                    return false;
                }
                TestPathCostDivergenceFinder.FindPath(new GridPoint2(Settings().Distance, startY), new GridPoint2(settings.Range - 1, endY));
            }
            if (restrictResources) {
                TestPathCostFinderFinder = new BitmaskGrid((int x, int y) => cells[x, y].GetFirstConnector().isVertical && cells[x, y].GetFirstConnector().kind != CullMode.Stone && cells[x, y].GetFirstConnector().kind != CullMode.Sand, settings.Range, settings.Rank);
            } else {
                // Walkable cells are those whose tile is vertical, and water tiles are Rough.
                TestPathCostFinderFinder = new BitmaskGrid((int x, int y) => cells[x, y].GetFirstConnector().isVertical, settings.Range, settings.Rank);
            }
            TestPathCostFinderFinder.Initialize((int x, int y) =>
            {
                if (cells[x, y].GetFirstConnector().kind != CullMode.Water) {
                    return PathSearchBase.Terrain2.Open;
                }
                return PathSearchBase.Terrain2.Rough;
            }, new int[] { 0, 1, 0, 0 });
            // objR follows the skipped patch list, so it indexes patchOffsets in step with item4.
            var objR = settings.GetIsSold() ? 1 : 0;
            foreach (ControlBase item4 in patches.Skip(settings.GetIsSold() ? 1 : 0)) {
                // The target is the patch's offset moved up by ScrollX rows. An unreachable patch
                // fails the call without a report. A reachable patch at positive cost adds its
                // route to the sand search when HasNoState holds, and to the stone search
                // otherwise.
                GridPoint2 patchTarget = new GridPoint2(patchOffsets[objR]);
                patchTarget.Y += item4.ScrollX();
                int num12 = TestPathCostFinderFinder.FindCostTo(new GridPoint2(Settings().Distance, startY), patchTarget, false, null);
                if (num12 < 0) {
                    return false;
                }
                if (num12 > 0) {
                    if (settings.HasNoState()) {
                        softlyFromIron.AddPath(TestPathCostFinderFinder.FindPath(new GridPoint2(Settings().Distance, startY), patchTarget), false);
                    } else {
                        pathFromWoodControl.AddPath(TestPathCostFinderFinder.FindPath(new GridPoint2(Settings().Distance, startY), patchTarget), false);
                    }
                }
                objR += 1;
            }
            ResourceSet woodSet = pathFromWoodControl.Build();
            ResourceSet ironSet = softlyFromIron.Build();
            // The reported value is the shortfall as a negative number: 3 available and 5 required
            // report -2.
            if (woodSet.GetAvailable().Count() < woodSet.GetRequired().Count()) {
                ReportFailure(true, "WayNotEnoughWood", woodSet.GetAvailable().Count() - woodSet.GetRequired().Count());
                return false;
            }
            if (ironSet.GetAvailable().Count() < ironSet.GetRequired().Count()) {
                ReportFailure(true, "WayNotEnoughIron", ironSet.GetAvailable().Count() - ironSet.GetRequired().Count());
                return false;
            }
            // Consumes as many as possible. The required count less Spare must not exceed what was
            // consumed: 6 required, Spare 2 and 3 consumed give 4 > 3, a failure.
            int count = 0;
            while (woodSet.TryConsume()) {
                count += 1;
            }
            if (woodSet.GetRequired().Count() - woodSet.Spare > count) {
                this.ReportFailure(true, "NotEnoughWood", count);
                return false;
            }
            int count2 = 0;
            while (ironSet.TryConsume()) {
                count2 += 1;
            }
            if (ironSet.GetRequired().Count() - ironSet.Spare > count2) {
                this.ReportFailure(true, "NotEnoughIron", count2);
                return false;
            }
            if(settings.Slots >= 0)
            {
                // Depth-first search from the start cell that steps only diagonally, since the
                // offsets are (-1, -1), (1, -1), (-1, 1) and (1, 1). Cells are marked at index x *
                // Rank + y. Only vertical cells are expanded, but a water cell ends the search as
                // soon as it is met, vertical or not.
                Stack<GridPoint2> testS = new Stack<GridPoint2>();

                BitArray testA = new BitArray(settings.Range*settings.Rank);
                bool foundWater = false;
                testS.Push(new GridPoint2(this.Settings().Distance, startY));
                while (testS.Count > 0 && !foundWater)
                {
                    GridPoint2 testN = testS.Pop();
                    for (int i = 0; i < 4 && !foundWater; i++)
                    {
                        GridPoint2 neighbour = testN + new GridPoint2(2 * (i % 2) - 1, 2 * (i / 2) - 1); 
                        if (neighbour.X >= 0 && neighbour.X < settings.Range && neighbour.Y >= 0 && neighbour.Y < settings.Rank)
                        {
                            if (!testA[neighbour.X * settings.Rank + neighbour.Y])
                            {
                                testA[neighbour.X * settings.Rank + neighbour.Y] = true;

                                if (cells[neighbour.X, neighbour.Y].GetFirstConnector().isVertical)
                                    testS.Push(neighbour);
                                if (cells[neighbour.X, neighbour.Y].GetFirstConnector().kind == CullMode.Water)
                                    foundWater = true;
                            }
                        }
                    }
                }
                // Water found on the last pop leaves the stack empty, so the flag decides.
                if (!foundWater)
                {
                    ReportFailure(true, "NoWater", 0);
                    return false;
                }
            }


            // The single bars evaluate all three settings. Wood and iron are each reserved toward
            // the route's last cell, and then one more reservation is made from the set chosen by
            // HasNoState. The first two results feed PathFinder2.
            if (settings.GetIsSlowing() | settings.GetIsStunning() | settings.GetIsBuffed()) {
                var xDriveWay = woodSet.ReserveTo(list.Last());
                var iDriveWay = ironSet.ReserveTo(list.Last());
                if (!settings.HasNoState()) {
                    woodSet.ReserveTo(list.Last());
                } else {
                    ironSet.ReserveTo(list.Last());
                }

                PathFinder2 ThinRay = new PathFinder2(cells, list, settings.Level, xDriveWay, iDriveWay, settings.HasNoState(), settings.State);
                GridPoint2 entrance;
                // With buffing, the plan must find an entrance. TryFindPath's flag is true when
                // the state is Option6.
                if (settings.GetIsBuffed() && !ThinRay.TryFindPath(out entrance, settings.State == Kind.Option6)) {
                    ReportFailure(true, "No Water Entrance", 0);
                    return false;
                }
                SetWaterPlan(ThinRay);
            }

            // From here on the layout is accepted. The route and its cost become the new PathCells
            // and minimum, and each region's current first connector is saved as its second.
            ResetMarks(true);
            PathCells = list;
            minCost = cost;
            Tile[] tiles = regions;
            foreach (Tile terra in tiles) {
                terra.SetSecondConnector(terra.GetFirstConnector());
            }
            return true;
        }

        /// <summary>
        /// True when the last accepted cost reaches ComputeScaledCost for the start and exit rows.
        /// Before any acceptance, minCost is int.MinValue.
        /// </summary>
        public bool MeetsMinimumCost()
        {
            return (Scalar)minCost.Value >= settings.ComputeScaledCost(startY, endY);
        }
        /// <summary>
        /// The kind comes from BuildStats on the anchor and the complete flag. The radius is a draw
        /// times GetSecondaryElement plus 2: a draw of 0.5 with 4 gives 4.
        /// </summary>
        private void AssignKind(Tile tile, Loader programRandom)
        {
            CullMode newMaterial = settings.BuildStats(tile.Anchor, tile.IsComplete, programRandom, settings.Rank);
            tile.SetKind(newMaterial);
            tile.GetFirstConnector().radius = programRandom.NextFloat() * settings.GetSecondaryElement() + (Scalar)2;
        }
        /// <summary>
        /// Triangulates the anchors in the box from (1, -(Rank &gt;&gt; 1)) to (Range + 3, Rank +
        /// (Rank &gt;&gt; 1)); Rank 20 gives y from -10 to 30, and Rank 21 gives -10 to 31. Each
        /// triangle adds a sub-triangle's area and area-weighted point to each of its vertices.
        /// Each region with positive area then moves to its weighted point, clamped to the box,
        /// while regions with no area keep their anchors. A null triangulation or any exception
        /// returns false.
        /// </summary>
        private bool RelaxAnchors()
        {
            Scalar lowerY = (Scalar)(-(settings.Rank >> 1));
            Scalar upperY = (Scalar)(settings.Rank + (settings.Rank >> 1));
            Scalar upperX = (Scalar)(settings.Range + 3);
            Scalar zero = Scalar.Zero();
            GridBounds lowerBound = new GridBounds(Scalar.One(), lowerY);
            GridBounds upperBound = new GridBounds(upperX, upperY);
            List<GridBounds> anchors = regions.Select((Tile region) => region.Anchor).ToList();
            ReportValue(lowerY, 10);
            ReportValue(upperY, 10);
            ReportValue(upperX, 10);
            ReportValue(zero, 10);
            // Room for four vertex indices beyond the anchors. Only the first regions.Length
            // entries are read back.
            GridBounds[] weightedCentres = new GridBounds[regions.Length + 4];
            Scalar[] areas = new Scalar[regions.Length + 4];
            try {
                DelaunayTriangulation triangulation = DelaunayTriangulation.Triangulate(anchors, lowerBound, upperBound);
                if (triangulation == null) {
                    return false;
                }
                Scalar third = Scalar.FromInt(3);
                int num = 0;
                foreach (DelaunayTriangulation.Triangle triangle in triangulation.triangles) {
                    ReportCount(triangle.vertexA);
                    ReportCount(triangle.vertexB);
                    ReportCount(triangle.vertexC);
                    num++;
                    for (int i = 0; i < 3; i++) {
                        GridBounds pointA = anchors[triangle.vertexA];
                        GridBounds midPoint = (anchors[triangle.vertexB] + pointA) / (Scalar)2;
                        // The i loop repeats the same sums three times.
                        GridBounds centroid = third * (pointA + anchors[triangle.vertexB] + anchors[triangle.vertexC]);
                        // Shoelace area of the triangle formed by pointA, midPoint and centroid:
                        // half the absolute cross sum.
                        Scalar area = Scalar.Half * Scalar.Abs(midPoint.X * (centroid.Y - pointA.Y) + centroid.X * (pointA.Y - midPoint.Y) + pointA.X * (midPoint.Y - centroid.Y));
                        GridBounds subCentroid = third * (midPoint + centroid + pointA);
                        areas[triangle.vertexA] += area;
                        weightedCentres[triangle.vertexA] += area * subCentroid;
                        areas[triangle.vertexB] += area;
                        weightedCentres[triangle.vertexB] += area * subCentroid;
                        areas[triangle.vertexC] += area;
                        weightedCentres[triangle.vertexC] += area * subCentroid;
                    }
                }
                num = 0;
                while (num < regions.Length) {
                    if (areas[num] > Scalar.Zero()) {
                        GridBounds centre = weightedCentres[num];
                        ReportCount(num);
                        ReportValue(areas[num], 10);
                        ReportValue(centre.Y, 10);
                        centre /= areas[num];
                        regions[num].Anchor = GridBounds.Clamp(centre, lowerBound, upperBound);
                    }
                    num++;
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// DOT text with one circle node per region at its anchor, labelled with its index.
        /// </summary>
        public string FormatAnchors()
        {
            return GraphvizExporter.ToDotString(regions.Select((Tile region, int index) => new GraphvizExporter.GraphNode(index.ToString()) { Position = new Vector2((float)region.Anchor.X, (float)region.Anchor.Y), Label = index.ToString(), Shape = "circle" }), true);
        }

        /// <summary>
        /// DOT grid in which each cell is coloured by its kind through KindNode.
        /// </summary>
        public string RenderLayout(bool enabled = true)
        {
            return GraphvizExporter.ToDotGrid(KindNode, settings.Range, settings.Rank, enabled);
        }

        /// <summary>
        /// One character per cell, top row (highest y) first, with each row ending in '\n'. The
        /// buffer holds Rank * (Range + 1) characters, so Range 3 and Rank 2 give 8. Lowercase
        /// marks a cell that its tile reports through ContainsCell when the tile is not horizontal.
        /// Kinds without a case stay spaces.
        /// </summary>
        public string ToAsciiMap()
        {
            StringBuilder stringBuilder = new StringBuilder();
            char[] array = new char[settings.Rank * (settings.Range + 1)];
            int num = 0;
            for (int num2 = settings.Rank - 1; num2 >= 0; num2--) {
                for (int i = 0; i < settings.Range; i++) {
                    Tile tile = cells[i, num2];
                    char c = ' ';
                    bool flag = tile.ContainsCell(new GridPoint2(i, num2)) && !tile.GetFirstConnector().isHorizontal;
                    switch (tile.GetFirstConnector().kind) {
                        case CullMode.Water:
                            c = (flag ? 'w' : 'W');
                            break;
                        case CullMode.Sand:
                            c = (flag ? 'r' : 'R');
                            break;
                        case CullMode.Road:
                            c = (flag ? 'm' : 'M');
                            break;
                        case CullMode.Forest:
                            c = (flag ? 'g' : 'G');
                            break;
                        case CullMode.Stone:
                            c = (flag ? 't' : 'T');
                            break;
                        case CullMode.Blocked:
                            c = (flag ? 'b' : 'B');
                            break;
                    }
                    array[num++] = c;
                }
                array[num++] = '\n';
            }
            stringBuilder.Append(array);
            return stringBuilder.ToString();
        }
        public string RenderLabeledMap(bool enabled = true)
        {
            var colors = new Dictionary<Tile, string>();
            return GraphvizExporter.ToDotGrid((int x, int y) => {
                var ok = new GraphvizExporter.GraphNode("N" + x + "_" + y);

                if (colors.TryGetValue(cells[x, y], out var color)) {
                    ok.FillColor = color;
                } else {
                    // A new tile takes the next palette entry, indexed by how many tiles are
                    // already coloured.
                    color = Palette[colors.Count];
                    ok.FillColor = color;
                    colors[cells[x, y]] = color;
                }
                if (cells[x, y].IsComplete)
                    ok.Label = "X";
                if (cells[x, y].IsLocked) {
                    ok.BorderColor += "blue";
                    if (cells[x, y].ContainsCell(new GridPoint2(x, y))) {
                        ok.BorderColor += "red";
                    }
                    if (!cells[x, y].GetFirstConnector().isVertical)
                        ok.Label += "XX";
                    else if (!cells[x, y].GetFirstConnector().isHorizontal)
                        ok.Label += "X-X";
                }
                return ok;
            }, settings.Range, settings.Rank, enabled);
        }
        /// <summary>
        /// Gives one symbol per region. Flagged regions (complete, locked, or missing either
        /// connector flag) get an uppercase symbol (lowercase once those run out) plus a legend
        /// line. A locked tile's own cell gets a second symbol that is linked to its region symbol.
        /// </summary>
        public string ToLabeledText()
        {
            StringBuilder stringBuilder = new StringBuilder();
            char[] array = new char[settings.Rank * (settings.Range + 1)];
            byte num = 0;
            byte num2 = 0;
            Dictionary<Tile, char> dictionary = new Dictionary<Tile, char>();
            Dictionary<Tile, char> dictionary2 = new Dictionary<Tile, char>();
            int num3 = 0;
            for (int num4 = settings.Rank - 1; num4 >= 0; num4--) {
                for (int i = 0; i < settings.Range; i++) {
                    Tile tile = cells[i, num4];
                    char c = '\0';
                    if (!dictionary.TryGetValue(tile, out c)) {
                        if (tile.IsComplete || tile.IsLocked || !tile.GetFirstConnector().isVertical || !tile.GetFirstConnector().isHorizontal) {
                            // After the 26 uppercase symbols, flagged regions take the next
                            // lowercase symbol. The byte counters wrap after 255.
                            c = ((num2 < UpperSymbols.Length) ? UpperSymbols[num2++] : LowerSymbols[num++]);
                            stringBuilder.Append(c);
                            stringBuilder.Append(':');
                            if (tile.IsComplete) {
                                stringBuilder.Append('o');
                            }
                            if (tile.IsLocked) {
                                stringBuilder.Append('x');
                            }
                            if (!tile.GetFirstConnector().isVertical) {
                                stringBuilder.Append('a');
                            }
                            if (!tile.GetFirstConnector().isHorizontal) {
                                stringBuilder.Append('t');
                            }
                            stringBuilder.AppendLine();
                        } else {
                            c = LowerSymbols[num++];
                        }
                        dictionary.Add(tile, c);
                    }
                    // The cells a locked tile reports through ContainsCell show a second symbol,
                    // and its legend line reads second symbol, '|', region symbol, 'X'.
                    // TryGetValue writes a stored second symbol into c, so the tile's later own
                    // cells show it too.
                    if (tile.IsLocked && tile.ContainsCell(new GridPoint2(i, num4))) {
                        char c2 = c;
                        if (!dictionary2.TryGetValue(tile, out c)) {
                            c = ((num2 < UpperSymbols.Length) ? UpperSymbols[num2++] : LowerSymbols[num++]);
                            dictionary2.Add(tile, c);
                            stringBuilder.Append(c);
                            stringBuilder.Append('|');
                            stringBuilder.Append(c2);
                            stringBuilder.Append('X');
                            stringBuilder.AppendLine();
                        }
                    }
                    // c is the region symbol or, for a locked tile's own cell, its second symbol.
                    array[num3++] = c;
                }
                array[num3++] = '\n';
            }
            stringBuilder.Append(array);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Walkability test for AdvanceTurn's route search: only cells of complete regions pass.
        /// </summary>
        private bool IsCompleteAt(int x, int y)
        {
            return cells[x, y].IsComplete;
        }


        /// <summary>
        /// Contains scans waterTiles linearly for each cell. River tiles are Rough and all others
        /// are Open.
        /// </summary>
        private PathSearchBase.Terrain2 WaterCost(int x, int y) {
            if (!waterTiles.Contains(cells[x, y])) {
                return PathSearchBase.Terrain2.Open;
            }

            return PathSearchBase.Terrain2.Rough;
        }

        /// <summary>
        /// Fills each cell by kind and labels the cells a tile reports through ContainsCell with X.
        /// The border is red when the tile is not vertical, and otherwise blue when it is not
        /// horizontal.
        /// </summary>
        private GraphvizExporter.GraphNode KindNode(int x, int y)
        {
                var ok = new GraphvizExporter.GraphNode("N" + x + "_" + y);
                switch (cells[x, y].GetFirstConnector().kind) {
                    case CullMode.Water:
                        ok.FillColor = "blue";
                        break;
                    case CullMode.Sand:
                        ok.FillColor = "brown";
                        break;
                    case CullMode.Road:
                        ok.FillColor = "black";
                        break;
                    case CullMode.Forest:
                        ok.FillColor = "green";
                        break;
                    case CullMode.Stone:
                        ok.FillColor = "forestgreen";
                        break;
                    case CullMode.Blocked:
                        ok.FillColor = "gray55";
                        break;
                }
                ok.Label = "";
                ok.BorderColor = "white";
                if (cells[x, y].ContainsCell(new GridPoint2(x, y))) {
                    ok.Label = "X";
                }
                if (!cells[x, y].GetFirstConnector().isVertical)
                    ok.BorderColor = "red";
                else if (!cells[x, y].GetFirstConnector().isHorizontal)
                    ok.BorderColor = "blue";
                return ok;
        }

        /// <summary>
        /// Headings run counter-clockwise from East, so adding 1 turns left, 2 reverses and 3 turns
        /// right, each mod 4. GetCorners adds the value to rotate its corner numbers.
        /// </summary>
        [Flags]
        public enum Direction
        {
            East = 0,
            North = 1,
            West = 2,
            South = 3,
        }
        private enum ExitRule
        {
            Strict = 3,
            Loose = 1,
        }
    }
}
