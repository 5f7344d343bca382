namespace Wagons2
{
	/// <summary>
	/// Marks creatures that float on water (the duck). It declares no members; the game does not
	/// test for it.
	/// </summary>
	public interface IFloating
	{
	}
}
