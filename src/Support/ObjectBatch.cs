using System.Collections.Generic;
using Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Support
{
	/// <summary>
	/// The copies of one mesh queued for a frame, drawn with one instanced call: each copy is a
	/// world matrix and a tint (whose alpha is the copy's alpha).
	/// </summary>
	public class ObjectBatch
	{
		public readonly MeshNode Mesh;

		private readonly List<InstancedVertex> instances = new List<InstancedVertex>();

		private DynamicVertexBuffer instanceBuffer;

		public ObjectBatch(BlueprintRenderer renderer, MeshNode mesh)
		{
			Mesh = mesh;
		}

		public void Add(Matrix world, Permissions flags)
		{
			Add(world, Vector4.One, flags);
		}

		public void Add(Matrix world, Vector4 tint, Permissions flags)
		{
			instances.Add(new InstancedVertex(world, tint, tint.W));
		}

		public void Add(InstancedVertex instance)
		{
			instances.Add(instance);
		}

		public List<InstancedVertex> GetInstances()
		{
			return instances;
		}

		public void Clear()
		{
			instances.Clear();
		}

		/// <summary>
		/// Draws every queued copy with the technique's passes; the instance buffer grows to the
		/// next power of two when it is too small.
		/// </summary>
		public void Draw(BlueprintRenderer renderer, EffectTechnique technique)
		{
			int count = instances.Count;
			if (count == 0)
			{
				return;
			}
			GraphicsDevice device = renderer.Device;
			if (instanceBuffer == null || instanceBuffer.VertexCount < count)
			{
				int size = 16;
				while (size < count)
				{
					size *= 2;
				}
				instanceBuffer?.Dispose();
				instanceBuffer = new DynamicVertexBuffer(device, typeof(InstancedVertex), size, BufferUsage.WriteOnly);
			}
			instanceBuffer.SetData(instances.ToArray(), 0, count, SetDataOptions.Discard);
			device.SetVertexBuffers(new VertexBufferBinding(Mesh.GetVertexBuffer(), 0, 0), new VertexBufferBinding(instanceBuffer, 0, 1));
			device.Indices = Mesh.GetIndexBuffer();
			foreach (EffectPass pass in technique.Passes)
			{
				pass.Apply();
				device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, Mesh.GetPrimitiveCount(), count);
			}
		}
	}
}
