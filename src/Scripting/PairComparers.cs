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
			// Orders by Cka first, then by CkB. The subtraction can overflow for operands far
			// apart, for example Int32.MinValue minus 1, which flips the sign of the result.
			int result = x.Cka - y.Cka;
			if(result == 0) {
				result = x.CkB - y.CkB;
			}
			return result;
		});
	}
}
