/*
 * Holds one record in a fixed binary layout for marshaling, with its text fields kept as embedded
 * UTF-8 byte buffers that end at a zero byte. The getters decode each buffer up to its first zero
 * byte. The title and file name setters cut the text to fit and leave room for the terminator
 * without splitting a character. GetLocation reads from Fallback when its own buffer is empty.
 */
using System;
using System.Text;

namespace Records.Interop
{
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4, Size = 372)]
    public class ServerRecord
    {
        /// <summary>
        /// GetLocation reads from this when locationBytes starts with a zero byte.
        /// </summary>
        public RecordDefaults Fallback;
        public int RecordId;

        /// <summary>
        /// I1 marshals the bool as one byte rather than the default four-byte form.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public bool IsActive;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public bool IsVisible;

        /// <summary>
        /// ByValArray with SizeConst embeds the array inline as exactly that many bytes.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
        private byte[] titleBytes;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
        private byte[] folderBytes;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        private byte[] descriptionBytes;

        public uint Revision;
        public int Counter;
        public int Width;
        public int Timeout;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public bool IsLocked;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public bool IsHidden;

        public uint Stamp;
        public int Index;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        private byte[] locationBytes;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        private byte[] fileNameBytes;

        public ViewHandle Details;

        public string GetTitle()
        {
            // Decodes only the bytes before the first zero, so a buffer holding "ab\0\0…" gives
            // "ab".
            return System.Text.Encoding.UTF8.GetString(titleBytes, 0, Array.IndexOf(titleBytes, (byte)0));
        }

        public void SetTitle(string q)
        {
            // Fills a buffer of the 32 bytes the layout declares with the UTF-8 text and a
            // terminator. The limit counts bytes, not characters, so "é" takes 2.
            byte[] b = System.Text.Encoding.UTF8.GetBytes(q);
            // At most 31 bytes are copied, so the last of the 32 bytes stays zero as the
            // terminator.
            int n = Math.Min(b.Length, 31);
            while (n > 0 && n < b.Length && (b[n] & 0xC0) == 0x80) n--;
            // A fresh array is all zeros, so every byte after the copied text is a terminator.
            titleBytes = new byte[32];
            Array.Copy(b, titleBytes, n);
        }

        public string GetFolder()
        {
            return System.Text.Encoding.UTF8.GetString(folderBytes, 0, Array.IndexOf(folderBytes, (byte)0));
        }

        public void SetFolder(string q)
        {
            // The appended '\0' encodes as one zero byte, which marks the end for GetFolder.
            folderBytes = System.Text.Encoding.UTF8.GetBytes(q + '\0');
        }

        public string GetDescription()
        {
            return System.Text.Encoding.UTF8.GetString(descriptionBytes, 0, Array.IndexOf(descriptionBytes, (byte)0));
        }

        public void SetDescription(string q)
        {
            descriptionBytes = System.Text.Encoding.UTF8.GetBytes(q + '\0');
        }

        public string GetLocation()
        {
            // An empty location, meaning a leading zero byte, is taken from Fallback.
            return (locationBytes[0] == 0) ? Fallback.GetLocation() : System.Text.Encoding.UTF8.GetString(locationBytes, 0, Array.IndexOf(locationBytes, (byte)0));
        }

        public void SetLocation(string q)
        {
            locationBytes = System.Text.Encoding.UTF8.GetBytes(q + '\0');
        }

        public string GetFileName()
        {
            return System.Text.Encoding.UTF8.GetString(fileNameBytes, 0, Array.IndexOf(fileNameBytes, (byte)0));
        }

        public void SetFileName(string q)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(q);
            // Uses the same cut as SetTitle, here keeping byte 127 of the 128 as the terminator.
            int n = Math.Min(b.Length, 127);
            while (n > 0 && n < b.Length && (b[n] & 0xC0) == 0x80) n--;
            fileNameBytes = new byte[128];
            Array.Copy(b, fileNameBytes, n);
        }
    }
}
