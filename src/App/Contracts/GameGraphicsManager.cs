using Microsoft.Xna.Framework;

namespace App.Contracts
{
	/// <summary>
	/// Keeps the game it was built with; IsEnabled is a plain flag with no effect here.
	/// </summary>
	public class GameGraphicsManager : GraphicsDeviceManager
	{
		private Game game;

		public bool IsEnabled;

		public GameGraphicsManager(Game game) : base(game)
		{
			this.game = game;
		}
	}
}
