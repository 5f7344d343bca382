/*
 * Pairs a value of any type with a text label, both publicly settable.
 */
namespace Callbacks
{
	public class ItemSlot<T>
	{
		public T Value;
		public string Label;

		public ItemSlot(T value, string label)
		{
			Value = value;
			Label = label;
		}
	}
}
