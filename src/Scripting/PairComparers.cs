using System;
using System.Collections.Generic;
using Effects;

namespace Scripting {
	/// <summary>
	/// Container class for sorting comparers.
	/// </summary>
	public static class PairComparers {
		/// <summary>
		/// Sort comparer for pairs of ints, for timers stored in PriorityQueues.
		/// </summary>
		public static readonly Comparer<Pair<Int32, Int32>> PairOrder = Comparer<Pair<Int32, Int32>>.Create((x, y) => {
			// Orders by First first, then by Second. The subtraction can overflow for operands far
			// apart, for example Int32.MinValue minus 1, which flips the sign of the result.
			int result = x.First - y.First;
			if(result == 0) {
				result = x.Second - y.Second;
			}
			return result;
		});
	}
}
