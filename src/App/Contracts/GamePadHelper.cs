/*
 * Wraps GamePad vibration and state reads by casting a plain integer to PlayerIndex, so 0 means
 * PlayerIndex.One.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace App.Contracts
{
	public static class GamePadHelper
	{
		public static void SetVibration(int playerIndex, float leftMotor, float rightMotor)
		{
			GamePad.SetVibration((PlayerIndex)playerIndex, leftMotor, rightMotor);
		}

		public static GamePadState GetState(int playerIndex)
		{
			return GamePad.GetState((PlayerIndex)playerIndex);
		}
	}
}
