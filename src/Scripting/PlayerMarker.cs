namespace Scripting
{
	/// <summary>
	/// A marker over a player. An entity kind the registry builds (id 15) for the network and
	/// replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class PlayerMarker : Context
	{
		public PlayerMarker() : base(Switch.On)
		{
		}
	}
}
