/*
 * An indexed collection that can also hash with a given comparer and exposes a string key.
 */
using System;
using ms = global::System;

namespace Profiles
{
    internal interface IProfileEntry : Core.IIndexedCollection
    {
        Int32 GetHashCode(ms.Collections.IEqualityComparer comparer);
        ms.String GetKey();
    }
}
