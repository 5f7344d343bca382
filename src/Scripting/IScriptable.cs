namespace Scripting
{
	/// <summary>
	/// Common base of the entity capability interfaces (IMovement, IScalable, IRenderable,
	/// IBuffer, IComposite, IEntityMover, IEntityBehavior, ...). It has no members of its own.
	/// </summary>
	public interface IScriptable
	{
	}
}
