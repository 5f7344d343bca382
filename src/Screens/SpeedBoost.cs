/*
 * A 30-second timed power-up whose Begin tolerates repeat calls. While the ability is already
 * Started, Begin returns early instead of letting Ability.Begin throw, so a repeated Begin leaves
 * the running timer untouched.
 */
using Effects;
using Statistics;

namespace Screens
{
    public class SpeedBoost : TimedPowerUp
    {
        private const float powerUpTime = 30f;

        protected override string GetAssetPath()
        {
            return "PowerUps/Speed_Boost/Speed_Boost";
        }

        public override string DisplayName()
        {
            return "Speed Boost";
        }

        public SpeedBoost() : base(powerUpTime)
        {
        }

        protected override void Begin(UpdateContext game)
        {
            if (GetState() == AbilityState.Started)
            {
                return;
            }
            base.Begin(game);
        }

        protected override void OnTimeUp(UpdateContext game)
        {
            // Keeps the default: marks the ability Finished so the next Update destroys it.
            base.OnTimeUp(game);
        }
    }
}
