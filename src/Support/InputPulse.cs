/*
 * Gives each position a repeatable yes or no.
 */
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;

namespace Support
{
	public class InputPulse
	{
		static InputPulse()
		{
			InputPulse.random = new Loader();
		}

		public static bool TryPulse(Vector3 position, bool requireWindow = true)
		{
			if (requireWindow && !GameContext.GetCurrent().IsVersion2022Window())
			{
				return false;
			}
			// Reseeding from X and Y shifted 16 bits makes the same position always get the same
			// answer.
			InputPulse.random.Seed(124UL, (ulong) position.X | (ulong) position.Y << 16);
			return InputPulse.random.NextIntBelow(2) == 0;
		}

		private static Loader random;
	}
}
