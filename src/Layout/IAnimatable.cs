namespace Layout
{
	/// <summary>
	/// Marks a scene object whose animations are driven each frame. No caller reaches a member
	/// through this interface; it only names the kind in the implementers' base lists.
	/// </summary>
	public interface IAnimatable
	{
	}
}
