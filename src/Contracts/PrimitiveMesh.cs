/*
 * Base for meshes whose subclasses fill the vertex buffer, the index buffer and the triangle
 * count. It exposes them and draws them as one indexed triangle list through the blueprint
 * renderer, passing on the caller's matrix and shadow flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Contracts;
using Discord;
using Support;

namespace Contracts
{
    public abstract class PrimitiveMesh
    {
        [System.Runtime.CompilerServices.SpecialName]
        public VertexBuffer GetVertexBuffer()
        {
            return this.Vertices;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public IndexBuffer GetIndexBuffer()
        {
            return this.Indices;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetPrimitiveCount()
        {
            return this.TriangleCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected float GetScale()
        {
            return 1f;
        }

        public void DisposeBuffers()
        {
            // Both buffers are unusable afterwards, so Draw must not follow this call.
            this.Vertices.Dispose();
            this.Indices.Dispose();
        }

        public void Draw(Matrix p, BlueprintRenderer gameData, Permissions shadow)
        {
            // The stored triangle count is the only size passed; it must agree with what the
            // subclass wrote into the buffers.
            gameData.DrawIndexed(this.Vertices, this.Indices, p, PrimitiveType.TriangleList, 0, 0, this.TriangleCount, shadow);
        }

        protected VertexBuffer Vertices;

        protected IndexBuffer Indices;

        protected int TriangleCount;
    }
}
