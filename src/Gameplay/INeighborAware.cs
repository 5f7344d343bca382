using Contracts;

namespace Gameplay
{
	/// <summary>
	/// A map object whose look depends on the tiles around it; the map hands it its neighbourhood
	/// whenever a part of the map is added.
	/// </summary>
	public interface INeighborAware
	{
		void UpdateNeighbors(TileNeighbors neighbors, int partHeight);
	}
}
