/*
 * Set tests on BitArray that accept operands of different lengths, treating bits past an array's
 * end as clear.
 */
using System;
using System.Collections;

namespace Rendering
{
	public static class BitArrayExtensions
	{
		public static bool IsEmpty(this BitArray bits)
		{
			for (int index = 0; index < bits.Length; index++)
			{
				if (bits[index])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true when every bit set in other is also set in bits; for example, bits
		/// [1,1,0,1] with other [0,1,0,1] gives true, and with [0,0,1,1] gives false.
		/// </summary>
		public static bool IsSubsetOf(this BitArray bits, BitArray other)
		{
			int otherLength = other.Length;
			int length = bits.Length;
			for (int i = length; i < otherLength; i++)
			{
				if (other[i])
				{
					return false;
				}
			}
			int common = Math.Min(length, otherLength);
			for (int j = 0; j < common; j++)
			{
				if ((bits[j] & other[j]) != other[j])
				{
					return false;
				}
			}
			return true;
		}

		public static bool Intersects(this BitArray bits, BitArray other)
		{
			int common = Math.Min(bits.Length, other.Length);
			for (int i = 0; i < common; i++)
			{
				if (bits[i] && other[i])
				{
					return true;
				}
			}
			return false;
		}
	}
}
