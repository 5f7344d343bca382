namespace Components
{
	/// <summary>
	/// Marks the stackable building pieces (floors, pillars, balcony, roof) and clouds. It declares
	/// no members; the game does not test for it.
	/// </summary>
	public interface IT
	{
	}
}
