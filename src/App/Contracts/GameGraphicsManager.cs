/*
 * A GraphicsDeviceManager built for a given Game, keeping a reference to it along with a public
 * IsEnabled flag.
 */
using Microsoft.Xna.Framework;

namespace App.Contracts
{
	public class GameGraphicsManager : GraphicsDeviceManager
	{
		private Microsoft.Xna.Framework.Game game;

		public bool IsEnabled;

		public GameGraphicsManager(Microsoft.Xna.Framework.Game game) : base(game)
		{
			this.game = game;
		}
	}
}
