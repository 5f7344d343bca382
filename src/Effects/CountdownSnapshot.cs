namespace Effects
{
	/// <summary>
	/// Three values held together (a countdown's duration, remaining time and running flag, a
	/// rotation's three angles, ...); made with PairFactory.Create.
	/// </summary>
	public struct CountdownSnapshot<T0, T1, T2>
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
	}
}
