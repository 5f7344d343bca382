/*
 * Delegate taking flags, a file, a line, a function and a message.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate void DebugCallback(Core.WindowFlags flags, App.Native.NativeString file, Int32 line, App.Native.NativeString function, App.Native.NativeString message);
}
