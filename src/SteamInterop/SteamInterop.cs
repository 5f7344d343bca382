/*
 * Declares callback record structs and enums used by these structs and by SteamRecords.cs. Each
 * record struct carries a RecordId attribute and a CallbackId or Reserved const holding the same
 * number. They are separate literals, so a change to one must be copied to the other. Two records
 * have no instance fields and force a one-byte size. The rest use Sequential layout with Pack = 4
 * and the Ansi character set, so their ByValTStr strings are single-byte fixed buffers.
 */
using System;
using System.Runtime.InteropServices;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;
using Codes;
using Records.Interop;

namespace SteamInterop
{
    /// <summary>
    /// Consts take no instance storage, so this struct has no fields, and Size = 1 fixes its
    /// marshaled size at one byte. SteamPaddingStruct follows the same pattern.
    /// </summary>
    [RecordId(701)]
    [StructLayout(LayoutKind.Sequential, Size = 1, Pack = 4)]
    public struct SteamReservedStruct
    {
        public const int Reserved = 701;
    }

    [RecordId(4604)]
    [StructLayout(LayoutKind.Sequential, Size = 1, Pack = 4)]
    public struct SteamPaddingStruct
    {
        public const int CallbackId = 4604;
    }

    public enum SteamControllerAxis : int
    {
        None = 0,
        Axis1 = 1,
        Axis2 = 2,
        Axis3 = 3,
        Axis4 = 4,
        Axis5 = 5,
        Axis6 = 6,
        Axis7 = 7,
        Axis8 = 8,
        Axis9 = 9,
        Axis10 = 10,
        Axis11 = 11,
        Axis12 = 12,
        Axis13 = 13,
        /// <summary>
        /// Invalid is 255, well apart from the axes 1 to 13.
        /// </summary>
        Invalid = 255
    }

    public enum SteamResultKind : int
    {
        None = 0,
        Success = 1
    }

    [Flags]
    public enum SteamWorkshopFlags : int
    {
        Flag1 = 1,
        Flag256 = 256,
        Flag512 = 512
    }

    public enum SteamAppFlagKind : int
    {
        None = 0,
        Enabled = 1
    }

    /// <summary>
    /// Both is 3, the same number as Local | Remote, though the enum has no [Flags] attribute.
    /// ToString on 3 therefore prints Both.
    /// </summary>
    public enum SteamUserFlagKind : int
    {
        None = 0,
        Local = 1,
        Remote = 2,
        Both = 3
    }

    /// <summary>
    /// Negative members are allowed because the underlying type is int, and the six values run −2
    /// to 3 in order.
    /// </summary>
    public enum SteamResultCodeOffset : int
    {
        MinusTwo = -2,
        MinusOne = -1,
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3
    }

    [Flags]
    public enum SteamNetFlags : int
    {
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16
    }

    public enum SteamMatchKind : int
    {
        None = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4
    }

    public enum SteamPartyKind : int
    {
        None = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3
    }

    public enum SteamServerKind : int
    {
        None = 0,
        Internet = 1,
        Lan = 2,
        Friends = 3
    }

    public enum SteamMusicKind : int
    {
        None = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3
    }

    /// <summary>
    /// This is the type of SteamUlongRecord.Kind in SteamRecords.cs, where Pack = 4 places the
    /// following ulong directly after these 4 bytes.
    /// </summary>
    public enum SteamNotifyKind : int
    {
        None = 0,
        Info = 1,
        Warning = 2
    }

    public enum SteamFriendKind : int
    {
        None = 0,
        Friend = 1,
        Blocked = 2
    }

    /// <summary>
    /// Private is 0, so default(SteamLobbyKind) is Private.
    /// </summary>
    public enum SteamLobbyKind : int
    {
        Private = 0,
        FriendsOnly = 1,
        Public = 2,
        Invisible = 3,
        PrivateUnique = 4,
        Hidden = 5
    }

    /// <summary>
    /// Values are sparse: 0, 1, 10 to 12, 15, and 21 to 25. Casting any other int yields a value
    /// with no name.
    /// </summary>
    public enum SteamStatKind : int
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind10 = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind15 = 15,
        Kind21 = 21,
        Kind22 = 22,
        Kind23 = 23,
        Kind24 = 24,
        Kind25 = 25
    }

    public enum SteamVideoKind : int
    {
        None = 0,
        Kind1 = 1,
        Kind2 = 2
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    [RecordId(703)]
    public struct SteamCallbackStruct
    {
        public const int CallbackId = 703;
        public Support.gN Value;
        public int Count;
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    [RecordId(705)]
    public struct SteamSessionStruct
    {
        public const int CallbackId = 705;
        public TileKind Session;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    [RecordId(1109)]
    public struct ServerInfoStruct
    {
        public const int CallbackId = 1109;
        public SteamHandleId Header;
        /// <summary>
        /// This is 128 single-byte characters inline, so it holds at most 127 characters plus the
        /// terminating null. Version then starts at the next 4-byte boundary after the one-byte
        /// IsEnabled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Title;
        [MarshalAs(UnmanagedType.I1)]
        public bool IsEnabled;
        public int Version;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    [RecordId(1111)]
    public struct ServerPairStruct
    {
        public const int CallbackId = 1111;
        public ActionCode Id;
        public Support.Source Owner;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    [RecordId(4611)]
    public struct SteamAppInfoStruct
    {
        public const int CallbackId = 4611;
        public ActionCode AppId;
        public Support.Range Name;
        /// <summary>
        /// This is 256 bytes inline, holding at most 255 characters plus the null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Path;
    }
}
