/*
 * Keeps a shared, lock-guarded list of reusable UTF-8 marshallers, each with its own growable byte
 * and char buffers. Acquire hands out the first instance not in use, or creates and adds one, and
 * marks it in use. Dispose releases any string pin and clears the in-use flag under the same lock,
 * so callers use an instance in a using block. The list only grows, so its size is the peak number
 * of instances in use at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Native
{
    internal static class Utf8MarshallerPool
    {
        /// <summary>
        /// Scans in list order and takes the first free instance; a new one is added only when all
        /// instances are in use.
        /// </summary>
        public static Utf8Marshaller Acquire()
        {
            lock (pool)
            {
                Utf8Marshaller instance = null;

                for (int i = 0; i < pool.Count; i += 1)
                {
                    if (!pool[i].IsInUse())
                    {
                        instance = pool[i];
                        break;
                    }
                }

                if (instance == null)
                {
                    instance = new Utf8Marshaller();
                    pool.Add(instance);
                }

                // Marking the instance inside the lock keeps another thread from being given the
                // same instance.
                instance.MarkInUse();
                return instance;
            }
        }

        /// <summary>
        /// Starts with capacity for one instance; also used as the lock object by Acquire and
        /// Dispose.
        /// </summary>
        static List<Utf8Marshaller> pool = new List<Utf8Marshaller>(1);

        public class Utf8Marshaller : IDisposable
        {
            bool inUse;

            public bool IsInUse()
            {
                return inUse;
            }

            public void MarkInUse()
            {
                inUse = true;
            }

            /// <summary>
            /// Returns the smallest power of two strictly greater than length: 100 gives 128, and
            /// 128 gives 256.
            /// </summary>
            int RoundUpToPowerOfTwo(int length)
            {
                int resize = 1;
                while (resize <= length)
                    resize *= 2;
                return resize;
            }

            public byte[] EncodeUtf8(string name)
            {
                if (name == null)
                    return null;

                int byteCount;
                // Fast path: if the worst-case size plus the terminator fits, the exact count is
                // skipped; 40 chars give a maximum of 123 bytes, so 124 fits in 128.
                if ((encoding.GetMaxByteCount(name.Length) + 1) > byteBuffer.Length)
                {
                    // The exact count plus one for the terminator decides whether the buffer must
                    // grow; growth rounds up to a power of two.
                    byteCount = encoding.GetByteCount(name) + 1;
                    if (byteCount > byteBuffer.Length)
                        byteBuffer = new byte[RoundUpToPowerOfTwo(byteCount)];
                }

                byteCount = encoding.GetBytes(name, 0, name.Length, byteBuffer, 0);
                // The terminator goes right after the encoded bytes; the returned array is the
                // shared buffer and is overwritten by the next call.
                byteBuffer[byteCount] = (byte)'\0';
                return byteBuffer;
            }

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] byteBuffer = new byte[128];

            /// <summary>
            /// Pins the shared buffer and returns its address; the pin stays until Dispose, so the
            /// pointer is usable only until then.
            /// </summary>
            public IntPtr PinString(string name)
            {
                if (name == null)
                    return IntPtr.Zero;

                pinnedHandle = GCHandle.Alloc(
                    EncodeUtf8(name),
                    GCHandleType.Pinned
                );
                return pinnedHandle.AddrOfPinnedObject();
            }

            char[] charBuffer = new char[128];

            /// <summary>
            /// Counts bytes up to the first zero byte, copies them into the shared buffer and
            /// decodes them; a zero pointer or a zero first byte yields an empty string.
            /// </summary>
            public string DecodeString(IntPtr ptr)
            {
                if (ptr == IntPtr.Zero)
                    return "";

                int size = 0;
                while (Marshal.ReadByte(ptr, size) != 0)
                    size += 1;

                if (size == 0)
                    return "";

                // The buffer grows to the next power of two above the length, so 200 bytes become
                // a 256-byte buffer.
                if (size > byteBuffer.Length)
                    byteBuffer = new byte[RoundUpToPowerOfTwo(size)];
                Marshal.Copy(ptr, byteBuffer, 0, size);

                int strLen;
                // Same fast path as encoding: the exact char count is computed only when the worst
                // case would not fit in charBuffer.
                if (encoding.GetMaxCharCount(size) > charBuffer.Length)
                {
                    strLen = encoding.GetCharCount(
                        byteBuffer,
                        0,
                        size
                    );
                    if (strLen > charBuffer.Length)
                        charBuffer = new char[RoundUpToPowerOfTwo(strLen)];
                }

                strLen = encoding.GetChars(byteBuffer, 0, size, charBuffer, 0);
                // A new string is built from charBuffer, so the shared buffer can be reused
                // afterwards.
                return new string(charBuffer, 0, strLen);
            }

            GCHandle pinnedHandle;

            /// <summary>
            /// Frees the pin before clearing the flag, so Acquire cannot hand out an instance that
            /// still holds a pinned buffer.
            /// </summary>
            public void Dispose()
            {
                if (pinnedHandle.IsAllocated)
                    pinnedHandle.Free();

                lock (Utf8MarshallerPool.pool)
                {
                    inUse = false;
                }
            }
        }
    }
}
