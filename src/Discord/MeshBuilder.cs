/*
 * Accumulates a triangle list of coloured vertices plus an index list, answers bounds and extent
 * queries, samples random surface points, and exports OBJ text. Every AddVertex call appends a
 * fresh vertex with its own index, so triangles added through the AddTriangle and AddQuad variants
 * never share vertices. AddMesh appends another builder's vertices and offsets its indices.
 * Indices start as 16-bit values and switch to 32-bit once one exceeds 32767. The sampling area
 * table is built on the first SamplePoint call from the triangles present at that moment, and it
 * is not rebuilt afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Contracts;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
namespace Discord
{
	public class MeshBuilder
	{
		private List<short> shortIndices;

		private List<int> intIndices;

		private List<ColoredVertex> vertices;

		private int vertexOffset;
		private int triangleCount;
		private WeightedTriangleTable areaTable;

		public string Name;

		public List<ColoredVertex> GetVertices()
		{
			return vertices;
		}

		/// <summary>
		/// Returns true while the builder is still on short indices
		/// (intIndices == null).
		/// </summary>
		public bool UsesShortIndices()
		{
			return intIndices == null;
		}

		public List<short> GetShortIndices()
		{
			return shortIndices;
		}

		public List<int> GetIntIndices()
		{
			return intIndices;
		}

		public MeshBuilder(int vertexCount = 0)
		{
			vertices = new List<ColoredVertex>();
			shortIndices = new List<short>();
		}

		private int GetIndex(int i)
		{
			if (!UsesShortIndices())
			{
				return intIndices[i];
			}
			return shortIndices[i];
		}

		public int GetIndexCount()
		{
			if (!UsesShortIndices())
			{
				return intIndices.Count;
			}
			return shortIndices.Count;
		}

		private void AddIndex(int index)
		{
			if (!UsesShortIndices())
			{
				intIndices.Add(index);
				return;
			}
			// The switch is one-way: existing short indices are copied into a new int list and
			// shortIndices is dropped, so UsesShortIndices stays false from then on. Indices 0 to
			// 32767 fit in short; adding 32768 triggers the copy.
			if (index > 32767)
			{
				intIndices = new List<int>(shortIndices.Count);
				for (var i = 0; i < shortIndices.Count; i++)
				{
					intIndices.Add(shortIndices[i]);
				}
				shortIndices = null;
				intIndices.Add(index);
				return;
			}
			shortIndices.Add((short)index);
		}

		private void BeforeAddVertex()
		{
		}

		private void BuildAreaTable()
		{
			areaTable = new WeightedTriangleTable();
			var num2 = GetIndexCount() / 3;
			for (var i = 0; i < num2; i++)
			{
				var aVM = vertices[GetIndex(i * 3)].Position;
				var aVM2 = vertices[GetIndex(i * 3 + 1)].Position;
				var aVM3 = vertices[GetIndex(i * 3 + 2)].Position;
				// Triangle area is half the length of the cross product. For A=(0,0,0), B=(1,0,0),
				// C=(0,1,0) the cross product is (0,0,1), so the weight is 0.5.
				var num3 = Vector3.Cross(aVM2 - aVM, aVM3 - aVM).Length() / 2f;
				areaTable.AddWeight(num3);
			}
			areaTable.BuildCumulative();
		}

		public BoundingBox GetBounds()
		{
			return BoundingBox.CreateFromPoints(from i in GetVertices()
			select i.Position);
		}

		public void GetExtents(Matrix world, out Vector3 min, out Vector3 max)
		{
			// Min and max are seeded with the first vertex, so at least one vertex is required; an
			// empty list throws from the indexer. GetZExtent and GetXExtent seed the same way.
			max = Vector3.Transform(vertices[0].Position, world);
			min = Vector3.Transform(vertices[0].Position, world);
			foreach (var vertex in vertices)
			{
				var vector = Vector3.Transform(vertex.Position, world);
				max = Vector3.Max(vector, max);
				min = Vector3.Min(vector, min);
			}
		}

		public float GetZExtent(Matrix world)
		{
			var num = Vector3.Transform(vertices[0].Position, world).Z;
			var num2 = Vector3.Transform(vertices[0].Position, world).Z;
			foreach (var vertex in vertices)
			{
				var vector = Vector3.Transform(vertex.Position, world);
				num = Math.Max(vector.Z, num);
				num2 = Math.Min(vector.Z, num2);
			}
			return num - num2;
		}

		public float GetXExtent(Matrix world)
		{
			var num = Vector3.Transform(vertices[0].Position, world).X;
			var num2 = Vector3.Transform(vertices[0].Position, world).X;
			foreach (var vertex in vertices)
			{
				var vector = Vector3.Transform(vertex.Position, world);
				num = Math.Max(vector.X, num);
				num2 = Math.Min(vector.X, num2);
			}
			return num - num2;
		}

		public ColoredVertex SamplePoint(Loader distances)
		{
			if (areaTable == null)
			{
				BuildAreaTable();
			}
			var num = areaTable.PickIndex(distances);
			// The triangle index comes from the area-weighted table. Taking the square root of the
			// first random number spreads points evenly over the triangle rather than bunching
			// them near A.
			var num2 = (float)Math.Sqrt(distances.NextDouble());
			var num3 = (float)distances.NextDouble();
			var aVM = vertices[GetIndex(num * 3)].Position;
			var aVM2 = vertices[GetIndex(num * 3 + 1)].Position;
			var aVM3 = vertices[GetIndex(num * 3 + 2)].Position;
			// Barycentric blend: r1=0 gives A, r1=1 with r2=0 gives B, and r1=r2=1 gives C. The
			// result has a zero normal and takes the tint of the triangle's first corner.
			return new ColoredVertex((1f - num2) * aVM + num2 * (1f - num3) * aVM2 + num3 * num2 * aVM3, Vector3.Zero, vertices[GetIndex(num * 3)].Tint);
		}

		private Vector3 RoundPosition(Vector3 vt)
		{
			// Rounding to one decimal lets nearly equal positions share a key; 1.04 and 0.96 both
			// become 1.0.
			var x = (float)Math.Round(vt.X, 1);
			var y = (float)Math.Round(vt.Y, 1);
			var z = (float)Math.Round(vt.Z, 1);
			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Groups vertices whose rounded positions match. Every vertex in a group is then moved to
		/// the group's mean of position plus amount times unit normal, while the stored normals
		/// stay as they were.
		/// </summary>
		public void SmoothNormals(float amount)
		{
			var dictionary = new Dictionary<Vector3, List<int>>();
			var num = 0;
			foreach (var vertex in vertices)
			{
				var key = RoundPosition(vertex.Position);
				if (!dictionary.ContainsKey(key))
				{
					dictionary[key] = new List<int>();
				}
				dictionary[key].Add(num);
				num++;
			}
			foreach (var list in dictionary.Values)
			{
				var vector = Vector3.Zero;
				foreach (var num2 in list)
				{
					var vector2 = vertices[num2].Normal;
					vector2.Normalize();
					vector += vector2 * amount + vertices[num2].Position;
				}
				vector /= list.Count;
				foreach (var num3 in list)
				{
					var vertex2 = vertices[num3];
					vertices[num3] = new ColoredVertex(vector, vertex2.Normal, vertex2.Tint);
				}
			}
		}

		public MeshBuilder Clone()
		{
			// The clone gets its own index and vertex lists and a name with an apostrophe
			// appended. The area table is not copied, so the clone rebuilds it on its first
			// sample.
			var kc = new MeshBuilder();
			kc.Name = Name + "'";
			if (UsesShortIndices())
			{
				kc.shortIndices.AddRange(shortIndices);
			}
			else
			{
				// A new builder starts with short indices, so an int-index source needs a new int
				// list; that makes the clone report int indices too.
				kc.intIndices = new List<int>();
				kc.intIndices.AddRange(intIndices);
			}
			kc.vertices.AddRange(vertices);
			return kc;
		}

		public void AddQuad(Vector3 pointRight, Vector3 pointUp, Vector3 pointDown, Vector3 pointBack, Color color)
		{
			AddTriangle(pointRight, pointUp, pointDown, color);
			AddTriangle(pointBack, pointRight, pointDown, color);
		}

		public void AddTriangle(Vector3 point1, Vector3 point2, Vector3 point3, Color color)
		{
			// This is an unnormalised face normal. For (0,0,0), (1,0,0), (0,1,0) the cross product
			// is (0,0,1) and its negation is (0,0,-1), so counter-clockwise winding in XY faces
			// -Z.
			var aVN = -Vector3.Cross(point1 - point2, point1 - point3);
			AddVertex(point1, color, aVN);
			AddVertex(point2, color, aVN);
			AddVertex(point3, color, aVN);
			triangleCount++;
		}

		public void AddShadedQuad(Vector3 pointRight, Vector3 pointUp, Vector3 pointDown, Vector3 pointBack, Color color, bool addTransparency)
		{
			// Each corner keeps different channels: right keeps red, up keeps blue, down keeps
			// green and blue, and back keeps red and green. Right and up get alpha A/2 plus b; the
			// others get just b. With A=255 and transparency on, that is 127+128=255.
			var b = (byte)(addTransparency ? 128 : 0);
			var color2 = new Color(color.R, 0, 0, (int)color.A / 2 + (int)b);
			var color3 = new Color(color.R, color.G, 0, (int)b);
			var color4 = new Color(0, color.G, color.B, (int)b);
			var color5 = new Color(0, 0, color.B, (int)color.A / 2 + (int)b);
			AddTriangleWithColors(pointRight, pointUp, pointDown, color2, color5, color4);
			AddTriangleWithColors(pointBack, pointRight, pointDown, color3, color2, color4);
		}

		public void AddTriangleWithColors(Vector3 p1, Vector3 p2, Vector3 p3, Color color1, Color color2, Color color3)
		{
			var aVN = -Vector3.Cross(p1 - p2, p1 - p3);
			AddVertex(p1, color1, aVN);
			AddVertex(p2, color2, aVN);
			AddVertex(p3, color3, aVN);
			triangleCount++;
		}

		private void AddVertex(Vector3 point, Color color, Vector3 normal)
		{
			BeforeAddVertex();
			var count = vertices.Count + vertexOffset;
			var item = new ColoredVertex(point, normal, color);
			vertices.Add(item);
			AddIndex(count);
		}

		public void AddMesh(MeshNode model, Matrix transform, bool flatten = false)
		{
			if (model.GetMeshData() == null)
			{
				return;
			}
			// Source indices are shifted by the vertex count before appending. With 6 vertices
			// already here, source index 2 becomes 8.
			var count = vertices.Count + vertexOffset;
			var sourceVertices = model.GetMeshData().GetVertices();
			// The model's own combined matrix is applied first, then transform.
			var matrix = model.GetCombinedMatrix() * transform;
			ColoredVertex vertex = default;
			foreach (var sourceVertex in sourceVertices)
			{
				vertex.Position = Vector3.Transform(sourceVertex.Position, matrix);
				if (flatten)
				{
					// Z is zeroed after the transform, so flattening happens in the target space.
					vertex.Position.Z = 0f;
				}
				vertex.Normal = Vector3.TransformNormal(sourceVertex.Normal, matrix);
				vertex.Tint = sourceVertex.Tint;
				vertices.Add(vertex);
			}
			if (model.GetMeshData().UsesShortIndices())
			{
				foreach (var num in model.GetMeshData().shortIndices)
				{
					AddIndex(count + (int)num);
				}
			}
			else
			{
				foreach (var num2 in model.GetMeshData().intIndices)
				{
					AddIndex(count + num2);
				}
			}
			triangleCount += model.GetMeshData().GetIndexCount() / 3;
		}

		public BoundingBox GetTransformedBounds(Matrix world)
		{
			if (vertices.Count == 0)
			{
				// An empty mesh gives a default box instead of throwing.
				return default(BoundingBox);
			}
			Vector3? vector;
			vector = default(Vector3?);
			Vector3? right;
			right = default(Vector3?);
			foreach (var vertex in vertices)
			{
				if (vector == null)
				{
					vector = new Vector3?(vertex.Position);
				}
				else
				{
					vector = new Vector3?(Vector3.Min(vertex.Position, vector.Value));
				}
				if (right == null)
				{
					right = new Vector3?(vertex.Position);
				}
				else
				{
					right = new Vector3?(Vector3.Max(vertex.Position, right.Value));
				}
			}
			// Min and max are found in mesh space, and only those two corners are transformed.
			var corner = Vector3.Transform(vector.Value, world);
			var corner2 = Vector3.Transform(right.Value, world);
			return new BoundingBox(corner, corner2);
		}

		public void Flush()
		{
		}

		public void ExportObj(string name, StringBuilder sb, Dictionary<Color, string> colorNameDictionary, ref int numVertices, Matrix world)
		{
			sb.Append("o ");
			sb.Append(name);
			sb.AppendLine();
			foreach (var vertex in vertices)
			{
				// OBJ vertices are written with X negated and Y and Z swapped.
				var vector = Vector3.Transform(vertex.Position, world);
				sb.Append("v ");
				sb.Append(-vector.X);
				sb.Append(" ");
				sb.Append(vector.Z);
				sb.Append(" ");
				sb.Append(vector.Y);
				sb.AppendLine();
			}
			for (var i = 0; i < GetIndexCount() / 3; i++)
			{
				var num = GetIndex(3 * i);
				var num2 = GetIndex(3 * i + 1);
				var num3 = GetIndex(3 * i + 2);
				var vertex2 = vertices[num];
				var text = string.Empty;
				// Each face uses the material of its first vertex's tint. An unseen tint is named
				// Color plus the dictionary's size, so the first new tint in an empty dictionary
				// is Color0.
				if (colorNameDictionary.ContainsKey(vertex2.Tint))
				{
					text = colorNameDictionary[vertex2.Tint];
				}
				else
				{
					text = "Color" + colorNameDictionary.Count.ToString();
					colorNameDictionary[vertex2.Tint] = text;
				}
				sb.Append("usemtl ");
				sb.Append(text);
				sb.AppendLine();
				sb.Append("f ");
				// Face numbers are the local index plus numVertices, so the caller chooses the
				// starting base. numVertices is then advanced by this mesh's vertex count, so
				// later calls continue the same numbering.
				sb.Append(num + numVertices);
				sb.Append(" ");
				sb.Append(num2 + numVertices);
				sb.Append(" ");
				sb.Append(num3 + numVertices);
				sb.AppendLine();
			}
			numVertices += vertices.Count;
		}
	}
}
