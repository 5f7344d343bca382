// The pair the rooms client library hands out its region pings in (Pair<string, int>). The game
// uses the same Pair<,> all through src/, so it is declared once here, where both see it: the
// client library stand-in cannot see src/.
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
