/*
 * Accumulates running time in seconds and records lap times. Begin starts from zero, Update adds
 * frame time while running, Capture stores the current lap in Samples and restarts it, and Clear2
 * returns to an empty, stopped state. Most changes call Remove on the current sender, which the
 * Sampler getter rebuilds with the stored priority whenever it is no longer alive. Snapshot covers
 * Elapsed and IsRunning but not Samples.
 */
using Microsoft.Xna.Framework;
using Effects;
using System.Collections.Generic;
using Profiles;
using Statistics;
using Scripting;
using Callbacks;

namespace Protocols
{
    public class TimeTracker
    {
        public float Elapsed { get; set; }

        public bool IsRunning { get; private set; }

        public List<float> Samples { get; private set; }

        private Sender sender;

        public Sender Sampler
        {
            get
            {
                if (!sender.IsAlive)
                {
                    sender = NetSerializers.CreateSender(priority, this);
                }
                return sender;
            }
        }

        private const float SyncInterval = 5f;

        public TimeTracker(Priority priority = Priority.High)
        {
            this.priority = priority;
            Clear2();
        }

        private Priority priority;

        public void Begin()
        {
            // Calling Begin while already running keeps the current time rather than restarting
            // it.
            if (!IsRunning)
            {
                Elapsed = 0f;
                IsRunning = true;
                sender.Remove(null);
            }
        }

        public void Halt()
        {
            IsRunning = false;
            sender.Remove(null);
        }

        public void Reset()
        {
            Elapsed = 0f;
            sender.Remove(null);
        }

        public void Capture()
        {
            Samples.Add(Elapsed);
            // IsRunning is left unchanged, so the next lap keeps timing.
            Elapsed = 0f;
            sender.Remove(null);
        }

        public void Clear2()
        {
            Elapsed = 0f;
            IsRunning = false;

            // The list is reused, so callers that hold a reference see it emptied.
            if (Samples == null)
            {
                Samples = new List<float>();
            }
            else
            {
                Samples.Clear();
            }
            sender.Remove(null);
        }

        public void Update(GameTime gameTime)
        {
            if (IsRunning)
            {
                Elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Tests the whole-second part. It is true whenever that part is a multiple of 5,
                // as for 5.3 or 10.9, and also throughout the first second, since 0 % 5 is 0;
                // every frame in such a second calls Remove.
                if ((int)Elapsed % SyncInterval == 0f)
                {
                    sender.Remove(null);
                }
            }
        }

        public void ApplyState(UpdateContext context)
        {
            Update(context.Time);
        }

        public Pair<float, bool> Snapshot()
        {
            return PairFactory.Create<float, bool>(Elapsed, IsRunning);
        }

        public void Restore(Pair<float, bool> pair)
        {
            Elapsed = pair.First;
            IsRunning = pair.Second;
        }
    }
}
