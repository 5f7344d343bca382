using System;
using System.Collections.Generic;

namespace Support
{
	/// <summary>
	/// Small helpers over objects of a wider type: a checked cast and a loop that hands each
	/// item an extra argument (so the loop needs no closure).
	/// </summary>
	public static class ObjectLookup
	{
		/// <summary>
		/// True when source is a T0, which is then given out; otherwise false and null.
		/// </summary>
		public static bool TryCast<T0, T1>(T1 source, out T0 target) where T0 : class
		{
			target = source as T0;
			return target != null;
		}

		/// <summary>
		/// The index of the highest set bit of value (floor of its base-2 logarithm); 0 for 0 and 1.
		/// </summary>
		public static int Log2(ulong value)
		{
			int bits = 0;
			while (value > 1)
			{
				value >>= 1;
				bits++;
			}
			return bits;
		}

		public static void ForEach<T0, T1>(IEnumerable<T0> items, Action<T0, T1> action, T1 argument)
		{
			foreach (T0 item in items)
			{
				action(item, argument);
			}
		}
	}
}
