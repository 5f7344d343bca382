namespace Entities
{
	/// <summary>
	/// Marks a body that is placed, not simulated: the physics system does not integrate it and
	/// the contact resolver does not track it.
	/// </summary>
	public interface IKinematic
	{
	}
}
