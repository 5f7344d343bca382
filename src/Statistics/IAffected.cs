namespace Statistics
{
	/// <summary>
	/// Marks an entity that holds what is put on it (a wagon, a cart, a tile): a thing lying on
	/// it belongs to it and is not linked to it as to a parent that moves it.
	/// </summary>
	public interface IAffected
	{
	}
}
