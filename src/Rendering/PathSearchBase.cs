/*
 * Shared types for the grid searches: the Terrain2 kinds and the SearchNode value that carries
 * position, parity, cost and arriving direction through a search. Nodes order by cost, plus
 * Manhattan distance to Target when one is set.
 */
using System;
using App.Contracts;
using Rendering;
using Discord;
using Contracts;

namespace Rendering
{
	internal class PathSearchBase
	{
		/// <summary>
		/// Values 0 to 3 fit in the two top bits that BitmaskGrid uses for a cell's kind.
		/// </summary>
		public enum Terrain2
		{
			Open = 0,
			Rough=1,
			Steep = 2,
			Blocked = 3
		}

		protected struct SearchNode:IComparable<SearchNode>, IIndexedValue
		{
			public int X;
			public int Y;
			public int Cost;
			public bool Parity;
			/// <summary>
			/// Direction byte of the step that produced this node, 0 for a start node.
			/// </summary>
			public byte ArrivedBy;
			/// <summary>
			/// When set, CompareTo adds the Manhattan distance to it. TryStep copies nodes, so a
			/// start's Target passes to every successor.
			/// </summary>
			public GridPoint2? Target;
			private int count;
			private object heapData;
			/// <summary>
			/// Chaining to this() zeroes every field first, which a struct constructor needs before
			/// it may call the Count setter and SetHeapData.
			/// </summary>
			public SearchNode ( int x, int y , bool parity, int cost = 0) : this()
			{
				X = x;
				Y = y;
				Parity = parity;
				Cost = cost;
				ArrivedBy = 0;
				Target = null;
				Count = 0;
				SetHeapData ( null );
			}
			#region implemented members of IIndexedValue
			/// <summary>
			/// Reads Cost; the setter discards the value.
			/// </summary>
			public int Index
			{
				get
				{
					return Cost;
				}
				set
				{
				}
			}

			public int Count
			{
				[SecondMarker]
				get
				{
					return count;
				}
				set
				{
					count = value;
				}
			}

			[SecondMarker]
			public object GetHeapData ( )
			{
				return heapData;
			}

			public void SetHeapData (object data)
			{
				heapData = data;
			}

			#endregion
			#region IComparable implementation

			/// <summary>
			/// Both scores use this node's Target. Example: Cost 4 at (1, 1) with Target (5, 3)
			/// scores 4 + 4 + 2 = 10. Equal scores compare Y when X matches and X otherwise; a
			/// negative result orders this node first.
			/// </summary>
			public int CompareTo ( SearchNode other )
			{
				int mine = Cost;
				int theirs = other.Cost;
				if ( Target != null ) {
					GridPoint2 target  =(GridPoint2)(Target);
					mine += Math.Abs ( target.X - X ) + Math.Abs ( target.Y - Y );
					theirs += Math.Abs ( target.X - other.X ) + Math.Abs ( target.Y - other.Y );
				}
				if ( theirs == mine ) {
					if ( other.X == X ) {
						theirs = other.Y;
						mine = Y;
					} else {
						theirs = other.X;
						mine = X;
					}
				}
				return mine - theirs;
			}

			#endregion

		}
	}
}
