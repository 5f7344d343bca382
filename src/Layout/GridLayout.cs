/*
 * Declares part of a layout control derived from ControlBase. Its constructor passes fixed
 * arguments to the base constructor and then runs CellWidth. CellWidth hands MenuFloorWidth and
 * MenuFloorDepth to Width and Height, then calls PlaceDeclaredObjects. The class also exposes a
 * long run of public fields of several types (ParamSetting, ObjectProperty, PropertyState,
 * BridgeSupport and SceneObject). Other code can read or assign these fields directly, because
 * nothing here wraps them in properties.
 */
using Game.Terrain;
using Components;
using Gameplay;
using Rendering;
using Contracts;

namespace Layout
{
    public partial class GridLayout : ControlBase
    {
        /// <summary>
        /// None of these fields has an initializer, so each holds its type's default value until
        /// other code assigns it. For any of them that is a reference type, that default is null.
        /// Anything that reads a field before it is set must handle that default. Because the
        /// fields are public, renaming or removing one changes the class's surface for every
        /// caller.
        /// </summary>
        public ParamSetting ObjectHandle01;
        public ObjectProperty PropertyOwner01;
        public PropertyState PropertyStore01;
        public PropertyState PropertyStore02;
        public PropertyState PropertyStore03;
        public ObjectProperty PropertyOwner02;
        public PropertyState PropertyStore04;
        public PropertyState PropertyStore05;
        public PropertyState PropertyStore06;
        public PropertyState PropertyStore07;
        public PropertyState PropertyStore08;
        public PropertyState PropertyStore09;
        public ObjectProperty PropertyOwner03;
        public PropertyState PropertyStore10;
        public PropertyState PropertyStore11;
        public PropertyState PropertyStore12;
        public PropertyState PropertyStore13;
        public ObjectProperty PropertyOwner04;
        public ObjectProperty PropertyOwner05;
        public ObjectProperty PropertyOwner06;
        public PropertyState PropertyStore14;
        public PropertyState PropertyStore15;
        public PropertyState PropertyStore16;
        public ParamSetting ObjectHandle02;
        public PropertyState PropertyStore17;
        public PropertyState PropertyStore18;
        public PropertyState PropertyStore19;
        public PropertyState PropertyStore20;
        public PropertyState PropertyStore21;
        public ObjectProperty PropertyOwner07;
        public ObjectProperty PropertyOwner08;
        public ObjectProperty PropertyOwner09;
        public ObjectProperty PropertyOwner10;
        public ObjectProperty PropertyOwner11;
        public PropertyState PropertyStore22;
        public PropertyState PropertyStore23;
        public ObjectProperty PropertyOwner12;
        public ObjectProperty PropertyOwner13;
        public ParamSetting ObjectHandle03;
        public ParamSetting ObjectHandle04;
        /// <summary>
        /// In this declaration ObjectMap01 is the only field of type BridgeSupport, so it is the
        /// one slot for that kind of value here.
        /// </summary>
        public BridgeSupport ObjectMap01;
        /// <summary>
        /// NodeNet01 is likewise the only SceneObject field in this declaration.
        /// </summary>
        public SceneObject NodeNet01;
        public ParamSetting ObjectHandle05;
        public ParamSetting ObjectHandle06;
        public PropertyState PropertyStore24;
        public PropertyState PropertyStore25;
        public PropertyState PropertyStore26;
        public PropertyState PropertyStore27;
        public PropertyState PropertyStore28;
        public PropertyState PropertyStore29;
        public PropertyState PropertyStore30;
        public PropertyState PropertyStore31;
        public PropertyState PropertyStore32;
        public ParamSetting ObjectHandle07;
        public PropertyState PropertyStore33;
        public PropertyState PropertyStore34;
        public PropertyState PropertyStore35;
        public ParamSetting ObjectHandle08;
        public ParamSetting ObjectHandle09;
        public ParamSetting ObjectHandle10;
        public ParamSetting ObjectHandle11;
        public PropertyState PropertyStore36;
        public PropertyState PropertyStore37;
        public ParamSetting ObjectHandle12;
        public ParamSetting ObjectHandle13;
        public ParamSetting ObjectHandle14;
        public PropertyState PropertyStore38;
        public PropertyState PropertyStore39;
        public PropertyState PropertyStore40;
        public PropertyState PropertyStore41;
        public PropertyState PropertyStore42;
        public ParamSetting ObjectHandle15;
        public ParamSetting ObjectHandle16;
        public ParamSetting ObjectHandle17;
        public PropertyState PropertyStore43;
        public PropertyState PropertyStore44;
        public ParamSetting ObjectHandle18;
        public ParamSetting ObjectHandle19;
        public PropertyState PropertyStore45;
        public PropertyState PropertyStore46;
        public PropertyState PropertyStore47;
        public PropertyState PropertyStore48;
        public PropertyState PropertyStore49;
        public PropertyState PropertyStore50;
        public ParamSetting ObjectHandle20;
        public PropertyState PropertyStore51;
        public PropertyState PropertyStore52;
        public PropertyState PropertyStore53;
        public PropertyState PropertyStore54;
        public PropertyState PropertyStore55;
        public PropertyState PropertyStore56;
        public PropertyState PropertyStore57;
        public PropertyState PropertyStore58;
        public PropertyState PropertyStore59;
        public PropertyState PropertyStore60;
        public PropertyState PropertyStore61;
        public PropertyState PropertyStore62;
        public PropertyState PropertyStore63;
        public PropertyState PropertyStore64;
        public PropertyState PropertyStore65;
        public PropertyState PropertyStore66;
        public PropertyState PropertyStore67;
        public PropertyState PropertyStore68;
        public PropertyState PropertyStore69;
        public PropertyState PropertyStore70;
        public ParamSetting ObjectHandle21;

        /// <summary>
        /// Builds the patch: every map object field gets a new object, laid out by
        /// PlaceDeclaredObjects.
        /// </summary>
        public void CellWidth()
        {
        	// The depth value is passed to Height, so MenuFloorDepth, not a separate height
        	// constant, sets this second dimension.
        	this.Width(MenuFloorWidth);
        	this.Height(MenuFloorDepth);
        	// PlaceDeclaredObjects runs only after both sizing calls. Anything it reads that Width
        	// and Height change therefore already holds the menu floor values. Moving this call
        	// above them would let it see whatever the base constructor left in place instead.
        	PlaceDeclaredObjects();
        }

        /// <summary>
        /// The base constructor runs before this body, so the grid size and the blocked default are
        /// already in place when CellWidth is called, which sizes the layout to the menu floor.
        /// Kind.Option0, the default biome, is the layer of the flat ground.
        /// </summary>
        public GridLayout() : base(20, 20, true, Kind.Option0)
        {
            // Every new GridLayout runs the full sizing and placement sequence exactly once here.
            // CellWidth is public, so calling it again later repeats all three steps on an object
            // that is already built.
            this.CellWidth();
        }
    }
}
