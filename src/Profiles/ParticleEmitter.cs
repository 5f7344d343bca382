/*
 * Configures a mesh-based particle emitter from a preset and spawns particles at random points on
 * the given meshes. Emit stores the mesh list and installs per-preset delegates on the base
 * emitter: lifeFunc picks a lifetime, positionFunc returns the launch velocity, and updateAction
 * applies per-frame forces, terrain contact and, for some presets, shield deflection.
 * SpawnParticle overrides the base spawn step and combines those delegates to initialize each
 * particle. Until Emit has stored a non-empty list, SpawnParticle adds nothing.
 */
using System;
using System.Collections.Generic;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Microsoft.Xna.Framework;
using Statistics;

namespace Profiles
{
  public class ParticleEmitter : Contracts.ParticleEmitter
  {
    /// <summary>
    /// Each pair holds a mesh to sample spawn points from and an optional tint that overrides the
    /// sampled vertex color.
    /// </summary>
    private List<Pair<MeshNode, Vector4?>> meshes;
    public ParticleEmitter(MeshNode mesh, EmitterPreset preset = EmitterPreset.Default)
      : base(null, 0.2f)
    {
      this.Emit(mesh, preset);
    }

    public ParticleEmitter(List<Pair<MeshNode, Vector4?>> meshes, EmitterPreset preset = EmitterPreset.Default)
      : base(null, 0.2f)
    {
      this.Emit(meshes, preset);
    }

    /// <summary>
    /// Leaves meshes null, so nothing spawns until Emit is called.
    /// </summary>
    public ParticleEmitter()
      : base(null, 0.2f) { }

    /// <summary>
    /// Wraps one mesh in a single-entry list with no tint override, so that mesh's vertex colors
    /// tint its particles.
    /// </summary>
    public void Emit(MeshNode mesh, EmitterPreset preset)
    {
      this.Emit(new List<Pair<MeshNode, Vector4?>>()
      {
        PairFactory.Create<MeshNode, Vector4?>(mesh, new Vector4?())
      }, preset);
    }

