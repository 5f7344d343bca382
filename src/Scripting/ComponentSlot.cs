namespace Scripting
{
	/// <summary>
	/// The slot a unit's state machine sits in. Active means the machine steers the unit, so a
	/// worker whose machine is active is a bot; all others are driven by a player. It starts
	/// inactive.
	/// </summary>
	public class ComponentSlot<T> where T : class
	{
		private bool active;

		public bool IsActive()
		{
			return active;
		}

		public void SetActive(bool value)
		{
			active = value;
		}
	}
}
