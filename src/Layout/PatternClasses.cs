/*
 * Holds three generators. VoronoiGenerator turns the input's right edge into seed tiles and adds a
 * road connector and random seeds. It then fills a new grid by giving each cell the behaviour of
 * its nearest seed, optionally mirroring one half into the other around a two-row block strip.
 * FixedMapGenerator returns a fixed 40 by 20 framed map. LayerBlendGenerator copies the current
 * map into a layer, runs up to two MapGenerators over different layer sets, and wraps their grids
 * in a BlendedLayer whose Rebuild switches between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Profiles;
using Protocols;
using Rendering;
using Screens;
using LevelBase = Rendering.LevelBase;

namespace Layout
{
    #region FirstPart
    class VoronoiGenerator : Generator
    {

        /// <summary>
        /// This is the column count of the produced map and also the horizontal range over which
        /// random seeds are placed.
        /// </summary>
        private int lengthOfMap;

        /// <summary>
        /// Shows if can build second railroad.
        /// </summary>
        bool isSecondRailroadNotned;

        /// <summary>
        /// Setting isSecondRailroadNotned_ switches Generate to the split layout, where the upper
        /// half is a copy of the lower half.
        /// </summary>
        public VoronoiGenerator(int length_, bool isHighRoad_= false, bool isSecondRailroadNotned_ = false) : base()
        {
            lengthOfMap = length_;
            isSecondRailroadNotned = isSecondRailroadNotned_;
        }

        /// <summary>
        /// Interpretate a pattern.
        /// </summary>
        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            WorldObject[,] innerArray = inputState_.tiles;
            Kind tileKind = inputState_.GetTerrainType();
            int rowOffset = inputState_.GetLayer();

            Tower inputWithBlocks;

            #region Creating Start
            // The partitioner reads cells straight from the input array, so regions follow the
            // input tiles as they are.
            RegionPartitioner CtrackTileMap = new RegionPartitioner((x, y) => innerArray[x, y], innerArray.GetLength(0), innerArray.GetLength(1));
            
            Dictionary<GridPoint2, Tile> calc1 = CtrackTileMap.BuildRegions(false, true, 5, false);

            // A HashSet drops repeats, so a region tile met on several rows of the right-hand
            // column is kept once.
            HashSet<Tile> mapSpots = new HashSet<Tile>();
            
            for (int iter = 0; iter < innerArray.GetLength(1); iter++) {
                mapSpots.Add(calc1[(GridPoint2)PairFactory.Create(innerArray.GetLength(0) - 1, iter)]);
            }
            
            // Edge seeds move to x 0, the left border of the new map, so cells near the left edge
            // are nearest to them and take their behaviour.
            foreach (Tile s in mapSpots) {
                s.Anchor.X = Scalar.Zero();
                s.SetLocation(s.Anchor);
            }
            #endregion
            
            #region Make connector
            
            Tile conectorRoad = new Tile();
            conectorRoad.Style = tileKind;
            // The connector's behaviour wraps the input tile in the last column on row rowOffset,
            // so its tiles continue from that tile.
            conectorRoad.SetFirstConnector(new TileBehavior(innerArray[innerArray.GetLength(0) - 1, rowOffset], conectorRoad));
            // Its x combines the edge seeds' x values, and its y sits at the centre of row
            // rowOffset.
            conectorRoad.Anchor = new GridBounds(SequenceExtensions.Combine(mapSpots.Select(v => v.Anchor.X)), (Scalar)rowOffset + (Scalar)0.5f);
            mapSpots.Add(conectorRoad);
            
            #endregion
            
            #region Make Path1
            
            inputWithBlocks = new Tower(inputState_.GetHeight());
            
            inputWithBlocks.Rank = inputState_.GetHeight();
            inputWithBlocks.Range = lengthOfMap;
            inputWithBlocks.State = tileKind;
            inputWithBlocks.ApplyUpgrade();
            
            // Every random draw in this method, and every tile it creates, uses this one Loader
            // seeded from Rng.GetKey().
            Loader n = new Loader(Rng.GetKey(), 0ul);
            
            // ComputeBonus(0) sets how many random seeds are added.
            for (int iter = 0; iter < inputWithBlocks.ComputeBonus(0); iter++) {
                // For draws f and g, x = f*Range+3 and y = g*Rank*1.5 - Rank/4. With Rank 20 and
                // draws between 0 and 1, y runs from -5 up to 25, so seeds can sit beyond the top
                // and bottom rows, and x starts 3 columns in.
                Scalar randomX = n.NextFloat() * (Scalar)inputWithBlocks.Range + (Scalar)3;
                Scalar randomY = n.NextFloat() * (Scalar)inputWithBlocks.Rank * (Scalar)1.5f - (Scalar)inputWithBlocks.Rank / (Scalar)4f;

                Tile newPath = new Tile();
                newPath.Style = tileKind;
                // Random seeds take their behaviour from BlockObject.Attach() rather than from an
                // input tile.
                newPath.SetFirstConnector(new TileBehavior((WorldObject)BlockObject.Attach(), newPath));
                newPath.Anchor = new GridBounds(randomX, randomY);
                mapSpots.Add(newPath);
            }
            
            #endregion
            
            #region Make Path2

            // The result has lengthOfMap columns and as many rows as the input.
            WorldObject[,] result = new WorldObject[lengthOfMap, inputState_.GetHeight()];
            
            // Each seed whose behaviour is a road gets every other seed as a neighbour; the other
            // seeds get none here.
            foreach (Tile jq1 in mapSpots)
                if (jq1.GetFirstConnector().kind == CullMode.Road)
                    foreach (Tile jq2 in mapSpots)
                        if (jq2 != jq1) jq1.Neighbours.Add(jq2);

            // Example with height 20: split mode gives limitY 9, so rows 9 and 10 become blocks,
            // rows 0 to 8 are computed, and rows 11 to 19 are cloned from them. Without split mode
            // limitY is 20, every row is computed, and the copy loop below starts at 22 and does
            // nothing.
            int limitY = isSecondRailroadNotned ? inputState_.GetHeight() / 2 - 1 : inputState_.GetHeight();
            
            // Fill the first half of the map and copy it into the second half
            for (int iter = 0; iter < lengthOfMap; iter++) {
                if (isSecondRailroadNotned) {
                    result[iter, limitY] = new BlockObject(tileKind, (GridPoint2)PairFactory.Create(iter, limitY));
                    result[iter, limitY + 1] = new BlockObject(tileKind, (GridPoint2)PairFactory.Create(iter, limitY + 1));

                }
                for (int iter2 = 0; iter2 < limitY; iter2++) {
                    // Distances are measured from the cell's centre.
                    GridBounds spotWithOffset = new GridBounds((Scalar)iter + (Scalar)0.5f, (Scalar)iter2 + (Scalar)0.5f);
                    Pair<Scalar, Tile> nearestMapSpot = FindNearest(mapSpots, spotWithOffset);

                    // Rows rowOffset and rowOffset-1 carry the connector. They get a connector
                    // tile in column 0 always, and in later columns whenever the nearest seed is
                    // not blocked.
                    if (iter2 == rowOffset || iter2 == rowOffset - 1)
                    {
                        if (nearestMapSpot.Second.GetFirstConnector().kind != CullMode.Blocked || iter < 1 )
                        {
                            result[iter, iter2] = conectorRoad.GetFirstConnector().CreateTile((GridPoint2)PairFactory.Create(iter, iter2), n, inputWithBlocks);
                            result[iter, iter2].Highlight();
                            continue;
                        }
                    }
                    // Every other cell becomes a block when its nearest seed is blocked. Otherwise
                    // it gets a highlighted tile made by that seed's behaviour.
                    if (nearestMapSpot.Second.GetFirstConnector().kind == CullMode.Blocked)
                    {
                        result[iter, iter2] = new BlockObject(tileKind, (GridPoint2)PairFactory.Create(iter, iter2));

                    }
                    else
                    {
                        result[iter, iter2] = nearestMapSpot.Second.GetFirstConnector().CreateTile((GridPoint2)PairFactory.Create(iter, iter2), n, inputWithBlocks);
                        result[iter, iter2].Highlight();
                    }
                }
                for (int iter2 = limitY+2; iter2 < inputState_.GetHeight(); iter2++) {
                    // Subtracting limitY+2 maps row 11 back to row 0 when limitY is 9, and each
                    // copy is a clone placed at its new position.
                    result[iter, iter2] = result[iter, iter2 - limitY-2].Clone(new GridPoint2(iter, iter2));
                }
            }

            #endregion
            // The produced map keeps rowOffset as its spawn radius.
            return new VoronoiMap(tileKind, lengthOfMap, inputState_.GetHeight(), result, rowOffset);
        }
        
        /// <summary>
        /// Procedure finds the nearest spot to our point.
        /// </summary>
        /// <param name="mapSpots">The set of all map points.</param>
        /// <param name="currentPoint">The point we need nearest to.</param>
        /// <returns>Pair of distance and mapSpot nearest to the point.</returns>
        private static Pair<Scalar, Tile> FindNearest(HashSet<Tile> mapSpots, GridBounds currentPoint)
        {
            // Starts from Scalar.MaxValue() so that any closer seed replaces it; with an empty set the
            // returned tile is null.
            Scalar nearestHeight = Scalar.MaxValue();
            Tile desiredPath = null;

            foreach (Tile path in mapSpots) {
                // Squared distance gives the same ordering as true distance.
                Scalar distance = GridBounds.DistanceSquared(path.Anchor, currentPoint);

                // The strict comparison keeps the first seed met when two are equally close, so
                // ties depend on the set's enumeration order.
                if (distance < nearestHeight) {
                    nearestHeight = distance;
                    desiredPath = path;
                }
            }

            return PairFactory.Create(nearestHeight, desiredPath);
        }

        /// <summary>
        /// This wraps the array built by Generate and is never terminal.
        /// </summary>
        public class VoronoiMap : LevelBase {
            private int rowOffset;
            
            /// <summary>
            /// The first size argument receives the map length and the second the row count,
            /// matching the order Generate passes them in.
            /// </summary>
            public VoronoiMap(Kind blockColor_, int height_, int width_, WorldObject[,] mapArray_, int rowOffset_) : base(blockColor_, height_, width_)
            {
                SetTiles(mapArray_);
                rowOffset = rowOffset_;
            }

            public override bool IsTerminal() => false;

            public override int GetSpawnRadius() => rowOffset;

        }
    }
    #endregion
    
    #region Second Part
    
    public class FixedMapGenerator : Generator
    {
        
        TrackMap generator;

        public FixedMapGenerator(TrackMap generator_) {
            generator = generator_;
        }
        
        /// <summary>
        /// Both arguments are ignored, and a new FixedMap is built from the stored TrackMap on
        /// every call.
        /// </summary>
        public override LevelBase Generate(LevelBase previousPart_, Screens.TileMap inputHelper)
        {
            var squareToAppend = new FixedMap(generator);
            return squareToAppend;
        }

        
        public class FixedMap : LevelBase  {
            private const int HeightOfMap = 20;
            private const int WidthOfMap = 40;
            private TrackMap generator;

            /// <summary>
            /// The literal sizes passed to the base match WidthOfMap and HeightOfMap.
            /// </summary>
            public FixedMap(TrackMap generator_) : base(Kind.Option1, 40, 20) {
                generator = generator_;
                SetTiles(new WorldObject[WidthOfMap, HeightOfMap]);
                
                for (int x = 0; x < WidthOfMap; x++) {
                    for (int y = 0; y < HeightOfMap; y++) {
                        // Every cell gets a TerrainTile of Option1 before the frame is placed, so
                        // no cell is left null.
                        this.GetTiles()[x, y] = new TerrainTile(Kind.Option1, new GridPoint2(x, y), false);
                    }
                }
                // The frame chunk has the map's full size and is placed after every cell already
                // holds a terrain tile.
                PlaceChunk(CreateFrame(), false);
            }

            public override bool IsTerminal() => false;
            
            public override int GetSpawnRadius() => 10;
            
            private ControlBase CreateFrame()
            {
                return new ControlBase(WidthOfMap, HeightOfMap, true, Kind.Option0);
            }

        }

    }

    public class LayerBlendGenerator : Generator {
        
        /// <summary>
        /// Both arrays must be set before Generate runs, since Concat and SelectMany are called on
        /// them and throw on null.
        /// </summary>
        public ControlBase[] BaseLayers;
        public ControlBase[] OverlayLayers;
        
        private bool hasWood;
        private bool isMetalRoad;
        public bool Bordered;


        public LayerBlendGenerator(bool hasWood_, bool isMetalRoad_) {
            hasWood = hasWood_;
            isMetalRoad = isMetalRoad_;
        }
        
        /// <summary>
        /// width_ sizes the Tower and also becomes its Rank, and ammo is two less than that.
        /// Buffing follows Bordered, and poisoning follows hasWirecutter_.
        /// </summary>
        private Tower CreatePath(int width_, Kind tileColor_, bool hasWirecutter_)
        {

            var path = new Tower(width_) {
                Level = Style,
                Range = Size,
                Rank = width_
            };
            
            path.SetTargetingHandler(Filter);
            path.SetAmmo(path.Rank - 2);
            path.SetIsUpgrading(true);
            path.SetIsSniping(true);
            path.SetIsSlowing(true);
            path.SetIsBuffed(Bordered);
            
            if (hasWirecutter_)
                path.SetIsPoisoning(true);
            else 
                path.SetIsPoisoning(false);
            
            // Metal roads override the flags set above: poisoning and slowing are turned off and
            // stunning on, whatever hasWirecutter_ asked for.
            if (isMetalRoad) {
                path.SetIsPoisoning(false);
                path.SetIsSlowing(false);
                path.SetIsStunning(true);
            }
            path.SetIsSold(true);
            path.State = tileColor_;
            path.ApplyUpgrade();
            return path;
        }

        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputHelper)
        {
            int heightOfMap = 0;

            
            Kind customHc;
            WorldObject[,] squaredMap;
            int rowOffset = 0;
            
            // Map state takes priority; the input map's tiles, terrain and layer are used only
            // when there is none.
            if (mapState_ != null)
            {
                squaredMap = mapState_.GetTiles();
                customHc = mapState_.GetTheme();
                rowOffset = mapState_.GetSpawnRadius();
            }
            else {
                squaredMap = inputHelper.tiles;
                customHc = inputHelper.GetTerrainType();
                rowOffset = inputHelper.GetLayer();
            }
            
            int map_width = squaredMap.GetLength(0);
            int map_height = squaredMap.GetLength(1);
            
            // The inner loop stops at the first highlighted cell of each column, so heightOfMap
            // ends as the largest column index holding any highlighted tile. Highlights in columns
            // 3 and 7 give 7; with no highlights it stays 0.
            for (int x = 0; x < map_width; x++)
                for (int y = 0; y < map_height; y++)
                    if (squaredMap[x, y].IsHighlighted) {
                        heightOfMap = Math.Max(x, heightOfMap);
                        break;
                    }
            
            // Adding 1 turns that column index into a width.
            var v1 = new ControlBase(heightOfMap + 1, map_height, true, Kind.Option0);
            for (int x = 0; x < map_width; x++)
                for (int y = 0; y < map_height; y++) {
                    WorldObject tile = squaredMap[x, y];

                    // ScrollX is called once for each track piece, with its row.
                    if (tile.Occupant is TrackPiece)
                        v1.ScrollX(y);
                    
                    v1.SetTile(x, y, tile);
                }

            v1.IsDirty(true);
            v1.Overlay = new GridBounds(Scalar.Zero(), Scalar.Zero());

            ControlBase[] v2 = new ControlBase[] { v1 };
            
            // Both sets start with the copied layer, followed by the base or the overlay layers.
            var set1 = v2.Concat(BaseLayers).ToArray();
            var set2 = v2.Concat(OverlayLayers).ToArray();
            
            // The first path takes this generator's Kind, no wirecutter flag and no buffing
            // whatever Bordered says. The second path takes the source's theme and uses hasWood as
            // its wirecutter flag.
            var path1 = CreatePath(inputHelper.GetHeight(), Kind, false);
            path1.SetIsBuffed(false);

            var path2 = CreatePath(inputHelper.GetHeight(), customHc, hasWood);
            
            MapGenerator ol1 = new MapGenerator(Rng.GetKey(), set1, path1, null);
            MapGenerator ol2 = new MapGenerator(Rng.GetKey(), set2, path2, null);

            // Both generators start on the source's spawn row.
            ol1.SetStartY(rowOffset);
            ol2.SetStartY(rowOffset);

            // The overlay run always happens, and its grid becomes the primary one.
            ParallelMapBuilder.RunStages(ol2, true);

            WeightedGrid pipeWithRandomClone = ol2.BuildMap();
            WeightedGrid firstAndSecondAlternativePipe = null;

            Kind outputBlock = Kind;
            
            // When there is no map state, mapState_?.GetTheme() is null, so the themes count as
            // different and only the Option0 and Option8 checks decide. ol1's turn is set one
            // below ol2's before ol1 runs.
            if (outputBlock != mapState_?.GetTheme() && Kind != Kind.Option0 && Kind != Kind.Option8) {
                ol1.Turn = ol2.Turn - 1ul;
                ParallelMapBuilder.RunStages(ol1, true);
                firstAndSecondAlternativePipe = ol1.BuildMap();
            }
            else {
                // Otherwise both sides of the BlendedLayer use the same grid.
                firstAndSecondAlternativePipe = pipeWithRandomClone;
            }
            
            // Intersect keeps, once each, the tiles that appear in both the base and the overlay
            // layers.
            List<WorldObject> commonTiles1 = BaseLayers.AsEnumerable().SelectMany(x => x.GetTiles())
                .Intersect(OverlayLayers.AsEnumerable().SelectMany(x => x.GetTiles()))
                .ToList();
            
            var result = new BlendedLayer(pipeWithRandomClone, firstAndSecondAlternativePipe);
            // This is set after construction, so the constructor's Rebuild call skips recolouring.
            // Later Rebuild calls recolour these shared tiles to the chosen grid's theme.
            result.ExtraTiles = commonTiles1;
            
            return result;
        }

        public class BlendedLayer : WeightedGrid
        {
            /// <value>Second cycle.</value>
            private WeightedGrid alternativePreset;
            /// <value>First cycle.</value>
            private WeightedGrid firstPath;
            
            /// <value>Shows if we should use modification for second Cycle.</value>
            private bool shouldBuildWithSwitchTracksTile;
            
            /// <value>Tiles, which are shared between cycles.</value>
            public List<WorldObject> ExtraTiles;

            public override bool IsTerminal() => true;

            /// <summary>
            /// The size comes from the primary grid's columns and the secondary grid's rows, with
            /// theme Option0.
            /// </summary>
            public BlendedLayer(WeightedGrid primaryPath_, WeightedGrid secondaryPath_) : base(Kind.Option0, primaryPath_.GetColumns(), secondaryPath_.GetRows(), 0) {
                alternativePreset = secondaryPath_;
                firstPath = primaryPath_;
                
                Rebuild(false);
            }


            /// <summary>
            /// Rebuild swaps which grid's tiles, theme, limit, entities and tile list are exposed;
            /// true selects the secondary grid and false the primary.
            /// </summary>
            public void Rebuild(bool shouldBuildWithSwitchTracksTile_)
            {
                shouldBuildWithSwitchTracksTile = shouldBuildWithSwitchTracksTile_;
                
                
                if (shouldBuildWithSwitchTracksTile_ ) {
                    base.SetTiles(alternativePreset.GetTiles());
                    base.SetTheme(alternativePreset.GetTheme());
                    
                    Limit = alternativePreset.GetSpawnRadius();
                    SetEntities(alternativePreset.GetEntities());
                    
                    Tiles = alternativePreset.Tiles;
                    
                    SetEntities(alternativePreset.GetSpawnPoints());
                    
                    ExtraTiles?.ForEach(x => x.SetKind(alternativePreset.GetTheme()));
                    
                } else
                {
                    base.SetTiles(firstPath.GetTiles());
                    base.SetTheme(firstPath.GetTheme());
                    
                    Limit = firstPath.GetSpawnRadius();
                    SetEntities(firstPath.GetEntities());
                    
                    Tiles = firstPath.Tiles;
                    
                    SetEntities(firstPath.GetSpawnPoints());
                    
                    ExtraTiles?.ForEach(x => x.SetKind(firstPath.GetTheme()));
                }
                
                // Every tile's Position3 is reset to its cell in this layer, using this layer's
                // columns and rows.
                for (int x = 0; x < GetColumns(); x++)
                    for (int y = 0; y < GetRows(); y++)
                        GetTiles()[x, y].Position3 = (GridPoint2)PairFactory.Create(x, y);
            }
            
        }
    }
    
    #endregion
}
