/*
 * Counts a duration down in seconds while running and reports progress as a remaining or elapsed
 * fraction. Update and Decrement subtract time only while IsRunning is set. Start, Rewind,
 * CopyFrom and Reset(true) call Remove on the current sender, and Stop, Pause and Resume do so
 * only when they change something; Decrement and Restore never do. The Sampler getter replaces
 * that sender whenever it is no longer alive, building it from the stored priority, expiry action
 * and interpolate choice.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Effects;
using System;
using System.Collections.Generic;
using Profiles;
using Statistics;
using Scripting;
using Callbacks;

namespace Protocols
{
    public class Countdown
    {
        private Sender sender;

        private Action onExpired;

        private Priority priority;

        private bool interpolate;

        public Sender Sampler
        {
            get
            {
                if (!sender.IsAlive)
                {
                    // interpolate picks which NetSerializers factory builds the replacement
                    // sender.
                    if (interpolate)
                    {
                        sender = NetSerializers.SyncCountdownStopping(priority, this, onExpired);
                    }
                    else
                    {
                        sender = NetSerializers.CreateSender(priority, this, onExpired);
                    }
                }
                return sender;
            }
        }

        public float Duration { get; set; }

        public bool IsRunning { get; private set; }

        private float remaining;

        /// <summary>
        /// Decrement can push remaining below zero, so expiry is tested with &lt;= and not
        /// equality.
        /// </summary>
        public bool IsExpired => remaining <= 0f;

        public void Reset(bool expire)
        {
            // With expire false nothing changes.
            if (expire)
            {
                remaining = 0f;
                sender.Remove(null);
            }
        }

        public float Remaining => remaining;

        private Countdown()
        {
        }

        public Countdown(float duration, Priority priority = Priority.Low, Action onExpired = null, bool interpolate = false)
        {
            this.interpolate = interpolate;
            Duration = duration;
            // The timer starts full but not running, so Decrement has no effect until Start or
            // Resume is called.
            remaining = Duration;
            IsRunning = false;
            this.onExpired = onExpired;
            this.priority = priority;
        }

        /// <summary>
        /// Copies timing only; onExpired, priority and interpolate keep this instance's own values.
        /// </summary>
        public void CopyFrom(Countdown other)
        {
            Duration = other.Duration;
            remaining = other.remaining;
            IsRunning = other.IsRunning;
            sender.Remove(null);
        }

        public void Rewind()
        {
            // Turns remaining into time already elapsed, clamped to 0 through Duration: with
            // Duration 10, 3 left gives 7 and -2 left gives 10.
            remaining = Duration - Math.Min(Duration, Math.Max(0f, remaining));
            sender.Remove(null);
        }

        public void Start()
        {
            remaining = Duration;
            IsRunning = true;
            sender.Remove(null);
        }

        public void Restart(float duration)
        {
            Duration = duration;
            Start();
        }

        public void Stop()
        {
            // Skips Remove when the timer is already stopped at full duration, since nothing would
            // change.
            if (IsRunning || remaining != Duration)
            {
                sender.Remove(null);
            }
            remaining = Duration;
            IsRunning = false;
        }

        public void Pause()
        {
            if (IsRunning)
            {
                IsRunning = false;
                sender.Remove(null);
            }
        }

        public void Resume()
        {
            if (!IsRunning)
            {
                IsRunning = true;
                sender.Remove(null);
            }
        }

        public void Update(GameTime gameTime)
        {
            Decrement((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public void ApplyState(UpdateContext context)
        {
            Update(context.Time);
        }

        public void Decrement(float amount)
        {
            if (IsRunning)
            {
                // There is no floor at zero, so overshoot stays negative.
                remaining -= amount;
            }
        }

        public float GetRemainingFraction()
        {
            // A stopped or expired timer reports 0; otherwise Duration 4 with 1 left gives 0.25.
            if (!IsRunning || IsExpired)
            {
                return 0f;
            }
            return remaining / Duration;
        }

        public float GetElapsedFraction()
        {
            // A stopped or expired timer reports 1; otherwise Duration 4 with 1 left gives 0.75.
            if (!IsRunning || IsExpired)
            {
                return 1f;
            }
            return (Duration - remaining) / Duration;
        }

        public float GetFraction(bool elapsed)
        {
            if (elapsed)
            {
                return GetElapsedFraction();
            }
            return GetRemainingFraction();
        }

        public CountdownSnapshot<float, float, bool> Snapshot()
        {
            return PairFactory.Create<float, float, bool>(Duration, remaining, IsRunning);
        }

        public void Restore(CountdownSnapshot<float, float, bool> snapshot)
        {
            // Restores the fields without touching the sender.
            Duration = snapshot.First;
            remaining = snapshot.Second;
            IsRunning = snapshot.Third;
        }
    }
}
