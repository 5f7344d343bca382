// Stands in for the rooms client library's pair of two values (the region pings of
// PhotonPeerTransport are handed out as Pair<string, int>). The game uses the same Pair<,> all
// through src/, so it is declared once here, below both.
namespace Effects
{
	public struct Pair<T1, T2>
	{
		public T1 First;
		public T2 Second;

		public Pair(T1 first, T2 second)
		{
			this.First = first;
			this.Second = second;
		}
	}
}
