/*
 * Combines two filters: a value matches only when both do, and the second is skipped once the
 * first fails.
 */
using Rendering;

namespace Layout
{
	public class AndFilter : Filter
	{
		private Filter first;

		private Filter second;

		public AndFilter(Filter first, Filter second)
		{
			this.first = first;
			this.second = second;
		}

		public override bool Matches(object value)
		{
			return this.first.Matches(value) && this.second.Matches(value);
		}
	}
}
