/*
 * Produces a merged map by running a path solver in parallel over a weighted grid. When no grid
 * state is given, Generate first turns the input tile map into a starting WeightedGrid. A factory
 * that configures a Tower from this generator's settings creates the solvers, and the chosen
 * solver's turn and tick are recorded in Rng. Two maps are then built from that solver and handed
 * to MergedMap. Unless Repeats is set, the previous tiles are passed along so the new maps are
 * appended after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class ErosionGenerator : Generator
    {
        public int Spread;
        public const int Margin = 11;
        private ControlBase[] layers;
        private bool repeats;
        private bool converged;
        public bool Wide;
        public bool Active = true;

        /// <summary>
        /// This is computed once, when the class is first used, from the current zoom level; a zoom
        /// of 2 gives 22.
        /// </summary>
        public static readonly int Scale = (int)Math.Round((double)(GameContext.GetCurrent().GetZoomLevel() * 11f));

        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            if (mapState_ == null || !(mapState_ is WeightedGrid)) {
                if (inputState_ != null) {
                    WeightedGrid startGrid = new WeightedGrid(inputState_.GetTerrainType(), inputState_.GetWidth(), inputState_.GetHeight(), inputState_.GetLayer());
                    // Each row of the rightmost input column contributes the region tile found
                    // there, so the start grid's seeds come from the input's right edge.
                    Dictionary<GridPoint2, Tile> regions = inputState_.ToGrid().Neighbors.BuildRegions(false, true, 5, false);

                    for (int y = 0; y < inputState_.GetHeight(); y++)
                        startGrid.Tiles.Add(regions[(GridPoint2)PairFactory.Create(startGrid.GetColumns() - 1, y)]);

                    foreach (Tile tile in startGrid.Tiles.Where(t => t != null)) {
                        // The seeds are re-anchored at x 0.5, the centre of the first column, and
                        // take the input's terrain type.
                        tile.Anchor.X = (Scalar)0.5f;
                        tile.SetLocation(tile.Anchor);
                        tile.Style = inputState_.GetTerrainType();
                    }

                    mapState_ = startGrid;
                }
            }

            // The factory reads inputState_, so an input map is needed even when a grid state is
            // supplied. Rank is 10 when Wide is set and 9 otherwise, and ammo is one less, 9 or 8.
            Func<MapGenerator> createSolver = () => {
                Tower path = new Tower(inputState_.GetHeight());
                if (Filter != null)
                    path.SetTargetingHandler(Filter);
                path.Level = Style;
                path.Range = Size;
                path.Rank = Wide ? 10 : 9;
                path.SetAmmo(path.Rank - 1);
                path.State = Kind;
                path.Enabled = false;
                path.SetIsFiring(Repeats);
                path.SetIsUpgrading(Converged);
                path.SetIsEnabledByDefault(false);
                path.SetIsSniping(true);
                path.Distance = Spread;
                path.ApplyUpgrade();
                return new MapGenerator(Rng.GetKey(), Layers, path, (WeightedGrid)mapState_);
            };

            // A null result means no worker produced a solver, and a plain 10 by 20 grid is
            // returned instead of a merged map.
            MapGenerator solver = GenerationWorker.RunParallel(ParallelMapBuilder.WorkerCount, createSolver);
            if (solver == null)
                return new WeightedGrid(Kind.Option1, 10, 20, 10);

            // The chosen solver's turn and tick go into the seed sink before any map is built from
            // it.
            Rng.Record(PairFactory.Create(solver.Turn, solver.Tick()));

            // Both maps come from two successive BuildMap calls on the same solver.
            WeightedGrid firstMap = solver.BuildMap();
            WeightedGrid secondMap = solver.BuildMap();
            WorldObject[,] previousTiles = null;

            // When the start grid was built above, mapState_ now refers to it, so its tiles are
            // the ones carried over.
            if (!Repeats) {
                if (mapState_ != null)
                    previousTiles = mapState_.GetTiles();
                else
                    previousTiles = inputState_.tiles;
            }

            return new MergedMap(firstMap, secondMap, previousTiles);
        }

        public ControlBase[] Layers
        {
            get { return layers; }
            set { layers = value; }
        }

        public bool Repeats
        {
            get { return repeats; }
            set { repeats = value; }
        }

        /// <summary>
        /// Anyone can read this, but it can be set only within this assembly.
        /// </summary>
        public bool Converged
        {
            get { return converged; }
            internal set { converged = value; }
        }
    }
}
