/*
 * Abstract predicate over arbitrary objects; subclasses implement Matches.
 */
namespace Rendering
{
	public abstract class Filter
	{
		public abstract bool Matches(object value);

		protected Filter()
		{
		}
	}
}
