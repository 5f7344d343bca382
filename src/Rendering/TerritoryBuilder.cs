/*
 * Partitions a width-by-height grid into regions by flood fill. BuildRegions seeds from HardRock
 * cells that dominate all their neighbours and grows each region across neighbours that IsBorder
 * does not separate. Separated neighbours are queued as later seeds. MergeLargeRegions can then
 * halve any region reaching radius or more from its centre until every piece fits. The map is
 * cached on the first call without rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendering;
using Discord;
using Effects;
using Entities;
using Microsoft.Xna.Framework;
using Contracts;
using Profiles;
using Game.Terrain;
using Screens;
using Scripting;

namespace Rendering {
	/// <summary>
	/// Class that separates the board into seperate Regions, also known as Zones
	/// </summary>
	public class TerritoryBuilder {
		private Func<int, int, WorldObject> cellAt;
		private int regionRadius = 5;
		private Dictionary<GridPoint2, Tile> cachedRegions;
		private int width;
		private int height;

		public TerritoryBuilder(Func<int, int, WorldObject> cellAt, int width, int height) {
			this.cellAt = cellAt;
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Two cells fall in different regions when their runtime type, kind, Hidden or Locked
		/// differ, or when q does not dominate r. The test is not symmetric.
		/// </summary>
		private bool IsBorder(GridPoint2 q, GridPoint2 r) {
			WorldObject s = cellAt(q.X, q.Y);
			WorldObject t = cellAt(r.X, r.Y);
			if (s.GetType() != t.GetType()) {
				return true;
			}
			if (s.GetKind() != t.GetKind()) {
				return true;
			}
			if (s.Hidden != t.Hidden) {
				return true;
			}
			if (s.Locked != t.Locked) {
				return true;
			}
			return !Dominates(s, t);
		}

		/// <summary>
		/// Between two HardRocks, q loses to an occupant value larger than its own by more than
		/// 0.1. Within 0.1, it loses to a lexicographically larger position, compared by X and then
		/// Y. Any other q dominates r exactly when r is not HardRock.
		/// </summary>
		private bool Dominates(WorldObject q, WorldObject r) {
			HardRock first = q as HardRock;
			HardRock second = r as HardRock;
			if (first != null && second != null) {
				float f = Math.Abs(first.EnsureOccupant() - second.EnsureOccupant());
				if (f > 0.1 && first.EnsureOccupant() < second.EnsureOccupant()) {
					return false;
				}
				if (f <= 0.1 && (q.Position3.X < r.Position3.X || (q.Position3.X == r.Position3.X && q.Position3.Y < r.Position3.Y))) {
					return false;
				}
				return true;
			}
			return second == null;
		}

		/// <summary>
		/// Generate the Area Map of given dimensions
		/// </summary>
		public Dictionary<GridPoint2, Tile> BuildRegions(bool excludeBlocks = true, bool mergeLarge = true, int radius = 5, bool rebuild = false) {
			// A cached map is returned as its first call built it, ignoring the other flags.
			// rebuild builds a fresh map without replacing the cache.
			regionRadius = radius;
			if (cachedRegions != null && !rebuild) {
				return cachedRegions;
			}
			Dictionary<GridPoint2, Tile> regions = new(DelegateEqualityComparer<GridPoint2>.Default());
			if (!rebuild) {
				cachedRegions = regions;
			}
			Queue<GridPoint2> queue = new();
			Queue<GridPoint2> queue2 = new();
			for (int i = 0; i < width; i++) {
				for (int j = 0; j < height; j++) {
					// Only HardRock cells that dominate every in-bounds neighbour become initial
					// seeds; (0,0) is the fallback when none do.
					if (cellAt(i, j).GetType() == typeof(HardRock)) {
						bool flag = false;
						for (int i3 = 0; i3 < 4; i3++) {
							int num = i - ((i3 == 0) ? 1 : 0) + ((i3 == 1) ? 1 : 0);
							int num2 = j - ((i3 == 2) ? 1 : 0) + ((i3 == 3) ? 1 : 0);
							if (num >= 0 && num2 >= 0 && num < width && num2 < height && !Dominates(cellAt(i, j), cellAt(num, num2))) {
								flag = true;
								break;
							}
						}
						if (!flag) {
							queue2.Enqueue((GridPoint2)PairFactory.Create(i, j));
						}
					}
				}
			}
			if (queue2.Count == 0) {
				queue2.Enqueue((GridPoint2)PairFactory.Create(0, 0));
			}
			while (queue2.Count > 0) {
				GridPoint2 seed = queue2.Dequeue();
				// A cell can be queued several times; the ContainsKey checks make only its first
				// visit count.
				if (!regions.ContainsKey(seed)) {
					queue.Enqueue(seed);
					WorldObject seedCell = cellAt(seed.X, seed.Y);
					Tile tile = new();
					tile.IsLocked = true;
					tile.Cells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
					tile.Style = seedCell.GetKind();
					// With excludeBlocks, a BlockObject region still collects its cells but maps
					// each one to null and gets no connectors.
					if (seedCell.GetType() != typeof(BlockObject) || !excludeBlocks) {
						tile.SetFirstConnector(new TileBehavior(seedCell, tile));
						tile.SetThirdConnector(tile.GetFirstConnector());
					}
					int num3 = 0;
					while (queue.Count > 0) {
						GridPoint2 cell = queue.Dequeue();
						if (!regions.ContainsKey(cell)) {
							if (seedCell.GetType() != typeof(BlockObject) || !excludeBlocks) {
								regions[cell] = tile;
							} else {
								regions[cell] = null;
							}
							tile.Offset += new Vector2(cell.X, cell.Y);
							num3++;
							tile.Cells.Add((GridPoint2)PairFactory.Create(cell.X, cell.Y));
							for (int j3 = 0; j3 < 4; j3++) {
								int num4 = cell.X - ((j3 == 0) ? 1 : 0) + ((j3 == 1) ? 1 : 0);
								int num5 = cell.Y - ((j3 == 2) ? 1 : 0) + ((j3 == 3) ? 1 : 0);
								if (num4 >= 0 && num5 >= 0 && num4 < width && num5 < height) {
									GridPoint2 neighbor = (GridPoint2)PairFactory.Create(num4, num5);
									// Separated neighbours become candidate seeds for new regions
									// rather than joining this one.
									if (IsBorder(cell, neighbor)) {
										queue2.Enqueue(neighbor);
									} else {
										queue.Enqueue(neighbor);
									}
								}
							}
						}
					}
					if (seedCell.GetType() != typeof(BlockObject) || !excludeBlocks) {
						// HardRock regions are centred on their seed; other regions are centred on
						// the mean of their cell coordinates.
						if (seedCell.GetType() == typeof(HardRock)) {
							tile.Offset = new Vector2(seed.X, seed.Y);
						} else {
							tile.Offset /= num3;
						}
					}
				}
			}
			if (mergeLarge) {
				MergeLargeRegions(regions, radius);
			}
			return regions;
		}


		/// <summary>
		/// Optional post-processing step that forces zones to <br></br>
		/// stay below a certain maximum size<br></br>
		/// by splitting off a new zone around any <br></br>
		/// tiles that are too far away from the center<br></br>
		/// </summary>
		public static void MergeLargeRegions(Dictionary<GridPoint2, Tile> regions, int radius = 5) {
			// Road regions and null entries are never split.
			float num = radius;
			Queue<Tile> queue = new();
			foreach (Tile item in regions.Values.Distinct().Where(tile => tile != null && !(tile.GetFirstConnector().kind == CullMode.Road))) {
				queue.Enqueue(item);
			}
			while (queue.Count > 0) {
				Tile jq = queue.Dequeue();
				GridPoint2 farthest = new GridPoint2(-1, -1);
				float num2 = 0f;
				foreach (GridPoint2 item2 in jq.Cells) {
					float lengthSquared = (new Vector2(item2.X, item2.Y) - jq.Offset).LengthSquared();
					if (num2 < lengthSquared) {
						farthest = item2;
						num2 = lengthSquared;
					}
				}
				// A tile stops being split once every cell lies within radius of Offset; radius 5
				// means a squared distance below 25.
				if (num2 < num * num) {
					continue;
				}
				Tile jq2 = new Tile();
				jq2.SetFirstConnector(jq.GetFirstConnector());
				Vector2 center = jq.Offset;
				// Offset is rebuilt as the sum of the cells so moved cells can be subtracted, then
				// divided again below.
				jq.Offset = Vector2.Zero;
				foreach (GridPoint2 cell in jq.Cells) {
					jq.Offset += new Vector2(cell.X, cell.Y);
				}
				jq2.IsLocked = true;
				Vector2 vector = new Vector2(farthest.X, farthest.Y) - center;
				// Iterates over a copy so that cells can be removed. A cell moves to the new tile
				// when its dot product with the centre-to-farthest vector is positive, which puts
				// it strictly on the far cell's side of the line through the centre.
				foreach (GridPoint2 item3 in new List<GridPoint2>(jq.Cells)) {
					if (Vector2.Dot(new Vector2(item3.X, item3.Y) - center, vector) > 0f) {
						jq.Cells.Remove(item3);
						jq2.Cells.Add(item3);
						jq2.Offset += new Vector2(item3.X, item3.Y);
						jq.Offset -= new Vector2(item3.X, item3.Y);
						regions[item3] = jq2;
					}
				}
				// Both halves are queued again, so splitting repeats until every piece passes the
				// distance test.
				queue.Enqueue(jq2);
				queue.Enqueue(jq);
				jq.Offset /= jq.Cells.Count;
				jq2.Offset /= jq2.Cells.Count;
			}
		}
	}
}
