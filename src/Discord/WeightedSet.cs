/*
 * Wraps a WeightedTable whose weights come from a function of each item. Weights are computed on
 * Add, and Recalculate refreshes them for all keys. Remove calls Disable rather than deleting, and
 * PickAndRemove skips Remove when the pick equals default.
 */
using System;
using Profiles;
namespace Discord
{
	public class WeightedSet<T0>
	{
		public WeightedSet(Func<T0, float> comparatorMethod)
		{
			weightFunc = comparatorMethod;
			table = new WeightedTable<T0>();
		}

		public void Recalculate()
		{
			foreach (var value in table.Keys())
			{
				table.SetWeight(value, weightFunc(value));
			}
		}

		public T0 Pick(Loader value)
		{
			return table.PickFrom(value);
		}

		public T0 PickAndRemove(Loader value)
		{
			var result = table.PickFrom(value);
			if (!object.Equals(result, default(T0)))
			{
				Remove(result);
			}
			return result;
		}

		public void Add(T0 propertyObject)
		{
			table.Add(propertyObject, weightFunc(propertyObject));
		}

		public void Remove(T0 propertyObject)
		{
			table.Disable(propertyObject);
		}

		private readonly Func<T0, float> weightFunc;

		private readonly WeightedTable<T0> table;
	}
}
