/*
 * Inverts another filter, so a value matches exactly when the wrapped filter rejects it.
 */
using Rendering;

namespace Layout
{
	public class NotFilter : Filter
	{
		private Filter inner;

		public NotFilter(Filter inner)
		{
			this.inner = inner;
		}

		public override bool Matches(object value)
		{
			return !this.inner.Matches(value);
		}
	}
}
