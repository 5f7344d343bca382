using Scripting;

namespace Wagons2
{
	/// <summary>
	/// A lobby button that picks a game mode, beside GameModePicker. An entity kind the registry
	/// builds (id 209) for the network and replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class GameModeButton : Context
	{
		private readonly GameEngine.GameMode mode;

		private readonly System.Action<GameEngine.GameMode> onPressed;

		public GameModeButton(GameEngine.GameMode mode, System.Action<GameEngine.GameMode> onPressed) : base(Switch.On)
		{
			this.mode = mode;
			this.onPressed = onPressed;
		}
	}
}
