/*
 * Turns a mesh into a particle burst. The constructor stores a mesh, origin, size, velocity and
 * emitter preset, and five senders replicate them. The first update builds an emitter from these
 * values, attaches it as a child and destroys this object. The mesh is not sent itself: it travels
 * as an integer index from GetModelIndex and is looked up again on receipt. If that lookup finds
 * nothing, a newly created "Block_1" asset is used. Serialize pushes the senders in a fixed order
 * ending with Slot, so Initialize must have created them first.
 */
using System;
using Callbacks;
using Contracts;
using Layout;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Microsoft.Xna.Framework;
namespace Effects
{
	public class ModelExplosion : Context, IScalable, IUpdatable
	{
		protected Sender OriginSync;

		protected Sender SizeSync;

		protected Sender VelocitySync;

		protected Sender ModelSync;

		protected Sender ShapeSync;

		protected Vector3 Origin;

		protected Vector3 Size;

		protected Vector3 Velocity;

		protected MeshNode Model;

		protected Profiles.ParticleEmitter.EmitterPreset Shape;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(OriginSync, SizeSync, VelocitySync, ModelSync, ShapeSync, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			OriginSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				Vector3 origin = (context as ModelExplosion).Origin;
				return origin;
			}, delegate(Context context, Vector3 value)
			{
				(context as ModelExplosion).Origin = value;
			});
			SizeSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				Vector3 size = (context as ModelExplosion).Size;
				return size;
			}, delegate(Context context, Vector3 value)
			{
				(context as ModelExplosion).Size = value;
			});
			VelocitySync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				Vector3 velocity = (context as ModelExplosion).Velocity;
				return velocity;
			}, delegate(Context context, Vector3 value)
			{
				(context as ModelExplosion).Velocity = value;
			});
			ModelSync = LqFactory.Create(Priority.Medium, GetModelIndex, delegate(Context context, int index)
			{
				// A null lookup result falls back to creating a "Block_1" asset in its idle
				// animation.
				MeshNode model = GameContext.GetCurrent().GetScreenManager().FindSlot(index);
				if (model == null)
				{
					model = GameContext.GetCurrent().GetScreenManager().CreateAsset("Block_1", AnimationData.Type.Idle);
				}
				(context as ModelExplosion).Model = model;
			});
			ShapeSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				Profiles.ParticleEmitter.EmitterPreset shape = (context as ModelExplosion).Shape;
				// The preset travels as a single byte and is cast straight back on receipt.
				return (byte)shape;
			}, delegate(Context context, byte value)
			{
				(context as ModelExplosion).Shape = (Profiles.ParticleEmitter.EmitterPreset)value;
			});
		}

		public ModelExplosion(MeshNode model, Vector3 origin, Vector3 size, Vector3 velocity, Profiles.ParticleEmitter.EmitterPreset shape = Profiles.ParticleEmitter.EmitterPreset.Default)
			: base(Switch.On)
		{
			Origin = origin;
			Velocity = velocity;
			Size = size;
			Model = model;
			Shape = shape;
		}

		public int Scale()
		{
			return 0;
		}

		public virtual void Resize(UpdateContext update)
		{
			// Origin becomes the emitter's Position, Size its Velocity and Velocity its Scale.
			// With no mesh nothing is emitted and an error is logged; either way the object
			// destroys itself after this one update.
			if (Model != null)
			{
				Profiles.ParticleEmitter emitter = new Profiles.ParticleEmitter(Model, Shape);
				emitter.Position = Origin;
				emitter.Velocity = Size;
				emitter.Scale = Velocity;
				emitter.Restart();
				AddChild(new Emitter(emitter, false));
			}
			else
			{
				Log.Write("Error: Invalid ModelExplosion object (model is null)", Log.LogLevel.Error);
			}
			Destroy(false);
		}

		private int GetModelIndex(Context context)
		{
			int result = 0;
			if ((context as ModelExplosion).Model != null)
			{
				result = Model.GetRenderOrder();
			}
			else
			{
				result = GameContext.GetCurrent().GetScreenManager().CreateAsset("Block_1", AnimationData.Type.Idle).GetRenderOrder();
			}
			// The index is capped at the current frame count, so a render order of 40 read while
			// FrameCount is 12 is sent as 12.
			return Math.Min(GameContext.FrameCount, result);
		}
	}
}
