using System;
using App.Contracts;
using Effects;
using Microsoft.Xna.Framework;

namespace Discord
{
	/// <summary>
	/// An int grid coordinate (a map tile, or a size in pixels). InvalidTile (-1, -1) marks "none".
	/// </summary>
	public struct GridPoint2 : IEquatable<GridPoint2>
	{
		public static readonly GridPoint2 InvalidTile = new GridPoint2(-1, -1);

		public GridPoint2(int x, int y)
		{
			X = x;
			Y = y;
		}

		public GridPoint2(ShortPoint point)
		{
			X = point.X;
			Y = point.Y;
		}

		/// <summary>
		/// The fractions are cut off toward zero.
		/// </summary>
		public GridPoint2(Vector2 v)
		{
			X = (int)v.X;
			Y = (int)v.Y;
		}

		/// <summary>
		/// The coordinates are cut off toward zero.
		/// </summary>
		public GridPoint2(GridBounds point)
		{
			X = (int)point.X;
			Y = (int)point.Y;
		}

		public int X;

		public int Y;

		public int Dot(GridPoint2 other)
		{
			return X * other.X + Y * other.Y;
		}

		public float DistanceTo(GridPoint2 other)
		{
			int dx = other.X - X;
			int dy = other.Y - Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Distance from the tile's centre to a point on the ground plane.
		/// </summary>
		public float DistanceTo(Vector2 point)
		{
			return Vector2.Distance(new Vector2(X + 0.5f, Y + 0.5f), point);
		}

		/// <summary>
		/// A name usable as a Graphviz node id: letters, digits and underscores only.
		/// </summary>
		public string ToId()
		{
			return ("p" + X + "_" + Y).Replace('-', 'm');
		}

		public bool Equals(GridPoint2 other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is GridPoint2 && Equals((GridPoint2)obj);
		}

		/// <summary>
		/// Packs both coordinates into one int; distinct for every point whose coordinates fit in
		/// 16 bits, so it also serves as a cell key.
		/// </summary>
		public override int GetHashCode()
		{
			return (X << 16) | (Y & 0xFFFF);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ")";
		}

		public static bool operator ==(GridPoint2 a, GridPoint2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(GridPoint2 a, GridPoint2 b)
		{
			return !(a == b);
		}

		public static GridPoint2 operator +(GridPoint2 a, GridPoint2 b)
		{
			return new GridPoint2(a.X + b.X, a.Y + b.Y);
		}

		public static GridPoint2 operator -(GridPoint2 a, GridPoint2 b)
		{
			return new GridPoint2(a.X - b.X, a.Y - b.Y);
		}

		public static explicit operator GridPoint2(Pair<int, int> pair)
		{
			return new GridPoint2(pair.First, pair.Second);
		}

		public static GridPoint2 operator *(GridPoint2 a, int factor)
		{
			return new GridPoint2(a.X * factor, a.Y * factor);
		}
	}
}
