using Contracts;
using Microsoft.Xna.Framework;
using Gameplay;
using Game.Terrain;
using Rendering;

namespace Layout
{
    public partial class GridBoard : ControlBase
    {
        /// <summary>
        /// No marker or cell field is assigned in this file. Each is null until set elsewhere, so
        /// check it before use.
        /// </summary>
        public TargetBlock Marker1;

        public TargetBlock Marker2;

        public PropertyState Cell01;

        public PropertyState Cell02;

        public PropertyState Cell03;

        public TargetBlock Marker3;

        public PropertyState Cell04;

        public PropertyState Cell05;

        public PropertyState Cell06;

        public TargetBlock Marker4;

        public PropertyState Cell07;

        public TargetBlock Marker5;

        /// <summary>
        /// Declaration order does not follow the numbers in the names, so do not rely on field
        /// order to reach cells in sequence.
        /// </summary>
        public PropertyState Cell09;

        public PropertyState Cell08;

        public PropertyState Cell10;

        public TargetBlock Marker6;

        public PropertyState Cell11;

        public PropertyState Cell12;

        public PropertyState Cell13;

        public TargetBlock Marker7;

        public PropertyState Cell14;

        public PropertyState Cell15;

        public PropertyState Cell16;

        public PropertyState Cell17;

        public PropertyState Cell18;

        public PropertyState Cell19;

        public PropertyState Cell20;

        public PropertyState Cell21;

        public PropertyState Cell22;

        public PropertyState Cell23;

        public PropertyState Cell24;

        public PropertyState Cell25;

        public PropertyState Cell26;

        public PropertyState Cell27;

        public PropertyState Cell28;

        public PropertyState Cell30;

        public PropertyState Cell32;

        public PropertyState Cell34;

        public PropertyState Cell36;

        public PropertyState Cell38;

        public PropertyState Cell40;

        public PropertyState Cell42;

        public PropertyState Cell44;

        public PropertyState Cell29;

        public PropertyState Cell31;

        public PropertyState Cell33;

        public PropertyState Cell35;

        public PropertyState Cell37;

        public PropertyState Cell39;

        public PropertyState Cell41;

        public PropertyState Cell43;

        /// <summary>
        /// Builds the patch: every map object field gets a new object, laid out by
        /// PlaceDeclaredObjects.
        /// </summary>
        public void CellWidth()
        {
        	this.Width(MenuFloorWidth);
        	this.Height(MenuFloorDepth);
        	PlaceDeclaredObjects();
        }

        /// <summary>
        /// The base constructor gets a 20 by 20 board, so the base type is fully set up before
        /// anything in this body runs.
        /// </summary>
        public GridBoard() : base(20, 20, true, Kind.Option0)
        {
            // CellWidth runs only after the base constructor finishes. Any marker or cell field it does
            // not set is still null when it returns.
            CellWidth();
        }
    }
}
