/*
 * Extracts per-vertex positions and normals from raw vertex data in a content stream. The
 * constructor reads a vertex layout through ReadDeclaration, then the vertex count and a block of
 * count times stride bytes. It locates the Vector3 position and normal elements and copies each
 * 12-byte vector out of every vertex into the public arrays. Both arrays hold one entry per
 * vertex, in stream order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Protocols
{
    public class MeshPositions
    {
        private static VertexDeclaration ReadDeclaration(ContentReader reader)
        {
            // The layout is the stride, the element count, and then four ints per element: offset,
            // format, usage and usage index.
            int stride = reader.ReadInt32();
            int num = reader.ReadInt32();
            VertexElement[] array = new VertexElement[num];
            for (int i = 0; i < num; i++)
            {
                int num2 = reader.ReadInt32();
                VertexElementFormat vertexElementFormat = (VertexElementFormat)reader.ReadInt32();
                VertexElementUsage vertexElementUsage = (VertexElementUsage)reader.ReadInt32();
                int usageIndex = reader.ReadInt32();
                array[i] = new VertexElement(num2, vertexElementFormat, vertexElementUsage, usageIndex);
            }
            return new VertexDeclaration(stride, array);
        }

        public MeshPositions(ContentReader reader)
        {
            byte[] array;
            int vertexCount;
            int data;
            VertexDeclaration vertexDeclaration = ReadDeclaration(reader);
            vertexCount = (int)reader.ReadUInt32();
            // Total byte count: 100 vertices with a 32-byte stride read 3200 bytes.
            data = vertexCount * vertexDeclaration.VertexStride;
            array = new byte[data];
            reader.Read(array, 0, data);
            VertexElement vertex;
            // If the layout has no Vector3 normal or position, the default element with offset 0
            // stays in place, and the first 12 bytes of each vertex are read for it.
            vertex = default(VertexElement);
            VertexElement vertex2;
            vertex2 = default(VertexElement);
            Positions = new Vector3[vertexCount];
            Normals = new Vector3[vertexCount];
            foreach (VertexElement element in vertexDeclaration.GetVertexElements())
            {
                // When several elements match, the last one wins.
                if (element.VertexElementFormat == VertexElementFormat.Vector3 && element.VertexElementUsage == VertexElementUsage.Normal)
                {
                    vertex = element;
                }
                else if (element.VertexElementFormat == VertexElementFormat.Vector3 && element.VertexElementUsage == VertexElementUsage.Position)
                {
                    vertex2 = element;
                }
            }
            // Twelve bytes hold three 4-byte floats, one Vector3.
            int num4 = 12;
            VectorBuffer buffer = new VectorBuffer
            {
                Bytes = new byte[num4]
            };
            int j = 0;
            for (int num5 = 0; num5 < data; num5 += vertexDeclaration.VertexStride)
            {
                // Element offsets are relative to the start of each vertex, so each field sits at
                // the vertex start plus its offset.
                System.Buffer.BlockCopy(array, num5 + vertex2.Offset, buffer.Bytes, 0, num4);
                Positions[j] = buffer.Vectors[0];
                System.Buffer.BlockCopy(array, num5 + vertex.Offset, buffer.Bytes, 0, num4);
                Normals[j] = buffer.Vectors[0];
                j++;
            }

            // The declaration is needed only for its stride and offsets, and it is disposed once
            // copying ends.
            vertexDeclaration.Dispose();
        }

        public Vector3[] Positions;

        public Vector3[] Normals;
    }
}
