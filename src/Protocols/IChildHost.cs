namespace Protocols
{
	/// <summary>
	/// Marks an entity that carries other entities as its children (a creature, a mine cart), so
	/// it is not itself settled onto a tile like a lying object.
	/// </summary>
	public interface IChildHost
	{
	}
}
