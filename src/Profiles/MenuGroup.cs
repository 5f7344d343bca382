using System.Collections.Generic;

namespace Profiles
{
	/// <summary>
	/// A titled group of entries inside a Contracts.Menu (a submenu, e.g. "Audio" or "Debug"). The
	/// menu makes one for a title and adds entries to it; a null group stands for the top level.
	/// </summary>
	public class MenuGroup
	{
		public readonly MenuGroup Parent;

		public readonly string Title;

		public readonly List<Effects.MenuEntry> Entries = new List<Effects.MenuEntry>();

		public MenuGroup(MenuGroup parent, string title)
		{
			Parent = parent;
			Title = title;
		}
	}
}
