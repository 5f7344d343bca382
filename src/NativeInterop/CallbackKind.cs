/*
 * Two kinds: Create 0, the default, and Release 1.
 */
using ms = global::System;

namespace NativeInterop
{
    public enum CallbackKind : int
    {
        Create = 0,
        Release = 1,
    }
}
