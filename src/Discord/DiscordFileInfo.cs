/*
 * Holds a file name marshalled inline as 260 characters, followed by two unsigned 64-bit values.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordFileInfo
    {
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
        public ms.String FileName;
        public UInt64 Size;
        public UInt64 LastModified;
    }
}
