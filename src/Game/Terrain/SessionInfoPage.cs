using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// The session info page, beside SessionStatusPage. An entity kind the registry builds
	/// (id 221) for the network and replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class SessionInfoPage : Context
	{
		public SessionInfoPage() : base(Switch.On)
		{
		}
	}
}
