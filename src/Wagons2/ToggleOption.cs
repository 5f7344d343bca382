using Scripting;

namespace Wagons2
{
	/// <summary>
	/// An on/off lobby option, beside TutorialOption and RandomJoinOption. An entity kind the
	/// registry builds (id 212) for the network and replay protocol; nothing in this commit
	/// spawns one.
	/// </summary>
	public class ToggleOption : Context
	{
		private readonly bool on;

		public ToggleOption(bool on) : base(Switch.On)
		{
			this.on = on;
		}
	}
}
