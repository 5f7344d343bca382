/*
 * A level object whose tiles start as an empty width-by-height WorldObject array. It reports
 * itself terminal while Enabled is set and returns Limit as its spawn radius.
 */
using System.Collections.Generic;
using App.Contracts;
using Rendering;
using Entities;
using Discord;
using Protocols;
using Contracts;

namespace Layout
{
	public class WeightedGrid:LevelBase
	{
		public override bool IsTerminal ( )
		{
			return Enabled;
		}
		public string Label;
		protected int Limit;
		public HashSet <Tile> Tiles = new HashSet<Tile> ( );
		public bool Enabled;
		public WeightedGrid ( Kind kind , int width , int height , int limit ) :base ( kind , width , height )
		{
			SetTiles (new WorldObject[width,height]);
			Limit = limit;
		}

		public override int GetSpawnRadius ( )
		{
			return Limit;
		}
	}
}
