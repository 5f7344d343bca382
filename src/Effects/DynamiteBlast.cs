/*
 * Applies a one-shot explosion at a fixed center and radius. On its first update it plays a sound
 * and finds owned workers inside the circle, giving each a ModelExplosion. It then starts a red
 * burst emitter and destroys itself. Center and radius are carried by two senders that Initialize
 * creates and Serialize pushes. The nested context class carries the owner, the update input and
 * the squared radius into the area query callback.
 */
using App.Contracts;
using Callbacks;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Microsoft.Xna.Framework;
namespace Effects
{
	public class DynamiteBlast : Context, IScalable, IUpdatable
	{
		private sealed class DynamiteBlastContext
		{
			public DynamiteBlast Owner;

			public UpdateContext Input;

			public float RadiusSquared;

			internal bool ApplyBlastTo(IEntity entity)
			{
				Vector3 position = entity.WorldPosition;
				float distanceSquared = (position - Owner.center).LengthSquared();
				// The area query covers a square of side twice the radius, so this
				// squared-distance test trims it to a circle, measured on all three axes. The
				// callback returns true for every entity, whether it was hit or not.
				if (entity is Worker && (entity as Context).IsOwner && distanceSquared < RadiusSquared && (entity as Worker).CanAcceptItem(Input.Input))
				{
					Owner.AddChild(new ModelExplosion((entity as Worker).RenderState.GetMesh(), position, entity.Velocity(), entity.Position()));
				}
				return true;
			}
		}

		private Sender centerSync;

		private Sender radiusSync;

		private Vector3 center;

		private float radius;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(centerSync, radiusSync, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			centerSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				Vector3 center = (context as DynamiteBlast).center;
				return center;
			}, delegate(Context context, Vector3 value)
			{
				(context as DynamiteBlast).center = value;
			});
			radiusSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				float radius = (context as DynamiteBlast).radius;
				return radius;
			}, delegate(Context context, float value)
			{
				(context as DynamiteBlast).radius = value;
			});
		}

		public DynamiteBlast(Vector3 center, float radius)
			: base(Switch.On)
		{
			this.center = center;
			this.radius = radius;
		}

		public int Scale()
		{
			return 0;
		}

		public void Resize(UpdateContext update)
		{
			DynamiteBlastContext context = new DynamiteBlastContext();
			context.Owner = this;
			context.Input = update;
			GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_dynamite_explosion", center, context.Input.Input.GetSelectionInfo(center));
			AreaQuery area = new AreaQuery(new Vector2(center.X, center.Y), 2f * radius, 2f * radius);
			context.RadiusSquared = radius * radius;
			Query(context.ApplyBlastTo, ref area);
			Contracts.ParticleEmitter emitter = new Contracts.ParticleEmitter(null, 0.2f);
			// Z is raised to at least 0.01 only after the sound and the query have used the
			// original center, and the clamp changes the stored field itself.
			if (center.Z < 0.01f)
			{
				center.Z = 0.01f;
			}
			// A radius of 2.5 or less picks the small burst: a Dynamite with fuse count 0 passes
			// radius 2 and gets it, while count 1 passes 3 and gets the full one.
			emitter.SetMode((radius <= 2.5f) ? Contracts.ParticleEmitter.EmitterMode.SmallRedBurst : Contracts.ParticleEmitter.EmitterMode.RedBurst);
			emitter.Position = center;
			emitter.Restart();
			AddChild(new Emitter(emitter, true));
			// The blast removes itself in the same update that set it off, so it acts only once.
			Destroy(false);
		}
	}
}
