using Gameplay;
using Microsoft.Xna.Framework;

namespace Effects
{
	/// <summary>
	/// The golden axe's bonus: a tree it fells also drops a coin that rises and bursts. The game
	/// modes that give no such bonus switch it off when their scene is made.
	/// </summary>
	public static class BonusSpawner
	{
		public static bool Active = true;

		/// <summary>
		/// The coin for the position, or null while the bonus is off.
		/// </summary>
		public static CoinDropper CreateAt(Vector3 position)
		{
			return Active ? new CoinDropper(position) : null;
		}
	}
}
