/*
 * Defines a ControlBase panel that exposes a long run of public slot fields and sizes itself when
 * built. The constructor first hands 20, 20, true and Kind.Option0 to the ControlBase constructor,
 * then calls CellWidth. CellWidth sets the width from MenuFloorWidth and the height from
 * MenuFloorDepth, and only after both calls does it run PlaceDeclaredObjects. The slots are plain
 * public fields with no accessors, so any code holding the panel can read or replace them at any
 * time.
 */
using Rendering;
using Contracts;
using Game.Terrain;
using Gameplay;

namespace Layout
{
	public partial class GridPanel : ControlBase
	{
		#region данные класса "GridPanel"

		/// <summary>
		/// Slots of five types are declared interleaved: ObjectProperty (ObjectSlot01 to 07),
		/// PropertyState (StringSlot01 to 55), OptionSetting (OptionSlot01 to 13), ParamSetting
		/// (ParamSlot01 to 10) and UnitProperty (UnitSlot01). Numbering runs within each type, not
		/// in declaration order. None has an initializer here, so each holds its type's default
		/// value until something assigns it.
		/// </summary>
		public ObjectProperty ObjectSlot01;

		public ObjectProperty ObjectSlot02;

		public ObjectProperty ObjectSlot03;

		/// <summary>
		/// Despite the String in its name, each StringSlot field is a PropertyState, so go by the
		/// type when reading or assigning these.
		/// </summary>
		public PropertyState StringSlot01;

		public PropertyState StringSlot02;

		public PropertyState StringSlot03;

		public PropertyState StringSlot04;

		public PropertyState StringSlot05;

		public ObjectProperty ObjectSlot04;

		public ObjectProperty ObjectSlot05;

		public PropertyState StringSlot06;

		public PropertyState StringSlot07;

		public PropertyState StringSlot08;

		public PropertyState StringSlot09;

		public PropertyState StringSlot10;

		public PropertyState StringSlot11;

		public ObjectProperty ObjectSlot06;

		public ObjectProperty ObjectSlot07;

		public PropertyState StringSlot12;

		public PropertyState StringSlot13;

		public PropertyState StringSlot14;

		public PropertyState StringSlot15;

		public PropertyState StringSlot16;

		public OptionSetting OptionSlot01;

		public ParamSetting ParamSlot01;

		public ParamSetting ParamSlot02;

		public OptionSetting OptionSlot02;

		public OptionSetting OptionSlot03;

		public OptionSetting OptionSlot04;

		public ParamSetting ParamSlot03;

		public ParamSetting ParamSlot04;

		public ParamSetting ParamSlot05;

		public ParamSetting ParamSlot06;

		public ParamSetting ParamSlot07;

		public OptionSetting OptionSlot05;

		public OptionSetting OptionSlot06;

		public PropertyState StringSlot17;

		public PropertyState StringSlot18;

		public PropertyState StringSlot19;

		public ParamSetting ParamSlot08;

		public PropertyState StringSlot20;

		public PropertyState StringSlot21;

		public PropertyState StringSlot22;

		public PropertyState StringSlot23;

		public ParamSetting ParamSlot09;

		public ParamSetting ParamSlot10;

		/// <summary>
		/// UnitSlot01 is the only field of type UnitProperty in the panel.
		/// </summary>
		public UnitProperty UnitSlot01;

		public OptionSetting OptionSlot07;

		public OptionSetting OptionSlot08;

		public OptionSetting OptionSlot09;

		public OptionSetting OptionSlot10;

		public PropertyState StringSlot24;

		public PropertyState StringSlot25;

		public PropertyState StringSlot26;

		public PropertyState StringSlot27;

		public OptionSetting OptionSlot11;

		public OptionSetting OptionSlot12;

		public PropertyState StringSlot28;

		public PropertyState StringSlot29;

		public PropertyState StringSlot30;

		public PropertyState StringSlot31;

		public PropertyState StringSlot32;

		public PropertyState StringSlot33;

		public OptionSetting OptionSlot13;

		public PropertyState StringSlot34;

		public PropertyState StringSlot35;

		public PropertyState StringSlot36;

		public PropertyState StringSlot37;

		public PropertyState StringSlot38;

		public PropertyState StringSlot39;

		public PropertyState StringSlot40;

		public PropertyState StringSlot41;

		public PropertyState StringSlot42;

		public PropertyState StringSlot43;

		public PropertyState StringSlot44;

		public PropertyState StringSlot45;

		public PropertyState StringSlot46;

		public PropertyState StringSlot47;

		public PropertyState StringSlot48;

		public PropertyState StringSlot49;

		public PropertyState StringSlot50;

		public PropertyState StringSlot51;

		public PropertyState StringSlot52;

		public PropertyState StringSlot53;

		public PropertyState StringSlot54;

		public PropertyState StringSlot55;

		#endregion

		#region открытый конструктор
		/// <summary>
		/// Builds the patch: every map object field gets a new object, laid out by
		/// PlaceDeclaredObjects.
		/// </summary>
		public void CellWidth()
		{
			// Width and Height are both set before placement, so PlaceDeclaredObjects runs against
			// a control already sized from MenuFloorWidth and MenuFloorDepth.
			this.Width(MenuFloorWidth);
			this.Height(MenuFloorDepth);
			// Placement is the last step. Calling CellWidth again repeats both sizing calls and
			// then the placement, in the same order.
			PlaceDeclaredObjects();
		}

		/// <summary>
		/// Passes 20 and 20 with true and Kind.Option0 to ControlBase, so the base setup runs
		/// before CellWidth() and CellWidth() can rely on it.
		/// </summary>
		public GridPanel() : base(20, 20, true, Kind.Option0)
		{
			{
				// CellWidth() runs on every construction as the last step, after the base constructor. Any
				// slot that CellWidth() reads is still null at that point unless CellWidth() assigns it first.
				CellWidth();
			}
		}
		#endregion
	}
}
