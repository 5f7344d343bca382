using System;
using Protocols;

namespace App.Contracts
{
	/// <summary>
	/// A 2D point or offset on the map in deterministic Scalar numbers (chunk offsets, region anchors).
	/// </summary>
	public struct GridBounds
	{
		public GridBounds(Scalar x, Scalar y)
		{
			X = x;
			Y = y;
		}

		public Scalar X;

		public Scalar Y;

		public static GridBounds Zero()
		{
			return new GridBounds(Scalar.Zero(), Scalar.Zero());
		}

		public Scalar LengthSquared()
		{
			return X * X + Y * Y;
		}

		public Scalar Length()
		{
			return (Scalar)(float)Math.Sqrt((float)LengthSquared());
		}

		public static Scalar Dot(GridBounds a, GridBounds b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static Scalar DistanceSquared(GridBounds a, GridBounds b)
		{
			return (a - b).LengthSquared();
		}

		public static Scalar Distance(GridBounds a, GridBounds b)
		{
			return (a - b).Length();
		}

		public static GridBounds Clamp(GridBounds value, GridBounds min, GridBounds max)
		{
			return new GridBounds(Scalar.Min(Scalar.Max(value.X, min.X), max.X), Scalar.Min(Scalar.Max(value.Y, min.Y), max.Y));
		}

		public static GridBounds operator +(GridBounds a, GridBounds b)
		{
			return new GridBounds(a.X + b.X, a.Y + b.Y);
		}

		public static GridBounds operator -(GridBounds a, GridBounds b)
		{
			return new GridBounds(a.X - b.X, a.Y - b.Y);
		}

		public static GridBounds operator *(GridBounds a, Scalar factor)
		{
			return new GridBounds(a.X * factor, a.Y * factor);
		}

		public static GridBounds operator *(Scalar factor, GridBounds a)
		{
			return new GridBounds(a.X * factor, a.Y * factor);
		}

		public static GridBounds operator /(GridBounds a, Scalar divisor)
		{
			return new GridBounds(a.X / divisor, a.Y / divisor);
		}
	}
}
