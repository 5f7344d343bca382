using System.Collections.Generic;
using Game.Terrain;
using Statistics;

namespace Gameplay
{
	/// <summary>
	/// A group of creatures that keep together: each update steers one member toward the group's
	/// centre and heading and away from members that come too close.
	/// </summary>
	public class Flock<T> where T : Creature
	{
		/// <summary>
		/// Pull toward the centre, match of heading, and squared distance under which members push
		/// apart (the weights a camel herd uses).
		/// </summary>
		private const float Cohesion = 0.5f;

		private const float Alignment = 0.125f;

		private const float SeparationSquared = 2f;

		private List<T> members = new List<T>();

		public void SetMembers(List<T> value)
		{
			members = value;
		}

		public void Update(UpdateContext context, T member)
		{
			if (members.Count == 0)
			{
				return;
			}
			member.Thrust(member.ComputeFlockForce(members.ConvertAll<PhysicsBody>(other => other), Cohesion, Alignment, SeparationSquared));
		}
	}
}
