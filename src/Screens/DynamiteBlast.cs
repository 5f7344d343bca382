/*
 * A projectile launched from a fuse. It moves along its direction at a speed that starts at 6 and
 * falls by 0.9 per second, with a particle trail, for a 2-second flight. When the flight ends, the
 * trail stops, a red burst plays at the final position, and a 5-second life timer starts. The
 * master copy sleeps once the trail is inactive and that timer has expired. Resize plays the
 * explosion sound and starts the flight. Position and velocity are synced, Process draws both
 * emitters, and Remove draws the rocket model only while the trail is active.
 */
using Microsoft.Xna.Framework;
using System.Linq;

namespace Screens
{
    public class DynamiteBlast : Scripting.Context, Layout.IScalable, Scripting.IUpdatable, Layout.IMovement, Entities.IEntityResizer, Layout.IAnimatable, Components.IComposite, Rendering.IRenderVisitor, Rendering.IRenderContext
    {
        private Profiles.Sender positionSync;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(velocitySync, positionSync, Slot);
        }

        private Profiles.Sender velocitySync;

        private Vector3 position;

        public override void Initialize()
        {
            base.Initialize();
            this.positionSync = Callbacks.LqFactory.Create<Vector3>(Callbacks.Priority.Medium, (Scripting.Context owner) => (owner as DynamiteBlast).position, delegate (Scripting.Context owner, Vector3 value)
            {
                (owner as DynamiteBlast).position = value;
            });
            this.velocitySync = Callbacks.LqFactory.Create<Vector3>(Callbacks.Priority.Medium, (Scripting.Context owner) => (owner as DynamiteBlast).velocity, delegate (Scripting.Context owner, Vector3 value)
            {
                (owner as DynamiteBlast).velocity = value;
            });
        }

        protected Protocols.Countdown flightTimer;

        protected Protocols.Countdown lifeTimer;

        protected Vector3 velocity;

        private Contracts.ParticleEmitter trailEmitter;

        private Contracts.ParticleEmitter blastEmitter;

        private Contracts.ModelAsset model;

        /// <summary>
        /// After the 2-second flight the speed is 4.2; Apply keeps lowering it and moving the blast
        /// for as long as Apply runs.
        /// </summary>
        private float speed = 6f;

        public DynamiteBlast(Vector3 startPosition, Vector3 direction) : base(Scripting.Switch.On)
        {
            this.model = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("Rocket_1");
            this.flightTimer = new Protocols.Countdown(2f, Callbacks.Priority.High, null, false);
            this.lifeTimer = new Protocols.Countdown(5f, Callbacks.Priority.High, null, false);
            this.position = startPosition;
            this.velocity = direction;
            this.blastEmitter = new Contracts.ParticleEmitter(null, 0.2f);
            this.blastEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.SmallRedBurst);
            this.trailEmitter = new Contracts.ParticleEmitter(null, 0.2f);
            this.trailEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Trail);
            // The trail starts emitting at construction, before the flight timer starts in Resize.
            this.trailEmitter.Restart();
            this.trailEmitter.Scale = new Vector3(0.1f, 0.1f, 0.1f);
        }

        public int Scale()
        {
            return 0;
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        public bool IsStatic()
        {
            return false;
        }

        public virtual Microsoft.Xna.Framework.BoundingBox GetBounds()
        {
            Matrix mat = Matrix.CreateTranslation(this.position);
            // Uses the first animation frame's box, only translated by position, so the box stays
            // axis-aligned and ignores later frames.
            Microsoft.Xna.Framework.BoundingBox bb = this.model.GetFrames()[0].GetBounds();
            return new Microsoft.Xna.Framework.BoundingBox(Vector3.Transform(bb.Min, mat), Vector3.Transform(bb.Max, mat));
        }

        public void Resize(Statistics.UpdateContext context)
        {
            // The sound's team comes from the selection info at the launch position.
            Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_dynamite_explosion", position, context.Input.GetSelectionInfo(position), null);
            this.blastEmitter.Position = this.position;
            this.flightTimer.Start();
        }

        public void Prepare(Statistics.UpdateContext context)
        {
        }

        public void Add(Interop2.FrameContext frame)
        {
        }

        public void PreUpdate(Interop2.FrameContext frame)
        {
        }

        public void Process(Interop2.FrameContext frame)
        {
            this.trailEmitter.Draw(frame.Input2);
            this.blastEmitter.Draw(frame.Input2);
        }

        public void Remove(Interop2.FrameContext frame)
        {
            // The model is hidden once the trail stops, so the rocket disappears when the flight
            // ends and only the burst remains.
            if (this.trailEmitter.IsActive)
            {
                Matrix mat = Matrix.Identity;
                mat.Translation = this.position;
                this.model.Draw(mat, frame.Input2, Contracts.Permissions.None);
            }
        }

        public void Apply(Statistics.UpdateContext context)
        {
            this.trailEmitter.Update(context, true);
            this.blastEmitter.Update(context, true);
            // For example, with speed 6, velocity (0, 0, 1) and a 1/60 s frame, the blast rises
            // 0.1 per frame.
            this.position += ((this.speed * this.velocity) * ((float)context.Time.ElapsedGameTime.TotalSeconds));
            this.speed -= 0.9f * (float)context.Time.ElapsedGameTime.TotalSeconds;
            this.lifeTimer.ApplyState(context);
            this.flightTimer.ApplyState(context);
            if (this.flightTimer.IsRunning)
            {
                // The trail follows the blast only during flight; afterwards it stays where it was
                // stopped.
                this.trailEmitter.Position = this.position;
            }
            if (this.flightTimer.IsExpired)
            {
                // Ending the flight starts the life countdown, stops the trail, and restarts the
                // burst at the final position.
                this.lifeTimer.Start();
                this.trailEmitter.Stop();
                this.flightTimer.Stop();
                this.blastEmitter.Position = this.position;
                this.blastEmitter.Restart();
            }
            // Only the master copy puts the blast to sleep.
            if ((!this.trailEmitter.IsActive && this.lifeTimer.IsExpired) && this.IsMaster)
            {
                this.SetAwake(false);
            }
        }
    }
}
