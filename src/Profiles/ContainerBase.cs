/*
 * Base for layout elements with children: it adds and replaces children and exposes them as a
 * list.
 */
using System.Collections.Generic;
using Statistics;

namespace Profiles
{
	public abstract class ContainerBase : LayoutElement
	{
		public abstract void AddChild(LayoutElement element);

		public abstract bool ReplaceChild(LayoutElement after, LayoutElement element);

		public IList<LayoutElement> elements { get; protected set; }
	}
}
