/*
 * Delegate combining two timed values with a weight, and reporting through an out flag whether it
 * merged them.
 */
using System;
using ms = global::System;

namespace Statistics
{
    public delegate T StatisticsMerge<T>(Callbacks.TimedValue<T> first, Callbacks.TimedValue<T> second, Double weight, out Boolean merged);
}
