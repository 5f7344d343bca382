using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Effects;

namespace Scripting {
	/// <summary>
	/// Container class for querying extension methods.
	/// </summary>
	public static class FilterMapExtensions {
		/// <summary>
		/// Transforms a struct IEnumerator into an inline filter and map over the items.
		/// </summary>
		/// <typeparam name="T0">Input value</typeparam>
		/// <typeparam name="T1">Container type</typeparam>
		/// <typeparam name="T2">Return value</typeparam>
		/// <param name="source">Container object</param>
		/// <param name="selector">Filter and map operation to apply to the collection items</param>
		public static FilterMapEnumerator<T0, T1, T2> FilterMap<T0, T1, T2>(this T1 source, Func<T0, Pair<bool, T2>> selector) where T1: struct, IEnumerator<T0> {
			return new FilterMapEnumerator<T0, T1, T2>(source, selector);
		}

		/// <summary>
		/// Specialized struct type for performing filter and property reference items from an IEnumerator.
		/// </summary>
		/// <typeparam name="T0">Input value type from the collection</typeparam>
		/// <typeparam name="T1">Collection type</typeparam>
		/// <typeparam name="T2">Return type</typeparam>
		public struct FilterMapEnumerator<T0, T1, T2>: IEnumerator<T2>, IEnumerable<T2> where T1: struct, IEnumerator<T0> {
			private Func<T0, Pair<bool, T2>> selector;
			private T1 inner;
			private T2 current;

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="source">Collection</param>
			/// <param name="selector">Filter and projection function</param>
			public FilterMapEnumerator(T1 source, Func<T0, Pair<bool, T2>> selector) {
				this.selector = selector;
				inner = source;
				// The constructor copies the source struct, so advancing this enumerator never
				// moves the caller's copy.
				current = default(T2);
			}

			/// <summary>
			/// Currently instantiated result value.
			/// </summary>
			public T2 Current {
				get {
					return current;
				}
			}

			/// <summary>
			/// Reading Current through the non-generic interface boxes value-type results.
			/// </summary>
			Object IEnumerator.Current {
				get {
					return current;
				}
			}

			/// <summary>
			/// Empty implementaion of IEnumerator.Dispose.
			/// </summary>
			public void Dispose() {}

			/// <summary>
			/// Advances the collection to the next qualifying item.
			/// </summary>
			/// <returns>True if the collection has more items</returns>
			public Boolean MoveNext() {
				while(inner.MoveNext()) {
					// The selector's First decides whether the item is kept; Second is the mapped
					// value. Items that are rejected are skipped without touching current.
					Pair<bool, T2> result = selector(inner.Current);
					if(result.First) {
						current = result.Second;
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Resets the collection to the beginning.
			/// </summary>
			public void Reset() {
				current = default(T2);
				inner.Reset();
			}

			/// <summary>
			/// Retrieves the first matching item, then resets the collection to the beginning.
			/// </summary>
			public T2 First() {
				// If nothing matches, current is still its previous value, which is default(T2)
				// after construction or a Reset.
				MoveNext();
				T2 first = current;
				Reset();
				return first;
			}

			/// <summary>
			/// Consumes the sequence and then resets it, so the enumerator can be iterated again
			/// afterward.
			/// </summary>
			internal int Count() {
				int count = 0;
				while(MoveNext()) {
					count++;
				}
				Reset();
				return count;
			}

			/// <summary>
			/// Manual projection to collection identity, because it's useful.
			/// </summary>
			public FilterMapEnumerator<T0, T1, T2> AsEnumerator() {
				return this;
			}

			/// <summary>
			/// Returns a boxed copy of this struct, so a foreach through the interface starts from
			/// the current position and does not advance the original.
			/// </summary>
			IEnumerator<T2> IEnumerable<T2>.GetEnumerator() {
				return this;
			}

			IEnumerator IEnumerable.GetEnumerator() {
				return this;
			}

		}

	}
}
