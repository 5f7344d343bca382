namespace Scripting
{
	/// <summary>
	/// Common base of the entity capability interfaces (IEntityMover, IEntityBehavior,
	/// IEntityPlacer, IEntityRotator, IEntityResizer). It has no members of its own.
	/// </summary>
	public interface IScriptable
	{
	}
}
