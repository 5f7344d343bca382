/*
 * Delegate reading a value of type T from a BinaryReader.
 */
using ms = global::System;

namespace Statistics
{
    public delegate T StatisticsReader<T>(ms.IO.BinaryReader reader);
}
