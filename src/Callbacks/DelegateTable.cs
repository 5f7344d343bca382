using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Callbacks;

namespace Callbacks
{
	/// <summary>
	/// Deduplicating registry of delegates. Adding an equal delegate again returns the same index
	/// and marks that index shared.
	/// </summary>
	public class DelegateTable<T0> where T0 : class, Delegate
	{
		public DelegateTable()
		{
			this.delegates = new List<T0>(100);
			this.shared = new List<bool>(100);
			this.indexByKey = new App.Contracts.IntKeyedMap<int>(100);
			this.freeIndices = new Queue<int>();
		}

		/// <summary>
		/// Delegates with no target (static methods) are keyed by their method, so every delegate
		/// of one static method shares one index. Delegates with a target are keyed by the identity
		/// hash of the delegate instance.
		/// </summary>
		private static int GetKey(T0 handler)
		{
			if (handler.Target == null)
			{
				return RuntimeHelpers.GetHashCode(handler.Method);
			}
			return RuntimeHelpers.GetHashCode(handler);
		}

		/// <summary>
		/// A new key takes a freed index if one is available, otherwise it appends.
		/// </summary>
		public int Add(T0 handler)
		{
			int num = DelegateTable<T0>.GetKey(handler);
			int num2 = 0;
			if (!this.indexByKey.TryGetValue(num, out num2))
			{
				if (this.freeIndices.Count > 0)
				{
					num2 = this.freeIndices.Dequeue();
					this.indexByKey.Add(num, num2);
					this.delegates[num2] = handler;
					this.shared[num2] = false;
					return num2;
				}
				num2 = this.delegates.Count;
				this.indexByKey.Add(num, num2);
				this.delegates.Add(handler);
				this.shared.Add(false);
				return num2;
			}
			else
			{
				this.shared[num2] = true;
				return num2;
			}
		}

		public T0 Get(int index)
		{
			return this.delegates[index];
		}

		/// <summary>
		/// Shared entries are never removed, because other users may still hold their index. A
		/// removed index is queued for reuse.
		/// </summary>
		public void Remove(int index)
		{
			if (this.shared[index])
			{
				return;
			}
			int num = DelegateTable<T0>.GetKey(this.delegates[index]);
			this.indexByKey.Remove(num);
			this.delegates[index] = default(T0);
			this.freeIndices.Enqueue(index);
		}

		private List<T0> delegates;

		private List<bool> shared;

		private App.Contracts.IntKeyedMap<int> indexByKey;

		private Queue<int> freeIndices;
	}
}
