/*
 * Delegate writing a value of type T to a BinaryWriter.
 */
using ms = global::System;

namespace Statistics
{
    public delegate void StatisticsWriter<T>(T value, ms.IO.BinaryWriter writer);
}
