/*
 * Builds a map by stepping one MapGenerator until it reports success, then connecting its path and
 * returning the built grid. mapState_ must be a WeightedGrid: its row count sizes the Tower, and
 * it is cast for the generator.
 */
using System;
using Contracts;
using Rendering;
using Screens;

namespace Layout
{
    internal class IterativeGenerator : Generator
    {
        private ControlBase[] layers;

        public IterativeGenerator(SaveCode.SeedSink rng_)
        {
            Rng = rng_;
        }

        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            Tower path = new Tower(mapState_.GetRows());
            if (Filter != null)
                path.SetTargetingHandler(Filter);
            path.Level = Mode.Option1;
            path.Range = Size;
            path.Rank = mapState_.GetRows();
            path.State = Kind;
            path.ApplyUpgrade();

            MapGenerator generator = new MapGenerator(Rng.GetKey(), Layers, path, (WeightedGrid)mapState_);

            // Counting starts at 1, so the exception is thrown on the 100000th failed AdvanceTurn
            // call.
            int attempts = 1;
            while (!generator.AdvanceTurn()) {
                if (attempts == 100000)
                    throw new ArgumentOutOfRangeException("Tried for too long");
                attempts++;
            }

            // TryConnectPath runs only after a successful turn and before the grid is built.
            generator.TryConnectPath();
            return generator.BuildMap();
        }

        public ControlBase[] Layers
        {
            get { return layers; }
            set { layers = value; }
        }
    }
}
