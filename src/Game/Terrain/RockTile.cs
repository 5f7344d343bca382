using Contracts;
using Wagons2;

namespace Game.Terrain
{
	/// <summary>
	/// The raider the levels put in the enemy chunk of the snow biome (Option3): a bandit of that
	/// biome, alone instead of in a pair.
	/// </summary>
	public class RockTile : Bandit
	{
		public RockTile() : this(Kind.Option3)
		{
		}

		public RockTile(Kind kind) : base(kind)
		{
		}
	}
}
