using App.Contracts;
using Effects;

namespace Discord
{
	public partial struct GridPoint2
	{
		/// <summary>
		/// The coordinates are cut off toward zero.
		/// </summary>
		public GridPoint2(GridBounds point)
		{
			X = (int)point.X;
			Y = (int)point.Y;
		}

		public static explicit operator GridPoint2(Pair<int, int> pair)
		{
			return new GridPoint2(pair.Cka, pair.CkB);
		}
	}
}
