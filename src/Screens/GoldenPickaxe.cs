/*
 * A 30-second timed power-up that differs from Golden Axe only in name and asset path; on expiry
 * it finishes through the inherited OnTimeUp.
 */
using Effects;

namespace Screens
{
    public class GoldenPickaxe : TimedPowerUp
    {
        private const float powerUpTime = 30f;

        protected override string GetAssetPath()
        {
            return "PowerUps/Golden_Pickaxe/Golden_Pickaxe";
        }

        public override string DisplayName()
        {
            return "Golden Pickaxe";
        }

        public GoldenPickaxe() : base(powerUpTime)
        {
        }
    }
}
