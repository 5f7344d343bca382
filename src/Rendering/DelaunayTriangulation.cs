/*
 * Builds a Delaunay triangulation incrementally. Triangulate appends four rectangle corners to the
 * caller's point list, seeds two triangles that split that rectangle, and inserts each original
 * point through InsertPoint. InsertPoint deletes every triangle whose circumcircle strictly
 * contains the point and joins the boundary edges of the resulting cavity to it. Triangles hold
 * indices into that shared list. BoundedGrid is a separate padded grid.
 */
using Protocols;
using Profiles;
using Effects;
using System.Collections.Generic;
using Discord;
using System.Linq;
using App.Contracts;
using Scripting;
using Microsoft.Xna.Framework;

namespace Rendering {
	public class DelaunayTriangulation {
		/// <summary>
		/// Vertices are kept in ascending order, so an edge read from any triangle gives the same
		/// (lower, higher) pair for InsertPoint to match.
		/// </summary>
		public struct Triangle {
			public int vertexA;

			public int vertexB;

			public int vertexC;

			public GridBounds circumcenter;

			public Scalar radiusSquared;

			private static Scalar two = (Scalar)2;

			/// <summary>
			/// Three compare-swaps sort the indices; for example (7, 2, 5) becomes (5, 2, 7), then
			/// (2, 5, 7).
			/// </summary>
			public Triangle(int q, int r, int s, List<GridBounds> t) {
				if (q > s) {
					int num = q;
					q = s;
					s = num;
				}
				if (q > r) {
					int num2 = q;
					q = r;
					r = num2;
				}
				if (r > s) {
					int num3 = r;
					r = s;
					s = num3;
				}
				vertexA = q;
				vertexB = r;
				vertexC = s;
				circumcenter = GridBounds.Zero();
				radiusSquared = Scalar.Zero();
				ComputeCircumcircle(t);
			}

			/// <summary>
			/// Solves for the centre relative to vertexA; the denominator is twice the cross
			/// product of the two edge vectors, which is zero for collinear points.
			/// </summary>
			public void ComputeCircumcircle(List<GridBounds> q) {
				GridBounds first = q[vertexA];
				GridBounds m = q[vertexB];
				GridBounds o = q[vertexC];
				Scalar h = m.X - first.X;
				Scalar i = m.Y - first.Y;
				Scalar d2 = o.X - first.X;
				Scalar d3 = o.Y - first.Y;
				Scalar d4 = h * (first.X + m.X) + i * (first.Y + m.Y);
				Scalar d5 = d2 * (first.X + o.X) + d3 * (first.Y + o.Y);
				Scalar denominator = two * (h * (o.Y - m.Y) - i * (o.X - m.X));
				Scalar hP2;
				Scalar hP3;
				// Nearly collinear vertices get the circle around their bounding box instead; a
				// box from (0,0) to (4,2) gives centre (2,1) and radiusSquared 5.
				if (Scalar.Abs(denominator) < Scalar.Small) {
					Scalar d6 = Scalar.Min(first.X, m.X, o.X);
					Scalar d7 = Scalar.Min(first.Y, m.Y, o.Y);
					Scalar d8 = Scalar.Max(first.X, m.X, o.X);
					Scalar d9 = Scalar.Max(first.Y, m.Y, o.Y);
					circumcenter = new GridBounds(d6 + d8, d7 + d9) / two;
					hP2 = circumcenter.X - d6;
					hP3 = circumcenter.Y - d7;
				} else {
					Scalar d10 = (d3 * d4 - i * d5) / denominator;
					Scalar d11 = (h * d5 - d2 * d4) / denominator;
					circumcenter = new GridBounds(d10, d11);
					hP2 = circumcenter.X - first.X;
					hP3 = circumcenter.Y - first.Y;
				}
				radiusSquared = hP2 * hP2 + hP3 * hP3;
			}
		}

		public static bool IsLogging = false;

		public List<Triangle> triangles = new List<Triangle>();
		/// <summary>
		/// Scratch set for InsertPoint, cleared on each call.
		/// </summary>
		private HashSet<GridPoint2> edgeSet = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());

		/// <summary>
		/// Writes only while IsLogging is set, tagged with the caller's line number.
		/// </summary>
		public void Log(int q, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) {
			if (IsLogging) {
				Protocols.Log.Write($"{q, 6}:{line, 6}", Protocols.Log.LogLevel.Info);
			}
		}

		public void LogValue(Scalar q, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) {
			if (IsLogging) {
				Protocols.Log.Write($"{q, 6}:{line, 6}", Protocols.Log.LogLevel.Info);
			}
		}

		public void LogPoint(GridBounds q, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) {
			if (IsLogging) {
				Protocols.Log.Write($"{q.X, 6}|{q.Y, 6}:{line, 6}", Protocols.Log.LogLevel.Info);
			}
		}

		/// <summary>
		/// Returns null below three points. Otherwise the corners stay in points at indices count
		/// to count+3 and remain vertices of the result; for example, 5 points give seed triangles
		/// (5,6,7) and (6,7,8).
		/// </summary>
		public static DelaunayTriangulation Triangulate(List<GridBounds> points, GridBounds min, GridBounds max) {
			if (points.Count < 3) {
				return null;
			}
			GridBounds m = new GridBounds(min.X, max.Y);
			GridBounds m2 = new GridBounds(max.X, min.Y);
			int count = points.Count;
			points.Add(min);
			points.Add(m);
			points.Add(m2);
			points.Add(max);
			DelaunayTriangulation obj = new DelaunayTriangulation();
			obj.triangles.Add(new Triangle(count, count + 1, count + 2, points));
			obj.triangles.Add(new Triangle(count + 3, count + 1, count + 2, points));
			for (int i = 0; i < count; i++) {
				obj.InsertPoint(i, points);
			}
			return obj;
		}

