/*
 * Searches a grid of cells, with each cell's flag tests, costs and passability supplied by
 * subclasses, over a state space of two slots per cell, one for each parity. Every step, whether
 * to a neighbour or in place, flips the parity, and a route only ends on a false-parity slot.
 * TryStep is the single transition rule shared by all searches: it decides from cell flags whether
 * a step is allowed, adds in-place cost when accumulateCost is set, and can record the move into
 * Moves. TracePath runs a breadth-first search and can replay the route backwards into the cells;
 * FindCostTo and FindNearest run cost-ordered searches; CanReach seeds a cost table from
 * FindCostTo and relaxes it until nothing changes. Moves, seen and accumulateCost persist between
 * calls, so BuildPath and the debug export read whatever the latest search left there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Rendering;
using Contracts;
using Discord;

namespace Layout
{
	internal abstract partial class GridBase<TCell>:PathSearchBase
	{
		/// <summary>
		/// One entry per cell, stored column by column at Height * x + y (see IndexOf).
		/// </summary>
		protected TCell[] Cells;
		/// <summary>
		/// Per-cell multiplier for in-place step costs. It is null until SetCostsFrom fills it, and
		/// a value of 1000000 makes TryStep refuse the in-place step in that cell.
		/// </summary>
		protected int[] Costs;
		/// <summary>
		/// Two slots per cell, indexed by IndexOf(x, y, parity). Each holds the direction byte that
		/// last reached that slot, or 0 for TracePath's start, and BuildPath and TracePath walk
		/// back over these values.
		/// </summary>
		protected byte[] Moves;
		/// <summary>
		/// Same slot layout as Moves; marks slots a search may not enter again. TryStep sets it
		/// itself only when accumulateCost is false, and the cost searches set it when a node
		/// leaves their queue.
		/// </summary>
		BitArray seen;
		/// <summary>
		/// Bit values used both as cell flags and as step directions, with 0x01 doubling as the
		/// in-place step. TryStep moves Down to y - 1, Up to y + 1, Right to x - 1 and Left to x +
		/// 1.
		/// </summary>
		protected const byte Visited = 0x01, Left = 0x02, Right = 0x04, Up = 0x08, Down = 0x10, Wall = 0x20, WallMask = 0x20;
		protected abstract TCell GetOpenCell ();
		protected abstract TCell GetClosedCell ();
		protected abstract bool LacksFlag ( TCell cell , byte flag );
		protected abstract bool HasFlag ( TCell cell , byte flag );
		protected abstract bool IsPassable ( TCell cell );
		protected abstract void SetKind ( ref TCell cell , Terrain2 kind );
		protected abstract int GetCost ( TCell cell );
		protected abstract void LacksFlag ( ref TCell cell , byte flag );
		protected abstract void HasFlag ( ref TCell cell , byte flag );
		public abstract void ResetCells ();
		public abstract void MarkAll ();
		/// <summary>
		/// Mode flag read by TryStep and set by each search on entry. When true, in-place steps add
		/// cost and seen is left to the caller; when false, TryStep marks seen and Moves itself.
		/// </summary>
		bool accumulateCost;

		/// <summary>
		/// Swaps Left with Right and Up with Down. Any other value, including the in-place 0x01,
		/// maps to itself, which lets TracePath pass an in-place move through unchanged.
		/// </summary>
		protected static byte OppositeDirection (byte direction)
		{
			switch ( direction ) {
			case 0x02:
				return 0x04;
			case 0x04:
				return 0x02;
			case 0x10:
				return 0x08;
			case 0x08:
				return 0x10;
			default:
				return direction;
			}
		}

		protected int Width = 20;

		#region Constructors

		protected int Height = 20;

		public GridBase (Func<int, int, bool> isOpen,int width , int height)
		{
			// Width and Height must be set before the arrays are sized, since IndexOf and the
			// array lengths depend on them.
			Width = width;
			Height = height;
			Cells = new TCell[Width * Height];
			// Two bits and two move bytes per cell, one for each parity.
			seen = new BitArray ( 2 * Width * Height );
			Moves = new byte[2 * Width * Height];
			for ( int x = 0; x < width; x++ ) {
				for ( int y = 0; y < height; y++ ) {
					int index = IndexOf(x, y);
					Cells[index] = isOpen.Invoke(x, y) ? GetOpenCell () : GetClosedCell ();
				}
			}
		}

		/// <summary>
		/// A grid over a region map: a cell is open when its region's first connector is
		/// vertical, the flag every passable region carries (Road regions clear it).
		/// </summary>
		public GridBase (Tile[,] tiles) : this ( (x, y) => tiles [x, y].GetFirstConnector ( ).isVertical, tiles.GetLength ( 0 ), tiles.GetLength ( 1 ) )
		{
		}

		#endregion

		#region Other Methods

		[System.Runtime.CompilerServices.MethodImpl ( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
		protected int IndexOf (int x, int y)
		{
			// Column-major: with Height 20, cell (3, 4) is 20 * 3 + 4 = 64.
			return Height * x + y;
		}
		[System.Runtime.CompilerServices.MethodImpl ( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
		protected int IndexOf (int x, int y , bool parity)
		{
			// The even slot is for parity false and the odd slot for true; cell (3, 4) with Height
			// 20 gives slots 128 and 129.
			return ( 2 * IndexOf(x, y) + ( parity ? 1:0 ) );
		}
		bool Relax ( ref SearchNode node , int [] costs)
		{
			var index = IndexOf ( node.X, node.Y, node.Parity );
			// A negative cost marks a slot not yet reached. Otherwise only a strictly cheaper cost
			// replaces the stored one, together with the move that achieved it. The return value
			// tells CanReach whether to sweep again.
			if (costs[index] < 0 || costs[index] > node.Cost)
			{
				costs[index] = node.Cost;
				Moves[index] = node.ArrivedBy;
				return true;
			}
			return false;
		}

		#endregion

		public bool CanReach ( GridPoint2 from, GridPoint2 to )
		{
			if (from == to) {
				return true;
			}
			// FindCostTo fills costs with the settled cost of every slot reachable from from. Its
			// target (Width, Height) lies outside the grid, so it never stops early. It also
			// leaves accumulateCost true, so the relaxation below adds in-place costs and TryStep
			// does not mark seen.
			accumulateCost = false;
			seen.SetAll ( false );
			int[] costs = new int[Moves.Length];
			for ( int i = 0; i < costs.Length; i++ ) {
				costs [i] = -1;
			}
			TCell cell;
			bool changed = true;
			FindCostTo ( from, new GridPoint2 ( Width, Height ) , false, costs );
			// Cleared again so TryStep does not reject slots the first search entered.
			seen.SetAll ( false );
			// Sweeps every cell until a full pass lowers no cost.
			while ( changed ) {
				changed = false;
				for ( int x = 0; x < Width; x++ ) {
					for ( int y = 0; y < Height; y++ ) {
						
						// Parity starts false and the condition fails once it flips, so only the
						// false-parity slot of each cell is visited.
						for ( bool parity = false; !parity; parity = !parity ) {
							var index = IndexOf(x, y, parity);
							// Slots still at -1 are unreached, and the start slot's cost of 0 is
							// also not expanded here.
							if ( costs[index] > 0 ) {
								SearchNode node = new SearchNode ( x, y, parity, costs [index] );
								SearchNode next;
								cell = Cells [IndexOf(node.X, node.Y)];
								// Tries the directions in the same order as the other searches;
								// each successful step may lower the cost of the slot it lands in.
								if ( TryStep ( node, cell, Down, out next ) ) {
									changed |= Relax ( ref next, costs );
								}
								if ( TryStep ( node, cell, Right, out next ) ) {
									changed |=  Relax ( ref next, costs );
								}
								
								if ( TryStep ( node, cell, Up, out next ) ) {
									changed |=  Relax ( ref next, costs );
								}
								if ( TryStep ( node, cell, Visited, out next ) ) {
									changed |=  Relax ( ref next, costs );
								}
								if ( TryStep ( node, cell, Left, out next ) ) {
									changed |=  Relax ( ref next, costs );
								}
							}
						}
					}
				}
			}
			// The target counts as reachable when its false-parity slot received any cost.
			return costs [IndexOf(to.X, to.Y, false )] >= 0;
		}

		/// <summary>
		/// Tries one step from node in direction. If the step is allowed, next receives the
		/// resulting node with its parity flipped, ArrivedBy set and, for an in-place step under
		/// accumulateCost, its cost adjusted. If the step fails, next is a copy of node.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl ( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
		bool TryStep (SearchNode node , TCell cell , byte direction , out SearchNode next)
		{
			next = node;
			// From an odd slot the current cell gates the step: an in-place step needs
			// HasFlag(0x01), and a move needs LacksFlag for its direction.
			if ( node.Parity ) {
				
				if ( direction == 0x01 && !HasFlag ( cell, 0x01 ) ) {
					return false;
				}
				if ( direction != 0x01 && !LacksFlag ( cell, direction ) ) {
					return false;
				}
			}
			if ( direction != 0x01 ) {
				switch ( direction ) {
				case 0x10:
					node.Y--;
					break;
				case 0x04:
					node.X--;
					break;
				case 0x02:
					node.X++;
					break;
				case 0x08:
					node.Y++;
					break;
				default:
					break;
				}
				// Bounds are checked after moving, so any step off an edge fails.
				if ( node.X < 0 || node.Y < 0 || node.X >= Width || node.Y >= Height ) {
					return false;
				}
				var index = IndexOf(node.X, node.Y);
				// From here on cell is the neighbour, which is also the cell the passability check
				// below tests.
				cell = Cells[index];

				// From an even slot the neighbour gates the move: it must have the flag for the
				// reverse direction, for example an Up flag when stepping Down into it.
				if ( !node.Parity && !HasFlag ( cell, OppositeDirection ( direction ) ) ) {
					return false;
				}
			} else {
				// Reads as (not LacksFlag and even) or (not HasFlag and odd). An in-place step
				// from an even slot needs the 0x01 flag clear; from an odd slot it needs the flag
				// set.
				if ( !LacksFlag ( cell, 0x01 ) && !node.Parity || !HasFlag ( cell, 0x01 ) && node.Parity ) {
					return false;
				}
				// Only in-place steps change the cost; moves between cells are free. Example:
				// GetCost 3 with a Costs factor of 2 adds 6 from an even slot and subtracts 6 from
				// an odd one.
				if ( accumulateCost ) {
					int step = 0;
					if ( node.Parity ) {
						step -= GetCost ( cell );
					} else {
						step += GetCost ( cell );
					}
					if ( Costs != null ) {
						int factor = Costs [ IndexOf (node.X, node.Y) ];
						if ( factor == 1000000 ) {
							return false;
						}
						step *= factor;
					}
					node.Cost += step;
				}
			}
			node.Parity = !node.Parity;
			var slot = IndexOf ( node.X, node.Y, node.Parity );
			// A slot already seen cannot be entered again, in either mode.
			if ( seen [slot] ) {
				return false;
			}

			// In breadth-first mode the slot is claimed here, even when the passability check then
			// rejects the step. An impassable cell's slot is therefore recorded once and never
			// retried in that search.
			if ( !accumulateCost ) {
				seen [slot] = true;
				Moves [slot] = direction;
			}
			if ( !IsPassable ( cell ) ) {
				return false;
			}

			node.ArrivedBy = direction;

			next = node;
			return true;
		}

		/// <summary>
		/// Breadth-first search from from to the false-parity slot of to; returns whether that slot
		/// was reached. With apply true, the route found is also written into Cells by walking the
		/// recorded moves from to back to from.
		/// </summary>
		public bool TracePath ( GridPoint2 from , GridPoint2 to,
			bool apply = true )
		{
			if (from == to) {
				return true;
			}
			accumulateCost = false;
			seen.SetAll ( false );
			int startSlot = IndexOf ( from.X, from.Y, false );
			// The start slot is claimed before the search with move 0, so no step can re-enter it,
			// and the walk back finds no move recorded there.
			seen [startSlot] = true;
			Moves [startSlot] = 0;
			Queue<SearchNode> queue = new Queue<SearchNode> ( );
			queue.Enqueue ( new SearchNode ( from.X, from.Y, false ) );
			SearchNode current = new SearchNode ( 0, 0, true );
			while ( queue.Count > 0 ) {

				current = queue.Dequeue ( );
				TCell cell;
				cell = Cells [IndexOf(current.X, current.Y)];

				// Only the false-parity slot counts as arriving.
				if ( current.X == to.X && current.Y == to.Y && !current.Parity ) {
					break;
				}
				SearchNode next;
				if ( TryStep ( current, cell, Down, out next ) ) {
					queue.Enqueue ( next );
				}
				if ( TryStep ( current, cell, Right, out next ) ) {
					queue.Enqueue ( next );
				}
				if ( TryStep ( current, cell, Up, out next ) ) {

					queue.Enqueue ( next );
				}
				if ( TryStep ( current, cell, Visited, out next ) ) {

					queue.Enqueue ( next );
				}
				if ( TryStep ( current, cell, Left, out next ) ) {
					queue.Enqueue ( next );
				}
			}
			// When the queue drains, current is the last node dequeued, so this check also catches
			// an unreachable target.
			if ( current.Parity || current.X != to.X || current.Y != to.Y ) {
				return false;
			}
			if ( !apply ) {
				return true;
			}
				else {
					// Each pass reads the move that reached the current slot and updates the
					// current cell through the ref overloads of LacksFlag and HasFlag. It then
					// undoes the move and flips parity, which lands on the slot the move came
					// from.
					int index = IndexOf ( current.X, current.Y );
					TCell value = Cells [index];
					// The walk stops on from with parity true. When the route does not pass that
					// slot, the walk first reaches the start slot; its move 0 leaves the
					// coordinates unchanged and alters no flags in either cell type, and the next
					// parity flip ends the loop.
					while ( current.X != from.X || ( current.Y != from.Y || !current.Parity ) ) {
						byte move = Moves [IndexOf(current.X, current.Y, current.Parity)];

						// An in-place move into an odd slot goes through the ref LacksFlag with
						// 0x01. An in-place move into an even slot, and any cross-cell move into
						// an odd slot, go through the ref HasFlag with the reverse direction.
						if ( move == 0x01 && current.Parity ) {
							LacksFlag ( ref value, move );
						} else {
							if ( move == 0x01 || current.Parity ) {
								HasFlag ( ref value, OppositeDirection ( move ) );
							}
						}
						// value is a copy of the cell, so it is stored back before the walk moves
						// on.
						Cells[index] = value;
						// Undoes TryStep's step: Down had moved to y - 1, so walking back goes to
						// y + 1, and likewise for the others.
						switch ( move ) {
						case 0x10:
							current.Y++;
							break;
						case 0x08:;
							current.Y --;
							break;
						case 0x04:
							current.X++;
							break;
						case 0x02:
							current.X--;
							break;
						default:
							break;
						}
						index = IndexOf ( current.X, current.Y );
						value = Cells [index];
						// For a cross-cell move that entered an even slot, the cell the move left
						// is updated with the move's own direction.
						if ( !current.Parity && move != 0x01 ) {
							LacksFlag ( ref value, move );
						}
						current.Parity = !current.Parity;
						current.Cost--;
					}
					Cells [index] = value;

				}
			return true;
		}

		/// <summary>
		/// Cost-ordered search for the nearest false-parity slot in the last column (x = Width -
		/// 1), starting from from in the given parity. It returns that slot's accumulated cost and
		/// sets found, or returns -1 with found = from when no such slot is reachable.
		/// </summary>
		public int FindNearest ( GridPoint2 from, out GridPoint2 found, bool parity = false )
		{
			accumulateCost = true;
			seen.SetAll ( false );
			// best holds cost plus one per slot, with 0 meaning no entry yet; a node is queued
			// only when it improves on the stored value.
			int[] best = new int[seen.Count];
			PriorityQueue<SearchNode> queue = new PriorityQueue<SearchNode> ( );
			SearchNode start = new SearchNode (from.X, from.Y, parity);
			queue.Enqueue(start);
			SearchNode current = new SearchNode ( 0, 0, false );

			while ( queue.GetCount ( ) > 0 ) {
				current = queue.Dequeue ( );
				int slot = IndexOf(current.X, current.Y, current.Parity);
				// Slots are claimed when dequeued rather than when queued, so TryStep refuses
				// later steps into them. Moves then holds the step that reached each slot.
				seen[slot] = true;
				Moves [slot] = current.ArrivedBy;
				TCell cell =	Cells [IndexOf(current.X, current.Y)];
				// Checked after claiming, so a start already in the last column with parity false
				// returns cost 0 at once.
				if ( current.X == Width -1 && !current.Parity ) {
					found = new GridPoint2 ( current.X, current.Y );
					return current.Cost;
				}
				SearchNode next;
				if ( TryStep ( current, cell, Down, out next ) ) {
					int downSlot = IndexOf(next.X, next.Y, next.Parity);
					if ( best [downSlot] == 0 || best [downSlot] > next.Cost + 1 ) {
						best [downSlot] = 1 + next.Cost;
						queue.Enqueue ( next );
					}
				}
				if ( TryStep ( current, cell, Right, out next ) ) {
					int rightSlot = IndexOf(next.X, next.Y, next.Parity);
					if ( best [rightSlot] == 0 || best [rightSlot] > next.Cost + 1 ) {
						best [rightSlot] = 1 + next.Cost;
						queue.Enqueue ( next );
					}
				}
				if ( TryStep ( current, cell, Up, out next ) ) {
					int upSlot = IndexOf(next.X, next.Y, next.Parity);
					if ( best [upSlot] == 0 || best [upSlot] > next.Cost + 1 ) {
						best [upSlot] = 1 + next.Cost;
						queue.Enqueue ( next );
					}
				}
				if ( TryStep ( current, cell, Visited, out next ) ) {
					int levelSlot = IndexOf(next.X, next.Y, next.Parity);
					if ( best [levelSlot] == 0 || best [levelSlot] > next.Cost + 1 ) {
						best [levelSlot] = 1 + next.Cost;
						queue.Enqueue ( next );
					}
				}
				if ( TryStep ( current, cell, Left, out next ) ) {
					int leftSlot = IndexOf(next.X, next.Y, next.Parity);
					if ( best [leftSlot] == 0 || best [leftSlot] > next.Cost + 1 ) {
						best [leftSlot] = 1 + next.Cost;
						queue.Enqueue ( next );
					}
				}

			}
			found = from;
			return -1;
		}


		/// <summary>
		/// Same cost search as FindNearest, aimed at to. The start carries to as Target, and
		/// because TryStep copies nodes every successor carries it too, so the open list is ordered
		/// by cost plus Manhattan distance. Returns the cost of reaching to's false-parity slot, or
		/// -1. When reached is given, it receives the cost of every slot settled.
		/// </summary>
		public int FindCostTo ( GridPoint2 from , GridPoint2 to ,
			bool parity= false ,int [] reached = null)
		{
			accumulateCost = true;
			seen.SetAll ( false );
			int[] best = new int[seen.Count];
			OpenList<SearchNode> open = new OpenList<SearchNode> ( 1 );
			SearchNode start = new SearchNode ( from.X, from.Y, parity );
			start.Target = to;
			open.Push ( start );
			SearchNode current = new SearchNode ( 0, 0, false );

			while ( open.Count ( ) > 0 ) {
				current = open.Pop ( );
				int slot = IndexOf(current.X, current.Y, current.Parity);
				// A slot can be queued several times; only its first pop is expanded, and later
				// copies are skipped.
				if ( !seen [slot] ) {
					seen [slot] = true;
					Moves [slot] = current.ArrivedBy;

					TCell cell =	Cells [IndexOf(current.X, current.Y)];
					if ( reached != null ) {
						reached [slot] = current.Cost;
					}
					if ( current.X == to.X && current.Y == to.Y  && !current.Parity ) {
						return current.Cost;
					}
					SearchNode next;
					if ( TryStep ( current, cell, Down, out next ) ) {
						int downSlot = IndexOf(next.X, next.Y, next.Parity);
						if ( best [downSlot] == 0 || best [downSlot] > next.Cost + 1 ) {
							best [downSlot] = 1 + next.Cost;
							open.Push ( next );
						}
					}
					if ( TryStep ( current, cell, Right, out next ) ) {
						int rightSlot = IndexOf(next.X, next.Y, next.Parity);
						if ( best [rightSlot] == 0 || best [rightSlot] > next.Cost + 1 ) {
							best [rightSlot] = 1 + next.Cost;
							open.Push ( next );
						}
					}
					if ( TryStep ( current, cell, Up, out next ) ) {
						int upSlot = IndexOf(next.X, next.Y, next.Parity);
						if ( best [upSlot] == 0 || best [upSlot] > next.Cost + 1 ) {
							best [upSlot] = 1 + next.Cost;
							open.Push ( next );
						}
					}
					if ( TryStep ( current, cell, Visited, out next ) ) {
						int levelSlot = IndexOf(next.X, next.Y, next.Parity);
						if ( best [levelSlot] == 0 || best [levelSlot] > next.Cost + 1 ) {
							best [levelSlot] = 1 + next.Cost;
							open.Push ( next );
						}
					}

					if ( TryStep ( current, cell, Left, out next ) ) {
						int leftSlot = IndexOf(next.X, next.Y, next.Parity);
						if ( best [leftSlot] == 0 || best [leftSlot] > next.Cost + 1 ) {
							best [leftSlot] = 1 + next.Cost;
							open.Push ( next );
						}
					}

				}
			}
			return -1;
		}

		/// <summary>
		/// Gives grid IsOpenAt as its predicate, then stores one value per cell from grid.MapCell.
		/// Later in-place steps multiply their cost by these values.
		/// </summary>
		public void SetCostsFrom (CellGrid grid)
		{
			Costs = new int[Width * Height];
			grid.SetPredicate ( IsOpenAt );
			for ( int x = 0; x < Width; x++ ) {
				for ( int y = 0; y < Height; y++ ) {
					var index = IndexOf(x, y);
					var cost = grid.MapCell ( x, y ) ;
					Costs [index] = cost;
				}
			}
		}
		bool IsOpenAt (int x , int y)
		{
			return IsPassable(Cells[IndexOf(x, y)]);
		}
		/// <summary>
		/// The cheapest route from from to to as found by FindCostTo, cell by cell from from to to
		/// (a cell appears once even when the route steps in place in it). Empty when to cannot be
		/// reached.
		/// </summary>
		public List<GridPoint2> FindPath ( GridPoint2 from, GridPoint2 to )
		{
			if ( FindCostTo ( from, to ) < 0 ) {
				return new List<GridPoint2> ( );
			}
			List<GridPoint2> path = BuildPath ( from, to );
			path.Reverse ( );
			return path;
		}

		/// <summary>
		/// The route the last FindCostTo settled, cell by cell from to back to from.
		/// </summary>
		public List<GridPoint2> BuildPath ( GridPoint2 from, GridPoint2 to )
		{
			List<GridPoint2> path = new List<GridPoint2> ( );
			int x = to.X, y = to.Y;
			// The walk starts at to's false-parity slot, the one the searches stop on. The step
			// bound of Moves.Length ends it even if the recorded moves form a loop.
			bool parity = false;
			path.Add ( to );
			// Each slot's move is the step that reached it; undoing moves walks back to from.
			for ( int steps = 0; ( x != from.X || y != from.Y || parity ) && steps < Moves.Length; steps++ ) {
				switch ( Moves [IndexOf ( x, y, parity )] ) {
				case 0x10:
					y++;
					break;
				case 0x08:
					y--;
					break;
				case 0x04:
					x++;
					break;
				case 0x02:
					x--;
					break;
				case 0x01:
					break;
				default:
					// A slot without a recorded move ends the walk.
					steps = Moves.Length;
					continue;
				}
				parity = !parity;
				GridPoint2 cell = new GridPoint2 ( x, y );
				if ( path [path.Count - 1] != cell ) {
					path.Add ( cell );
				}
			}
			return path;
		}

		/// <summary>
		/// Exports the grid as a Graphviz dot grid, building each node with CreateDebugNode.
		/// </summary>
		public void BuildGrid ()
		{
			GraphvizExporter.ToDotGrid (CreateDebugNode, Width, Height, true);
		}

		/// <summary>
		/// Builds node F{x}_{y}, labelled with the cell's cost and filled green when passable, red
		/// otherwise. When the even slot was seen and x &gt; 0, one edge points to the cell the
		/// recorded move came from; for example, move 0x02 (which stepped to x + 1) points to x -
		/// 1.
		/// </summary>
		GraphvizExporter.GraphNode CreateDebugNode (int x , int y)
		{
			TCell cell = Cells[IndexOf(x,y)];
			GraphvizExporter.GraphNode node = new GraphvizExporter.GraphNode ( "F" + x.ToString ( ) + "_" + y.ToString ( ) );
			node.Label = GetCost( cell ).ToString();
			if ( IsPassable(cell) ) {
				node.FillColor = "green";
			} else {
				node.FillColor = "red";
			}

			// 2 * IndexOf(x, y) is the false-parity slot.
			byte move = Moves[2*IndexOf(x, y)];
			if ( seen [ 2*IndexOf ( x, y ) ] && x > 0 ) {
				switch ( move ) {
				case 0x02:
					node.Edges.Add(new GraphvizExporter.GraphEdge("F" +(x-1).ToString() + "_" + y.ToString()));
					break;
				case 0x04:
					node.Edges.Add(new GraphvizExporter.GraphEdge("F" +(x+1).ToString() + "_" + y.ToString()));
					break;
				case 0x08:
					node.Edges.Add(new GraphvizExporter.GraphEdge("F" +x.ToString() + "_" + (y-1).ToString()));
					break;
				case 0x10:
					node.Edges.Add(new GraphvizExporter.GraphEdge("F" +x.ToString() + "_" + (y+1).ToString()));
					break;
				default:
					break;
				}
			}
			return node;
		}
	}
}
