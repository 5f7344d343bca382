using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace App.Contracts
{
	/// <summary>
	/// Keeps items by their ground-plane area and finds the ones overlapping an area or crossed by a
	/// ray. Insert returns the handle that Update and Remove take; freed handles are reused.
	/// </summary>
	public class SpatialIndex<T>
	{
		private struct Slot
		{
			public AreaQuery Area;

			public T Item;

			public bool Used;
		}

		private readonly List<Slot> slots = new List<Slot>();

		private readonly Stack<int> freeHandles = new Stack<int>();

		public int Insert(ref AreaQuery area, T item)
		{
			Slot slot = new Slot { Area = area, Item = item, Used = true };
			if (freeHandles.Count > 0)
			{
				int handle = freeHandles.Pop();
				slots[handle] = slot;
				return handle;
			}
			slots.Add(slot);
			return slots.Count - 1;
		}

		public void Remove(int handle)
		{
			slots[handle] = default(Slot);
			freeHandles.Push(handle);
		}

		/// <summary>
		/// The step is the item's last movement; the area already holds the moved bounds.
		/// </summary>
		public void Update(int handle, ref AreaQuery area, Vector2 step)
		{
			Slot slot = slots[handle];
			slot.Area = area;
			slots[handle] = slot;
		}

		/// <summary>
		/// Calls predicate for each item whose area overlaps area; a false return stops the search.
		/// </summary>
		public void Filter(Func<T, bool> predicate, ref AreaQuery area)
		{
			for (int i = 0; i < slots.Count; i++)
			{
				Slot slot = slots[i];
				if (slot.Used && Overlaps(ref slot.Area, ref area) && !predicate(slot.Item))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Casts the ray from ray.origin toward ray.extent, up to ray.advance of its length, and calls
		/// scorer for each item whose area it crosses. The scorer returns the new limit: 0 ends the
		/// cast, a negative value leaves the limit as it was.
		/// </summary>
		public void Score(Func<GlyphLayout, T, float> scorer, ref GlyphLayout ray)
		{
			GlyphLayout current = ray;
			for (int i = 0; i < slots.Count; i++)
			{
				Slot slot = slots[i];
				if (!slot.Used || !Crosses(ref slot.Area, ref current))
				{
					continue;
				}
				float limit = scorer(current, slot.Item);
				if (limit == 0f)
				{
					return;
				}
				if (limit > 0f)
				{
					current.advance = limit;
				}
			}
		}

		private static bool Overlaps(ref AreaQuery a, ref AreaQuery b)
		{
			return a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y;
		}

		/// <summary>
		/// Slab test of the segment origin + t * (extent - origin), 0 &lt;= t &lt;= advance, against the area.
		/// </summary>
		private static bool Crosses(ref AreaQuery area, ref GlyphLayout ray)
		{
			Vector2 direction = ray.extent - ray.origin;
			float enter = 0f;
			float leave = ray.advance;
			for (int axis = 0; axis < 2; axis++)
			{
				float start = axis == 0 ? ray.origin.X : ray.origin.Y;
				float delta = axis == 0 ? direction.X : direction.Y;
				float low = axis == 0 ? area.Min.X : area.Min.Y;
				float high = axis == 0 ? area.Max.X : area.Max.Y;
				if (delta == 0f)
				{
					if (start < low || start > high)
					{
						return false;
					}
					continue;
				}
				float t1 = (low - start) / delta;
				float t2 = (high - start) / delta;
				enter = Math.Max(enter, Math.Min(t1, t2));
				leave = Math.Min(leave, Math.Max(t1, t2));
				if (enter > leave)
				{
					return false;
				}
			}
			return true;
		}
	}
}
