/*
 * A 30-second timed power-up that supplies only its display name and asset path; on expiry the
 * inherited OnTimeUp finishes it.
 */
using Effects;

namespace Screens
{
    public class GoldenAxe : TimedPowerUp
    {
        private const float powerUpTime = 30f;

        protected override string GetAssetPath()
        {
            return "PowerUps/Golden_Axe/Golden_Axe";
        }

        public override string DisplayName()
        {
            return "Golden Axe";
        }

        public GoldenAxe() : base(powerUpTime)
        {
        }
    }
}
