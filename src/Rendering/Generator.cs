/*
 * Base for all map generators: Generate takes the previous level and the input tile map and
 * returns the next level. It uses the seed sink, kind, style, Size (20 by default) and cell filter
 * set on the instance.
 */
using Contracts;
using Layout;
using Screens;

namespace Rendering
{
    public abstract class Generator
    {
        public SaveCode.SeedSink Rng;
        public Kind Kind;
        public Mode Style;

        public abstract LevelBase Generate(LevelBase mapState_, Screens.TileMap inputState_);

        public int Size = 20;
        public CellRules.RuleHandler Filter = CellRules.SetDefaults;

        public virtual bool IsOpenEnded => false;
    }
}
