/*
 * Describes data exchanged with native Steam code: callback identifiers, log severities,
 * fixed-layout structs for input, controller, server, lobby and file records, two native callback
 * delegate types, and version constants. Most structs use Sequential layout with an explicit Pack,
 * so field order and the packing value fix each byte offset. Reordering fields or changing Pack
 * changes what native code reads. String fields use ByValTStr with a SizeConst, so the text sits
 * inline as a fixed buffer. SteamNotifyKind and SteamInputKind, used here as field types, are
 * declared in the SteamInterop namespace.
 */
using System;
using System.Runtime.InteropServices;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;
using System.Text;
using Codes;
using SteamInterop;

namespace Records.Interop
{
    /// <summary>
    /// Values sit in bands of hundreds: 100 to 101, 200 to 206, 300 to 307, 400 to 429, and 500 to
    /// 599. A number inside a band with no member, such as 306, still casts to this type but has no
    /// name.
    /// </summary>
    public enum SteamCallbackId : int
    {
        DebugCallback = 0,
        PlayerJoined = 100,
        Callback101 = 101,
        PlayerLeft = 200,
        Callback201 = 201,
        Callback202 = 202,
        Callback203 = 203,
        Callback204 = 204,
        Callback205 = 205,
        Callback206 = 206,
        Callback300 = 300,
        Callback301 = 301,
        Callback302 = 302,
        Callback303 = 303,
        Callback304 = 304,
        Callback305 = 305,
        Callback307 = 307,
        Callback400 = 400,
        Callback401 = 401,
        Callback402 = 402,
        Callback403 = 403,
        Callback404 = 404,
        Callback405 = 405,
        Callback406 = 406,
        Callback407 = 407,
        Callback408 = 408,
        Callback409 = 409,
        Callback410 = 410,
        Callback411 = 411,
        Callback412 = 412,
        Callback413 = 413,
        Callback414 = 414,
        Callback415 = 415,
        Callback416 = 416,
        Callback417 = 417,
        Callback418 = 418,
        Callback429 = 429,
        ServerStarted = 500,
        Callback501 = 501,
        Callback502 = 502,
        Callback503 = 503,
        Callback504 = 504,
        Callback505 = 505,
        ServerStopped = 599
    }

    /// <summary>
    /// Pack = 1 removes padding, so Active follows Y directly and the struct's size is the sum of
    /// its field sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteamInputFrame
    {
        public SteamButtonState State;
        public float X;
        public float Y;
        public byte Active;
    }

    /// <summary>
    /// Ten 4-byte floats with no padding make 40 bytes. SteamStickState has the identical layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamAnalogState
    {
        public float RotationX;
        public float RotationY;
        public float RotationZ;
        public float RotationW;
        public float AccelerationX;
        public float AccelerationY;
        public float AccelerationZ;
        public float AngularVelocityX;
        public float AngularVelocityY;
        public float AngularVelocityZ;
    }

    /// <summary>
    /// There is no StructLayout attribute, so the C# default applies: sequential with natural
    /// alignment. That puts Value at offset 4 and pads the struct to 8 bytes.
    /// </summary>
    public struct SteamTimestampPair
    {
        public uint Timestamp;
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteamRgbPair
    {
        public byte First;
        public byte Second;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamIdPair
    {
        public Support.ge First;
        public Support.gE Second;
        public ushort FirstPort;
        public ushort SecondPort;
    }

    /// <summary>
    /// With Pack = 4, the four bytes fill offsets 0 to 3 and the two ints take 4 and 8. Size takes
    /// 12 and ShortValue takes 16 to 17, and two trailing padding bytes bring the total to 20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamRemoteFileInfo
    {
        public byte FirstByte;
        public byte SecondByte;
        public byte ThirdByte;
        public byte FourthByte;
        public int FirstValue;
        public int SecondValue;
        public uint Size;
        public ushort ShortValue;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamGameServerInfo
    {
        public Support.Target Target;
        public ActionCode Action;
        public Stage Stage;
        public Support.Range FirstRange;
        public Support.Range SecondRange;
        /// <summary>
        /// No CharSet is given, so C# defaults to Ansi and this is 129 single-byte characters
        /// inline. A longer string is cut to 128 characters plus the terminating null. The same
        /// rule bounds Description, Tags, FileName and Url.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
        public string Title;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8000)]
        public string Description;
        public ulong Handle;
        public uint FirstTime;
        public uint SecondTime;
        public uint ThirdTime;
        public SortOrder Order;
        /// <summary>
        /// I1 marshals each bool as one byte. Without it, a bool field would take four bytes and
        /// shift every later offset.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool FirstFlag;
        [MarshalAs(UnmanagedType.I1)]
        public bool SecondFlag;
        [MarshalAs(UnmanagedType.I1)]
        public bool ThirdFlag;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
        public string Tags;
        public Support.gi FirstHandle;
        public Support.gi SecondHandle;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FileName;
        public int FirstSize;
        public int SecondSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Url;
        public uint FirstCount;
        public uint SecondCount;
        public float Score;
        public uint ThirdCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamLobbyInfo
    {
        public ViewHandle View;
        public int Start;
        public int Count;
        public int Total;
        public Support.gi Handle;
    }

    /// <summary>
    /// This is a Cdecl callback, and its StringBuilder argument is marshaled as a character buffer.
    /// Native code holds only a function pointer, so a managed reference to the delegate must be
    /// kept for as long as native code may call it. Otherwise the garbage collector can collect the
    /// delegate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SteamLogCallback(int severity, StringBuilder text);

    public enum SteamLogLevel : int
    {
        None = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteamByteFlags
    {
        public byte FlagA;
        public byte FlagB;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamDataRecord
    {
        public SteamHandleId Handle;
        public uint Size;
        public ushort Width;
        public ushort Height;
        public ViewHandle Vector;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteamControllerState
    {
        public SteamInputKind Input;
        public float X;
        public float Y;
        public byte Active;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamStickState
    {
        public float RotationX;
        public float RotationY;
        public float RotationZ;
        public float RotationW;
        public float AccelerationX;
        public float AccelerationY;
        public float AccelerationZ;
        public float AngularVelocityX;
        public float AngularVelocityY;
        public float AngularVelocityZ;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamUlongRecord
    {
        public SteamNotifyKind Kind;
        /// <summary>
        /// Pack = 4 puts Value at offset 4 instead of 8, right after the 4-byte Kind, giving a
        /// 12-byte struct.
        /// </summary>
        public ulong Value;
    }

    /// <summary>
    /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one. So this struct is 8 or 12
    /// bytes, and Length's offset moves accordingly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamNativeHandle
    {
        public IntPtr Pointer;
        public int Length;
    }

    /// <summary>
    /// Data sits at offset 8 after two ints. Count follows it at 12 in a 32-bit process or 16 in a
    /// 64-bit one, making the struct 16 or 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SteamHandleRecord
    {
        public int Type;
        public int Size;
        public IntPtr Data;
        public int Count;
    }

    /// <summary>
    /// These are const, so their values are copied into every assembly that uses them at compile
    /// time. Changing one takes effect there only after a rebuild.
    /// </summary>
    public static class SteamVersions
    {
        public const string SdkVersion = "13.0.0";
        public const string ApiRevision = "1.43";
        public const string BuildVersion = "04.95.20.30";
        public const int BuildNumber = 257312;
        public const int ReleaseNumber = 288032;
    }

    /// <summary>
    /// This callback uses StdCall, unlike SteamLogCallback's Cdecl. The convention must match the
    /// one native code calls with.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void SteamShutdownCallback(int Code);
}
