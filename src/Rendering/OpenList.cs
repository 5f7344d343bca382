using System.Collections.Generic;
using App.Contracts;

namespace Rendering
{
	/// <summary>
	/// The open set of a path search: a binary min-heap keyed on each node's Index (the search
	/// cost). Count is written with the push sequence number, so nodes of equal Index pop in the
	/// order they were pushed and a search visits cells in the same order on every run.
	/// </summary>
	public class OpenList<T> where T : IIndexedValue
	{
		private List<T> items;

		private int pushed;

		public OpenList(int capacity)
		{
			this.items = new List<T>(capacity);
		}

		public int Count()
		{
			return this.items.Count;
		}

		public void Push(T item)
		{
			item.Count = this.pushed++;
			this.items.Add(item);

			// Sift up while the new item comes before its parent.
			int index = this.items.Count - 1;
			while (index > 0)
			{
				int parent = (index - 1) / 2;
				if (!this.Before(this.items[index], this.items[parent]))
					break;
				T temp = this.items[index];
				this.items[index] = this.items[parent];
				this.items[parent] = temp;
				index = parent;
			}
		}

		/// <summary>
		/// Removes and returns the node with the lowest Index. An empty list throws.
		/// </summary>
		public T Pop()
		{
			int last = this.items.Count - 1;
			T result = this.items[0];
			this.items[0] = this.items[last];
			this.items.RemoveAt(last);
			last--;

			int index = 0;
			while (true)
			{
				int child = index * 2 + 1;
				if (child > last)
					break;
				if (child + 1 <= last && this.Before(this.items[child + 1], this.items[child]))
					child++;
				if (!this.Before(this.items[child], this.items[index]))
					break;
				T temp = this.items[index];
				this.items[index] = this.items[child];
				this.items[child] = temp;
				index = child;
			}
			return result;
		}

		private bool Before(T a, T b)
		{
			if (a.Index != b.Index)
				return a.Index < b.Index;
			return a.Count < b.Count;
		}
	}
}
