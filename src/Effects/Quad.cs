namespace Effects
{
	/// <summary>
	/// Four values held together; made with PairFactory.Create.
	/// </summary>
	public struct Quad<T0, T1, T2, T3>
	{
		public T0 First;

		public T1 Second;

		public T2 Third;

		public T3 Fourth;

		public Quad(T0 first, T1 second, T2 third, T3 fourth)
		{
			First = first;
			Second = second;
			Third = third;
			Fourth = fourth;
		}
	}
}
