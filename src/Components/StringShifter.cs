namespace Components
{
	/// <summary>
	/// The switch EndlessRougeScene asks before its first start step: while it is on, the run's
	/// start holds. Nothing in the game turns it on. The shifting of hidden strings its name tells
	/// of is not written here (the code's hidden strings stay as they are).
	/// </summary>
	internal class StringShifter
	{
		private bool enabled;

		public bool IsEnabled()
		{
			return enabled;
		}
	}
}
