namespace Game.Terrain
{
	/// <summary>
	/// Marks a terrain-side entity whose state changes while the game runs. It has no members and
	/// is a different type from Scripting.IUpdatable, which an entity may carry as well.
	/// </summary>
	public interface IUpdatable
	{
	}
}
