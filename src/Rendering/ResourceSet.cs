using System;
using System.Collections.Generic;
using System.Linq;
using Discord;

namespace Rendering
{
	/// <summary>
	/// One resource (the cells of one region kind) measured against the routes the track has to
	/// take. Every route cell needs one unit; every cell of the kind within reach of a route gives
	/// one. Route cells that are themselves of the kind yield their own unit, and count as Spare.
	/// </summary>
	public class ResourceSet
	{
		private List<GridPoint2> available;

		private List<GridPoint2> required;

		private HashSet<GridPoint2> used = new HashSet<GridPoint2>();

		private uint searchLimit;

		private int nextRequired;

		public int Spare;

		private ResourceSet(List<GridPoint2> available, List<GridPoint2> required, int spare, uint searchLimit)
		{
			this.available = available;
			this.required = required;
			this.Spare = spare;
			this.searchLimit = searchLimit;
		}

		public IEnumerable<GridPoint2> GetAvailable()
		{
			return available;
		}

		public IEnumerable<GridPoint2> GetRequired()
		{
			return required;
		}

		/// <summary>
		/// Serves the next route cell, in route order, from the nearest unused resource cell within
		/// reach of it. False once every route cell is served or none is in reach.
		/// </summary>
		public bool TryConsume()
		{
			if (nextRequired >= required.Count)
			{
				return false;
			}
			GridPoint2 need = required[nextRequired];
			GridPoint2 best = need;
			uint bestDistance = uint.MaxValue;
			foreach (GridPoint2 cell in available)
			{
				uint distance = Distance(cell, need);
				if (distance <= searchLimit && distance < bestDistance && !used.Contains(cell))
				{
					best = cell;
					bestDistance = distance;
				}
			}
			if (bestDistance == uint.MaxValue)
			{
				return false;
			}
			used.Add(best);
			nextRequired++;
			return true;
		}

		/// <summary>
		/// Serves the route cells up to and including end, then returns how many resource cells are
		/// still unused.
		/// </summary>
		public int ReserveTo(GridPoint2 end)
		{
			int last = required.IndexOf(end);
			while (nextRequired <= last && TryConsume())
			{
			}
			return available.Count - used.Count;
		}

		private static uint Distance(GridPoint2 a, GridPoint2 b)
		{
			return (uint)(Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y));
		}

		/// <summary>
		/// Gathers the routes for one resource kind over a region map and builds the set.
		/// </summary>
		public class ResourceSearch
		{
			private Tile[,] cells;

			private CullMode kind;

			private bool servesSideRoutes;

			private bool alongRouteOnly;

			private List<GridPoint2> route = new List<GridPoint2>();

			/// <summary>
			/// Farthest a resource cell may lie from the route cell it serves (steps along the
			/// grid); no limit by default.
			/// </summary>
			public uint SearchLimit = uint.MaxValue;

			/// <summary>
			/// servesSideRoutes: whether this resource also pays for routes that are not the main
			/// one. alongRouteOnly: only resource cells next to a route count.
			/// </summary>
			public ResourceSearch(Tile[,] cells, CullMode kind, bool servesSideRoutes, bool alongRouteOnly)
			{
				this.cells = cells;
				this.kind = kind;
				this.servesSideRoutes = servesSideRoutes;
				this.alongRouteOnly = alongRouteOnly;
			}

			/// <summary>
			/// Adds a route; a side route (main false) counts only when this resource serves side
			/// routes. Cells already on a route are not added twice.
			/// </summary>
			public void AddPath(List<GridPoint2> path, bool main)
			{
				if (path == null || (!main && !servesSideRoutes))
				{
					return;
				}
				foreach (GridPoint2 cell in path)
				{
					if (!route.Contains(cell))
					{
						route.Add(cell);
					}
				}
			}

			public ResourceSet Build()
			{
				uint reach = alongRouteOnly ? 1u : SearchLimit;
				List<GridPoint2> available = new List<GridPoint2>();
				int spare = 0;
				for (int x = 0; x < cells.GetLength(0); x++)
				{
					for (int y = 0; y < cells.GetLength(1); y++)
					{
						if (cells[x, y].GetFirstConnector().kind != kind)
						{
							continue;
						}
						GridPoint2 cell = new GridPoint2(x, y);
						if (route.Contains(cell))
						{
							spare++;
						}
						if (route.Any(step => Distance(step, cell) <= reach))
						{
							available.Add(cell);
						}
					}
				}
				return new ResourceSet(available, new List<GridPoint2>(route), spare, reach);
			}
		}
	}
}
