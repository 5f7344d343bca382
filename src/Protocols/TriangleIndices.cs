/*
 * Reads triangle index triples from a content stream into Triangles. The stream holds a flag, a
 * byte count and then that many bytes, and the flag chooses whether the indices come from
 * buffer.Words or buffer.Shorts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Protocols
{
    public class TriangleIndices
    {
        public PointCoordinates[] Triangles;

        public TriangleIndices(ContentReader reader)
        {
            bool re = reader.ReadBoolean();
            int less = reader.ReadInt32();
            byte[] array = new byte[less];
            reader.Read(array, 0, less);
            VectorBuffer buffer = new VectorBuffer { Bytes = array };
            // Allows six bytes per triangle, three 2-byte indices, whatever the flag says, so 36
            // bytes give 6 triangles.
            Triangles = new PointCoordinates[less / (6)];

            for (int i = 0; i != Triangles.Length; i++)
            {
                // Index i*3 is the first of the three values that belong to triangle i.
                Triangles[i].X = !re
                    ?
                    (Int16)buffer.Shorts[i * 3]
                    :
                    buffer.Words[i * 3];
                Triangles[i].Y = !re
                    ?
                    (Int16)buffer.Shorts[i * 3 + 1]
                    :
                    buffer.Words[i * 3 + 1];
                Triangles[i].Z = !re
                    ?
                    (Int16)buffer.Shorts[i * 3 + 2]
                    :
                    buffer.Words[i * 3 + 2];
            }
        }
    }
}
