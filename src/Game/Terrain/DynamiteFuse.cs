/*
 * A dynamite stick that burns a 1.5-second fuse, then spawns a DynamiteBlast child and puts itself
 * to sleep. The fuse starts when the stick is unlinked, which also plays the timer sound. It also
 * starts in Apply if the owning track piece is disabled, and that path plays no sound. While the
 * fuse burns, Add flickers HasPendingOverride ever faster and moves an ember emitter that sinks as
 * the fuse runs down. Remove draws the embers. The timer's sampler is what Serialize sends as the
 * fuse state.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Game.Terrain
{
    internal class DynamiteFuse : Components.SceneObject, Layout.IMovement, Scripting.IUpdatable
    {
        protected Profiles.Sender fuseState;

        public override void Initialize()
        {
            base.Initialize();
            // Reuses the timer's own sampler, so fuseTimer must exist before Initialize, which the
            // constructor ensures.
            this.fuseState = this.fuseTimer.Sampler;
        }

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(fuseState, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, base.Slot);
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Front;
        }

        protected Contracts.ParticleEmitter trailEmitter;

        protected Protocols.Countdown fuseTimer;

        protected TrackPiece owner;

        /// <summary>
        /// Refreshed each frame in Add from the selection info at the stick's position; Ignite
        /// passes it to the sound call.
        /// </summary>
        private Contracts.Kind team;

        public Contracts.Kind GetTeam()
        {
            return this.team;
        }

        protected void SetLayer(Contracts.Kind kind)
        {
            this.team = kind;
        }

        protected Contracts.AnimationData.Type trailType;

        private const float FuseSeconds = 1.5f;

        public DynamiteFuse(TrackPiece track = null) : base(false, Callbacks.Priority.Medium, Scripting.Switch.On)
        {
            renderState = GetPrimaryService().LoadModel("Rocket_1");
            fuseTimer = new Protocols.Countdown(FuseSeconds, Callbacks.Priority.Medium, null, false);
            trailEmitter = new Contracts.ParticleEmitter(null, 0.2f);
            trailEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Embers);
            // Each ember lives between 0.4 and 0.8, with a random spread.
            trailEmitter.lifeFunc = ((Profiles.Loader random) => 0.4f + 0.4f * (float)random.NextDouble());
            trailEmitter.Scale = Vector3.One * 0.1f;
            trailEmitter.sizeFunc = ((Profiles.Loader random) => Vector3.One * 0.08f);
            this.Selectable = false;
            this.owner = track;
        }

        protected override void OnLinkChanged(bool linked)
        {
            if (!linked)
            {
                renderState.Play(trailType);
                // Ignites only when the fuse is not already running, so a second unlink doesn't
                // play the sound again.
                if (!fuseTimer.IsRunning)
                {
                    Ignite();
                }
            }
        }

        public void Ignite()
        {
            fuseTimer.Start();
            Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_dynamite_timer", WorldPosition, GetTeam(), null);
        }

        public void Apply(Statistics.UpdateContext context)
        {
            fuseTimer.ApplyState(context);
            if (fuseTimer.IsExpired)
            {
                Profiles.Loader random = new Profiles.Loader();
                // The direction is mostly upward: x in [-0.25, 0.25), y in [-0.15, 0.15), z fixed
                // at 1; DynamiteBlast scales it by its own speed.
                this.AddChild(new Screens.DynamiteBlast(WorldPosition, new Microsoft.Xna.Framework.Vector3((0.5f * ((float)random.NextDouble() - 0.5f)), (0.3f * ((float)random.NextDouble() - 0.5f)), 1f)));
                this.SetAwake(false);
            }
            else
            {
                // A disabled owner track starts the fuse directly, without Ignite, so no timer
                // sound plays on this path.
                if ((this.owner != null && this.owner.IsDisabled) && !fuseTimer.IsRunning)
                {
                    fuseTimer.Start();
                }
            }
        }

        protected Vector3 ShouldUseAltStatus()
        {
            float drop = 0.15f;
            // The ember point sits 0.2 above the stick at the start of the fuse and sinks to 0.05
            // at the end.
            return WorldPosition + new Vector3(0f, 0f, 0.2f - drop * fuseTimer.GetElapsedFraction());
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            this.SetLayer(frame.Input.GetSelectionInfo(WorldPosition));
            if (this.fuseTimer.IsRunning)
            {
                // exp(4f) runs from 1 to about 54.6, so the sine's sign flips ever more often and
                // the flicker speeds up as the fuse nears its end.
                if ((float)Math.Sin(Math.Exp(fuseTimer.GetElapsedFraction() * 4f)) > 0f)
                {
                    HasPendingOverride = true;
                }
                else
                {
                    HasPendingOverride = false;
                }
                // The first running frame only restarts the emitter; later frames move and update
                // it.
                if (!trailEmitter.IsActive)
                {
                    trailEmitter.Restart();
                }
                else
                {
                    trailEmitter.Position = ShouldUseAltStatus();
                    trailEmitter.Update(frame, true);
                }
            }
            else
            {
                HasPendingOverride = false;
            }
        }

        public override void Remove(Interop2.FrameContext frame)
        {
            // Embers are drawn only while the fuse is running, which matches when Add updates
            // them.
            if (this.fuseTimer.IsRunning)
            {
                trailEmitter.Draw(frame.Input2);
            }
            base.Remove(frame);
        }
    }
}
