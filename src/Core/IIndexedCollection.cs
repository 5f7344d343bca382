/*
 * Gives read-only access to a count and to objects by integer index.
 */
using System;
using ms = global::System;

namespace Core
{
    public interface IIndexedCollection
    {
        Int32 Count { get; }
        Object this[Int32 index] { get; }
    }
}
