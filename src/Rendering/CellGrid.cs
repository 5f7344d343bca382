/*
 * Classifies a grid cell by the shape of its filled 3x3 neighbourhood. A caller-supplied predicate
 * says which cells are filled, and ClassifyCell packs the empty neighbours of a filled cell into
 * an 8-bit mask. A 256-entry table turns that mask into a CellState, and MapCell passes the state
 * through the mapper given to the constructor to get an int for each cell. SetPredicate must be
 * called before any cell inside the grid is classified, because IsFilled invokes the predicate
 * directly.
 */
using System;
using Protocols;

namespace Rendering
{
	public class CellGrid
	{
		public enum CellState
		{
			Empty,
			Single,
			Pair,
			Triple,
			Quad,
			Full
		}

		private int width;

		private int height;

		public const int MaxSteps = 1000000;

		private Func<int, int, bool> predicate;

		private Func<CellState, int> mapper;

		/// <summary>
		/// Indexed by the neighbour mask built in ClassifyCell; its 256 entries cover every byte
		/// value from 0 to 255.
		/// </summary>
		private static CellState[] patternStates = new CellState[]
		{
			CellState.Single,
			CellState.Single,
			CellState.Single,
			CellState.Pair,
			CellState.Single,
			CellState.Triple,
			CellState.Pair,
			CellState.Pair,
			CellState.Single,
			CellState.Quad,
			CellState.Triple,
			CellState.Triple,
			CellState.Pair,
			CellState.Quad,
			CellState.Triple,
			CellState.Triple,
			CellState.Single,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Triple,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Pair,
			CellState.Quad,
			CellState.Triple,
			CellState.Triple,
			CellState.Pair,
			CellState.Quad,
			CellState.Triple,
			CellState.Triple,
			CellState.Single,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Pair,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Single,
			CellState.Triple,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Triple,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Pair,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Pair,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Single,
			CellState.Pair,
			CellState.Triple,
			CellState.Triple,
			CellState.Quad,
			CellState.Quad,
			CellState.Triple,
			CellState.Triple,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Quad,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Triple,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Triple,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Pair,
			CellState.Pair,
			CellState.Triple,
			CellState.Triple,
			CellState.Quad,
			CellState.Quad,
			CellState.Triple,
			CellState.Triple,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Quad,
			CellState.Quad,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Triple,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Triple,
			CellState.Triple,
			CellState.Empty,
			CellState.Empty,
			CellState.Full,
			CellState.Full,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty,
			CellState.Empty
		};

		/// <summary>
		/// Bit weight for each position of the 3x3 window, scanned row by row from the top-left.
		/// The centre (index 4) weighs 0, and the other eight bits run clockwise from the top-left:
		/// 1, 2 and 4 across the top, 8 on the right, 16, 32 and 64 along the bottom from right to
		/// left, and 128 on the left. Their sum is at most 255, which is the last table index.
		/// </summary>
		private static byte[] neighbourBits = new byte[]
		{
			1,
			2,
			4,
			128,
			0,
			8,
			64,
			32,
			16
		};

		public CellGrid(Func<CellState, int> mapper, int width, int height)
		{
			this.width = width;
			this.height = height;
			this.mapper = mapper;
		}

		public void SetPredicate(Func<int, int, bool> predicate)
		{
			this.predicate = predicate;
		}

		/// <summary>
		/// Rows outside the grid count as empty while columns outside it count as filled. Cells on
		/// the left and right edges therefore see solid neighbours beyond the border, while cells
		/// on the top and bottom edges see open space.
		/// </summary>
		private bool IsFilled(int x, int y)
		{
			if (y < 0 || y >= height)
			{
				return false;
			}
			if (x < 0 || x >= width)
			{
				return true;
			}
			return predicate(x, y);
		}

		public CellState ClassifyCell(int x, int y)
		{
			byte b = 0;
			// An empty cell returns Empty without looking at its neighbours.
			if (!IsFilled(x, y))
			{
				return CellState.Empty;
			}
			// Moves to the top-left corner of the window so that x + i % 3 and y + i / 3 walk
			// columns x-1 to x+1 across rows y-1 to y+1.
			x--;
			y--;
			for (int i = 0; i < 9; i++)
			{
				// Only empty neighbours set bits. For example, if every neighbour is filled except
				// the one at (x+1, y), only index 5 adds, so b is 8 and patternStates[8] gives
				// Single.
				if (!IsFilled(x + i % 3, y + i / 3))
				{
					b += neighbourBits[i];
				}
			}
			return patternStates[b];
		}

		/// <summary>
		/// Logs a mask as three lines of 0/1 digits laid out like the 3x3 window, followed by a
		/// blank line. The centre digit is always 0 because its bit weight is 0, so mask 8 prints
		/// 000, 001, 000.
		/// </summary>
		public static void PrintPattern(byte pattern)
		{
			string s = "";
			for (int i = 0; i < 9; i++)
			{
				s += (((pattern & neighbourBits[i]) > 0) ? 1 : 0).ToString();
				if ((i + 1) % 3 == 0)
				{
					Log.Write(s, Log.LogLevel.Info);
					s = "";
				}
			}
			Log.Write("", Log.LogLevel.Info);
		}

		/// <summary>
		/// Classifies the cell and hands the state to the mapper, so the returned value and any
		/// exception come from that delegate.
		/// </summary>
		public int MapCell(int x, int y)
		{
			return mapper(ClassifyCell(x, y));
		}
	}
}
