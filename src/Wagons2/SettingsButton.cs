using Scripting;

namespace Wagons2
{
	/// <summary>
	/// The lobby button to the settings. An entity kind the registry builds (id 208) for the
	/// network and replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class SettingsButton : Context
	{
		public SettingsButton() : base(Switch.On)
		{
		}
	}
}
