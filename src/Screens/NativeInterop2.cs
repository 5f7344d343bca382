namespace Screens
{
	/// <summary>
	/// The lobby calls DoNothing when it is made. As its name says, the call has no effect: no
	/// native state is touched there.
	/// </summary>
	public static class NativeInterop2
	{
		public static void DoNothing()
		{
			// Nothing to do, by name and by every caller.
		}
	}
}
