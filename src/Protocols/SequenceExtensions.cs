/*
 * Folds sequences of Scalar values. SumBy projects each item and Total adds items directly, both
 * starting from Scalar.Zero. Combine chains Scalar.Merge starting from Scalar.Identity. An empty
 * sequence returns the starting value.
 */
namespace Protocols {

    public static class SequenceExtensions
    {
        public static Scalar SumBy<T>(this System.Collections.Generic.IEnumerable<T> items, System.Func<T, Scalar> selector)
        {
            Scalar total = Scalar.Zero();
            foreach (T current in items)
            {
                total += selector.Invoke(current);
            }
            return total;
        }
        public static Scalar Combine(this System.Collections.Generic.IEnumerable<Scalar> values)
        {
            Scalar total = Scalar.Identity();
            foreach (Scalar current in values)
            {
                total = Scalar.Merge(total, current);
            }
            return total;
        }
        public static Scalar Total(this System.Collections.Generic.IEnumerable<Scalar> values)
        {
            Scalar total = Scalar.Zero();
            foreach (Scalar current in values)
            {
                total += current;
            }
            return total;
        }

    }
}
