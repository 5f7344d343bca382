using System;
using Microsoft.Xna.Framework;

namespace Scripting {
	/// <summary>
	/// Container class for calculating the distance between a point and a line segment.
	/// </summary>
	internal class SegmentGeometry {

		/// <summary>
		/// Calculates the shortest distance between a point and a line segment.
		/// </summary>
		public static float DistanceToSegment(Vector2 start, Vector2 end, Vector2 point) {
			float lengthSquared = (start - end).LengthSquared();
			// A zero-length segment is a single point, and returning here avoids dividing by zero
			// below.
			if(lengthSquared == 0) {
				return (point - start).Length();
			}
			// t is the projection parameter clamped to [0,1]. For example, with start (0,0), end
			// (2,0) and point (3,1), t is 1, the nearest point is (2,0), and the distance is √2.
			float t = Math.Max(0, Math.Min(1, Vector2.Dot(point - start, end - start) / lengthSquared));
			Vector2 projection = start + t * (end - start);
			return (point - projection).Length();
		}
	}
}