    /// <summary>
    /// The mesh list and spawn counters are reset before the switch. Delegates a preset does not
    /// assign, such as sizeFunc outside Shower and Vortex, keep whatever the emitter already held,
    /// so a later Emit with another preset can mix them.
    /// </summary>
    public void Emit(List<Pair<MeshNode, Vector4?>> meshes, EmitterPreset preset)
    {
      this.meshes = meshes;
      this.SetEmitterTime(0.0f);
      this.spawnCount = 0;
      this.maxSpawns = 1;
      switch (preset)
      {
        case EmitterPreset.Spray:
          this.SetEmitterTime(0.0f);
          this.spawnCount = 0;
          this.maxSpawns = 1;
          this.lifeFunc = lb => 1f + 2f * (float) this.random.NextDouble();
          // The returned vector becomes the particle's start velocity in SpawnParticle, not its
          // position. x spans [-1.25, 1.25), y [0, 2.5) and z [2, 3), then the vector is turned
          // about Z by Velocity.Z plus up to half a radian either way; draws of 0.5, 0.4 and 0.5
          // give (0, 1, 2.5) before the turn.
          this.positionFunc = (pos, lb) =>
          {
            float spread = 2.5f;
            float x = (float) lb.NextDouble() - 0.5f;
            float y = (float) lb.NextDouble();
            float z = 2f + (float) lb.NextDouble();
            Matrix rotation = Matrix.CreateRotationZ(this.Velocity.Z + (float) (lb.NextDouble() - 0.5));
            return Vector3.Transform(new Vector3(x * spread, y * spread, z), rotation);
          };
          this.updateAction = (io, lb, particle) =>
          {
            particle.acceleration = this.GetGravity();
            particle.Progress();
            // A particle below the tile's total height loses 10 percent of its velocity, has its
            // vertical speed zeroed and is clamped to the surface, so it slides without bouncing.
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float height = io.Input.GetTileAt(tile).GetTotalHeight();
            if (particle.position.Z >= height)
              return;
            particle.velocity *= 0.9f;
            particle.velocity.Z = 0.0f;
            particle.position.Z = height;
          };
          this.capacity = 15;
          break;
        case EmitterPreset.Shower:
        case EmitterPreset.Vortex:
          this.SetEmitterTime(0.0f);
          this.spawnCount = 0;
          this.maxSpawns = 1;
          this.lifeFunc = lb => 2f + 2f * (float) this.random.NextDouble();
          this.positionFunc = (pos, lb) =>
          {
            // Launches outward from the emitter's Position through the sampled point, at a speed
            // in [0, 0.6).
            Vector3 direction = pos - this.Position;
            direction.Normalize();
            return direction * 0.6f * (float) this.random.NextDouble();
          };
          this.updateAction = (io, lb, particle) =>
          {
            particle.acceleration = this.GetGravity();
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float height = io.Input.GetTileAt(tile).GetTotalHeight();
            if (particle.position.Z < height)
            {
              particle.velocity *= 0.9f;
              // Vertical speed is reversed and scaled by 0.05, which gives a faint bounce.
              particle.velocity.Z *= -0.05f;
              particle.position.Z = height;
            }
            else
            {
              if (preset != EmitterPreset.Vortex)
                return;
              for (int index = 0; index < Contracts.ParticleEmitter.SharedParticles.Count; ++index)
              {
                EnergyShield shield = Contracts.ParticleEmitter.SharedParticles[index];
                Vector3 center = Contracts.ParticleEmitter.SharedParticles[index].at();
                Vector3 direction = particle.position - center;
                // A particle within shield.aT() of at() (compared as squares) has its velocity
                // multiplied component-wise by -0.1 times the unit direction. A tangent with
                // non-positive Z is then added, and the particle is placed at distance aT() along
                // that direction. Shields are checked in list order, so each later shield sees the
                // already moved particle.
                if (direction.LengthSquared() <= shield.aT() * shield.aT())
                {
                  direction.Normalize();
                  particle.velocity *= -0.1f * direction;
                  Vector3 tangent = Vector3.Cross(new Vector3(direction.Y, -direction.X, 0.0f), direction);
                  if (tangent.Z > 0.0f)
                    tangent *= -1f;
                  particle.velocity += tangent;
                  particle.position = center + direction * shield.aT();
                }
              }
            }
          };
          this.sizeFunc = lb => Vector3.One * 0.25f;
          this.capacity = 40;
          break;
        case EmitterPreset.Ascend:
          // Ascend alone starts the emitter time at 0.5 and sets maxSpawns to 0.
          this.SetEmitterTime(0.5f);
          this.maxSpawns = 0;
          this.lifeFunc = lb => 4.5f + 0.5f * (float) this.random.NextDouble();
          this.positionFunc = (pos, lb) =>
          {
            float spread = 0.5f;
            float x = (float) lb.NextDouble() - 0.5f;
            float y = (float) lb.NextDouble() - 0.5f;
            float z = (float) lb.NextDouble() - 0.5f;
            // Under downward gravity, z falls in [0.5, 1.5) with x and y within 0.25; otherwise
            // the spread drops to 0.15 and z to [-0.1, 0.1).
            if (this.GetGravity().Z < 0.0f)
            {
              ++z;
            }
            else
            {
              spread *= 0.3f;
              z *= 0.2f;
            }
            return new Vector3(x * spread, y * spread, z);
          };
          // Only Size is set, so acceleration keeps whatever value the particle already carried
          // and no ground check runs.
          this.updateAction = (io, lb, particle) => particle.Size = 1E-05f;
          this.capacity = 20;
          break;
        case EmitterPreset.Default:
        case EmitterPreset.Swarm:
          this.lifeFunc = lb => 1f + 2f * (float) this.random.NextDouble();
          this.positionFunc = (pos, lb) =>
          {
            float spread = 2.5f;
            float x = (float) lb.NextDouble() - 0.5f;
            float y = (float) lb.NextDouble() - 0.5f;
            float z = (float) lb.NextDouble() - 0.5f;
            // Under downward gravity, Default launches with z in [3.5, 4.5) and Swarm with z in
            // [0.1, 1.1). Otherwise both use a 0.75 spread with z within 0.1.
            if (this.GetGravity().Z < 0.0f)
            {
              if (preset == EmitterPreset.Swarm)
                z += 0.6f;
              else
                z += 4f;
            }
            else
            {
              spread *= 0.3f;
              z *= 0.2f;
            }
            return new Vector3(x * spread, y * spread, z);
          };
          this.updateAction = (io, lb, particle) =>
          {
            particle.acceleration = this.GetGravity();
            particle.Size = 1E-05f;
            particle.Progress();
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float height = io.Input.GetTileAt(tile).GetTotalHeight();
            if (particle.position.Z < height)
            {
              particle.velocity *= 0.9f;
              particle.velocity.Z *= -0.05f;
              particle.position.Z = height;
            }
            else
            {
              // Only Swarm runs the shield deflection used by Vortex; Default stops after the
              // ground check.
              if (preset != EmitterPreset.Swarm)
                return;
              for (int index = 0; index < Contracts.ParticleEmitter.SharedParticles.Count; ++index)
              {
                EnergyShield shield = Contracts.ParticleEmitter.SharedParticles[index];
                Vector3 center = Contracts.ParticleEmitter.SharedParticles[index].at();
                Vector3 direction = particle.position - center;
                if (direction.LengthSquared() <= shield.aT() * shield.aT())
                {
                  direction.Normalize();
                  particle.velocity *= -0.1f * direction;
                  Vector3 tangent = Vector3.Cross(new Vector3(direction.Y, -direction.X, 0.0f), direction);
                  if (tangent.Z > 0.0f)
                    tangent *= -1f;
                  particle.velocity += tangent;
                  particle.position = center + direction * shield.aT();
                }
              }
            }
          };
          this.capacity = 30;
          break;
        case EmitterPreset.Rain:
          this.lifeFunc = lb => 1f + 2f * (float) this.random.NextDouble();
          this.positionFunc = (pos, lb) =>
          {
            float spread = 1.5f;
            float x = (float) lb.NextDouble() - 0.5f;
            float y = (float) lb.NextDouble() - 0.5f;
            float z = (float) lb.NextDouble() - 0.5f;
            // Under downward gravity, z lies in [0, 1) and x and y lie within 0.75.
            if (this.GetGravity().Z < 0.0f)
            {
              z += 0.5f;
            }
            else
            {
              spread *= 0.3f;
              z *= 0.2f;
            }
            return new Vector3(x * spread, y * spread, z);
          };
          this.updateAction = (io, lb, particle) =>
          {
            particle.acceleration = this.GetGravity();
            particle.Size = 1E-05f;
            particle.Progress();
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            io.Input.GetTileAt(tile).GetTotalHeight();
            // Rain clamps against height 0 rather than the tile height and reverses its vertical
            // speed at half strength.
            if (particle.position.Z >= 0.0f)
              return;
            particle.velocity *= 0.9f;
            particle.velocity.Z *= -0.5f;
            particle.position.Z = 0.0f;
          };
          this.capacity = 6;
          break;
        case EmitterPreset.Burst:
          this.lifeFunc = lb => 1f + 2f * (float) this.random.NextDouble();
          this.positionFunc = (pos, lb) =>
          {
            float spread = 1.5f;
            float x = (float) lb.NextDouble() - 0.5f;
            float y = (float) lb.NextDouble() - 0.5f;
            float z = (float) lb.NextDouble() - 0.5f;
            // Launch z lies in [1.5, 2.5), with x and y within 0.75.
            return new Vector3(x * spread, y * spread, 2f + z);
          };
          this.updateAction = (io, lb, particle) =>
          {
            // Burst ignores the emitter's gravity and always pulls down at 9 units per second
            // squared.
            particle.acceleration = new Vector3(0.0f, 0.0f, -9f);
            particle.Progress();
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float height = io.Input.GetTileAt(tile).GetTotalHeight();
            if (particle.position.Z >= height)
              return;
            particle.velocity *= 0.9f;
            particle.velocity.Z = 0.0f;
            particle.position.Z = height;
          };
          this.capacity = 5;
          break;
        case EmitterPreset.Fountain:
          this.lifeFunc = lb => 0.5f + 0.5f * (float) this.random.NextDouble();
          this.positionFunc = (pos, lb) =>
          {
            float spread = 0.2f;
            float x = (float) lb.NextDouble() - 0.5f;
            float y = (float) lb.NextDouble() - 0.5f;
            float z = (float) lb.NextDouble() - 0.5f;
            // Each launch component lies within 0.1, and a slight upward acceleration of 0.3 is
            // applied.
            return new Vector3(x * spread, y * spread, z * spread);
          };
          this.updateAction = (io, lb, particle) =>
          {
            particle.acceleration = new Vector3(0.0f, 0.0f, 0.3f);
            particle.Progress();
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float height = io.Input.GetTileAt(tile).GetTotalHeight();
            if (particle.position.Z >= height)
              return;
            particle.velocity *= 0.9f;
            particle.velocity.Z *= -0.05f;
            particle.position.Z = height;
          };
          this.capacity = 2;
          break;
      }
    }

