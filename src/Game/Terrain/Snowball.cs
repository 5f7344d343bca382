/*
 * A thrown ball on a fixed arc: Prepare computes its position from origin, launch velocity and
 * elapsed time, and Apply advances the elapsed time and checks for hits. It ends when anything
 * other than its thrower is within 0.6 of its ground point, or when it drops below height 0.1; in
 * either case it spawns TentacleHitEffects at its position. Origin, velocity, elapsed time and
 * thrower are replicated, and receiving an elapsed time invalidates the transform.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Entities;
using Gameplay;
using Interop2;
using Layout;
using Profiles;
using Rendering;
using Scripting;
using Statistics;

namespace Game.Terrain
{
	public class Snowball : SceneObject, IMovement, Scripting.IUpdatable, IRenderContext
	{
		protected Sender PositionBinding;

		protected Sender VelocityBinding;

		protected Sender ElapsedBinding;

		protected Sender TargetBinding;

		private float elapsed;

		private Vector3 origin;

		private Vector3 velocity;

		private Worker thrower;

		protected Contracts.ParticleEmitter Emitter;

		protected bool IsSpent;

		private Kind marker;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(TargetBinding, ElapsedBinding, VelocityBinding, PositionBinding, updateQueue, worldNotifier, parentNotifier, Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		[Browsable(browsable: false)]
		public Kind Marker
		{
			get
			{
				return marker;
			}
			protected set
			{
				marker = value;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			PositionBinding = LqFactory.Create<Vector3>(Priority.Medium, (Context q) => (q as Snowball).origin, delegate(Context q, Vector3 r)
			{
				(q as Snowball).origin = r;
			});
			VelocityBinding = LqFactory.Create<Vector3>(Priority.Medium, (Context q) => (q as Snowball).velocity, delegate(Context q, Vector3 r)
			{
				(q as Snowball).velocity = r;
			});
			// Elapsed time is synced on the animation clock, and its setter also calls
			// InvalidateMatrix.
			ElapsedBinding = NetSerializers.CreateSender(animationClock, (Context q) => (q as Snowball).elapsed, delegate(Context q, float r)
			{
				(q as Snowball).elapsed = r;
				(q as Snowball).InvalidateMatrix();
			}, () => false);
			TargetBinding = NetSerializers.CreateSender<Worker>(Priority.Medium, (Context q) => (q as Snowball).thrower, delegate(Context q, Worker r)
			{
				(q as Snowball).thrower = r;
			}, FindById);
		}

		public Snowball(Worker q, Vector3 r, Vector3 s)
			: base(false, Priority.Medium, Switch.On)
		{
			renderState = GetPrimaryService().LoadModel("Snowball_1");
			origin = r;
			velocity = s;
			thrower = q;
		}

		public virtual void Apply(UpdateContext q)
		{
			elapsed += (float)q.Time.ElapsedGameTime.TotalSeconds;
			ElapsedBinding.Remove(this);
			// Skips the hit and ground tests once the ball has been removed.
			if (!Removed)
			{
				if (CheckHits(q.Input))
				{
					Destroy(false);
				}
				if (position.Z < 0.1f)
				{
					// A ground hit passes no target, so the effect only plays its sound and the
					// white burst.
					AddChild(new TentacleHitEffect(null, WorldPosition));
					Destroy(false);
				}
			}
		}

		protected virtual bool CheckHits(TrackMap q)
		{
			float r = 0.6f;
			Vector3 s = WorldPosition;
			// The search point is dropped to height zero before the 0.6 radius lookup.
			s.Z = 0f;
			List<SceneObject> list = FindNearby(s, r);
			int u = 0;
			foreach (SceneObject item in list)
			{
				// Skipping the thrower keeps the ball from hitting whoever threw it.
				if (item == thrower)
				{
					continue;
				}
				u++;
				// Only living workers are passed as the target; dead workers and other objects get
				// an effect with no target.
				if (item is Worker && !(item as Worker).IsDead())
				{
					AddChild(new TentacleHitEffect(item as Worker, WorldPosition));
				}
				else
				{
					AddChild(new TentacleHitEffect(null, WorldPosition));
				}
			}
			// Any non-thrower object in range counts as a hit, including those that got a
			// targetless effect.
			if (u > 0)
			{
				return true;
			}
			return false;
		}

        public void Prepare(UpdateContext q)
		{
			// Adds a downward term of 9 times elapsed squared: at elapsed 0.5 the ball sits 2.25
			// below the straight-line path.
			Position2 = origin + velocity * elapsed + elapsed * elapsed * new Vector3(0f, 0f, -9f);
		}

		public override void Add(FrameContext q)
		{
			base.Add(q);
		}

		public override void Remove(FrameContext q)
		{
			base.Remove(q);
		}
	}
}
