/*
 * Builds a level whose grid is sized from a ControlBase. The constructor zeroes the control's
 * overlay, fills a GetColumns by control-height array with Kind.Option0 BlockObjects at their own
 * coordinates, and only then places the control as a chunk. IsTerminal reports LockedFlag and
 * GetSpawnRadius returns DepthLevel.
 */
namespace Layout
{
    using App.Contracts;
    using Contracts;
    using Discord;
    using Effects;
    using Entities;
    using Protocols;
    using Rendering;
    using Screens;
    using LevelBase = Rendering.LevelBase;

    public class PlayLevel : LevelBase
    {
        public bool LockedFlag;

        public int DepthLevel;

        public PlayLevel(ControlBase control, Kind kind = Kind.Option0) : base(kind, control.Width(), control.Height())
        {
            control.Overlay = new GridBounds(Scalar.Zero(), Scalar.Zero());
            // Columns come from GetColumns, rows from the control's height.
            this.SetTiles(new WorldObject[this.GetColumns(), control.Height()]);

            for (int x = 0; x < this.GetColumns(); x++)
            {
                for (int y = 0; y < control.Height(); y++)
                {
                    this.GetTiles()[x, y] = new BlockObject(Kind.Option0, (GridPoint2)PairFactory.Create(x, y));
                }
            }

            this.PlaceChunk(control, false);
        }

        public override bool IsTerminal()
        {
            return this.LockedFlag;
        }

        public override int GetSpawnRadius()
        {
            return this.DepthLevel;
        }
    }
}
