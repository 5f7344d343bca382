/*
 * Area impact effect that does its work on its first update. It plays a hit sound, shatters every
 * locally owned worker within radius that accepts the hit, spawns a red burst sized by the radius,
 * then destroys itself. Position and radius are replicated through senders set up in Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Contracts;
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
	public class TentacleStrike : Context, IScalable, IUpdatable
	{
		private Sender positionSync;

		private Sender radiusSync;

		private Vector3 position;

		private float radius;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(positionSync, radiusSync, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			positionSync = LqFactory.Create<Vector3>(Priority.Medium, (Context q) => (q as TentacleStrike).position, (Context q, Vector3 r) => (q as TentacleStrike).position = r);
			radiusSync = LqFactory.Create<float>(Priority.Medium, (Context q) => (q as TentacleStrike).radius, (Context q, float r) => (q as TentacleStrike).radius = r);
		}

		public TentacleStrike(Vector3 q, float r)
			: base(Switch.On)
		{
			position = q;
			radius = r;
		}

		public int Scale()
		{
			return 0;
		}

		public void Resize(UpdateContext q)
		{
			GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_tentacle_bullet_hit", position, q.Input.GetSelectionInfo(position), null);
			// Builds a square query box 2 * radius on each side around the impact's ground point;
			// radius 3 gives a 6 by 6 box, and entities in its corners are filtered out by the
			// exact distance test below.
			AreaQuery area = new AreaQuery(new Vector2(position.X, position.Y), 2f * radius, 2f * radius);
			// Compares squared distances to avoid a square root; radius 3 gives a limit of 9.
			float num = radius * radius;
			Query(delegate(IEntity entity)
			{
				Vector3 vector = entity.WorldPosition;
				// Uses the full 3D distance, so an entity high above the impact can fall outside
				// the sphere even though it is inside the box.
				float num2 = (vector - position).LengthSquared();
				if (entity is Worker && ((Context)entity).IsOwner && num2 < num && ((Worker)entity).CanAcceptItem(q.Input))
				{
					AddChild(new ModelExplosion(((Worker)entity).RenderState.GetMesh(), vector, entity.Velocity(), entity.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
				}
				// The callback returns true after every entity, whether or not it was hit.
				return true;
			}, ref area);
			Contracts.ParticleEmitter particleEmitter = new Contracts.ParticleEmitter(null, 0.2f);
			if (position.Z < 0.01f)
			{
				position.Z = 0.01f;
			}
			// A radius of 2.5 or less uses the small burst; for example, an ExplodingProjectile
			// with BlastSize 2 gets the small one.
			particleEmitter.SetMode((radius <= 2.5f) ? Contracts.ParticleEmitter.EmitterMode.SmallRedBurst : Contracts.ParticleEmitter.EmitterMode.RedBurst);
			particleEmitter.Position = position;
			particleEmitter.Restart();
			AddChild(new Emitter(particleEmitter, true));
			Destroy(false);
		}
	}
}
