namespace Interop2
{
	/// <summary>
	/// Whether Train.StartRunning looks through the program folder for the file its hidden name
	/// names before the train runs. The look is kept on, as the code writes it.
	/// </summary>
	internal static class kL
	{
		public static readonly bool BJn = true;
	}
}
