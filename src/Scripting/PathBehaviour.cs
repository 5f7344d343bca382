using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Presentation;
using Statistics;

namespace Scripting
{
	/// <summary>
	/// Behaviour that walks its owner along a path of points to a destination. A point counts as
	/// reached within GetCost of it, the destination within ArrivalRadius; reaching either the end
	/// of the path or the destination ends the walk. A walk that comes no nearer to its next point
	/// for StuckTime seconds is dropped and PathFailed is set.
	/// </summary>
	public abstract class PathBehaviour<T> : BehaviorResult<T> where T : SceneNode
	{
		private const float StuckTime = 2f;

		private LinkedList<Vector3> path;

		private Vector3 destination;

		private float nearest = float.MaxValue;

		private float stuckFor;

		public float ArrivalRadius;

		public bool PathFailed { get; private set; }

		protected PathBehaviour()
		{
		}

		protected PathBehaviour(LinkedList<Vector3> path, Vector3 destination)
		{
			SetPath(path, destination);
		}

		protected abstract float GetCost(T owner);

		/// <summary>
		/// Steers the owner; target is the planar direction to the next point.
		/// </summary>
		protected abstract void MoveTo(T owner, Vector3 target, bool immediate = false);

		public bool HasPath()
		{
			return path != null && path.Count > 0;
		}

		public void SetPath(LinkedList<Vector3> points)
		{
			SetPath(points, points.Last.Value);
		}

		public void SetPath(LinkedList<Vector3> points, Vector3 target)
		{
			path = points;
			destination = target;
			nearest = float.MaxValue;
			stuckFor = 0f;
			PathFailed = false;
		}

		public void ClearPath()
		{
			path = null;
		}

		public override BehaviorResult<T> Execute(UpdateContext context, T owner)
		{
			if (!HasPath())
			{
				return null;
			}
			Vector3 position = owner.WorldPosition;
			if (PlanarDistance(destination, position) <= ArrivalRadius)
			{
				ClearPath();
				return null;
			}
			float distance = PlanarDistance(path.First.Value, position);
			if (distance <= GetCost(owner))
			{
				path.RemoveFirst();
				nearest = float.MaxValue;
				stuckFor = 0f;
				if (path.Count == 0)
				{
					return null;
				}
				distance = PlanarDistance(path.First.Value, position);
			}
			if (distance < nearest)
			{
				nearest = distance;
				stuckFor = 0f;
			}
			else
			{
				stuckFor += (float)context.Time.ElapsedGameTime.TotalSeconds;
				if (stuckFor > StuckTime)
				{
					PathFailed = true;
					ClearPath();
					return null;
				}
			}
			Vector3 direction = path.First.Value - position;
			direction.Z = 0f;
			MoveTo(owner, direction);
			return this;
		}

		/// <summary>
		/// A walk that ends, or is dropped for another behaviour, stops its owner where it stands.
		/// </summary>
		public override void OnEnd(T owner, Entities.TrackMap map)
		{
			MoveTo(owner, Vector3.Zero);
		}

		private static float PlanarDistance(Vector3 a, Vector3 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y).Length();
		}
	}
}
