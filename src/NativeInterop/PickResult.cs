/*
 * A hit flag paired with a native target pointer.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public struct PickResult
    {
        public Boolean Hit;
        public ms.IntPtr Target;
    }
}
