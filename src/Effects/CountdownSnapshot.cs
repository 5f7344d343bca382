using System;
using System.Collections.Generic;

namespace Effects
{
	/// <summary>
	/// Three values held together (a countdown's duration, remaining time and running flag, a
	/// rotation's three angles, a search step and its cell, ...); made with PairFactory.Create.
	/// They order by the first value, then the second, then the third.
	/// </summary>
	public struct CountdownSnapshot<T0, T1, T2> : IComparable<CountdownSnapshot<T0, T1, T2>>
	{
		public T0 First;

		public T1 Second;

		public T2 Third;

		public CountdownSnapshot(T0 first, T1 second, T2 third)
		{
			First = first;
			Second = second;
			Third = third;
		}

		public int CompareTo(CountdownSnapshot<T0, T1, T2> other)
		{
			int result = Comparer<T0>.Default.Compare(First, other.First);
			if (result == 0)
			{
				result = Comparer<T1>.Default.Compare(Second, other.Second);
			}
			if (result == 0)
			{
				result = Comparer<T2>.Default.Compare(Third, other.Third);
			}
			return result;
		}
	}
}
