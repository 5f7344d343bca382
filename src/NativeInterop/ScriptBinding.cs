/*
 * Pairs a source Transform3 with a target Transform3.
 */
using ms = global::System;

namespace NativeInterop
{
    public struct ScriptBinding
    {
        public Core.Transform3 Source;
        public Core.Transform3 Target;
    }
}
