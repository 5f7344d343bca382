using Scripting;

namespace Wagons2
{
	/// <summary>
	/// A pet creature. An entity kind the registry builds (id 155) for the network and replay
	/// protocol; nothing in this commit spawns one.
	/// </summary>
	public class PetCreature : Context
	{
		public PetCreature() : base(Switch.On)
		{
		}
	}
}
