/*
 * Gives GridBase cells that count, per direction and for 0x01, the net flag updates TracePath's
 * replay has applied: the ref LacksFlag adds one and the ref HasFlag subtracts one. A flag counts
 * as set while its counter is above zero, LacksFlag always reports true, and Marked decides
 * passability.
 */
using System;
using App.Contracts;
using Rendering;
using Discord;

namespace Rendering
{
	internal class CounterGrid:Layout.GridBase<CounterGrid.CellCounters>
	{
		internal struct CellCounters
		{
			public bool Marked;
			public int Depth;
			public ushort CountBase;
			public ushort CountLeft;
			public ushort CountUp;
			public ushort CountDown;
			public ushort CountRight;

			public CellCounters ( bool marked ) 
			{
				Marked = marked;
				CountBase = 0;
				CountUp = 0;
				CountLeft = 0;
				CountDown = 0;
				CountRight = 0;
				Depth = 0;
			}

			public void ClearCounts ( )
			{
				CountBase = 0;
				CountUp = 0;
				CountLeft = 0;
				CountDown = 0;
				CountRight = 0;
			}
			
			/// <summary>
			/// Maps the GridBase direction bytes to their counters; any other value reads as 0.
			/// </summary>
			public int GetCount (byte direction)
			{
				switch ( direction ) {
				case 1:
					return CountBase;
				case 8:
					return CountUp;
				case 2:
					return CountLeft;
				case 16:
					return CountDown;
					case 4:
					return CountRight;
				default:
					return 0;
				}
			}

			/// <summary>
			/// Other values, such as 3, are ignored. A negative amount is added in its ushort form
			/// in the default unchecked context: -1 becomes 65535, which subtracts one, and a
			/// counter at 0 wraps to 65535.
			/// </summary>
			public void AddCount (byte direction, short amount)
			{
				switch ( direction ) {
				case 1:
					CountBase += (ushort)amount;
					break;
				case 8:
					CountUp += (ushort)amount;
					break;
				case 2:
					CountLeft += (ushort)amount;
					break;
				case 16:
					CountDown += (ushort)amount;
					break;
					case 4:
					CountRight += (ushort)amount;
					break;
				case 3:
					break;
				default:
					break;
				}
			}
		}
	#region implemented abstract members of GridBase

		public CounterGrid (Func<int, int, bool> isOpen, int width , int height) :base ( isOpen , width , height  )
		{
		}

		public CounterGrid ( Tile[,] tiles ) :base ( tiles )
		{
		}

		protected override CounterGrid.CellCounters GetOpenCell ( )
		{
			return new CellCounters ( true );
		}

		protected override CounterGrid.CellCounters GetClosedCell ( )
		{
			return new CellCounters ( false );
		}

		/// <summary>
		/// Clears the counters but leaves Marked and Depth.
		/// </summary>
		public override void ResetCells ( )
		{
			for ( int i = 0; i < Cells.Length; i++ ) {
				Cells [i].ClearCounts ( );
			}
		}
		public override void MarkAll ( )
		{
			for ( int i = 0; i < Cells.Length; i++ ) {
				Cells [i].Marked = true;
			}
		}

		protected override bool HasFlag (CounterGrid.CellCounters cell , byte flag)
		{
			return cell.GetCount ( flag ) > 0;
		}

		protected override bool LacksFlag ( CounterGrid.CellCounters cell , byte flag )
		{
			// Always true, so in TryStep the current cell never blocks a move from an odd slot,
			// and an in-place step from an even slot always passes the flag test.
			return true;
		}
		protected override void HasFlag ( ref CounterGrid.CellCounters cell , byte flag )
		{
			cell.AddCount ( flag, -1 );
		}
		protected override int GetCost ( CounterGrid.CellCounters cell )
		{
			// The constructor and SetKind both set Depth to 0.
			return cell.Depth;
		}

		protected override void LacksFlag ( ref CounterGrid.CellCounters cell , byte flag )
		{
			cell.AddCount ( flag, 1 );
		}

		protected override bool IsPassable ( CounterGrid.CellCounters cell )
		{
			return cell.Marked;
		}

		/// <summary>
		/// The kind argument is ignored.
		/// </summary>
		protected override void SetKind (ref CounterGrid.CellCounters cell, PathSearchBase.Terrain2 kind)
		{
			cell.Depth = 0;
		}
		#endregion

	}
}
