/*
 * Single debris piece that falls at a fixed speed trailing particles, switches its emitter to
 * stream mode on landing and then fades over one second. Apply moves it, advances its timer and
 * copies its transform into a draw instance. Remove draws the emitter and queues that instance.
 * IsExpired tells the owner when to drop it.
 */
using System;
using Microsoft.Xna.Framework;
using Components;
using Contracts;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Interop2;
using Layout;

namespace Game.Terrain
{
  internal class FloatingDebris : SceneObject, IMovement, IUpdatable
  {
    /// <summary>
    /// The offset is relative to this node, since the emitter is its child and moves with it.
    /// </summary>
    private Vector3 emitterOffset = new Vector3(0.0f, 0.0f, 0.25f);
    private ParticleEmitter emitter;
    private Vector3 fallVelocity;
    private InstancedVertex instance;
    private Countdown fadeTimer;
    private bool landed;

    public FloatingDebris(Vector3 start)
      : base(true, Priority.High, Switch.On)
    {
      this.emitter = new ParticleEmitter((Profiles.Loader) null, 0.2f);
      this.emitter.ParentNode = this;
      this.emitter.Position = this.emitterOffset;
      this.emitter.SetMode(ParticleEmitter.EmitterMode.Trail);
      this.emitter.Restart();
      this.scale = new Vector3(0.5f);
      this.emitter.Scale = this.scale * 0.5f;
      // At 4 units per second a 10-unit drop takes 2.5 seconds, about 0.067 units per frame at 60
      // fps.
      this.fallVelocity = new Vector3(0.0f, 0.0f, -4f);
      this.position = start;
      this.instance = new InstancedVertex();
      this.instance.Alpha = 0.4f;
      this.instance.Tint = Color.DarkGray.ToVector4();
      this.fadeTimer = new Countdown(1f, Priority.Low, (Action) null, false);
    }

    public bool IsExpired()
    {
      return this.landed && this.fadeTimer.IsExpired;
    }

    public Layer Layer()
    {
      return Scripting.Layer.Front;
    }

    public void Apply(UpdateContext context)
    {
      if (!this.landed)
      {
        this.position += this.fallVelocity * (float) context.Time.ElapsedGameTime.TotalSeconds;
        // Landing at Z of 0 or below clamps the piece to 0, starts the fade and switches the trail
        // to a stream.
        if ((double) this.position.Z <= 0.0)
        {
          this.landed = true;
          this.position.Z = 0.0f;
          this.fadeTimer.Start();
          this.emitter.SetMode(ParticleEmitter.EmitterMode.Stream);
        }
        // Runs on every frame the piece is still falling.
        this.SetEnabled(false);
      }
      else
        this.fadeTimer.ApplyState(context);
      this.emitter.Update(context, true);
      // The matrix is rebuilt before it is copied, so the instance uses this frame's position.
      this.InvalidateMatrix();
      this.instance.World = this.TransformMatrix;
    }

    public override void Remove(FrameContext frame)
    {
      this.emitter.Draw(frame.Input2);
      // While the fade timer runs only the emitter is drawn; the body instance is not queued.
      if (this.fadeTimer.IsRunning)
        return;
      frame.Input2.QueueDefaultInstance(this.instance);
    }
  }
}
