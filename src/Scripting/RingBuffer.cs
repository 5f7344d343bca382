/*
 * Keeps a fixed-capacity circular buffer over an array: Head is the slot of the first element and
 * Count the number that follow it, wrapping modulo capacity. AddLast and AddFirst grow it until
 * full, after which AddLast overwrites and returns the oldest element while advancing Head, and
 * AddFirst overwrites the last. Indexing, enumeration and ToList read in order from Head. For
 * reference types, removed or cleared slots are reset to default so the array keeps no stale
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Scripting
{
	public class RingBuffer<T> : IEnumerable<T>, IEnumerable
	{
		public int GetCapacity()
		{
			return this.capacity;
		}

		public int GetCount()
		{
			return this.Count;
		}

		public RingBuffer(int capacity)
		{
			this.capacity = capacity;
			this.items = new T[capacity];
			// Head starts at capacity-1, so with capacity 4 the first AddLast lands in slot 3 and
			// the next in slot 0; a capacity of 0 makes the modulo operations throw.
			this.Head = capacity - 1;
		}

		public RingBuffer(T[] items)
		{
			// The given array is used directly as a full buffer with Head 0.
			this.items = items;
			this.capacity = items.Length;
			this.Count = this.capacity;
		}

		public T this[int index]
		{
			get
			{
				// index is relative to Head and unchecked against Count; adding capacity lets -1
				// reach the slot before Head. Capacity 4, Head 3, index 2 maps to slot 1.
				int num = (this.Head + index + this.capacity) % this.capacity;
				return this.items[num];
			}
			set
			{
				int num = (this.Head + index + this.capacity) % this.capacity;
				this.items[num] = value;
			}
		}

		public T PeekLast()
		{
			if (this.Count == 0)
			{
				// An empty buffer gives default rather than throwing.
				return default(T);
			}
			return this[this.Count - 1];
		}

		public T AddLast(T item)
		{
			int num = (this.Head + this.Count) % this.capacity;
			T t = this.items[num];
			this.items[num] = item;
			if (this.Count == this.capacity)
			{
				this.Head = (this.Head + 1) % this.capacity;
				return t;
			}
			this.Count++;
			return default(T);
		}

		internal void Clear()
		{
			if (RingBuffer<T>.clearsReferences)
			{
				Array.Clear(this.items, 0, this.capacity);
			}
			// Head is kept as it is.
			this.Count = 0;
		}

		public void AddFirst(T item)
		{
			// When full, moving Head back lands on the last element's slot, so that element is
			// overwritten and Count stays.
			this.Head = (this.capacity + this.Head - 1) % this.capacity;
			this.items[this.Head] = item;
			if (this.Count < this.capacity)
			{
				this.Count++;
			}
		}

		public T RemoveLast()
		{
			if (this.Count == 0)
			{
				throw new IndexOutOfRangeException();
			}
			this.Count--;
			int num = (this.Count + this.Head) % this.capacity;
			T result = this.items[num];
			if (RingBuffer<T>.clearsReferences)
			{
				this.items[num] = default(T);
			}
			return result;
		}

		public T RemoveFirst()
		{
			if (this.Count == 0)
			{
				throw new IndexOutOfRangeException();
			}
			this.Count--;
			int head = this.Head;
			this.Head = (this.Head + 1) % this.capacity;
			T result = this.items[head];
			if (RingBuffer<T>.clearsReferences)
			{
				this.items[head] = default(T);
			}
			return result;
		}

		public void Resize(int newCapacity)
		{
			if (this.Count > newCapacity)
			{
				// Shrinking below Count throws.
				throw new IndexOutOfRangeException();
			}
			// The contiguous case keeps Head and slots in place when Head+Count fits the new
			// capacity; otherwise the elements are repacked from 0.
			if (this.Head + this.Count <= this.capacity && this.Head + this.Count <= newCapacity)
			{
				Array.Resize<T>(ref this.items, newCapacity);
			}
			else
			{
				T[] array = new T[newCapacity];
				// num counts elements from Head to the array's end, and the rest had wrapped to
				// the front; capacity 4, Head 3, Count 3 resized to 6 copies slot 3 first, then
				// slots 0 and 1.
				int num = Math.Min(this.capacity - this.Head, this.Count);
				Array.Copy(this.items, this.Head, array, 0, num);
				Array.Copy(this.items, 0, array, num, this.Count - num);
				this.Head = 0;
				this.items = array;
			}
			this.capacity = newCapacity;
		}

		public List<T> ToList()
		{
			List<T> list = new List<T>(this.Count);
			for (int i = 0; i < this.Count; i++)
			{
				list.Add(this.items[(this.Head + i) % this.capacity]);
			}
			return list;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < this.Count; i++)
			{
				yield return this.items[(i + this.Head) % this.capacity];
			}
			yield break;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Computed once per T; value types skip the clearing.
		/// </summary>
		private static bool clearsReferences = !typeof(T).IsValueType;

		public int Head;

		public int Count;

		private int capacity;

		private T[] items;
	}
}
