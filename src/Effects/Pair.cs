namespace Effects
{
	/// <summary>
	/// Two values held together; made with PairFactory.Create.
	/// </summary>
	public struct Pair<T0, T1>
	{
		public T0 First;

		public T1 Second;

		public Pair(T0 first, T1 second)
		{
			First = first;
			Second = second;
		}
	}
}
