/*
 * Per-instance particle data of 24 bytes, holding position, size, rotation and alpha, laid out for
 * the instanced draw in DynamicVertexBatch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Contracts
{
    public struct ParticleVertex : IVertexType
    {
        public Vector3 Position;
        public float Size;
        public float Rotation;
        public float Alpha;

        /// <summary>
        /// Offsets 0, 12, 16 and 20 follow the field order and sizes (a Vector3 is 12 bytes). Each
        /// element uses Color usage indices 1 to 4, which is where the shader reads them from.
        /// Reordering the fields requires matching offsets.
        /// </summary>
        private static readonly VertexDeclaration declaration = new VertexDeclaration(new VertexElement[4]
        {
          new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Color, 1),
          new VertexElement(12, VertexElementFormat.Single, VertexElementUsage.Color, 2),
          new VertexElement(16, VertexElementFormat.Single, VertexElementUsage.Color, 3),
          new VertexElement(20, VertexElementFormat.Single, VertexElementUsage.Color, 4)
        });

        public ParticleVertex(Vector3 position, float size, float rotation, float alpha)
        {
            this.Position = position;
            this.Size = size;
            this.Rotation = rotation;
            this.Alpha = alpha;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
      get
      {
        return declaration;
      }
    }
  }
}
