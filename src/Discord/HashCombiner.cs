namespace Discord
{
	/// <summary>
	/// Mixes two hash codes into one, order-sensitive, so (a, b) and (b, a) differ.
	/// </summary>
	public static class HashCombiner
	{
		public static int Combine(int first, int second)
		{
			unchecked
			{
				return (first * 397) ^ second;
			}
		}
	}
}
