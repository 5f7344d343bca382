/*
 * Stores each cell as one byte for GridBase. The low five bits are the 0x01 to 0x10 flags, 0x20 is
 * the wall bit that makes a cell impassable, and the top two bits hold a Terrain2 kind that
 * indexes the cost array given to Initialize. Both ref flag updates toggle a bit with XOR, so
 * TracePath's replay flips flags along a route. GetCost(List<Tile>) and BuildGrid turn the cells,
 * their recorded moves and their flags into Graphviz node lists.
 */
using System;
using System.Collections.Generic;
using App.Contracts;
using Rendering;
using Discord;

namespace Rendering
{
	internal class BitmaskGrid:Layout.GridBase<byte>
	{
		public BitmaskGrid ( Func<int, int, bool> isOpen, int width, int height ) :base ( isOpen , width , height )
		{
		}

		public BitmaskGrid ( Tile[,] tiles ) :base ( tiles )
		{
		}

		/// <summary>
		/// Cost per terrain kind, indexed by a cell's top two bits; null until Initialize runs.
		/// </summary>
		int[] kindCosts;
		#region implemented abstract members of GridBase

		protected override byte GetOpenCell ()
		{
			return 0;
		}

		protected override byte GetClosedCell ()
		{
			// Only the wall bit is set: impassable, no flags, kind 0.
			return WallMask;
		}

		public override void ResetCells ()
		{
			for ( int i = 0; i < Cells.Length; i++ ) {
				// 224 keeps bits 5 to 7, the wall bit and the kind, and clears every direction
				// flag and 0x01.
				Cells [i] &= 224;
			}
		}
		public override void MarkAll ()
		{
			for ( int i = 0; i < Cells.Length; i++ ) {
				// 192 keeps only the kind and clears the wall bit as well, so every cell becomes
				// passable.
				Cells [i] &= 192;
			}
		}

