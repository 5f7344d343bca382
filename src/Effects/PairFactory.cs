namespace Effects
{
	/// <summary>
	/// Makes Pair, CountdownSnapshot and Quad values with their type arguments inferred.
	/// </summary>
	public static class PairFactory
	{
		public static Pair<T0, T1> Create<T0, T1>(T0 first, T1 second)
		{
			return new Pair<T0, T1>(first, second);
		}

		public static CountdownSnapshot<T0, T1, T2> Create<T0, T1, T2>(T0 first, T1 second, T2 third)
		{
			return new CountdownSnapshot<T0, T1, T2>(first, second, third);
		}

		public static Quad<T0, T1, T2, T3> Create<T0, T1, T2, T3>(T0 first, T1 second, T2 third, T3 fourth)
		{
			return new Quad<T0, T1, T2, T3>(first, second, third, fourth);
		}
	}
}
