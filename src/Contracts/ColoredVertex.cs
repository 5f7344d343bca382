/*
 * Vertex layout carrying a position, a packed colour and a normal. The static declaration tells
 * the graphics device how to read each vertex, and the explicit interface property hands that same
 * declaration to buffers built from this type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.CompilerServices;

namespace Contracts
{
    public struct ColoredVertex : IVertexType
    {
        /// <summary>
        /// Offsets follow the field order. The Vector3 position takes 12 bytes and the packed Color
        /// takes 4, so the normal starts at 16 and each vertex is 28 bytes long.
        /// </summary>
        public static readonly VertexDeclaration Declaration = new VertexDeclaration(new VertexElement[]
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
        });

        public Vector3 Position;

        public Color Tint;

        public Vector3 Normal;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            [SpecialName]
            get
            {
                return ColoredVertex.Declaration;
            }
        }

        public ColoredVertex(Vector3 local, Vector3 Normal, Color Color)
        {
            // Assigning default first counts every field as set, which a struct constructor needs
            // before it may use this.
            this = default(ColoredVertex);
            this.Position = local;
            this.Tint = Color;
            this.Normal = Normal;
        }

        public override bool Equals(object obj)
        {
            return obj is ColoredVertex && (((ColoredVertex)obj).Tint == this.Tint && ((ColoredVertex)obj).Normal == this.Normal && ((ColoredVertex)obj).Position == this.Position);
        }

        /// <summary>
        /// Makes the same exact field comparison as Equals, but against loose values, so no struct
        /// has to be built or boxed.
        /// </summary>
        public bool Matches(Vector3 local, Color color, Vector3 normal)
        {
            return color == this.Tint && normal == this.Normal && local == this.Position;
        }
    }
}
