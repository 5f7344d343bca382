using System;
using System.Collections.Generic;
using System.Diagnostics;
using Rendering;

namespace Layout
{
    using Discord;
    using Effects;
    using Protocols;
    using Screens;
    using LevelBase = Rendering.LevelBase;
    using Statistics;

    /// <summary>
    /// Builds levels by running several generation workers in parallel and taking the result of the
    /// first one that connects a path.
    /// </summary>
    public class ParallelMapBuilder : Generator
    {
        private ControlBase[] chunks;
        private bool verbose;
        private bool symmetric;
        private bool diagonal;
        private bool looping;
        private bool mirrored;
        private bool enabled = true;

        /// <summary>
        /// At least two workers even on a single-core machine; every worker clones the same Rng, so
        /// only their starting turns differ.
        /// </summary>
        public static int WorkerCount = Math.Max (Environment.ProcessorCount, 2);

        /// <summary>
        /// Runs a single generator through the same stages a worker runs. With waitForOthers false,
        /// the first pass through the loop exits after one AdvanceTurn and one TryConnectPath,
        /// whatever they return.
        /// </summary>
        public static void RunStages (MapGenerator queue, bool waitForOthers = true){

            try
            {
                var watch = new Stopwatch();
                watch.Start ();

                var ready = false;
                while (!ready)
                {
                    // SetTick(0) is called only after AdvanceTurn succeeds, so each turn's path
                    // attempts start from tick zero.
                    if (queue.AdvanceTurn () || !waitForOthers)
                    {
                        queue.SetTick (0);

                        //Wait for other to catch up
                        for (var i = 0; i < 100; i++) {
                            if (queue.TryConnectPath () || !waitForOthers) {
                                ready = true;
                                break;
                            }
                        }
                    }
                }

                // Turn and tick are captured before the extra simulation, so the report carries
                // both the point where a path first connected and where the run ended.
                var start = queue.Turn;
                var oldestFinal = queue.Tick ();
                var latestFinal = queue.Tick ();

                //Simulation
                if (waitForOthers) 
                {
                    // Runs at most 300 more path attempts and stops early once the minimum cost is
                    // met; the tick of the last success is what gets reported.
                    for (var i = 0; i < 300; i++) {
                        if (queue.TryConnectPath ()) {
                            latestFinal = queue.Tick ();

                            if (queue.MeetsMinimumCost ()) {
                                break;
                            }
                        }
                    }
                }

                watch.Stop();

                var end = queue.Turn;

                Log.Write(String.Format("Stage Counter {0}:{1}", queue.Turn, queue.Tick()), Log.LogLevel.Info);

                if(GameApp.Network!=null) GameApp.Network.ReportGeneration(queue.Seed(),queue.Settings(),watch.ElapsedMilliseconds,start,oldestFinal,end,latestFinal);
            } 
            catch (Exception e) {
                // Any failure goes to the crash handler together with the generator, so its turn,
                // tick and seed can be written into the report.
                CrashHandler.ReportCrash (e, propagateTo : queue);
            }
        }

        public override LevelBase Generate(LevelBase last, Screens.TileMap map) {

            // A previous WeightedGrid is reused as it is; otherwise, when a tile map is given, a
            // grid is seeded from the map's last column.
            var grid = last as WeightedGrid;

            if (grid == null && map != null) {
                var seeded = new WeightedGrid (map.GetTerrainType (), map.GetWidth (), map.GetHeight (), map.GetLayer ());
                Dictionary<GridPoint2, Rendering.Tile> lookup = map.ToGrid ().Neighbors.BuildRegions (false, true, 5, false);

                // This loop runs up to the map height, and each pass reads the tile at the grid's
                // last column with x as the row; the lookup throws if that point is missing.
                for (var x = 0; x < map.GetHeight (); x++) {
                    seeded.Tiles.Add (lookup [(GridPoint2)PairFactory.Create (seeded.GetColumns () - 1, x)]);
                }

                foreach (var tile in seeded.Tiles) {
                    // Seed tiles are moved to x = 0.5 so they sit at the grid edge where the new
                    // level joins on.
                    tile.Anchor.X = (Scalar)0.5f;
                    tile.SetLocation (tile.Anchor);
                }

                grid = seeded;
            }

            // Without a tile map the previous grid gives the height.
            var height = map != null ? map.GetHeight () : grid.GetRows ();

            // Each call returns a fresh generator with its own Rng clone, because workers run at
            // the same time and must not share mutable state.
            var act = new Func<MapGenerator> (() => {

                var tower = new Tower (height);
                if (Filter != null)
                    tower.SetTargetingHandler (Filter);
                tower.Level = Style;
                tower.Range = Size;
                tower.Rank = height;
                tower.State = Kind;
                tower.SetIsFiring (GetVerbose ());
                tower.SetIsUpgrading (GetSymmetric ());
                // Ammo is the map height minus two.
                tower.SetAmmo (tower.Rank - 2);
                tower.SetIsSniping (true);
                tower.SetIsSlowing (GetLooping ());
                tower.SetIsStunning (GetMirrored ());
                tower.SetIsBuffed (false);
                tower.ApplyUpgrade ();
                return new MapGenerator (Rng.GetKey (), IsOpenEnded (), tower, grid);
            });

            // RunParallel returns null only after its own failure has gone to the crash handler; a
            // fixed 10x20 grid is then returned so the caller still gets a level.
            var result = GenerationWorker.RunParallel (WorkerCount, act);

            if (result == null) {
                return new WeightedGrid (Contracts.Kind.Option0, 10, 20, 10);
            } 
            else {
                var ret = result.BuildMap ();
                // Rng is advanced by the winning turn and tick, so the next level does not reuse
                // the random stream this one used.
                Rng.Record (PairFactory.Create (result.Turn, result.Tick ()));
                return ret;
            }
        }

        /// <summary>
        /// Returns the chunk array given to each new generator; it is null until SetChunks is
        /// called.
        /// </summary>
        public ControlBase[] IsOpenEnded() {
            return chunks;
        }

        public void SetChunks(ControlBase[] value) {
            chunks = value;
        }

        public bool GetEnabled() {
            return enabled;
        }

        public void SetEnabled(bool value) {
            enabled = value;
        }

        public bool GetVerbose() {
            return verbose;
        }

        public void SetVerbose(bool value) {
            verbose = value;
        }

        public bool GetSymmetric() {
            return symmetric;
        }

        public void SetSymmetric(bool value) {
            symmetric = value;
        }

        public bool GetDiagonal() {
            return diagonal;
        }

        public void SetDiagonal(bool value) {
            diagonal = value;
        }

        public bool GetLooping() {
            return looping;
        }

        public void SetLooping(bool value) {
            looping = value;
        }

        public bool GetMirrored() {
            return mirrored;
        }

        public void SetMirrored(bool value) {
            mirrored = value;
        }
    }
}
