/*
 * Runs a particle effect over a fixed array of ParticleState slots sized from the settings'
 * MaxParticles. PreUpdate fires spawn bursts from a timer, moves each live particle forward and
 * keeps activeCount equal to the number of live slots. SpawnParticle fills a free slot, and
 * UpdateTransform turns position and rotation into the sprite's world matrix. Once no particles
 * remain and no burst is pending, the emitter can start a child from NextPreset and hold its last
 * particle for OverTime seconds before it destroys itself. Process queues draws for live
 * particles, or only for the held one during that hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Entities;
using Game.Terrain;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;


namespace Screens;

public class ParticleEmitter : Context, ISerializable, IMovement, IUpdatable, IEntityResizer, IAnimatable
{
	private EmitterSettings settings;

	private bool isValid;

	/// <summary>
	/// Fixed capacity; a slot is free while its IsAlive is false.
	/// </summary>
	protected ParticleState[] particles;

	/// <summary>
	/// Must match the number of live slots, because the spawn loop and the slot search rely on it.
	/// </summary>
	private int activeCount;

	private bool isFlagged;

	public Vector3 StartPosition;

	public Vector3 StartRotation;

	/// <summary>
	/// Slot of the most recently spawned particle, used by the follow-up emitter and the hold
	/// phase.
	/// </summary>
	private int lastIndex;

	public SceneObject owner;

	private int spawnCount;

	/// <summary>
	/// Non-null once the hold phase has begun.
	/// </summary>
	private Countdown overTimeCountdown;

	/// <summary>
	/// Round-robin counter for picking models in order.
	/// </summary>
	private int modelCounter;

	public new bool ar()
	{
		return isValid;
	}

	private void SetValid(bool valid)
	{
		isValid = valid;
	}

	public int aS()
	{
		return activeCount;
	}

	private void SetActiveCount(int count)
	{
		activeCount = count;
	}

	public Layer Layer()
	{
		return Scripting.Layer.Back;
	}

	public bool @as()
	{
		return isFlagged;
	}

	protected Loader random = new Loader();

	/// <summary>
	/// Offset added to the owner's position, or the absolute base position when there is no owner.
	/// </summary>
	public Vector3 origin = Vector3.Zero;

	private Countdown spawnTimer = new Countdown(0.2f, Priority.Low, (Action)null, false);

	public ParticleEmitter(EmitterSettings emitterSettings)
		: base(Switch.Off)
	{
		SetValid(true);
		settings = emitterSettings;
		particles = new ParticleState[emitterSettings.MaxParticles];
	}

	/// <summary>
	/// The id must resolve to EmitterSettings, because MaxParticles is read right away.
	/// </summary>
	public ParticleEmitter(string settingsId)
		: base(Switch.Off)
	{
		settings = GameContext.GetCurrent().GetScreenManager().LoadOrDefault(settingsId, (string)null) as EmitterSettings;
		SetValid(true);
		particles = new ParticleState[settings.MaxParticles];
	}

	public void Read(BinaryReader reader)
	{
		string text = reader.ReadString();
		settings = GameContext.GetCurrent().GetScreenManager().LoadOrDefault(text, (string)null) as EmitterSettings;
		// Only the settings id is stored; validity records whether that id resolved.
		SetValid(settings != null);
	}

	public void Write(BinaryWriter writer)
	{
		writer.Write(settings.Id);
	}

	public void Apply(UpdateContext context)
	{
	}

	private Vector3 GetGravity()
	{
		// Default pull is 9 units down the camera's up axis, 3 units on Option5 layers, and 1 unit
		// upward on Option6.
		float strength = -9f;
		SceneObject parent = owner;
		if (parent != null)
		{
			if (parent.GetLayer() == Kind.Option5)
			{
				strength = -3f;
			}
			else if (parent.GetLayer() == Kind.Option6)
			{
				strength = 1f;
			}
		}
		return strength * GameContext.GetCurrent().GetViewManager().Camera.ComputeUpVector();
	}

	protected override void OnAttached()
	{
		base.OnAttached();
		// The first burst comes one timer period after attachment.
		spawnTimer.Start();
	}

	public void PreUpdate(FrameContext frame)
	{
		if ((owner != null) && !owner.IsActive)
		{
			this.Destroy(false);
			return;
		}
		GameTime time = frame.Time;
		if (spawnTimer.IsRunning)
		{
			spawnTimer.Update(time);
			if (spawnTimer.IsExpired)
			{
				spawnTimer.Stop();
				spawnCount++;
				// Normal target adds up to MaxParticlesPerSpawn without exceeding MaxParticles: a
				// max of 5, 5 per spawn and 2 active give 5.
				int target = Math.Min(settings.MaxParticles, aS() + settings.MaxParticlesPerSpawn);
				// Frame length measured in 60 Hz frames; at 6 or more the target becomes
				// MaxParticles × (0.2 + 0.8 × (1 − load/50)), so a load of 6 with MaxParticles 10
				// gives 9, and a load of 50 gives 20%.
				float frameLoad = (float)(frame.Time.ElapsedGameTime.TotalMilliseconds / 16.66659927368164);
				if (frameLoad >= 6f)
				{
					if (frameLoad >= 50f)
					{
						frameLoad = 50f;
					}
					target = (int)((float)settings.MaxParticles * (0.2f + 0.8f * (1f - frameLoad / 50f)));
					if (target <= 0 && settings.MaxParticles > 0)
					{
						target = 1;
					}
				}
				// A target below the active count spawns nothing; each spawn raises activeCount.
				while (aS() < target)
				{
					SpawnParticle(frame);
				}
				// spawnCount reaches NumberOfSpawns after that many bursts, so a value of 3 gives
				// three bursts.
				if (spawnCount < settings.NumberOfSpawns)
				{
					spawnTimer.Start();
				}
			}
		}
		int count = particles.Length;
		for (int i = 0; i < count; i++)
		{
			if (particles[i].IsAlive)
			{
				this.UpdateParticle(ref particles[i], time);
				if (!particles[i].IsAlive)
				{
					int active = aS();
					this.SetActiveCount(active - 1);
				}
			}
		}
		if (aS() == 0 && !spawnTimer.IsRunning)
		{
			if (overTimeCountdown != null)
			{
				if (overTimeCountdown.IsExpired)
				{
					Destroy(false);
					return;
				}
				// The held particle keeps moving even though it is no longer alive.
				this.UpdateParticle(ref particles[lastIndex], time);
				overTimeCountdown.ApplyState((UpdateContext)frame);
				return;
			}
			// Reached only before the hold starts, so the child emitter is created once.
			if (settings.NextPreset != null)
			{
				ParticleEmitter next = settings.NextPreset.CreateEmitter(owner);
				// The child is detached from the owner and starts at the last particle's world
				// position and rotation.
				if (settings.NextCopyLastPosition)
				{
					next.owner = null;
					next.origin = particles[lastIndex].Sprite.World.Translation;
					next.StartRotation = particles[lastIndex].Rotation;
				}
				AddChild((Context)next);
				next.Apply((UpdateContext)frame);
			}
			if (settings.OverTime > 0f)
			{
				overTimeCountdown = new Countdown(settings.OverTime, Priority.Low, (Action)null, false);
				overTimeCountdown.Start();
			}
			else
			{
				this.Destroy(false);
			}
		}
	}

	private void UpdateParticle(ref ParticleState particle, GameTime time)
	{
		float delta = (float)time.ElapsedGameTime.TotalSeconds;
		// Read before Age advances, so this frame's alpha uses the previous age.
		float age = particle.NormalizedAge();
		particle.Age += delta;
		particle.Velocity += settings.Acceleration * delta;
		if (settings.EnableGravity)
		{
			particle.Velocity += GetGravity() * delta;
		}
		if (settings.EnableAmbient)
		{
			// Alpha rises from 0 at birth to 0.4 at death; a normalised age of 0.5 gives 0.3.
			particle.SetAlpha((1f - age * age) * 0.4f);
		}
		particle.Position += particle.Velocity * delta;
		particle.Rotation += settings.RotationSpeed * delta;
		// The matrix is rebuilt only when the particle moves or spins.
		if (particle.Velocity.LengthSquared() > 0f || settings.RotationSpeed.LengthSquared() > 0f)
		{
			this.UpdateTransform(ref particle);
		}
		// Color2's default packed value of 0 disables the blend.
		if (!settings.UseModelColor && settings.Color2.PackedValue > 0)
		{
			particle.SetColor(Microsoft.Xna.Framework.Color.Lerp(settings.Color2, settings.Color1, particle.NormalizedAge()).ToVector4());
		}
		// The caller lowers activeCount; this method does not.
		if (particle.Age > particle.Lifetime)
		{
			particle.IsAlive = false;
		}
	}

	protected virtual void SpawnParticle(UpdateContext context)
	{
		Vector3 vector = StartPosition;
		Microsoft.Xna.Framework.Color color = settings.Color1;
		int index = 0;
		ModelAsset model = null;
		if (settings.UseModelColor)
		{
			// With UseModelColor the colour starts as pure red with Color1's alpha; otherwise
			// Color1 keeps its values, with red capped at 254.
			color = new Microsoft.Xna.Framework.Color(255, 0, 0, (int)color.A);
		}
		else
		{
			color.R = Math.Min((byte)0xfeu, color.R);
		}
		if (settings.Models != null)
		{
			if (settings.RandomModelSelection)
			{
				index = random.NextIntInRange(0, settings.Models.Count);
				model = settings.Models[index];
			}
			else
			{
				// With three models, successive spawns use 0, 1, 2, 0 and so on.
				index = modelCounter++ % settings.Models.Count;
				model = settings.Models[index];
			}
		}
		// Spawns at a sampled mesh point of the chosen model or the owner's RenderState, scaled by
		// Radius unless RandomPosition is set; model is then cleared so the particle is drawn as a
		// sprite.
		if (settings.ModelEmitter)
		{
			model = model ?? owner.RenderState;
			ColoredVertex vertex = model.GetMesh().GetMeshData().SamplePoint(random);
			if (!settings.RandomPosition)
			{
				vector = settings.Radius * vertex.Position;
			}
			if (settings.UseModelColor)
			{
				color = vertex.Tint;
			}
			model = null;
		}
		if (settings.RandomPosition)
		{
			// Offset in X and Y of up to half of Radius each way: Radius 0.5 gives up to ±0.25.
			vector += settings.Radius * new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, 0f);
		}
		Vector3 velocity = settings.Direction;
		if (settings.AddParentDirection)
		{
			// The owner must be a PhysicsBody here.
			velocity += (((object)owner) as PhysicsBody).Velocity2();
		}
		if (settings.RandomDirectionScale != Vector3.Zero)
		{
			float randomX = (float)random.NextDouble();
			float randomY = (float)random.NextDouble();
			float randomZ = (float)random.NextDouble();
			velocity.X += randomX * settings.RandomDirectionScale.X;
			velocity.Y += randomY * settings.RandomDirectionScale.Y;
			velocity.Z += randomZ * settings.RandomDirectionScale.Z;
		}
		if (settings.PositionDirectionScale != Vector3.Zero)
		{
			Vector3 vector2 = Vector3.Normalize(vector);
			velocity += settings.PositionDirectionScale * vector2;
		}
		// Base transform is the origin alone, the owner's position plus origin, or the owner's
		// full transform.
		Matrix matrix = Matrix.CreateTranslation(origin);
		if (owner != null)
		{
			if (settings.TakeParentTransformation)
			{
				matrix = owner.TransformMatrix;
			}
			else
			{
				matrix = Matrix.CreateTranslation(owner.WorldPosition + origin);
			}
		}
		ParticleState particle = default(ParticleState);
		// A min of 0.5, a max of 0.6 and a draw of 0.5 give a lifetime of 0.55 seconds.
		particle.Lifetime = (float)(random.NextDouble() * (settings.MaxLifeTime - settings.MinLifeTime)) + settings.MinLifeTime;
		particle.Position = vector;
		particle.Velocity = velocity;
		particle.IsAlive = true;
		particle.Rotation = StartRotation;
		particle.SetColor(color.ToVector4());
		particle.SetAlpha(settings.FadeAlpha ? (particle.Alpha() + 0.001f) : particle.Alpha());
		particle.Age = 0f;
		particle.World = matrix;
		particle.Model = model;
		UpdateTransform(ref particle);
		int count = particles.Length;
		for (int i = 0; i < count; i++)
		{
			// The search starts at the active count and wraps: with capacity 5 and 2 active, it
			// checks slots 2, 3, 4, 0 and 1.
			int slot = (i + aS()) % count;
			if (!particles[slot].IsAlive)
			{
				particles[slot] = particle;
				index = aS();
				SetActiveCount(index + 1);
				lastIndex = slot;
				return;
			}
		}
		throw new IndexOutOfRangeException();
	}

	private void UpdateTransform(ref ParticleState particle)
	{
		Matrix matrix = particle.World;
		// For sprites only the position is rotated about the base origin, so the scale is not
		// rotated; for models the geometry itself is rotated as well.
		if (particle.Model == null)
		{
			Vector3 position = particle.Position;
			position = Vector3.Transform(position, Matrix.CreateFromYawPitchRoll(particle.Rotation.X, particle.Rotation.Y, particle.Rotation.Z));
			matrix = Matrix.CreateScale(settings.Scale) * Matrix.CreateTranslation(position) * matrix;
		}
		else
		{
			matrix = Matrix.CreateScale(settings.Scale) * Matrix.CreateTranslation(particle.Position) * Matrix.CreateFromYawPitchRoll(particle.Rotation.X, particle.Rotation.Y, particle.Rotation.Z) * matrix;
		}
		if (settings.ModelRotation != Vector3.Zero)
		{
			// Applied first, in the particle's local space.
			matrix = Matrix.CreateFromYawPitchRoll(settings.ModelRotation.X, settings.ModelRotation.Y, settings.ModelRotation.Z) * matrix;
		}
		particle.Sprite.World = matrix;
	}

	private void DrawParticle(int index, FrameContext frame)
	{
		ModelAsset model = particles[index].Model;
		if (model == null)
		{
			particles[index].Sprite.Alpha = 0.0001f;
			frame.Input2.QueueDefaultInstance(particles[index].Sprite);
			return;
		}
		List<MeshNode> list = model.GetFrames();
		// The frame follows life progress, so eight frames at half life give frame 4; the clamp
		// holds the last frame once age reaches lifetime.
		int frameIndex = (int)((1f - particles[index].NormalizedAge()) * (float)list.Count());
		if (frameIndex >= list.Count())
		{
			frameIndex = list.Count() - 1;
		}
		frame.Input2.QueueObjectInstance(list[frameIndex], particles[index].Sprite);
	}

	public void Process(FrameContext frame)
	{
		// During the hold only the last particle is drawn.
		if (overTimeCountdown != null)
		{
			DrawParticle(lastIndex, frame);
			return;
		}
		int count = particles.Length;
		for (int i = 0; i < count; i++)
		{
			if (particles[i].IsAlive)
			{
				DrawParticle(i, frame);
			}
		}
	}
}
