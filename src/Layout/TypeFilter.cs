/*
 * Matches values that are instances of T0; null never matches.
 */
using Rendering;

namespace Layout
{
	public class TypeFilter<T0> : Filter
	{
		public override bool Matches(object value)
		{
			return value is T0;
		}
	}
}
