using System;

namespace Protocols
{
	/// <summary>
	/// The deterministic number the world generation and the simulation compute with: a single
	/// precision value whose arithmetic is the plain IEEE one, and whose sine and cosine come from
	/// a fixed polynomial instead of the platform's maths library, so every machine of a game
	/// reaches the same map from the same seed.
	/// </summary>
	public struct Scalar
	{
		private const float TwoPi = 6.2831855f;

		private const float Pi = 3.1415927f;

		private const float HalfPi = 1.5707964f;

		private float value;

		private Scalar(float value)
		{
			this.value = value;
		}

		public static Scalar Half => new Scalar(0.5f);

		/// <summary>
		/// A value small enough to count as nothing (a near-zero test, a weight that only just exists).
		/// </summary>
		public static Scalar Small => new Scalar(0.01f);

		public static Scalar Zero()
		{
			return new Scalar(0f);
		}

		public static Scalar One()
		{
			return new Scalar(1f);
		}

		public static Scalar MaxValue()
		{
			return new Scalar(float.MaxValue);
		}

		/// <summary>
		/// The start of Merge's fold: lower than every value, so the first value merged replaces it.
		/// </summary>
		public static Scalar Identity()
		{
			return new Scalar(float.MinValue);
		}

		/// <summary>
		/// Merges two values into the larger one.
		/// </summary>
		public static Scalar Merge(Scalar q, Scalar r)
		{
			return Max(q, r);
		}

		/// <summary>
		/// The reciprocal of q, e.g. FromInt(3) is a third and FromInt(-100) is -0.01.
		/// </summary>
		public static Scalar FromInt(int q)
		{
			return Ratio(1, q);
		}

		/// <summary>
		/// The fraction q / r, e.g. Ratio(3, 20) is 0.15.
		/// </summary>
		public static Scalar Ratio(int q, int r)
		{
			return new Scalar((float)q) / new Scalar((float)r);
		}

		/// <summary>
		/// Builds the value from its sign, its biased exponent (8 bits) and its mantissa (the low
		/// 23 bits are taken), e.g. A(false, 127u, 0u) is 1 and A(false, 127u, 8388607u) is just under 2.
		/// </summary>
		public static Scalar A(bool sign, uint exponent, uint mantissa)
		{
			uint bits = (sign ? 0x80000000u : 0u) | ((exponent & 0xFFu) << 23) | (mantissa & 0x7FFFFFu);
			return new Scalar(BitConverter.UInt32BitsToSingle(bits));
		}

		public static int ToBits(float q)
		{
			return BitConverter.SingleToInt32Bits(q);
		}

		public static Scalar Abs(Scalar q)
		{
			return q.value < 0f ? new Scalar(0f - q.value) : q;
		}

		public static Scalar Min(Scalar q, Scalar r)
		{
			return r.value < q.value ? r : q;
		}

		public static Scalar Max(Scalar q, Scalar r)
		{
			return r.value > q.value ? r : q;
		}

		public static Scalar Min(Scalar q, Scalar r, Scalar s)
		{
			return Min(Min(q, r), s);
		}

		public static Scalar Max(Scalar q, Scalar r, Scalar s)
		{
			return Max(Max(q, r), s);
		}

		/// <summary>
		/// Sine from a fixed polynomial: the angle is brought into [-pi/2, pi/2] with plain
		/// arithmetic, then an odd Taylor series to the 11th power is summed (error below 1e-6).
		/// </summary>
		public static Scalar Sin(Scalar q)
		{
			float x = q.value;
			if (float.IsNaN(x) || float.IsInfinity(x))
			{
				return new Scalar(float.NaN);
			}
			x -= TwoPi * (float)Math.Floor((double)(x / TwoPi));
			if (x > Pi)
			{
				x -= TwoPi;
			}
			if (x > HalfPi)
			{
				x = Pi - x;
			}
			else if (x < 0f - HalfPi)
			{
				x = 0f - Pi - x;
			}
			float x2 = x * x;
			float sum = x * (1f - x2 / 6f * (1f - x2 / 20f * (1f - x2 / 42f * (1f - x2 / 72f * (1f - x2 / 110f)))));
			return new Scalar(sum);
		}

		public static Scalar Cos(Scalar q)
		{
			return Sin(new Scalar(q.value + HalfPi));
		}

		public bool IsNegative()
		{
			return value < 0f;
		}

		public bool IsNaN()
		{
			return float.IsNaN(value);
		}

		public override bool Equals(object obj)
		{
			return obj is Scalar other && value.Equals(other.value);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public static explicit operator Scalar(float q)
		{
			return new Scalar(q);
		}

		public static explicit operator float(Scalar q)
		{
			return q.value;
		}

		public static Scalar operator +(Scalar q, Scalar r)
		{
			return new Scalar(q.value + r.value);
		}

		public static Scalar operator -(Scalar q, Scalar r)
		{
			return new Scalar(q.value - r.value);
		}

		public static Scalar operator *(Scalar q, Scalar r)
		{
			return new Scalar(q.value * r.value);
		}

		public static Scalar operator /(Scalar q, Scalar r)
		{
			return new Scalar(q.value / r.value);
		}

		public static Scalar operator -(Scalar q)
		{
			return new Scalar(0f - q.value);
		}

		public static bool operator <(Scalar q, Scalar r)
		{
			return q.value < r.value;
		}

		public static bool operator >(Scalar q, Scalar r)
		{
			return q.value > r.value;
		}

		public static bool operator <=(Scalar q, Scalar r)
		{
			return q.value <= r.value;
		}

		public static bool operator >=(Scalar q, Scalar r)
		{
			return q.value >= r.value;
		}

		public static bool operator ==(Scalar q, Scalar r)
		{
			return q.value == r.value;
		}

		public static bool operator !=(Scalar q, Scalar r)
		{
			return q.value != r.value;
		}
	}
}
