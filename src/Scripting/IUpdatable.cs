namespace Scripting
{
	/// <summary>
	/// Marks an entity whose state changes while the game runs. It has no members: systems find
	/// such entities by type, as the entity filters do.
	/// </summary>
	public interface IUpdatable
	{
	}
}
