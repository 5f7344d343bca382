using Scripting;

namespace Screens
{
	/// <summary>
	/// The options menu, beside SettingsScreen. An entity kind the registry builds (id 217) for
	/// the network and replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class OptionsScreen : Context
	{
		public OptionsScreen() : base(Switch.On)
		{
		}
	}
}
