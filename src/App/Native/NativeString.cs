/*
 * Converts a native UTF-8 string pointer implicitly to a managed string; a zero pointer yields an
 * empty string.
 */
using System;

namespace App.Native
{
    public struct NativeString
    {
        private IntPtr byteString;

        public static implicit operator string(NativeString r)
        {
            using (var marshaller = Utf8MarshallerPool.Acquire())
                return marshaller.DecodeString(r.byteString);
        }
    }
}
