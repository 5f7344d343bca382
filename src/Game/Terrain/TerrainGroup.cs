using System.Collections.Generic;
using Entities;
using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// A named group of terrain tiles on a track map. An entity kind the registry builds (id 2)
	/// for the network and replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class TerrainGroup : Context
	{
		private readonly TrackMap map;

		private readonly string name;

		private readonly List<TerrainTile> tiles;

		public TerrainGroup(TrackMap map, string name, List<TerrainTile> tiles) : base(Switch.On)
		{
			this.map = map;
			this.name = name;
			this.tiles = tiles;
		}
	}
}
