// Stands in for the rooms client library's region entry: a region's name and master server address.
using System;
using ms = global::System;

namespace Core
{
    /// <summary>
    /// A region's name and its master server address (host:port).
    /// </summary>
    public struct StringPair
    {
        public ms.String Name;
        public ms.String Address;
    }
}
