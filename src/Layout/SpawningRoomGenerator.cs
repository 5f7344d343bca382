/*
 * Builds side-room maps from prepared layers. SplitLayerGenerator stacks its two stored layers
 * into a FilledMap with Size columns and the input's height, marked incomplete and with spawn row
 * 11. SparseFillGenerator copies the highlighted part of the input into a new layer, fills the
 * rest with empty tiles, and stacks it with its stored path layer. FilledMap places both layers
 * and then fills every cell that is still null with an EmptyTile.
 */
using System;
using App.Contracts;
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
    class SplitLayerGenerator : Generator {
        
        private ControlBase sideRoomHorizontalPath;
        private ControlBase sideRoomSquarePartShape;
        public SplitLayerGenerator(int lengthOfMap_, ControlBase sideRoomHorizontalPath_, ControlBase sideRoomSquarePartShape_) {
            Size = lengthOfMap_;
            sideRoomHorizontalPath = sideRoomHorizontalPath_;
            sideRoomSquarePartShape = sideRoomSquarePartShape_;
        }
        
        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_) {
            // mapState_ is ignored and the spawn row is fixed at 11. Complete false makes
            // IsTerminal report false.
            return new SparseFillGenerator.FilledMap(sideRoomHorizontalPath, sideRoomSquarePartShape, Size, inputState_.GetHeight(), 11) {
                Complete = false
            };
        }
    }
    class SparseFillGenerator : Generator {
        private ControlBase pathOfSideRoom;

        public SparseFillGenerator(int lengthOfMap_, ControlBase pathOfSideRoom_) {
            Size = lengthOfMap_;
            pathOfSideRoom = pathOfSideRoom_;
            // The generator's Kind follows the path layer's style.
            Kind = pathOfSideRoom_.Style;
        }
        
        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            int heightOfMap = 0;
            WorldObject[,] squaredMap;
            int rowOffset = 0;
            squaredMap = inputState_.tiles;
            inputState_.GetTerrainType();
            rowOffset = inputState_.GetLayer();
            
            int map_width = squaredMap.GetLength(0);
            int map_height = squaredMap.GetLength(1);

            // Each column's scan stops at its first highlighted cell, so heightOfMap ends as the
            // last column holding a highlight. Highlights in columns 2 and 5 give 5 and a
            // six-column layer.
            for (int x = 0; x < map_width; x++)
                for (int y = 0; y < map_height; y++)
                    if (squaredMap[x, y].IsHighlighted) {
                        heightOfMap = Math.Max(x, heightOfMap);
                        break;
                    }
            
            
            ControlBase squarePartCopy = new ControlBase(heightOfMap + 1, map_height, true, Kind.Option0);
            
            for (int x = 0; x < map_width; x++)
                for (int y = 0; y < map_height; y++) {
                    WorldObject cell = squaredMap[x, y];
                    
                    // Only highlighted cells keep their tiles; every other cell becomes an
                    // EmptyTile at the same position.
                    if (cell.IsHighlighted)
                        squarePartCopy.SetTile(x, y, cell);
                    else
                        squarePartCopy.SetTile(x, y, new EmptyTile((GridPoint2)PairFactory.Create(x, y)));
                }

            squarePartCopy.IsDirty(true);
            squarePartCopy.Overlay = new GridBounds(Scalar.Zero(), Scalar.Zero());

            // The input's layer becomes the map's spawn row.
            return new FilledMap(squarePartCopy, pathOfSideRoom, Size, inputState_.GetHeight(), rowOffset);
        }

        public class FilledMap : LevelBase {

            private int RowOffset;

            public bool Complete = true;
            
            /// <summary>
            /// The theme comes from the second layer's style, and the array is lengthOfMap columns
            /// by width_ rows.
            /// </summary>
            public FilledMap(ControlBase sidePath_, ControlBase sideRoomPath_, int lengthOfMap_, int width_, int rowOffset) : base(sideRoomPath_.Style, lengthOfMap_, width_) {
                
                SetTiles(new WorldObject[lengthOfMap_, width_]);
                // The layers are placed in a fixed order: sidePath_ first, then sideRoomPath_.
                PlaceChunk(sidePath_, false);
                PlaceChunk(sideRoomPath_, false);
                // Filling the remaining nulls leaves no cell empty of an object.
                for (int x = 0; x < lengthOfMap_; x++)
                    for (int y = 0; y < width_; y++)
                        if (GetTiles()[x, y] == null)
                            GetTiles()[x, y] = new EmptyTile((GridPoint2)PairFactory.Create(x, y));
                
                RowOffset = rowOffset;
            }

            /// <summary>
            /// Complete defaults to true, so maps from SparseFillGenerator are terminal.
            /// </summary>
            public override bool IsTerminal() => Complete;

            public override int GetSpawnRadius() {
                return RowOffset;
            }
        }
    }
}
