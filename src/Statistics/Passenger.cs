namespace Statistics
{
	/// <summary>
	/// Marks a shop piece that a wagon takes in as an upgrade.
	/// </summary>
	public interface Passenger
	{
	}
}
