/*
 * A timed bomb: Arm starts a countdown, and each Apply advances it. When the countdown expires the
 * projectile explodes once and removes itself, unless it sits under a CannonShot inside the zoom
 * area, in which case it is removed without exploding. While counting down it flips a
 * pending-override flag ever faster, emits embers and adds two lights. The explosion chops or
 * mines outer property objects, shatters accepting non-worker objects, spawns a TentacleStrike and
 * reports the shattered objects through OnSplash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Game.Terrain
{
	public class ExplodingProjectile : SceneObject, IMovement, Scripting.IUpdatable, IRenderable
	{
		protected Sender DrawBinding;

		[TimelineField]
		public int BlastSize = 2;

		/// <summary>
		/// Also serves as the countdown duration: the constructor and SetRadius both pass it to
		/// Cooldown.
		/// </summary>
		[TimelineField]
		private float radius = 3f;

		public StatisticsBatchHandler OnSplash;

		protected Countdown Cooldown;

		protected Contracts.ParticleEmitter Emitter;

		protected bool HasExploded;

		private Kind marker;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(DrawBinding, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		public float GetRadius()
		{
			return radius;
		}

		public void SetRadius(float q)
		{
			// Only a changed value updates the countdown duration.
			if (radius != q)
			{
				radius = q;
				Cooldown.Duration = q;
			}
		}

		public bool IsReady()
		{
			return Cooldown.IsExpired;
		}

		public bool ShouldUseAltStatus()
		{
			return Cooldown.IsRunning;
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
			// Binds the countdown's sampler for replication; Serialize pushes it, so Initialize
			// must run before serializing.
			DrawBinding = Cooldown.Sampler;
		}

		public ExplodingProjectile()
			: base(false, Priority.Medium, Switch.On)
		{
			renderState = GetPrimaryService().LoadModel("Projectile_1");
			Cooldown = new Countdown(GetRadius(), Priority.Medium, null, false);
			Emitter = new Contracts.ParticleEmitter(null, 0.2f);
			Emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Embers);
			Emitter.Scale = Vector3.One * 0.3f;
			// Each ember lives between 0.4 and 0.8, taken from the random source.
			Emitter.lifeFunc = ((Loader q) => 0.4f + 0.4f * (float)q.NextDouble());
			Emitter.sizeFunc = ((Loader q) => Vector3.One * 0.2f);
		}

		public virtual void Arm()
		{
			Cooldown.Start();
		}

		public void Disarm()
		{
			Cooldown.Stop();
		}

		public virtual void Apply(UpdateContext q)
		{
			Cooldown.ApplyState(q);
			// This check comes before the expiry branch, so a projectile in that state is removed
			// even if its countdown has finished.
			if (base.Parent is CannonShot && base.IsInZoomArea)
			{
				Destroy(false);
			}
			else if (Cooldown.IsExpired && !HasExploded)
			{
				// Set before Explode so that a second Apply before removal cannot explode again.
				HasExploded = true;
				Explode(q.Input);
				Destroy(false);
			}
		}

		protected virtual void Explode(TrackMap q)
		{
			List<SceneObject> list = FindNearby(WorldPosition, BlastSize);
			// Outer threshold: BlastSize 2 gives (2 - 0.8)^2 = 1.44, which is a distance of 1.2.
			float num = (float)BlastSize - 0.8f;
			num *= num;
			List<Pair<SceneObject, Vector3>> list2 = new List<Pair<SceneObject, Vector3>>();
			foreach (SceneObject item in list)
			{
				Vector3 dCV = item.WorldPosition;
				// Property objects at least that far away take two chops or two mining hits and
				// are then skipped; nearer property objects fall through to the shatter check
				// instead.
				if ((dCV - WorldPosition).LengthSquared() >= num)
				{
					PropertyState pS;
                    if (ObjectLookup.TryCast<PropertyState, SceneObject>(item, out pS))
					{
                        pS.ChopOnce();
                        pS.ChopOnce();
						continue;
					}
					ObjectProperty objectProperty;
					if (ObjectLookup.TryCast<ObjectProperty, SceneObject>(item, out objectProperty))
					{
                        objectProperty.Mine();
                        objectProperty.Mine();
						continue;
					}
				}
				// Workers are never shattered here; the TentacleStrike handles them.
				if (!(item is Worker) && item.CanAcceptItem(q))
				{
					list2.Add(new Pair<SceneObject, Vector3>(item, dCV));
				}
			}
			AddChild(new TentacleStrike(WorldPosition, BlastSize));
			foreach (Pair<SceneObject, Vector3> item2 in list2)
			{
				SceneObject cka = item2.First;
				Vector3 ckB = item2.Second;
				AddChild(new ModelExplosion(cka.RenderState.GetMesh(), ckB, cka.Velocity(), cka.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
			}
			// OnSplash receives only the shattered objects, not the chopped or mined ones.
			OnSplash?.Invoke(list2.Select((Pair<SceneObject, Vector3> q) => q.First).ToList());
		}

		protected virtual Vector3 GetCenter()
		{
			return WorldPosition;
		}

		protected virtual Vector3 GetTargetPoint()
		{
			return WorldPosition;
		}

		public void Trigger()
		{
			Cooldown.Reset(true);
		}

		public override void Add(FrameContext q)
		{
			base.Add(q);
			Marker = q.Input.GetSelectionInfo(WorldPosition);
			if (Cooldown.IsRunning)
			{
				// exp grows with the elapsed fraction, so the sine changes sign ever faster; at
				// fraction 0 the value is sin(1), about 0.84, so the flag starts on.
				if ((float)Math.Sin(Math.Exp(Cooldown.GetElapsedFraction() * 4f)) > 0f)
				{
					base.HasPendingOverride = true;
				}
				else
				{
					base.HasPendingOverride = false;
				}
				// A stopped emitter is restarted this frame and updated only from the next frame
				// on.
				if (!Emitter.IsActive)
				{
					Emitter.Restart();
					return;
				}
				Emitter.Position = GetTargetPoint();
				Emitter.Update(q, true);
			}
			else
			{
				base.HasPendingOverride = false;
			}
		}

		public override void Remove(FrameContext q)
		{
			if (Cooldown.IsRunning)
			{
				// Draws the emitter only while the countdown runs, before the base removal pass.
				Emitter.Draw(q.Input2);
			}
			base.Remove(q);
		}

		public void Draw(Blueprint q, float r)
		{
			if (Emitter.IsActive && !IsReady())
			{
				Vector3 vector = WorldPosition;
				Vector3 position = GameContext.GetCurrent().GetViewManager().Camera.ProjectToGround(vector);
				q.AddLight(position, 0f, 1.275f, r * 0.9f);
				float z = vector.Z;
                // Heights at or above zero are flattened onto the ground for the second light,
                // while the original height still feeds its values.
                if (z >= 0f)
				{
					vector.Z = 0f;
				}
				q.AddLight(vector, 0f, 0.85f + z, r / z);
			}
		}
	}
}
