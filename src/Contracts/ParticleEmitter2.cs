/*
 * Builds and draws a small set of puffs around a transform, driven by four direction flags.
 * SpawnForInput replaces the list each call with a main group: puffs pushed toward the flagged
 * directions, or one idle puff. It then adds random diagonal corner puffs. Each Particle2 keeps
 * its size, lifetime and offset and derives its instance world matrix from them and the parent
 * transform. DrawPuffs queues those instances with a shared alpha, and DrawWithFlags queues only
 * their world matrices.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Interop2;
using Layout;

using Profiles;

namespace Contracts
{
	class ParticleEmitter2
	{
		private List<Particle2> puffs = new List<Particle2>();
		public List<Particle2> Puffs() { return puffs; }

		public MeshNode Anchor() { return anchor; }
		public void Anchor(MeshNode node) { anchor = node; }
		private MeshNode anchor;

		private Loader random;
		private Matrix transform;
		public Matrix Transform() { return transform; }
		/// <summary>
		/// Rebuilds every existing puff's world matrix; puffs created later copy the stored
		/// transform in their constructor.
		/// </summary>
		public void Transform(Matrix matrix) { foreach (Particle2 particle in puffs) particle.SetTransform(matrix); transform = matrix; }

		private const float PuffSpread = 0.2f;
		private const int MaxSmallPuffs = 2;
		private const int MaxExtraPuffs = 3;

		private const float IdleChance = 0.15f;
		private const float IdlePuffTime = 0.8f;
		private const float MaxPuffTime = 1.1f;
		private const float CornerChance = 0.7f;
		private const float MinCornerTime = 0.2f;
		private const int CornerTimeSteps = 5;


		private const float PuffSize = 0.7f;
		private const float RestPuffTime = 0.6f;
		private const float MinPuffTime = 0.4f;

		private const int PuffTimeSteps = 9;

		private const float HighlightAlpha = 0.7f;
		private const float MaxCornerTime = 0.6f;

		private const int MinSmallPuffs = 1;
		private const int MinExtraPuffs = 1;





		public ParticleEmitter2(MeshNode node)
		{
			random = Protocols.GameContext.GetCurrent().GetScreenManager().GetService(typeof(ParticleEmitter2));
			Anchor(node);
		}

		public void SpawnForInput(FlagSet flags)
		{
			puffs.Clear();

			if(flags.AnySet())
			{
				// Each flag moves the group by 0.1: FirstFlag -Y, SecondFlag +Y, ThirdFlag +X,
				// FourthFlag -X. FirstFlag with ThirdFlag gives (0.1, -0.1, 0); opposite flags
				// cancel.
				float run = 0.1f;
				Vector3 puP = new Vector3();

				if (flags.FirstFlag) puP.Y -= run;
				if (flags.SecondFlag) puP.Y += run;
				if (flags.ThirdFlag) puP.X += run;
				if (flags.FourthFlag) puP.X -= run;

				SpawnPuffs(puP, MinSmallPuffs);
			}
			else if((float)random.NextDouble() < IdleChance)
			{
				puffs.Add(new Particle2(transform, 1, 1, IdlePuffTime, Vector3.Zero));
			}
			else
			{
				puffs.Add(new Particle2(transform, 1, 1, 0.6f, Vector3.Zero));
			}

			// Corner puffs are tried after every branch, but only flagged directions can produce
			// them.
			float pos = 0.25f;
			SpawnCornerPuffs(pos, flags);
		}

		private void SpawnSmallPuffs()
		{
			int particleCount = random.NextIntInRange(MinSmallPuffs, MaxSmallPuffs);
			SpawnPuffs(Vector3.Zero, particleCount);
		}

		private void SpawnExtraPuffs(Vector3 offset)
		{
			int particleCount = random.NextIntInRange(MinExtraPuffs, MaxExtraPuffs) / 2;
			SpawnPuffs(Vector3.Zero, particleCount);
		}

		private void SpawnPuffs(Vector3 offset, int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				// Each axis gets (draw - 0.5) scaled by PuffSpread. A draw of 0.9 gives 0.4 * 0.2
				// = 0.08 before the group offset is added.
				Vector3 vec = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, 0.0f);
				vec *= PuffSpread;
				vec += offset;

				// Both bounds are PuffSize, so the range is zero and every puff here gets size
				// 0.7.
				float size = RandomRange(PuffSize, PuffSize);
				float time = RandomStep(MinPuffTime, MaxPuffTime, PuffTimeSteps);

				puffs.Add(new Particle2(transform, size, size, time, vec));
			}
		}

		private void SpawnCornerPuffs(float offset, FlagSet flags)
		{
			// Each diagonal corner is tried when either flag next to it is set, and each try
			// succeeds with chance 0.7. A puff of size 0.5 is placed at plus or minus offset on
			// both axes.
			if (flags.FirstFlag || flags.ThirdFlag)
			{
				if ((float)random.NextDouble() < CornerChance)
				{
					Vector3 vec = new Vector3(-offset, offset, 0);
					// Five steps between 0.2 and 0.6 give lifetimes 0.2, 0.3, 0.4, 0.5 or 0.6.
					float time = RandomStep(MinCornerTime, MaxCornerTime, CornerTimeSteps);
					puffs.Add(new Particle2(transform, 0.5f, 0.5f, time, vec));
					
				}
			}


			if (flags.FirstFlag || flags.FourthFlag)
			{
				if ((float)random.NextDouble() < CornerChance)
				{
					Vector3 vec = new Vector3(offset, offset, 0);
					float time = RandomStep(MinCornerTime, MaxCornerTime, CornerTimeSteps);
					puffs.Add(new Particle2(transform, 0.5f, 0.5f, time, vec));
				}
			}

			if (flags.SecondFlag || flags.FourthFlag)
			{
				if ((float)random.NextDouble() < CornerChance)
				{
					Vector3 vec = new Vector3(offset, -offset, 0);
					float time = RandomStep(MinCornerTime, MaxCornerTime, CornerTimeSteps);
					puffs.Add(new Particle2(transform, 0.5f, 0.5f, time, vec));
				}
			}

			if (flags.SecondFlag || flags.ThirdFlag)
			{
				if ((float)random.NextDouble() < CornerChance)
				{
					Vector3 vec = new Vector3(-offset, -offset, 0);
					float time = RandomStep(MinCornerTime, MaxCornerTime, CornerTimeSteps);
					puffs.Add(new Particle2(transform, 0.5f, 0.5f, time, vec));
				}
			}
		}

		public void DrawPuffs(FrameContext frame, bool highlighted)
		{
			float rod = 0;
			// The alpha is written into each puff's instance before it is queued, so every puff
			// shows 0.7 when highlighted and 0 otherwise.
			if(highlighted)
				 rod = HighlightAlpha;

			if (Anchor() != null)
			{
				foreach (Particle2 particle in puffs)
				{
					particle.Instance.Alpha = rod;
					frame.Input2.QueueObjectInstance(Anchor(), particle.Instance);
				}
			}
			else
			{
				foreach (Particle2 particle in puffs)
				{
					particle.Instance.Alpha = rod;
					frame.Input2.QueueDefaultInstance(particle.Instance);
				}
			}
		}

		public void DrawWithFlags(FrameContext frame, Permissions flags)
		{
			foreach (Particle2 particle in puffs)
			{
				// Option128 queues against the anchor's parent instead of the anchor itself.
				if ((flags & Permissions.Option128) != 0)
					frame.Input2.QueueObject(Anchor().GetParent(), particle.Instance.World, flags);
				else
					frame.Input2.QueueObject(Anchor(), particle.Instance.World, flags);

			}
		}

		private float RandomRange(float left, float right)
		{
			return (float)random.NextDouble() * (right - left) + left;
		}

		private float RandomStep(float left, float right, int steps)
		{
			// Maps an integer step onto the range. For steps 9 between 0.4 and 1.1, step 4 gives
			// 0.4 + 0.7 * 4 / 8 = 0.75.
			int rod = random.NextIntBelow(steps);
			return left + (right - left) * ((float)rod / (float)(steps - 1));
		}
	}

	class Particle2
	{
		public InstancedVertex Instance;

		private float lifetime;
		public float Lifetime() { return lifetime; }
		private void SetLifetime(float value) { lifetime = value; }

		private float width;
		public float Width() { return width; }
		private void SetWidth(float value) { width = value; }

		private float height;
		public float Height() { return height; }
		private void SetHeight(float value) { height = value; }

		private Vector3 offset;
		public Vector3 Offset() { return offset; }
		public void SetOffset(Vector3 value) { offset = value; UpdateTransform(); }

		private Matrix transform = Matrix.Identity;
		public Matrix Transform() { return transform; }
		public void SetTransform(Matrix value) { transform = value; UpdateTransform(); }

		public Particle2(Matrix parent, float sizeX, float sizeY, float time, Vector3 position)
		{
			// The parent is stored first, so the UpdateTransform inside SetOffset already uses it.
			// The last call then applies the lifetime, which is set after the offset.
			transform = parent;

			SetWidth(sizeX);
			SetHeight(sizeY);
			SetOffset(position);
			SetLifetime(time);

			Instance = new InstancedVertex();
			// New puffs are opaque red with zero alpha until DrawPuffs sets it.
			Instance.Tint = new Vector4(1, 0, 0, 1);
			Instance.Alpha = 0.0f;

			UpdateTransform();
		}

		protected void UpdateTransform()
		{
			// Depth scale is twice the lifetime, so a lifetime of 0.8 stretches Z by 1.6.
			Vector3 scale = new Vector3(Width(), Height(), Lifetime() * 2.0f);
			Vector3 pos = Offset();

			// Scale first, then offset, then parent transform, following the row-vector order of
			// the framework's matrices.
			Instance.World = Matrix.CreateScale(scale) * Matrix.CreateTranslation(Offset()) * Transform();

			Matrix.CreateScale(ref scale, out Instance.World);
			Matrix.CreateTranslation(ref pos, out Matrix mpsik);
			Matrix.Multiply(ref Instance.World, ref mpsik, out Instance.World);
			Matrix.Multiply(ref Instance.World, ref transform, out Instance.World);
		}
	}
}
