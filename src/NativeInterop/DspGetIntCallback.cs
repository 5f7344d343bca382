using System;
using ms = global::System;

namespace NativeInterop
{
    /// <summary>
    /// Reads an integer parameter by index, with its text form written to valueText.
    /// </summary>
    public delegate Core.ResultCode DspGetIntCallback(ref App.NativeLayouts.NativeRange state, Int32 index, ref Int32 value, ms.IntPtr valueText);
}
