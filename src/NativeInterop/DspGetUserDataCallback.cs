/*
 * Delegate handing back a user data pointer through an out parameter.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspGetUserDataCallback(ref App.NativeLayouts.NativeRange state, out ms.IntPtr userData);
}
