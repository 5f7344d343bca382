/*
 * 16-bit X/Y pair; the GridPoint2 constructor narrows each int coordinate to short.
 */
namespace Discord
{
	public struct ShortPoint
	{
		public ShortPoint(short x, short y)
		{
			X = x;
			Y = y;
		}

		public ShortPoint(GridPoint2 point)
		{
			X = (short)point.X;
			Y = (short)point.Y;
		}

		public short X;

		public short Y;
	}
}
