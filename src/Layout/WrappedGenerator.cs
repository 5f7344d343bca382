/*
 * Builds one PlayLevel from the given layer at construction and returns that same instance from
 * every Generate call, ignoring both arguments.
 */
using Contracts;
using Rendering;
using Screens;

namespace Layout
{
    class WrappedGenerator : Generator {
        
        private LevelBase mapPreset;

        public WrappedGenerator(ControlBase shaftGenerator)
        {
            mapPreset = new PlayLevel(shaftGenerator, Kind.Option1);
        }

        public override LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_)
        {
            return mapPreset;
        }
    }
}
