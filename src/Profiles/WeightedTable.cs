/*
 * A table that picks items at random in proportion to their weights. Each item's index in
 * indexByItem is also its index in items and weights, and each weights entry pairs the raw weight
 * (First) with a cumulative share (Second). Every change sets isDirty, and Pick or
 * HasPositiveWeight rebuild the cumulative shares on demand before reading them. Write and Read
 * carry no data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Protocols;
using Profiles;
using Effects;
using Scripting;

namespace Profiles
{
	public class WeightedTable<T0> : ISerializable
	{
		/// <summary>
		/// Copies the lists and dictionary, keeping the comparer, so later edits to either table
		/// leave the other alone; both still share the same item objects.
		/// </summary>
		public WeightedTable<T0> Clone()
		{
			return new WeightedTable<T0>
			{
				indexByItem = new Dictionary<T0, int>(this.indexByItem, this.indexByItem.Comparer),
				items = new List<T0>(this.items),
				weights = new List<Pair<Scalar, Scalar>>(this.weights),
				isDirty = this.isDirty,
				disabledCount = this.disabledCount
			};
		}

		private Dictionary<T0, int> indexByItem = new Dictionary<T0, int>();

		private List<T0> items = new List<T0>();

		private List<Pair<Scalar, Scalar>> weights = new List<Pair<Scalar, Scalar>>();

		private bool isDirty;

		private int disabledCount;

		public WeightedTable()
		{
			this.indexByItem = new Dictionary<T0, int>(DelegateEqualityComparer<T0>.Default());
		}

		public WeightedTable(IEqualityComparer<T0> q)
		{
			this.indexByItem = new Dictionary<T0, int>(q);
		}

		/// <summary>
		/// Draws with the loader's NextFloat; since shares are normalised to 1, a draw in [0, 1)
		/// covers every weighted item.
		/// </summary>
		public T0 PickFrom(Loader q)
		{
			return this.Pick(q.NextFloat());
		}

		/// <summary>
		/// Binary search for the first entry whose cumulative share exceeds q. Example: weights 1
		/// and 3 give shares 0.25 and 1.0, so q = 0.1 picks the first item and q = 0.5 the second.
		/// A zero-weight entry repeats the previous share, so the strict comparison never lands on
		/// it. If no share exceeds q, the last item is returned, or default when empty.
		/// </summary>
		public T0 Pick(Scalar q)
		{
			if (this.isDirty)
			{
				this.RebuildCumulative();
			}
			int num = 0;
			int i = this.weights.Count;
			while (i > num)
			{
				int index = (num + i) / 2;
				Scalar cumulative = this.weights[index].Second;
				if (cumulative > q)
				{
					i = index;
				}
				else
				{
					num = index + 1;
				}
			}
			if (i < this.weights.Count)
			{
				return this.items[i];
			}
			return this.items.LastOrDefault<T0>();
		}

		/// <summary>
		/// Normalises so the last share is 1 up to rounding. If the total is zero or less it
		/// returns early, leaving the old shares and isDirty set, so each later Pick retries the
		/// rebuild.
		/// </summary>
		private void RebuildCumulative()
		{
			Scalar total = (Scalar.Zero());
			foreach (Pair<Scalar, Scalar> entry in this.weights)
			{
				total += entry.First;
			}
			if (total <= (Scalar.Zero()))
			{
				return;
			}
			Scalar running = (Scalar.Zero());
			for (int i = 0; i < this.weights.Count; i++)
			{
				Pair<Scalar, Scalar> value = this.weights[i];
				running += value.First / total;
				value.Second = running;
				this.weights[i] = value;
			}
			this.isDirty = false;
		}

		public void Add(T0 q)
		{
			this.Add(q, (Scalar.One()));
		}

		public void Add(T0 q, float r)
		{
			this.Add(q, (Scalar)r);
		}

		/// <summary>
		/// An existing item only has its weight replaced when that weight is zero, which re-enables
		/// a disabled item; a non-zero weight is kept. A new item is appended at index items.Count.
		/// </summary>
		public void Add(T0 q, Scalar r)
		{
			int num;
			if (this.indexByItem.TryGetValue(q, out num))
			{
				if (this.weights[num].First == (Scalar.Zero()))
				{
					this.weights[num] = PairFactory.Create<Scalar, Scalar>(r, (Scalar.Zero()));
					this.isDirty = true;
				}
				return;
			}
			this.indexByItem[q] = this.items.Count;
			this.weights.Add(PairFactory.Create<Scalar, Scalar>(r, (Scalar.Zero())));
			this.items.Add(q);
			this.isDirty = true;
		}

		public void SetWeight(T0 q, float r)
		{
			this.SetWeight(q, (Scalar)r);
		}

		public void SetWeight(T0 q, Scalar r)
		{
			int num;
			if (this.indexByItem.TryGetValue(q, out num))
			{
				this.isDirty = true;
				this.weights[num] = PairFactory.Create<Scalar, Scalar>(r, (Scalar.Zero()));
			}
		}

		/// <summary>
		/// Sets the weight to zero and counts it in disabledCount; repeated calls count again.
		/// </summary>
		public void Disable(T0 q)
		{
			int num;
			if (this.indexByItem.TryGetValue(q, out num))
			{
				this.isDirty = true;
				this.weights[num] = PairFactory.Create<Scalar, Scalar>((Scalar.Zero()), (Scalar.Zero()));
				this.disabledCount++;
			}
		}

		/// <summary>
		/// Unlike Add, overwrites any existing weight.
		/// </summary>
		public void AddOrSet(T0 q, Scalar r)
		{
			int num;
			if (this.indexByItem.TryGetValue(q, out num))
			{
				this.weights[num] = PairFactory.Create<Scalar, Scalar>(r, (Scalar.Zero()));
				this.isDirty = true;
				return;
			}
			this.indexByItem[q] = this.items.Count;
			this.weights.Add(PairFactory.Create<Scalar, Scalar>(r, (Scalar.Zero())));
			this.items.Add(q);
			this.isDirty = true;
		}

		/// <summary>
		/// Forwards to ScaleWeight, so the existing weight is multiplied by r and an unknown item
		/// is ignored.
		/// </summary>
		public void AddOrSet(T0 q, float r)
		{
			this.ScaleWeight(q, (Scalar)r);
		}

		/// <summary>
		/// A factor of zero also counts the item in disabledCount.
		/// </summary>
		public void ScaleWeight(T0 q, Scalar r)
		{
			int num;
			if (this.indexByItem.TryGetValue(q, out num))
			{
				if (r == (Scalar.Zero()))
				{
					this.disabledCount++;
				}
				this.isDirty = true;
				this.weights[num] = PairFactory.Create<Scalar, Scalar>(this.weights[num].First * r, (Scalar.Zero()));
			}
		}

		/// <summary>
		/// True when at least one item exists and the last share is above zero, which holds when
		/// the total was positive at the last successful rebuild.
		/// </summary>
		public bool HasPositiveWeight()
		{
			if (this.isDirty)
			{
				this.RebuildCumulative();
			}
			return this.weights.Count > 0 && this.weights.Last<Pair<Scalar, Scalar>>().Second > (Scalar.Zero());
		}

		/// <summary>
		/// Works by index, so q must be a valid position in weights.
		/// </summary>
		public void ScaleWeightAt(int q, Scalar r)
		{
			if (r == (Scalar.Zero()))
			{
				this.disabledCount++;
			}
			this.isDirty = true;
			this.weights[q] = PairFactory.Create<Scalar, Scalar>(this.weights[q].First * r, (Scalar.Zero()));
		}

		/// <summary>
		/// Returns the live items list in insertion order, not a copy.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public ICollection<T0> Keys()
		{
			return this.items;
		}

		public void AddWeight(T0 q, float r)
		{
			this.AddWeight(q, (Scalar)r);
		}

		/// <summary>
		/// Adds r to the existing weight, or inserts the item with weight r when absent.
		/// </summary>
		public void AddWeight(T0 q, Scalar r)
		{
			this.isDirty = true;
			int num;
			if (!this.indexByItem.TryGetValue(q, out num))
			{
				this.Add(q, r);
				return;
			}
			this.weights[num] = PairFactory.Create<Scalar, Scalar>(this.weights[num].First + r, (Scalar.Zero()));
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Scalar GetWeight(T0 q)
		{
			int num;
			if (this.indexByItem.TryGetValue(q, out num))
			{
				return this.weights[num].First;
			}
			return (Scalar.Zero());
		}

		public void Write(BinaryWriter q)
		{
		}

		public void Read(BinaryReader q)
		{
		}

		/// <summary>
		/// Clears all three collections together so the shared indices stay aligned.
		/// </summary>
		public void Reset()
		{
			this.indexByItem.Clear();
			this.items.Clear();
			this.weights.Clear();
			this.isDirty = false;
			this.disabledCount = 0;
		}
	}
}
