using System;
using ms = global::System;

namespace Core
{
    /// <summary>
    /// A key and value string.
    /// </summary>
    public struct StringPair
    {
        public ms.String Key;
        public ms.String Value;
    }
}
