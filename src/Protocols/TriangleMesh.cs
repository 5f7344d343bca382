/*
 * Stores a colored triangle mesh, derives its surface area, enclosed volume and bounds, and
 * samples random points on its surface. Both constructors end with ComputeArea and ComputeVolume,
 * so the area-weighted table is ready before SamplePoint uses it. Indices are 16-bit and read
 * three at a time, each triple naming one triangle in the vertex list. The static readers pull
 * positions and indices straight from a model part's vertex and index buffers, and the bounds
 * methods transform every vertex by the given matrix first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocols
{
    public class TriangleMesh
    {
        private List<Contracts.ColoredVertex> vertices;

        private short[] indices;

        public float TotalArea { get; private set; }

        public float Volume { get; private set; }

        private WeightedTriangleTable weights;

        public TriangleMesh(List<Contracts.ColoredVertex> vertexList, List<short> indexList)
        {
            // The caller's list is kept by reference, so later changes to it reach the mesh.
            vertices = vertexList;
            indices = indexList.ToArray();
            ComputeArea();
            ComputeVolume();
        }

        public TriangleMesh(ModelMeshPart part, Color color)
        {
            Vector3[] array = TriangleMesh.ReadVertexChannel(part, VertexElementUsage.Position);

            // Normals are zero and every vertex gets the same tint.
            vertices = array.Select(v => new Contracts.ColoredVertex(v, Vector3.Zero, color)).ToList();

            indices = new short[part.PrimitiveCount * 3];
            // StartIndex counts indices, and multiplying by 2 converts it to bytes for 16-bit
            // entries.
            part.IndexBuffer.GetData(part.StartIndex * 2, indices, 0, part.PrimitiveCount * 3);

            ComputeArea();

            ComputeVolume();
        }

        private void ComputeArea()
        {
            weights = new WeightedTriangleTable();
            TotalArea = 0f;
            // Trailing indices beyond a multiple of three are ignored.
            for (int i = 0; i < indices.Length / 3; i++)
            {
                Vector3 vector = vertices[indices[i * 3]].Position;
                Vector3 vector2 = vertices[indices[i * 3 + 1]].Position;
                Vector3 vector3 = vertices[indices[i * 3 + 2]].Position;
                // Half the length of the cross product is the triangle's area: (0,0,0), (1,0,0),
                // (0,1,0) give a cross of (0,0,1) and an area of 0.5.
                float num = Vector3.Cross(vector2 - vector, vector3 - vector).Length() / 2f;
                TotalArea += num;
                weights.AddWeight(num);
            }
            // Must run after every AddWeight call so that the table covers every triangle.
            weights.BuildCumulative();
        }

        private void ComputeVolume()
        {
            float num = 0f;
            for (int i = 0; i < indices.Length / 3; i++)
            {
                Vector3 first = vertices[indices[i * 3]].Position;
                Vector3 second = vertices[indices[i * 3 + 1]].Position;
                Vector3 third = vertices[indices[i * 3 + 2]].Position;
                num += SignedVolume(first, second, third);
            }
            // For a closed mesh, the signed tetrahedra from the origin sum to the enclosed volume;
            // taking the absolute value removes the sign that winding order gives.
            Volume = Math.Abs(num);
        }

        /// <summary>
        /// Returns a·(b × c)/6, the signed volume of the tetrahedron spanned by the origin and the
        /// three points.
        /// </summary>
        private float SignedVolume(Vector3 vecArgA0, Vector3 vecArgA1, Vector3 vecArgA2)
        {
            float num = vecArgA2.X * vecArgA1.Y * vecArgA0.Z;
            float num2 = vecArgA1.X * vecArgA2.Y * vecArgA0.Z;
            float num3 = vecArgA2.X * vecArgA0.Y * vecArgA1.Z;
            float num4 = vecArgA0.X * vecArgA2.Y * vecArgA1.Z;
            float num5 = vecArgA1.X * vecArgA0.Y * vecArgA2.Z;
            float num6 = vecArgA0.X * vecArgA1.Y * vecArgA2.Z;
            return 0.16666667f * (-num + num2 + num3 - num4 - num5 + num6);
        }

        public Contracts.ColoredVertex SamplePoint(Profiles.Loader random)
        {
            // Larger triangles are picked proportionally more often.
            int num = weights.PickIndex(random);
            Vector3 first = vertices[indices[num * 3]].Position;
            // Taking the square root of the first draw spreads points evenly over the triangle
            // instead of crowding them toward the first vertex.
            float num2 = (float)Math.Sqrt(random.NextDouble());
            float num3 = (float)random.NextDouble();
            Vector3 second = vertices[indices[num * 3 + 1]].Position;
            Vector3 third = vertices[indices[num * 3 + 2]].Position;
            // The barycentric weights (1 − s), s(1 − t) and s·t sum to 1: s = 0.5 and t = 0.5 give
            // 0.5, 0.25 and 0.25.
            Vector3 position = (1f - num2) * first + num2 * (1f - num3) * second + num3 * num2 * third;
            // The tint comes from the triangle's first vertex.
            return new Contracts.ColoredVertex(position, Vector3.Zero, vertices[indices[num * 3]].Tint);
        }

        public static PointCoordinates[] ReadTriangles(ModelMeshPart part)
        {
            short[] array = new short[part.PrimitiveCount * 3];
            part.IndexBuffer.GetData(part.StartIndex * 2, array, 0, part.PrimitiveCount * 3);
            PointCoordinates[] array2 = new PointCoordinates[part.PrimitiveCount];
            for (int i = 0; i != array2.Length; i++)
            {
                array2[i].X = array[i * 3];
                array2[i].Y = array[i * 3 + 1];
                array2[i].Z = array[i * 3 + 2];
            }
            return array2;
        }

        /// <summary>
        /// Returns null when the part has no Vector3 element with the given usage.
        /// </summary>
        public static Vector3[] ReadVertexChannel(ModelMeshPart part, VertexElementUsage semantic)
        {
            VertexDeclaration vertexDeclaration = part.VertexBuffer.VertexDeclaration;
            VertexElement[] vertexElements = vertexDeclaration.GetVertexElements();
            Func<VertexElement, bool> func = (VertexElement vertexElement) => vertexElement.VertexElementUsage == semantic && vertexElement.VertexElementFormat == VertexElementFormat.Vector3;
            if (!vertexElements.Any(func))
            {
                return null;
            }
            VertexElement vertexElement2 = vertexElements.First(func);
            Vector3[] array = new Vector3[part.NumVertices];
            // A strided read that starts at the part's first vertex plus the element offset and
            // takes one Vector3 per stride.
            part.VertexBuffer.GetData(part.VertexOffset * vertexDeclaration.VertexStride + vertexElement2.Offset, array, 0, array.Length, vertexDeclaration.VertexStride);
            return array;
        }

        public BoundingSphere GetBoundingSphere(Matrix abc)
        {
            // Min and max are seeded with the first vertex, so an empty vertex list throws.
            Vector3 vector = Vector3.Transform(vertices[0].Position, abc);
            Vector3 vector2 = Vector3.Transform(vertices[0].Position, abc);
            foreach (Vector3 item in vertices.Select((Contracts.ColoredVertex vertex) => vertex.Position))
            {
                Vector3 vector3 = Vector3.Transform(item, abc);
                vector = Vector3.Min(vector, vector3);
                vector2 = Vector3.Max(vector2, vector3);
            }
            Vector3 center = (vector2 + vector) / 2f;
            Vector3 vector4 = (vector2 - vector) / 2f;
            // The radius is the largest half-extent of the box: corners (0,0,0) and (2,4,6) give a
            // center of (1,2,3) and a radius of 3.
            float radius = Math.Max(vector4.X, Math.Max(vector4.Y, vector4.Z));
            return new BoundingSphere(center, radius);
        }

        public BoundingBox GetBoundingBox(Matrix m)
        {
            Vector3 vector = Vector3.Transform(vertices[0].Position, m);
            Vector3 vector2 = Vector3.Transform(vertices[0].Position, m);
            foreach (Vector3 item in vertices.Select((Contracts.ColoredVertex vertex) => vertex.Position))
            {
                Vector3 vector3 = Vector3.Transform(item, m);
                vector = Vector3.Min(vector, vector3);
                vector2 = Vector3.Max(vector2, vector3);
            }
            return new BoundingBox(vector, vector2);
        }

        public float GetMaxDepth(Matrix m)
        {
            // Starting at 0 means the result is never negative.
            float num = 0f;
            foreach (Vector3 current in vertices.Select((Contracts.ColoredVertex vertex) => vertex.Position))
            {
                num = Math.Max(Vector3.Transform(current, m).Z, num);
            }
            return num;
        }
    }
}
