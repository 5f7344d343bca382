namespace Protocols
{
	/// <summary>
	/// Marks a creature or figure that workers interact with (it can be picked up or fed).
	/// </summary>
	public interface IInteractive
	{
	}
}
