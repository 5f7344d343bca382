/*
 * Gathers per-particle instance data into a fixed array of at most 5500 entries and draws it in
 * one instanced call. The effect's geometry is bound as stream 0 and a dynamic vertex buffer as
 * stream 1, which advances once per instance. AddParticle and EmitParticle fill the array. Render
 * uploads it only after a change, and Reset rewinds the count so the next batch overwrites old
 * entries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Support;
using Layout;

namespace Contracts
{
	class ParticleBatcher
	{
		private int count = 0;
		private InstancedVertex[] instances = new InstancedVertex[MaxInstances];

		private Profiles.ParticleEffect effect;
		protected GraphicsDevice Device;

		private VertexBuffer instanceBuffer;
		private VertexBufferBinding geometryBinding;
		private VertexBufferBinding instanceBinding;

		/// <summary>
		/// Set by every successful add, so Render copies the array to the GPU only when it changed
		/// since the last upload.
		/// </summary>
		private bool dirty = false;

		private const int MaxInstances = 5500;

		public ParticleBatcher(GraphicsDevice device)
		{
			Device = device;

			effect  = new Profiles.ParticleEffect(Device, new Vector3(0, 0, 0.5f), new Vector3(1, 1, 1f), Color.White);
			instanceBuffer  = new DynamicVertexBuffer(Device, typeof(InstancedVertex), MaxInstances, BufferUsage.WriteOnly);

			geometryBinding = new VertexBufferBinding(effect.GetVertexBuffer(), 0, 0);
			instanceBinding = new VertexBufferBinding(instanceBuffer, 0, 1);
		}

		public void	Dispose2()
		{
			instanceBuffer.Dispose();
			effect.DisposeBuffers();
		}

		public void Reset()
		{
			count = 0;
		}


		public void DrawBatches(BlueprintRenderer renderer, ParticleEmitter emitter)
		{
			// An emitter with a source note draws each particle through that note, so none of its
			// particles enter this batch.
			if(emitter.sourceNote != null)
			{
				foreach (Particle fragment in emitter.Particles)
					emitter.sourceNote.DrawInstance(renderer, fragment.data);
			}
			else
			{
				foreach (Particle fragment in emitter.Particles)
					AddParticle(fragment.data);
			}
		}


		public void AddParticle(InstancedVertex vertex)
		{
			// Adds past the limit are dropped silently; the array never grows.
			if (count >= MaxInstances)
				return;

			instances[count] = vertex;
			count++;

			dirty = true;
		}

		public void EmitParticle(Matrix world, Vector4 tint, Permissions flags)
		{
			if (count >= MaxInstances)
				return;

			// Alpha is 0.00001 by default and 0.7 with Option1. It becomes 0 whenever Option4 is
			// clear and the zoom level is above zero, which also overrides Option1.
			float rod = 0.00001f;
			if((flags & Permissions.Option1) != 0)
				rod = 0.7f;

			if((flags & Permissions.Option4) == 0)
				if(Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
					rod = 0;

			instances[count].World = world;
			instances[count].Alpha = rod;

			if((flags & Permissions.Option2) != 0)
			{
				tint.W = 0.4f;
				instances[count].Tint = tint;
			}
			else
				instances[count].Tint = tint;

				

			count++;
			dirty = true;
		}

		public void Render(BlueprintRenderer renderer, EffectTechnique technique)
		{
			if (count == 0)
				return;

			if(dirty)
			{
				// Only the first count entries are copied. A batch of 3 uploads 3 instances, and
				// older data past them stays unused.
				instanceBuffer.SetData<InstancedVertex>(instances, 0, count);
				dirty = false;
			}

			App.Contracts.VertexBufferExtensions.SetTwoVertexBuffers(Device, geometryBinding, instanceBinding);
			Device.Indices = effect.GetIndexBuffer();

			renderer.ApplyColorParameters(Matrix.Identity, technique, false, Vector4.One);
			renderer.Effect.CurrentTechnique.Passes[0].Apply();

			App.Contracts.GraphicsDeviceExtensions.DrawInstanced(Device, PrimitiveType.TriangleList, 0, 0, effect.GetPrimitiveCount(), count);
		}
	}
}
