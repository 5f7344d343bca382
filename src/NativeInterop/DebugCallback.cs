using System;
using ms = global::System;

namespace NativeInterop
{
    /// <summary>
    /// Receives the flags, file, line, function and message of a debug entry.
    /// </summary>
    public delegate void DebugCallback(Core.WindowFlags flags, Native.NativeString file, Int32 line, Native.NativeString function, Native.NativeString message);
}