		private void InsertPoint(int q, List<GridBounds> r) {
			edgeSet.Clear();
			GridBounds point = r[q];
			LogValue(point.X);
			LogValue(point.Y);
			// Iterates backwards so that RemoveAt does not skip triangles.
			for (int num = triangles.Count - 1; num >= 0; num--) {
				Triangle value = triangles[num];
				LogValue(value.radiusSquared);
				Log(value.vertexA);
				Log(value.vertexB);
				Log(value.vertexC);
				LogPoint(value.circumcenter);
				Scalar hP = GridBounds.DistanceSquared(value.circumcenter, point);
				LogValue(hP);
				if (hP < value.radiusSquared) {
					// Toggling each edge cancels the edges shared by two removed triangles,
					// leaving only the boundary of the cavity.
					Pair<int, int> edge = PairFactory.Create(value.vertexA, value.vertexB);
					if (!edgeSet.Remove((GridPoint2)edge)) {
						edgeSet.Add((GridPoint2)edge);
					}
					edge = PairFactory.Create(value.vertexA, value.vertexC);
					if (!edgeSet.Remove((GridPoint2)edge)) {
						edgeSet.Add((GridPoint2)edge);
					}
					edge = PairFactory.Create(value.vertexB, value.vertexC);
					if (!edgeSet.Remove((GridPoint2)edge)) {
						edgeSet.Add((GridPoint2)edge);
					}
					triangles.RemoveAt(num);
				}
			}
			foreach (GridPoint2 item in edgeSet) {
				triangles.Add(new Triangle(item.X, item.Y, q, r));
				LogPoint(triangles.Last().circumcenter);
				LogValue(triangles.Last().radiusSquared);
			}
			// Lexicographic order of the sorted vertices makes the list's order independent of
			// insertion history.
			triangles.Sort((first, second) => {
				int num2 = first.vertexA - second.vertexA;
				if (num2 == 0) {
					num2 = first.vertexB - second.vertexB;
				}
				if (num2 == 0) {
					num2 = first.vertexC - second.vertexC;
				}
				return num2;
			});
		}

		/// <summary>
		/// q must cover every index a triangle uses, which means the list that Triangulate
		/// extended. Because vertices are sorted, each edge is stored once, at its lower end.
		/// </summary>
		public string SerializeGraph(List<GridBounds> q) {
			HashSet<int>[] neighborSets = new HashSet<int>[q.Count];
			for (int i = 0; i < q.Count; i++) {
				neighborSets[i] = new HashSet<int>();
			}
			foreach (Triangle item in triangles) {
				neighborSets[item.vertexA].Add(item.vertexB);
				neighborSets[item.vertexA].Add(item.vertexC);
				neighborSets[item.vertexB].Add(item.vertexC);
			}
			return GraphvizExporter.ToDotString(q.Select((point, index) => new GraphvizExporter.GraphNode(index.ToString()) {
				Id = index.ToString(),
				Position = new Vector2((float)point.X, (float)point.Y),
				Edges = neighborSets[index].Select(neighbor => new GraphvizExporter.GraphEdge(neighbor.ToString())).ToList()
			}), false);
		}

		/// <summary>
		/// Logs a triangulation of 100 random points in a 10 by 20 box; a seed of 0 selects a fixed
		/// default. The result is discarded.
		/// </summary>
		public static void RunSeededTest(uint q = 0u) {
			IsLogging = true;
			Scalar hP = (Scalar)10;
			Scalar hP2 = (Scalar)20;
			List<GridBounds> list = new List<GridBounds>();
			Loader rnd = ((q > 0) ? new Loader(q, 0uL) : new Loader(4919uL, 0uL));
			Protocols.Log.Write($"Start Delauney with Seed {q}", Protocols.Log.LogLevel.Info);
			for (int i = 0; i < 100; i++) {
				list.Add(new GridBounds(rnd.NextFloat() * hP, rnd.NextFloat() * hP2));
			}
			Triangulate(list, GridBounds.Zero(), new GridBounds(hP, hP2));
			IsLogging = false;
		}
	}



	internal class BoundedGrid<T0> {
		private int stride;
		public int originX;
		private int columnCount;
		private T0[] cells;

		/// <summary>
		/// stride is r+2 to add a padding row on each side. An array that is already large enough
		/// is cleared and reused rather than reallocated.
		/// </summary>
		public void Resize(int q, int r) {
			r += 2;
			if (cells == null || cells.Length < q * r) {
				cells = new T0[q * r];
			} else {
				Clear();
			}
			stride = r;
			columnCount = q;
		}

		public T0 Get(GridPoint2 q) {
				if (q.X < originX) {
					throw new System.IndexOutOfRangeException();
				}
				// For example, stride 12, originX 3 and (5,-1) give index 24. Only an X below
				// originX throws.
				return cells[(q.X - originX) * stride + q.Y + 1];
		}

		public void Set(GridPoint2 q, T0 value) {
				if (q.X < originX) {
					throw new System.IndexOutOfRangeException();
				}
				cells[(q.X - originX) * stride + q.Y + 1] = value;
		}

		public void Clear() {
			System.Array.Clear(cells, 0, cells.Length);
		}

		/// <summary>
		/// Valid rows run from -1 up to the height given to Resize.
		/// </summary>
		public bool InBounds(GridPoint2 q) {
			if (q.X >= originX && q.X - originX < columnCount && q.Y >= -1) {
				return q.Y < stride - 1;
			}
			return false;
		}
	}
}
