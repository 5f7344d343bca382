using Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Profiles
{
	/// <summary>
	/// The shared geometry particles are drawn with: one box of the given size around center, in a
	/// single colour, with a normal per face (24 vertices, 12 triangles).
	/// </summary>
	public class ParticleEffect : PrimitiveMesh
	{
		private static readonly Vector3[] FaceNormals =
		{
			Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ
		};

		public ParticleEffect(GraphicsDevice device, Vector3 center, Vector3 size, Color color)
		{
			ColoredVertex[] vertices = new ColoredVertex[24];
			short[] indices = new short[36];
			Vector3 half = size / 2f;
			for (int face = 0; face < 6; face++)
			{
				Vector3 normal = FaceNormals[face];
				// Two axes across the face whose cross product is the normal; the triangles run
				// clockwise seen from outside, the front side under the default culling.
				Vector3 side = new Vector3(normal.Y, normal.Z, normal.X);
				Vector3 up = Vector3.Cross(normal, side);
				for (int corner = 0; corner < 4; corner++)
				{
					float s = (corner == 1 || corner == 2) ? 1f : -1f;
					float u = corner >= 2 ? 1f : -1f;
					vertices[face * 4 + corner] = new ColoredVertex(center + (normal + side * s + up * u) * half, normal, color);
				}
				short first = (short)(face * 4);
				indices[face * 6] = first;
				indices[face * 6 + 1] = (short)(first + 2);
				indices[face * 6 + 2] = (short)(first + 1);
				indices[face * 6 + 3] = first;
				indices[face * 6 + 4] = (short)(first + 3);
				indices[face * 6 + 5] = (short)(first + 2);
			}
			Vertices = new VertexBuffer(device, typeof(ColoredVertex), vertices.Length, BufferUsage.WriteOnly);
			Vertices.SetData(vertices);
			Indices = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
			Indices.SetData(indices);
			TriangleCount = 12;
		}
	}
}
