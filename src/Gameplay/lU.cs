namespace Gameplay
{
	/// <summary>
	/// Marks station entities (Character). Nothing reads members through it; it only tags the
	/// type, as the other marker interfaces of entities do.
	/// </summary>
	public interface lU
	{
	}
}
