using Contracts;
using Rendering;

namespace Layout
{
	/// <summary>
	/// The map patch under the lava menu world: a plain floor of the patch's style, with no
	/// map objects of its own.
	/// </summary>
	public class GridPanel2 : ControlBase
	{
		public GridPanel2() : base(20, 20, true, Kind.Option0)
		{
			this.Width(MenuFloorWidth);
			this.Height(MenuFloorDepth);
			PlaceDeclaredObjects();
		}
	}
}
