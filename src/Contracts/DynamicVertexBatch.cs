/*
 * Collects particle vertices on the CPU and draws them in one instanced call. A shared geometry
 * and index buffer form the shape, and each ParticleVertex is one instance. Callers use Clear,
 * then AddVertex for each particle, then Flush. Flush does not reset the count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
namespace Contracts
{
    internal class DynamicVertexBatch
    {
        private ParticleVertex[] vertices;
        protected GraphicsDevice device;
        private int count;
        /// <summary>
        /// Starts at 1 and grows one slot at a time.
        /// </summary>
        private int capacity = 1;
        private VertexBuffer instanceBuffer;
        private VertexBuffer geometryBuffer;
        private IndexBuffer indexBuffer;
        private VertexBufferBinding geometryBinding;
        private VertexBufferBinding instanceBinding;

        public DynamicVertexBatch(GraphicsDevice graphicsDevice, VertexBuffer geometry, IndexBuffer indices)
        {
            this.device = graphicsDevice;
            this.indexBuffer = indices;
            this.geometryBuffer = geometry;
            this.instanceBuffer = new DynamicVertexBuffer(this.device, typeof(ParticleVertex), this.capacity, BufferUsage.WriteOnly);
            this.vertices = new ParticleVertex[this.capacity];
            // The last argument is the instance frequency: 0 steps the geometry per vertex, and 1
            // steps the instance data once per instance.
            this.geometryBinding = new VertexBufferBinding(geometry, 0, 0);
            this.instanceBinding = new VertexBufferBinding((Microsoft.Xna.Framework.Graphics.VertexBuffer) this.instanceBuffer, 0, 1);
        }

        /// <summary>
        /// Frees only the instance buffer; the geometry and index buffers come from the caller and
        /// are not disposed here.
        /// </summary>
        public void Dispose4()
        {
            this.instanceBuffer.Dispose();
        }

        public void Clear()
        {
            this.count = 0;
        }

        /// <summary>
        /// Grows by exactly one: going from capacity 1 to 3 vertices takes two calls, and each
        /// copies the array and rebuilds the GPU buffer. The binding must be rebuilt too so it
        /// points at the new buffer.
        /// </summary>
        private void Grow()
        {
            int num = this.capacity;
            ParticleVertex[] previous = this.vertices;
            ++this.capacity;
            this.vertices = new ParticleVertex[this.capacity];
            for (int index = 0; index < num; ++index)
                this.vertices[index] = previous[index];
            this.instanceBuffer.Dispose();
            this.instanceBuffer = new DynamicVertexBuffer(this.device, typeof(ParticleVertex), this.capacity, BufferUsage.WriteOnly);
            this.instanceBinding = new VertexBufferBinding((Microsoft.Xna.Framework.Graphics.VertexBuffer) this.instanceBuffer, 0, 1);
        }

        public void AddVertex(Vector3 position, float size, float rotation, float alpha)
        {
            if (this.count >= this.capacity)
            {
                this.Grow();
                if (this.count >= this.capacity)
                    return;
            }
            this.vertices[this.count].Position = position;
            this.vertices[this.count].Size = size;
            this.vertices[this.count].Rotation = rotation;
            this.vertices[this.count].Alpha = alpha;
            ++this.count;
        }

        public void Flush()
        {
            if (this.count == 0)
                return;
            Effect effect = GameContext.GetCurrent().GetViewManager().Effect;
            // Skips drawing when the view manager's effect has been disposed.
            if (effect.IsDisposed)
                return;
            // Uploads only the first count entries, not the whole array.
            this.instanceBuffer.SetData<ParticleVertex>(this.vertices, 0, this.count);
            App.Contracts.VertexBufferExtensions.SetTwoVertexBuffers(this.device, this.geometryBinding, this.instanceBinding);
            this.device.Indices = this.indexBuffer;
            effect.CurrentTechnique.Passes[0].Apply();
            // Draws two primitives from the triangle list, so two triangles from index 0, once for
            // each of the count instances.
            App.Contracts.GraphicsDeviceExtensions.DrawInstanced(this.device, PrimitiveType.TriangleList, 0, 0, 2, this.count);
        }
    }
}