    /// <summary>
    /// A null or empty mesh list, or a picked entry with no mesh, ends the spawn before Initialize,
    /// so no particle is added.
    /// </summary>
    protected override void SpawnParticle(UpdateContext context)
    {
      if (this.meshes == null || this.meshes.Count == 0)
      {
        return;
      }
      Contracts.Particle particle;
      // A pooled particle is reused when one is available; Initialize then overwrites its tint,
      // motion and life.
      if (this.pool.Count > 0)
      {
        particle = this.pool.Pop();
      }
      else
      {
        particle = new Contracts.Particle();
      }
      int index = this.random.NextIntBelow(this.meshes.Count);
      var entry = this.meshes[index];
      if (entry.First == null)
      {
        return;
      }
      var vertex = entry.First.GetMeshData().SamplePoint(this.random);
      var identity = Matrix.Identity;
      // The sampled point is moved into world space by WorldMatrix; the identity factor leaves it
      // unchanged.
      var worldPosition = Vector3.Transform(vertex.Position, identity * this.WorldMatrix);
      var velocity = this.positionFunc(worldPosition, this.random) + this.offset;
      // A tint stored on the entry takes precedence over the sampled vertex color, and the chosen
      // tint is kept in the emitter's tint field.
      if (entry.Second.HasValue)
      {
        this.tint = entry.Second.Value;
      }
      else
      {
        this.tint = vertex.Tint.ToVector4();
      }

      // The surface kind under the spawn point is recorded only when that tile exists.
      var tile = context.Input.GetTileAt(TrackMap.ToTile(worldPosition));
      if (tile != null)
      {
        this.surfaceType = tile.GetKind();
      }
      particle.Initialize(this.sizeFunc(this.random), this.tint, this.lifeFunc(this.random), worldPosition, velocity);
      this.particles.Add(particle);
    }

    public enum EmitterPreset
    {
      Default = 0,
      Fountain = 1,
      Burst = 2,
      Spray = 3,
      Shower = 4,
      Ascend = 5,
      Swarm = 6,
      Vortex = 7,
      Rain = 8,
    }
  }
}
