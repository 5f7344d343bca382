/*
 * One-shot impact effect that does its work on its first update. It plays a hit sound, shatters
 * the target worker's model when the local side owns it and it accepts the hit, spawns a white
 * particle burst at the hit point, then destroys itself. Target and position are replicated
 * through two senders created in Initialize, and the receiving side resolves the worker by id.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Callbacks;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;

namespace Effects
{
	public class TentacleHitEffect : Context, IScalable, IUpdatable
	{
		private Sender positionSync;

		private Sender targetSync;

		private Worker target;

		private Vector3 position;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(targetSync, positionSync, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			// The getter and setter lambdas let the sender read and write this effect's fields,
			// and FindById turns a received id back into a Worker.
			targetSync = NetSerializers.CreateSender<Worker>(Priority.Medium, (Context q) => (q as TentacleHitEffect).target, (Context q, Worker r) => (q as TentacleHitEffect).target = r, FindById);
			positionSync = LqFactory.Create<Vector3>(Priority.Medium, (Context q) => (q as TentacleHitEffect).position, (Context q, Vector3 r) => (q as TentacleHitEffect).position = r);
		}

		public TentacleHitEffect(Worker q, Vector3 r)
			: base(Switch.On)
		{
			target = q;
			position = r;
		}

		public int Scale()
		{
			return 0;
		}

		public void Resize(UpdateContext q)
		{
			GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_tentacle_bullet_hit", position, q.Input.GetSelectionInfo(position), null);
            // Only the owning side spawns the explosion, and a null target skips it entirely.
            if ((Context)target != null && ((Context)target).IsOwner && target.CanAcceptItem(q.Input))
			{
				AddChild(new ModelExplosion(target.RenderState.GetMesh(), target.WorldPosition, target.Velocity(), target.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
			}
			Contracts.ParticleEmitter particleEmitter = new Contracts.ParticleEmitter(null, 0.2f);
			// Keeps the burst at least 0.01 above zero height.
			if (position.Z < 0.01f)
			{
				position.Z = 0.01f;
			}
			particleEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.WhiteBurst);
			particleEmitter.Position = position;
			particleEmitter.Restart();
			AddChild(new Emitter(particleEmitter, true));
			Destroy(false);
		}
	}
}
