/*
 * Mutable integer X/Y pair that converts to and from GridPoint2 field by field.
 */
namespace Discord
{
	public struct GridPoint
	{
		public GridPoint(GridPoint2 pt)
		{
			X = pt.X;
			Y = pt.Y;
		}

		public GridPoint(int x1, int y1)
		{
			X = x1;
			Y = y1;
		}

		public GridPoint2 ToCoordinate()
		{
			return new GridPoint2(X, Y);
		}

		public int X;

		public int Y;
	}
}
