namespace Statistics
{
	/// <summary>
	/// Marks an entity that a ping can point at (creatures, tools, blocks).
	/// </summary>
	public interface IDrawable
	{
	}
}
