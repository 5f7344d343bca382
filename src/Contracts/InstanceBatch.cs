/*
 * Draws many copies of one model part in a single instanced call. Callers reset the batch with
 * Clear, append each copy's world matrix, tint and alpha with AddInstance, then call
 * DrawInstances. DrawInstances uploads the CPU array to a dynamic vertex buffer only when
 * something changed since the last upload. The array and the buffer always share the same
 * capacity; Grow enlarges both and rebinds the buffer.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Discord;
using App.Contracts;

namespace Contracts
{
    internal class InstanceBatch
    {
        public InstanceBatch(GraphicsDevice graphicsDevice, Model model)
        {
            this.Device = graphicsDevice;
            this.model = model;
            this.instanceBuffer = new DynamicVertexBuffer(this.Device, typeof(InstancedVertex), this.capacity, BufferUsage.WriteOnly);
            this.instances = new InstancedVertex[this.capacity];
            // Only the first part of the first mesh is ever used, here and in DrawInstances.
            ModelMeshPart modelMeshPart = model.Meshes[0].MeshParts[0];
            // Frequency 0 makes the model's vertices advance per vertex. The instance binding
            // below uses 1, so it advances once per drawn copy.
            this.modelBinding = new VertexBufferBinding(modelMeshPart.VertexBuffer, modelMeshPart.VertexOffset, 0);
            this.instanceBinding = new VertexBufferBinding(this.instanceBuffer, 0, 1);
        }

        public void ReleaseBuffer()
        {
            this.instanceBuffer.Dispose();
        }

        public IEnumerable<InstancedVertex> GetInstances()
        {
            return this.instances.Take(this.count);
        }

        public void Clear()
        {
            // Only the count is reset; old entries stay in the array and are overwritten by later
            // adds.
            this.count = 0;
        }

        /// <summary>
        /// Capacity grows by one below 10, doubles below 200 and then grows by 10. Starting at 1 it
        /// runs 1, 2, … 10, 20, 40, 80, 160, 320, 330.
        /// </summary>
        private void Grow()
        {
            int num = this.capacity;
            InstancedVertex[] array = this.instances;
            if (this.capacity < 10)
            {
                this.capacity++;
            }
            else if (this.capacity < 200)
            {
                this.capacity *= 2;
            }
            else
            {
                this.capacity += 10;
            }
            this.instances = new InstancedVertex[this.capacity];
            for (int i = 0; i < num; i++)
            {
                this.instances[i] = array[i];
            }
            // The new buffer starts empty, but the caller's add sets dirty, so the whole live
            // range is uploaded at the next draw. The binding must be rebuilt because it referred
            // to the disposed buffer.
            this.instanceBuffer.Dispose();
            this.instanceBuffer = new DynamicVertexBuffer(this.Device, typeof(InstancedVertex), this.capacity, BufferUsage.WriteOnly);
            this.instanceBinding = new VertexBufferBinding(this.instanceBuffer, 0, 1);
        }

        public void AddInstance(Matrix roomTransformation, Vector4 color, Permissions shadow)
        {
            // Alpha starts near zero and becomes 0.7 when Option1 is set. It is forced to 0
            // whenever Option4 is clear and the view zoom is above zero; for example, Option1
            // alone at zoom 1 gives 0.
            float num = 1E-05f;
            if ((shadow & Permissions.Option1) != 0)
            {
                num = 0.7f;
            }
            if ((shadow & Permissions.Option4) == 0 && GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
            {
                num = 0f;
            }
            if (this.count >= this.capacity)
            {
                this.Grow();
            }
            this.instances[this.count].World = roomTransformation;
            this.instances[this.count].Alpha = num;
            // Option2 replaces the tint's W with 0.4; otherwise the colour is stored unchanged.
            if ((shadow & Permissions.Option2) != 0)
            {
                color.W = 0.4f;
                this.instances[this.count].Tint = color;
            }
            else
            {
                this.instances[this.count].Tint = color;
            }
            this.count++;
            this.dirty = true;
        }

        public void AddInstance(InstancedVertex instance)
        {
            if (this.count >= this.capacity)
            {
                this.Grow();
            }
            this.instances[this.count] = instance;
            this.count++;
            this.dirty = true;
        }

        public void DrawInstances(Support.BlueprintRenderer gameData, EffectTechnique effectTechnique)
        {
            if (this.count == 0)
            {
                return;
            }
            if (this.dirty)
            {
                // Only the first count entries are uploaded.
                this.instanceBuffer.SetData<InstancedVertex>(this.instances, 0, this.count);
                this.dirty = false;
            }
            // The root bone transform goes to the effect as the shared model transform, while each
            // copy's placement comes from its own World matrix.
            Matrix transform = this.model.Bones[0].Transform;
            ModelMeshPart modelMeshPart = this.model.Meshes[0].MeshParts[0];
            VertexBufferExtensions.SetTwoVertexBuffers(this.Device, this.modelBinding, this.instanceBinding);
            this.Device.Indices = modelMeshPart.IndexBuffer;
            gameData.ApplyColorParameters(transform, effectTechnique, false, Vector4.One);
            gameData.Effect.CurrentTechnique.Passes[0].Apply();
            // Draws count copies of the part's triangles, starting at the part's index start and
            // vertex offset.
            GraphicsDeviceExtensions.DrawInstanced(this.Device, PrimitiveType.TriangleList, modelMeshPart.VertexOffset, modelMeshPart.StartIndex, modelMeshPart.PrimitiveCount, this.count);
        }

        protected GraphicsDevice Device;

        private Model model;

        private VertexBuffer instanceBuffer;

        private InstancedVertex[] instances;

        private int count;

        private int capacity = 1;

        private VertexBufferBinding modelBinding;

        private VertexBufferBinding instanceBinding;

        private bool dirty;
    }
}
