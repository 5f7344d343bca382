/*
 * Adds a countdown to Ability. The base Update's first call runs Begin, which starts the timer.
 * Each later Update advances the timer, and on expiry stops it and calls OnTimeUp, which by
 * default marks the ability Finished so the following Update destroys it.
 */
using Callbacks;
using Profiles;
using Protocols;
using Statistics;

namespace Effects
{
    public abstract class TimedPowerUp : Ability
    {
        private Countdown powerupTimer;

        public TimedPowerUp(float time)
        {
            powerupTimer = new Countdown(time, Priority.Low, null, false);
        }

        protected override void Begin(UpdateContext game)
        {
            base.Begin(game);
            powerupTimer.Start();
        }

        public override void Update(UpdateContext game)
        {
            // Runs first so that the Idle-to-Started Begin, and with it Start, happens before the
            // first ApplyState.
            base.Update(game);
            powerupTimer.ApplyState(game);
            if (powerupTimer.IsExpired)
            {
                powerupTimer.Stop();
                OnTimeUp(game);
            }
        }

        protected virtual void OnTimeUp(UpdateContext game)
        {
            SetState(AbilityState.Finished);
        }
    }
}
