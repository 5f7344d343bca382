namespace Layout
{
	/// <summary>
	/// Base of Components.IComposite. No caller reaches a member through it; it only names the kind.
	/// </summary>
	public interface lz
	{
	}
}
