/*
 * A hash map from int keys to values of T0, with chained buckets stored as indices into one entry
 * array. A key's bucket is the key with its sign bit cleared, modulo the bucket count, and each
 * bucket holds its chain head's index, or -1 when empty. Removed slots are linked into a free list
 * and reused before the array grows, and growth takes the next size from a fixed prime table. Only
 * Insert takes a lock. Insert, Remove and Clear bump a version that Enumerator2 checks on every
 * MoveNext; TryUpdate does not.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Contracts
{
	public class IntKeyedMap<T0> : IEnumerable<KeyValuePair<int, T0>>, IEnumerable
	{
		/// <summary>
		/// For each bucket, the entry index of its chain head, or -1; this stays null until the
		/// first insert or a positive starting capacity.
		/// </summary>
		private int[] buckets;

		/// <summary>
		/// Slots 0 to count-1 are either in use or on the free list; a freed slot has hashCode -1.
		/// </summary>
		private Entry[] entries;

		/// <summary>
		/// Number of slots ever taken from the end of the array; GetCount subtracts freeCount to
		/// get the live total.
		/// </summary>
		private int count;

		private int version;

		/// <summary>
		/// Index of the most recently freed slot, chained through next; -1 when the list is empty.
		/// </summary>
		private int freeList;

		private int freeCount;

		/// <summary>
		/// Sizes in increasing order; GetPrime takes the first one larger than its argument.
		/// </summary>
		private static readonly int[] primes = new int[]
		{
			3,
			5,
			7,
			11,
			17,
			23,
			37,
			53,
			79,
			113,
			163,
			229,
			331,
			463,
			653,
			919,
			1289,
			1811,
			2539,
			3557,
			4987,
			6983,
			9781,
			13693,
			19181,
			26861,
			37607,
			52667,
			73751,
			103289,
			144611,
			202471,
			283463,
			396871,
			555637,
			777901,
			1089091,
			1524763,
			2134697,
			2988607,
			4184087,
			5857727,
			8200847,
			11481199,
			16073693,
			22503181,
			31504453,
			44106241,
			61748749,
			86448259,
			121027583,
			169438627,
			237214097,
			332099741,
			464939639,
			650915521,
			911281733,
			1275794449,
			1786112231
		};

		public IntKeyedMap() : this(0)
		{
		}

		public IntKeyedMap(int capacity)
		{
			if (capacity < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Zero leaves buckets null, and the first insert then allocates 3 slots through
			// Initialize(0).
			if (capacity > 0)
			{
				Initialize(capacity);
			}
		}

		public int GetCount()
		{
			return count - freeCount;
		}

		public T0 this[int key]
		{
			get
			{
				if (buckets != null)
				{
					// Walks the chain of the key's bucket; a missing key or a never-filled map
					// throws KeyNotFoundException.
					for (int num = key & int.MaxValue, num2 = buckets[num % buckets.Length]; num2 >= 0; num2 = entries[num2].next)
					{
						if (entries[num2].key == key)
						{
							return entries[num2].value;
						}
					}
				}
				throw new System.Collections.Generic.KeyNotFoundException();
			}
			set
			{
				// Assignment adds a new key or overwrites an existing one, unlike Add, which
				// throws on a duplicate key.
				Insert(key, value, false);
			}
		}

		IEnumerator<KeyValuePair<int, T0>> IEnumerable<KeyValuePair<int, T0>>.GetEnumerator()
		{
			return this.GetEnumerator2();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator2();
		}

		public void Add(int key, T0 value)
		{
			Insert(key, value, true);
		}

		public void Clear()
		{
			// If no slot was ever taken there is nothing to reset, and buckets may still be null.
			if (count <= 0)
			{
				return;
			}
			for (int i = 0; i < buckets.Length; i++)
			{
				buckets[i] = -1;
			}
			// Clears only the used prefix, which releases stored values; resetting count to 0
			// keeps later scans from reaching those slots.
			Array.Clear(entries, 0, count);
			freeList = -1;
			count = 0;
			freeCount = 0;
			version++;
		}

		public bool ContainsKey(int key)
		{
			return FindEntry(key) >= 0;
		}

		private int FindEntry(int key)
		{
			if (buckets != null)
			{
				// Masking the sign bit keeps the bucket index non-negative, so key -1 becomes
				// 2147483647.
				int num = key & 2147483647;
				for (int num2 = buckets[num % buckets.Length]; num2 >= 0; num2 = entries[num2].next)
				{
					if (entries[num2].key == key)
					{
						return num2;
					}
				}
			}
			return -1;
		}

		private void Initialize(int capacity)
		{
			// Capacity 10 gives GetPrime(9), which is 11 buckets and 11 entry slots.
			int num = IntKeyedMap<T0>.GetPrime(capacity - 1);
			buckets = new int[num];
			for (int i = 0; i < buckets.Length; i++)
			{
				buckets[i] = -1;
			}
			entries = new Entry[num];
			freeList = -1;
		}

		private void Insert(int key, T0 value, bool add)
		{
			// Locks on the map instance itself; no other member takes this lock.
			lock (this)
			{
				if (buckets == null)
				{
					Initialize(0);
				}
				int num = key & 2147483647;
				int num2 = num % buckets.Length;
				// Counts the keys passed in the chain; more than 100 triggers an extra resize
				// after the insert.
				int num3 = 0;
				int num5;
				for (int num4 = buckets[num2]; num4 >= 0; num4 = entries[num4].next)
				{
					if (entries[num4].key == key)
					{
						if (add)
						{
							throw new System.ArgumentException();
						}
						entries[num4].value = value;
						version++;
						return;
					}
					else
					{
						num3++;
					}
				}
				// Reuses the most recently freed slot before taking a new one from the end of the
				// array.
				if (freeCount > 0)
				{
					num5 = freeList;
					freeList = entries[num5].next;
					freeCount--;
				}
				else
				{
					if (count == entries.Length)
					{
						// A resize changes the bucket count, so the bucket index must be
						// recomputed before linking.
						Resize();
						num2 = num % buckets.Length;
					}
					num5 = count;
					count++;
				}
				entries[num5].hashCode = num;
				entries[num5].next = buckets[num2];
				entries[num5].key = key;
				entries[num5].value = value;
				buckets[num2] = num5;
				version++;
				if (num3 > 100)
				{
					// Grows by about a quarter, so 11 slots become 11 + 2 + 1 = 14, a size not
					// taken from the prime table.
					Resize(entries.Length + entries.Length / 4 + 1);
				}
			}
		}

		private static int GetPrime(int min)
		{
			for (int i = 0; i < primes.Length; i++)
			{
				int num = primes[i];
				if (num > min)
				{
					return num;
				}
			}
			// Once every table prime is exhausted there is no size to return, so it throws
			// NullReferenceException.
			throw new NullReferenceException();
		}

		private void Resize()
		{
			// Takes the next table prime above count, so a full map of 3 slots grows to 5.
			Resize(IntKeyedMap<T0>.GetPrime(count));
		}

		private void Resize(int newSize)
		{
			int[] array = new int[newSize];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = -1;
			}
			Entry[] array2 = new Entry[newSize];
			// Copies only the first count slots. Freed slots keep hashCode -1, stay out of every
			// chain, and remain on the free list through their next links.
			Array.Copy(entries, 0, array2, 0, count);
			for (int j = 0; j < count; j++)
			{
				if (array2[j].hashCode >= 0)
				{
					int num2 = array2[j].hashCode % newSize;
					array2[j].next = array[num2];
					array[num2] = j;
				}
			}
			buckets = array;
			entries = array2;
		}

		public bool Remove(int key)
		{
			if (buckets != null)
			{
				int num = (key & 2147483647) % buckets.Length;
				// The previous entry in the chain, or -1 at the head, so unlinking updates either
				// the bucket or that predecessor.
				int num2 = -1;
				for (int i = buckets[num]; i >= 0; i = entries[i].next)
				{
					if (entries[i].key == key)
					{
						if (num2 < 0)
						{
							buckets[num] = entries[i].next;
						}
						else
						{
							entries[num2].next = entries[i].next;
						}
						// hashCode -1 marks the slot as free for enumeration and Resize, and the
						// slot becomes the new head of the free list.
						entries[i].hashCode = -1;
						entries[i].next = freeList;
						entries[i].key = 0;
						entries[i].value = default(T0);
						freeList = i;
						freeCount++;
						version++;
						return true;
					}
					else
					{
						num2 = i;
					}
				}
			}
			return false;
		}

		public bool TryGetValue(int key, out T0 value)
		{
			if (buckets != null)
			{
				int num = key & 2147483647;
				int num2 = buckets[num % buckets.Length];
				while (num2 >= 0)
				{
					if (entries[num2].key == key)
					{
						value = entries[num2].value;
						return true;
					}
					num2 = entries[num2].next;
				}
			}
			value = default(T0);
			return false;
		}

		public IEnumerable<T0> GetValues()
		{
			// Scans the used part of the array, skips freed slots and null values, so
			// stored nulls are never returned. The version is not checked here.
			Entry[] snapshot = entries;
			// Because the array reference and count are copied up front, a Resize during iteration
			// leaves this pass on the old array.
			int used = count;
			if (snapshot == null)
			{
				yield break;
			}
			for (int i = 0; i < snapshot.Length && i < used; i++)
			{
				Entry entry = snapshot[i];
				if (entry.hashCode >= 0 && entry.value != null)
				{
					yield return entry.value;
				}
			}
		}

		public bool TryUpdate(int key, T0 value, out T0 oldValue)
		{
			if (buckets != null)
			{
				int num = key & 2147483647;
				int num2 = buckets[num % buckets.Length];
				while (num2 >= 0)
				{
					if (entries[num2].key == key)
					{
						// Swaps the value in place without bumping version, so an open enumerator
						// keeps running.
						oldValue = entries[num2].value;
						entries[num2].value = value;
						return true;
					}
					num2 = entries[num2].next;
				}
			}
			oldValue = default(T0);
			return false;
		}

		/// <summary>
		/// A missing key returns default(T0) instead of throwing like the indexer does.
		/// </summary>
		internal T0 GetValue(int key)
		{
			int num = FindEntry(key);
			if (num < 0)
			{
				return default(T0);
			}
			return entries[num].value;
		}

		public Enumerator2 GetEnumerator2()
		{
			return new Enumerator2(this);
		}

		public struct Enumerator2 : IEnumerator<KeyValuePair<int, T0>>, IDisposable, IEnumerator
		{
			private readonly IntKeyedMap<T0> map;

			private readonly int version;

			private int index;

			private KeyValuePair<int, T0> current;

			internal Enumerator2(IntKeyedMap<T0> map)
			{
				this.map = map;
				// Captures the version at creation, and MoveNext throws once the map's version
				// differs.
				version = map.version;
				index = 0;
				current = default(KeyValuePair<int, T0>);
			}

			public void Reset()
			{
				index = 0;
				current = default(KeyValuePair<int, T0>);
			}

			object IEnumerator.Current
			{
				get
				{
					return current;
				}
			}

			public KeyValuePair<int, T0> Current
			{
				get
				{
					return current;
				}
			}

			public bool MoveNext()
			{
				if (version != map.version)
				{
					throw new InvalidOperationException();
				}
				while ((uint)index < (uint)map.count)
				{
					// Skips freed slots, so pairs come out in slot order rather than insertion or
					// key order once slots have been reused.
					if (map.entries[index].hashCode >= 0)
					{
						current = new KeyValuePair<int, T0>(map.entries[index].key, map.entries[index].value);
						index++;
						return true;
					}
					index++;
				}
				// Parks index past count so later MoveNext calls keep returning false until Reset.
				index = map.count + 1;
				current = default(KeyValuePair<int, T0>);
				return false;
			}

			public void Dispose()
			{
			}
		}

		private struct Entry
		{
			/// <summary>
			/// The masked key for a live slot, or -1 for a freed one.
			/// </summary>
			public int hashCode;

			/// <summary>
			/// Index of the next entry in the bucket chain or free list, or -1 at its end.
			/// </summary>
			public int next;

			public int key;

			public T0 value;
		}
	}
}
