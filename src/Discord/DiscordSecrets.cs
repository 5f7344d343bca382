/*
 * Holds a 128-character token string and a 1024-character scopes string, both marshalled inline,
 * then a 64-bit expiry value.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordSecrets
    {
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Token;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 1024)]
        public ms.String Scopes;
        public Int64 ExpiresAt;
    }
}