		internal void GetCost (List<Tile> tiles)
		{
			List<GraphvizExporter.GraphNode> nodes = new List<GraphvizExporter.GraphNode> ( );
			for ( int y = Height-1; y >= 0; y-- ) {
				for ( int x = 0; x < Width; x++ ) {
					int index = IndexOf(x, y);
					byte cell = Cells[index];
					bool passable = IsPassable ( cell );
					GraphvizExporter.GraphNode node = new GraphvizExporter.GraphNode("N"+index.ToString());
					node.Position = new Microsoft.Xna.Framework.Vector2 ( x, y );
					nodes.Add (node);
					if ( passable ) {
						node.FillColor = "green";
						node.Label = "C:" + GetCost(cell).ToString() +"\\n";
						if ( LacksFlag ( cell, 1 ) ) {
							node.Label += "0";
						} else {
							node.Label += "1";
						}
						// The false-parity move is drawn as a blue edge to the cell it came from.
						byte move = Moves[IndexOf(x, y, false)];
						String target = "N";
						switch ( move ) {
						case 16:
							target += IndexOf (x, y + 1).ToString ( );
							break;
						case 8:
							target += IndexOf (x, y - 1).ToString ( );
							break;
						case 4:
							target += IndexOf (x + 1, y).ToString ( );
							break;
						case 2:
							target += IndexOf (x - 1, y).ToString ( );
							break;
						default:
							break;
						}
						if ( target.Length!= 4 ) {
							GraphvizExporter.GraphEdge moveEdge = new GraphvizExporter.GraphEdge ( target );
							moveEdge.EdgeColor = "blue";
							node.Edges.Add ( moveEdge );
						}
						// Each side is paired with the direction TryStep uses to step there: y - 1
						// with 16, y + 1 with 8, x - 1 with 4, x + 1 with 2. Edge labels give
						// HasFlag and LacksFlag for that direction as 1 or 0.
						for ( int side = 0; side < 4; side++ ) {
							int nx = x, ny = y;
							byte flag=0;
							switch ( side ) {
							case 0:
								ny -= 1;
								flag = 16;
								break;
							case 1:
								ny += 1;
								flag = 8;
								break;
							case 2:
								nx -= 1;
								flag = 4;
								break;
							case 3:
								nx += 1;
								flag = 2;
								break;
							}
							int neighbor = IndexOf(nx, ny);
							if ( neighbor >= 0 && neighbor < Cells.Length ) {
								byte neighborCell = Cells [neighbor];
								if ( IsPassable ( neighborCell ) ) {
									bool has = HasFlag (cell, flag), lacks = LacksFlag (cell, flag);
									GraphvizExporter.GraphEdge edge = new GraphvizExporter.GraphEdge ( "N" + neighbor.ToString() );
									edge.EdgeLabel = string.Format("{0} : {1}", has ? 1 : 0, lacks ? 1 : 0);
									node.Edges.Add(edge);
								}
							}
						}
					} else {
						node.Label = "X\\nX";
						node.FillColor = "red";
					}
				}
			}
			foreach ( Tile item in tiles ) {
				GraphvizExporter.GraphNode gingerale = new GraphvizExporter.GraphNode ( "N" + nodes.Count.ToString ( ) );
				gingerale.Position = new Microsoft.Xna.Framework.Vector2 ( (float)item.Anchor.X, (float)item.Anchor.Y );
				nodes.Add ( gingerale );
				if ( item.IsComplete ) {
					gingerale.FillColor = "blue";
				} else {
					gingerale.FillColor = "yellow";
				}
			}
			GraphvizExporter.ToDotString ( nodes, true );
		}
		/// <summary>
		/// Draws the same per-cell graph as GetCost, without the tile nodes. It hides rather than
		/// overrides GridBase.BuildGrid, so a call through a GridBase reference runs the base
		/// export.
		/// </summary>
		public void BuildGrid ()
		{
			List<GraphvizExporter.GraphNode> nodes = new List<GraphvizExporter.GraphNode> ( );
			for ( int y = Height-1; y >= 0; y-- ) {
				for ( int x = 0; x < Width; x++ ) {
					int index = IndexOf(x, y);
					byte cell = Cells[index];
					bool passable = IsPassable ( cell );
					GraphvizExporter.GraphNode node = new GraphvizExporter.GraphNode("N"+index.ToString());
					node.Position = new Microsoft.Xna.Framework.Vector2 ( x, y );
					nodes.Add (node);
					if ( passable ) {
						node.FillColor = "green";
						node.Label = "C:" + GetCost(cell).ToString() +"\\n";
						if ( LacksFlag ( cell, 1 ) ) {
							node.Label += "0";
						} else {
							node.Label += "1";
						}
						byte move = Moves[IndexOf(x, y, false)];
						String target = "N";
						switch ( move ) {
						case 16:
							target += IndexOf (x, y + 1).ToString ( );
							break;
						case 8:
							target += IndexOf (x, y - 1).ToString ( );
							break;
						case 4:
							target += IndexOf (x + 1, y).ToString ( );
							break;
						case 2:
							target += IndexOf (x - 1, y).ToString ( );
							break;
						default:
							break;
						}
						if ( target.Length!= 4 ) {
							GraphvizExporter.GraphEdge moveEdge = new GraphvizExporter.GraphEdge ( target );
							moveEdge.EdgeColor = "blue";
							node.Edges.Add ( moveEdge );
						}
						for ( int side = 0; side < 4; side++ ) {
							int nx = x, ny = y;
							byte flag=0;
							switch ( side ) {
							case 0:
								ny -= 1;
								flag = 16;
								break;
							case 1:
								ny += 1;
								flag = 8;
								break;
							case 2:
								nx -= 1;
								flag = 4;
								break;
							case 3:
								nx += 1;
								flag = 2;
								break;
							}
							int neighbor = IndexOf(nx, ny);
							if ( neighbor >= 0 && neighbor < Cells.Length ) {
								byte neighborCell = Cells [neighbor];
								if ( IsPassable ( neighborCell ) ) {
									bool has = HasFlag (cell, flag), lacks = LacksFlag (cell, flag);
									GraphvizExporter.GraphEdge edge = new GraphvizExporter.GraphEdge ( "N" + neighbor.ToString() );
									edge.EdgeLabel = string.Format("{0} : {1}", has ? 1 : 0, lacks ? 1 : 0);
									node.Edges.Add(edge);
								}
							}
						}
					} else {
						node.Label = "X\\nX";
						node.FillColor = "red";
					}
				}
			}
			GraphvizExporter.ToDotString (nodes, true);
		}

		protected override bool HasFlag (byte cell , byte flag)
		{
			return ( cell & flag) > 0;
		}

		protected override bool LacksFlag ( byte cell , byte flag )
		{
			return ( cell & flag) == 0;
		}

		protected override void HasFlag ( ref byte cell , byte flag )
		{
			// XOR toggles the flag; applying it twice restores the cell.
			cell = (byte)( cell ^ flag );
		}

		public void Initialize ( Func<int, int, PathSearchBase.Terrain2> kinds , params int [] costMap)
		{
			// Needs an entry for every kind that occurs, since GetCost indexes it by kind (0 to
			// 3).
			kindCosts = costMap;
			for ( int x = 0; x < Width; x++ ) {
				for ( int y = 0; y < Height; y++ ) {
					// SetKind ORs the kind into the top bits without clearing them first; on a
					// freshly built grid those bits are 0.
					SetKind ( ref Cells[IndexOf(x, y )], kinds.Invoke ( x, y ) );
				}
			}
		}
		protected override int GetCost (byte cell)
		{
			// Example: a Steep cell has 2 << 6 = 128 in its top bits, so cell >> 6 = 2 and
			// kindCosts[2] is used.
			return kindCosts[cell >> 6];
		}

		protected override void LacksFlag ( ref byte cell , byte flag )
		{
			cell = (byte)( cell ^ flag );
		}

		protected override bool IsPassable ( byte cell )
		{
			// A cell is passable exactly when the wall bit 0x20 is clear.
			return ( cell & GetClosedCell() ) == 0;
		}

		protected override void SetKind (ref byte cell, PathSearchBase.Terrain2 kind)
		{
			// Blocked (3) shifts to 192, the largest kind value, which still fits in a byte.
			cell = (byte)( cell | Convert.ToByte((int)kind << 6));
		}

		#endregion
		
		
	}
}
