/*
 * Moves a Floppy target down and back up along Z over an 8-second countdown, then destroys itself.
 * Resize starts the timer and records the target's height. Each Prepare sets the target's Z from
 * that height and an eased profile of the elapsed fraction. The target reference is
 * network-synced, and the receiving side records its start height when the target first arrives.
 */
using Microsoft.Xna.Framework;
using System;

namespace Entities
{
    public class EasedLift : Scripting.Context, Layout.IScalable, Scripting.IUpdatable, Rendering.IRenderContext
    {
        /// <summary>
        /// Carries the target reference in Serialize; it is built in Initialize, so Serialize
        /// depends on Initialize having run.
        /// </summary>
        protected Profiles.Sender liftSync;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(liftSync, base.Slot);
        }

        public int Scale()
        {
            return 0;
        }

        public override void Initialize()
        {
            this.liftSync = Statistics.NetSerializers.CreateSender<global::Game.Terrain.Floppy>(Callbacks.Priority.Low, (Scripting.Context owner) => (owner as EasedLift).target, delegate (Scripting.Context owner, global::Game.Terrain.Floppy value)
            {
                EasedLift lift = owner as EasedLift;
                lift.target = value;
                // -1 marks a start height not yet recorded, so only the first non-null target
                // received sets it and later updates don't move the baseline.
                if (lift.startHeight == -1f && lift.target != (Scripting.Context)null)
                {
                    lift.startHeight = lift.target.WorldPosition.Z;
                }
            }, new Func<int, Scripting.Context>(this.FindById));
            base.Initialize();
        }

        public global::Game.Terrain.Floppy target;

        private float startHeight;

        private Protocols.Countdown liftTimer;

        public EasedLift(global::Game.Terrain.Floppy floppy) : base(Scripting.Switch.On)
        {
            this.target = floppy;
            // -1 is the "not recorded" marker that the sync setter checks.
            startHeight = -1f;
            this.liftTimer = new Protocols.Countdown(8f, Callbacks.Priority.High, null, false);
        }

        public void Resize(Statistics.UpdateContext context)
        {
            this.liftTimer.Start();
            if (this.target != (Scripting.Context)null)
            {
                this.startHeight = this.target.WorldPosition.Z;
            }
        }

        public void Prepare(Statistics.UpdateContext context)
        {
            if (this.target != (Scripting.Context)null)
            {
                // The dip is 4 times the profile, which peaks near 1 at mid-time, so the target
                // sinks about 3.9 below its start at fraction 0.5 and comes back to about 0.1
                // below it at the ends.
                this.target.PositionZ = this.startHeight - (4f * this.EaseProfile(this.liftTimer.GetElapsedFraction()));
            }
            this.liftTimer.ApplyState(context);
            if (this.liftTimer.IsExpired)
            {
                this.Destroy();
            }
        }

        private float EaseProfile(float fraction)
        {
            // Mirrors the curve about 0.5: the first half rises over 0..1 and the second half
            // falls back over 1..0.
            if (fraction <= 0.5f)
            {
                return this.Sigmoid(2f * fraction);
            }
            return this.Sigmoid(2f * (1f - fraction));
        }

        private float Sigmoid(float fraction)
        {
            // Computes ((6t-3)/sqrt((6t-3)^2+1)+1)/2, an S-curve: t=0 gives about 0.026, t=0.5
            // gives 0.5, t=1 gives about 0.974.
            double offset = (6d * fraction) - 3d;
            offset *= offset;
            return (float)((((6d * fraction) - 3d) / Math.Sqrt(offset + 1d) + 1d) * 0.5d);
        }
    }
}
