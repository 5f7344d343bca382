/*
 * Tracks one particle's motion and lifetime and writes its world matrix and tint into an
 * InstancedVertex for instanced drawing. Initialize arms it, then Advance steps it once per frame
 * until the remaining life reaches zero or below, which sets isAlive to false.
 */
using System;
using Microsoft.Xna.Framework;

namespace Contracts
{
  public class Particle
  {
    public InstancedVertex data;
    public Vector3 origin;
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 acceleration;
    public bool isFixed;
    private Vector3 rotation;
    private float remainingLife;
    private float lifetime;
    public bool isAlive;

    /// <summary>
    /// Size is stored in the vertex's Alpha field, so it shares that channel.
    /// </summary>
    public float Size
    {
      get
      {
        return this.data.Alpha;
      }
      set
      {
        this.data.Alpha = value;
      }
    }

    /// <summary>
    /// Runs from 0 at spawn toward 1; a life of 2 with 0.5 left gives 0.75.
    /// </summary>
    public float Progress()
    {
      return 1f - this.remainingLife / this.lifetime;
    }

    public Vector4 Tint
    {
      get
      {
        return this.data.Tint;
      }
      set
      {
        this.data.Tint = value;
      }
    }

    public Particle()
    {
      this.data = new InstancedVertex();
      this.isAlive = false;
    }

    public void Initialize(Vector3 scale, Vector4 color, float life, Vector3 start, Vector3 startVelocity)
    {
      this.Tint = color;
      if (color.X == 1f)
        this.data.Tint.X -= 0.0001f;
      this.origin = scale;
      this.position = start;
      this.velocity = startVelocity;
      this.isAlive = true;
      this.remainingLife = life;
      this.lifetime = life;
      this.isFixed = false;
    }

    public void Advance(GameTime gameTime)
    {
      float elapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;
      this.remainingLife -= elapsed;
      // Velocity is updated before position, so the new velocity already moves the particle this
      // frame.
      this.velocity += this.acceleration * elapsed;
      this.position += this.velocity * elapsed;
      this.UpdateTransform();
      if (this.remainingLife > 0.0f)
        return;
      this.isAlive = false;
    }

    protected void UpdateTransform()
    {
      this.data.World = Matrix.CreateScale(this.origin) * Matrix.CreateFromYawPitchRoll(this.rotation.X, this.rotation.Y, this.rotation.Z);
      // Translation is set after the scale and rotation, so the position is neither scaled nor
      // rotated.
      this.data.World.Translation = this.position;
    }
  }
}
