using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// A decal on the terrain. An entity kind the registry builds (id 57) for the network and
	/// replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class TerrainDecal : Context
	{
		public TerrainDecal() : base(Switch.On)
		{
		}
	}
}
