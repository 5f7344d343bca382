/*
 * Holds one grid tile's four neighbouring objects, each with a Context, and turns them into
 * per-side flags or per-side tile indices. Nothing changes after construction. The edge-flag
 * methods mark a side false when its neighbour is of certain types or, for three sides, when the
 * tile lies on the grid border; q is the row count used for the last-row test.
 */
using Discord;
using Entities;
using Game.Terrain;
using Profiles;
using Protocols;
using Screens;
using Scripting;

namespace Contracts
{
	public class TileNeighbors
	{
		private Context firstContext;

		private WorldObject firstNeighbor;

		private Context secondContext;

		private WorldObject secondNeighbor;

		private Context thirdContext;

		private WorldObject thirdNeighbor;

		private Context fourthContext;

		private WorldObject fourthNeighbor;

		private GridPoint2 position;

		public TileNeighbors(GridPoint2 q, Context r, WorldObject s, Context t, WorldObject u, Context v, WorldObject w, Context x, WorldObject y)
		{
			position = q;
			firstContext = r;
			firstNeighbor = s;
			secondContext = t;
			secondNeighbor = u;
			thirdContext = v;
			thirdNeighbor = w;
			fourthContext = x;
			fourthNeighbor = y;
		}

		/// <summary>
		/// Every side starts true, and a Rock or HardRock neighbour clears its side. Then X of 0
		/// clears the third side, Y of 0 clears the second and Y of q - 1 clears the first; the
		/// fourth side has no border test. Example: q = 10 at (0, 9) clears the first and third
		/// sides.
		/// </summary>
		public FlagSet GetEdgeFlags(int q)
		{
			FlagSet lA = new FlagSet();
			lA.SetAll();
			if (firstNeighbor is Rock || firstNeighbor is HardRock)
			{
				lA.FirstFlag = false;
			}
			if (secondNeighbor is Rock || secondNeighbor is HardRock)
			{
				lA.SecondFlag = false;
			}
			if (thirdNeighbor is Rock || thirdNeighbor is HardRock)
			{
				lA.ThirdFlag = false;
			}
			if (fourthNeighbor is Rock || fourthNeighbor is HardRock)
			{
				lA.FourthFlag = false;
			}
			if (position.X == 0)
			{
				lA.ThirdFlag = false;
			}
			if (position.Y == 0)
			{
				lA.SecondFlag = false;
			}
			if (position.Y == q - 1)
			{
				lA.FirstFlag = false;
			}
			return lA;
		}

		/// <summary>
		/// Uses the same border tests as GetEdgeFlags, but CraterTile and BlockObject neighbours
		/// clear sides instead of rocks.
		/// </summary>
		public FlagSet GetInnerEdgeFlags(int q)
		{
			FlagSet lA = new FlagSet();
			lA.SetAll();
			if (firstNeighbor is CraterTile || firstNeighbor is BlockObject)
			{
				lA.FirstFlag = false;
			}
			if (secondNeighbor is CraterTile || secondNeighbor is BlockObject)
			{
				lA.SecondFlag = false;
			}
			if (thirdNeighbor is CraterTile || thirdNeighbor is BlockObject)
			{
				lA.ThirdFlag = false;
			}
			if (fourthNeighbor is CraterTile || fourthNeighbor is BlockObject)
			{
				lA.FourthFlag = false;
			}
			if (position.X == 0)
			{
				lA.ThirdFlag = false;
			}
			if (position.Y == 0)
			{
				lA.SecondFlag = false;
			}
			if (position.Y == q - 1)
			{
				lA.FirstFlag = false;
			}
			return lA;
		}

		public ColorChannels GetTileIndices()
		{
			// A neighbour that is not HardRock gets the index 5. The fourth neighbour fills Alpha
			// and the third fills Blue.
			ColorChannels result = default(ColorChannels);
			if (firstNeighbor is HardRock)
			{
				result.Red = (firstNeighbor as HardRock).Variant;
			}
			else
			{
				result.Red = 5;
			}
			if (secondNeighbor is HardRock)
			{
				result.Green = (secondNeighbor as HardRock).Variant;
			}
			else
			{
				result.Green = 5;
			}
			if (fourthNeighbor is HardRock)
			{
				result.Alpha = (fourthNeighbor as HardRock).Variant;
			}
			else
			{
				result.Alpha = 5;
			}
			if (thirdNeighbor is HardRock)
			{
				result.Blue = (thirdNeighbor as HardRock).Variant;
			}
			else
			{
				result.Blue = 5;
			}
			return result;
		}

		/// <summary>
		/// Here a true side means no match: the neighbour is not a T, or its GetKind differs from
		/// q's. A null neighbour fails the is-test, so GetKind is never called on it, and no border
		/// test runs.
		/// </summary>
		public FlagSet GetEdgeFlagsOf<T>(T q) where T : WorldObject
		{
			FlagSet lA = new FlagSet();
			lA.FirstFlag = !(firstNeighbor is T) || !(firstNeighbor.GetKind() == q.GetKind());
			lA.ThirdFlag = !(thirdNeighbor is T) || !(thirdNeighbor.GetKind() == q.GetKind());
			lA.FourthFlag = !(fourthNeighbor is T) || !(fourthNeighbor.GetKind() == q.GetKind());
			// A BlockObject with offset X 0 and Position2 at the origin clears the fourth side
			// whatever its kind.
			if (fourthNeighbor is BlockObject && fourthNeighbor.GetOffsetX() == 0 && ((BlockObject)fourthNeighbor).Position2.X == 0f && ((BlockObject)fourthNeighbor).Position2.Y == 0f)
			{
				lA.FourthFlag = false;
			}
			lA.SecondFlag = !(secondNeighbor is T) || !(secondNeighbor.GetKind() == q.GetKind());
			return lA;
		}
	}
}
