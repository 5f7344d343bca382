/*
 * Gate driven by a timed state machine. SetState starts a countdown for Opening (2.5 s) and
 * Holding (1.5 s) and plays the matching animation. Each frame, Add advances the timer; on expiry
 * it moves Opening to Opened and Holding to Idle. Opened and Idle start no timer, so the gate
 * stays in them until SetState is called from outside.
 */
using Callbacks;
using Contracts;
using Gameplay;
using Interop2;

namespace Wagons
{
    public class Gate : AttachableItem
    {
        public enum GateState
        {
            Opened,
            Opening,
            Holding,
            Idle
        }

        private Protocols.Countdown timer;

        private const float OpeningDuration = 2.5f;

        private const float HoldingDuration = 1.5f;

        /// <summary>
        /// Never assigned before use, so it starts at Opened, the enum's first value. A call to
        /// SetState(Opened) on a new gate does nothing.
        /// </summary>
        private Gate.GateState state;

        [System.Runtime.CompilerServices.SpecialName]
        public Gate.GateState GetWorldPosition()
        {
            return this.state;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetState(Gate.GateState q)
        {
            // Asking for the current state returns without touching the timer or the animation.
            if (this.state != q)
            {
                // Stopped before the switch so a countdown left over from the previous state
                // cannot expire into the new one.
                this.timer.Stop();
                this.state = q;
                switch (this.state)
                {
                    case Gate.GateState.Opened:
                        renderState.Play(AnimationData.Type.Opened);
                        return;
                    case Gate.GateState.Opening:
                        this.timer.Duration = Gate.OpeningDuration;
                        this.timer.Start();
                        renderState.Play(AnimationData.Type.Open);
                        return;
                    case Gate.GateState.Holding:
                        this.timer.Duration = Gate.HoldingDuration;
                        this.timer.Start();
                        renderState.Play(AnimationData.Type.Open);
                        return;
                    case Gate.GateState.Idle:
                        renderState.Play(AnimationData.Type.Idle);
                        return;
                }
            }
        }

        public Gate() : base("Wall_1", 0f, 0.5f, 0.5f, new Profiles.Shape(1f, 1f, 0f, 0f))
        {
            // SetState overwrites this duration before every start.
            this.timer = new Protocols.Countdown(Gate.OpeningDuration, Priority.Low, null, false);
        }

        public override void Add(FrameContext q)
        {
            this.timer.ApplyState(q);
            // The flag passed alongside the timer is true only while the gate is opening.
            renderState.SyncTo(this.timer, this.GetWorldPosition() == Gate.GateState.Opening);
            if (this.timer.IsExpired)
            {
                if (this.GetWorldPosition() == Gate.GateState.Holding)
                {
                    this.SetState(Gate.GateState.Idle);
                    return;
                }
                if (this.GetWorldPosition() == Gate.GateState.Opening)
                {
                    this.SetState(Gate.GateState.Opened);
                }
            }
        }
    }
}
