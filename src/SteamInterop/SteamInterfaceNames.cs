/*
 * Collects the constants and enums for the Steam interop layer. The constants cover interface
 * version identifiers, buffer and count limits, bit-flag values, callback base numbers, sentinel
 * values and numeric ranges. The enums cover error codes, keys, launch kinds, account and chat
 * flags, persona and voice states, file flags, input kinds and controller buttons. Everything in
 * the static class is const, so each value is compiled into the code that reads it. Several limits
 * share their number with a SizeConst in the structs of SteamRecords.cs and SteamInterop.cs, but
 * those structs write the number as a literal rather than referring to the constant.
 */
using System;

namespace SteamInterop
{
    /// <summary>
    /// The class holds only consts, so it has no state and no instances.
    /// </summary>
    public static class SteamInterfaceNames
    {
        /// <summary>
        /// Each string names one interface revision by its exact text. Case, underscores and the
        /// trailing digits all matter, and retyping one selects a different or unknown revision.
        /// </summary>
        public const string SteamAppListInterfaceVersion = "STEAMAPPLIST_INTERFACE_VERSION001";

        public const string SteamAppsInterfaceVersion = "STEAMAPPS_INTERFACE_VERSION008";

        public const string SteamAppTicketInterfaceVersion = "STEAMAPPTICKET_INTERFACE_VERSION001";

        public const string SteamClientInterfaceVersion = "SteamClient018";

        public const string SteamControllerInterfaceVersion = "SteamController007";

        public const string SteamFriendsInterfaceVersion = "SteamFriends017";

        public const string SteamGameCoordinatorInterfaceVersion = "SteamGameCoordinator001";

        public const string SteamMatchGameSearchInterfaceVersion = "SteamMatchGameSearch001";

        public const string SteamGameServerInterfaceVersion = "SteamGameServer012";

        public const string SteamGameServerStatsInterfaceVersion = "SteamGameServerStats001";

        public const string SteamHtmlSurfaceInterfaceVersion = "STEAMHTMLSURFACE_INTERFACE_VERSION_005";

        public const string SteamHttpInterfaceVersion = "STEAMHTTP_INTERFACE_VERSION003";

        public const string SteamInputInterfaceVersion = "SteamInput001";

        public const string SteamInventoryInterfaceVersion = "STEAMINVENTORY_INTERFACE_V003";

        public const string SteamMatchmakingInterfaceVersion = "SteamMatchMaking009";

        public const string SteamMatchmakingServersInterfaceVersion = "SteamMatchMakingServers002";

        public const string SteamMusicInterfaceVersion = "STEAMMUSIC_INTERFACE_VERSION001";

        public const string SteamMusicRemoteInterfaceVersion = "STEAMMUSICREMOTE_INTERFACE_VERSION001";

        public const string SteamNetworkingInterfaceVersion = "SteamNetworking005";

        public const string SteamParentalSettingsInterfaceVersion = "STEAMPARENTALSETTINGS_INTERFACE_VERSION001";

        public const string SteamPartiesInterfaceVersion = "SteamParties002";

        public const string SteamRemoteStorageInterfaceVersion = "STEAMREMOTESTORAGE_INTERFACE_VERSION014";

        public const string SteamScreenshotsInterfaceVersion = "STEAMSCREENSHOTS_INTERFACE_VERSION003";

        public const string SteamUgcInterfaceVersion = "STEAMUGC_INTERFACE_VERSION012";

        public const string SteamUserInterfaceVersion = "SteamUser020";

        public const string SteamUserStatsInterfaceVersion = "STEAMUSERSTATS_INTERFACE_VERSION011";

        public const string SteamUtilsInterfaceVersion = "SteamUtils009";

        public const string SteamVideoInterfaceVersion = "STEAMVIDEO_INTERFACE_V002";

        public const int MaxPlayersPerSession = 240;

        /// <summary>
        /// Several constants share a value under different names; for example, Limit64A through
        /// Limit64F are all 64. They are separate consts, so changing one leaves the others as they
        /// are.
        /// </summary>
        public const int Limit64A = 64;
        public const int Limit100A = 100;
        public const int Limit50A = 50;
        public const int Limit128A = 128;
        public const int Limit32A = 32;
        public const int Limit8192 = 8192;
        public const int Limit30 = 30;
        public const int Limit64B = 64;
        public const int Limit256A = 256;

        /// <summary>
        /// Each group holds powers of two, so members combine with | and are tested with &amp;. For
        /// example, FlagGroupA1 | FlagGroupA4 is 5, and 5 &amp; FlagGroupA2 is 0. The None member
        /// is 0, the value with no bit set.
        /// </summary>
        public const int FlagGroupANone = 0;
        public const int FlagGroupA1 = 1;
        public const int FlagGroupA2 = 2;
        public const int FlagGroupA4 = 4;
        public const int FlagGroupA8 = 8;
        public const int FlagGroupA16 = 16;
        public const int FlagGroupA32 = 32;

        public const int FlagGroupBNone = 0;
        public const int FlagGroupB1 = 1;
        public const int FlagGroupB2 = 2;

        /// <summary>
        /// 104857600 is 100 × 1,048,576, which is 100 × 2^20 bytes.
        /// </summary>
        public const int Limit100Mb = 104857600;
        /// <summary>
        /// 129 matches the SizeConst of SteamGameServerInfo.Title, and 8000, 1025, 260 and 256
        /// match its Description, Tags, FileName and Url. The struct uses literals, so editing
        /// these constants won't resize those fields.
        /// </summary>
        public const int Limit129 = 129;
        public const int Limit8000A = 8000;
        public const int Limit8000B = 8000;
        public const int Limit50B = 50;
        public const int Limit1025 = 1025;
        public const int Limit260 = 260;
        public const int Limit256B = 256;
        public const int Limit32B = 32;
        public const int Limit32C = 32;
        public const int Limit255A = 255;
        public const int Limit255B = 255;
        public const int Limit200 = 200;
        public const int Limit50C = 50;
        public const int Limit5000 = 5000;
        public const int Limit128B = 128;
        public const int Limit128C = 128;
        public const int Limit64C = 64;
        public const int Limit32D = 32;
        public const int Limit32E = 32;
        public const int Limit64D = 64;
        public const int Limit64E = 64;
        public const int Limit128D = 128;
        public const int Limit2048 = 2048;

        /// <summary>
        /// Bases step by 100, except 1220 and 1250, which fall between 1200 and 1300. Identifiers
        /// elsewhere in this code sit inside these bands. SteamCallbackId covers 100 to 599, and
        /// the RecordId values in SteamInterop.cs are 701, 703, 705, 1109, 1111, 4604 and 4611. For
        /// example, 4611 is CallbackBase4600 + 11, though it is written there as a literal.
        /// </summary>
        public const int CallbackBase100 = 100;
        public const int CallbackBase200 = 200;
        public const int CallbackBase300 = 300;
        public const int CallbackBase400 = 400;
        public const int CallbackBase500 = 500;
        public const int CallbackBase600 = 600;
        public const int CallbackBase700 = 700;
        public const int CallbackBase800 = 800;
        public const int CallbackBase900 = 900;
        public const int CallbackBase1000 = 1000;
        public const int CallbackBase1100 = 1100;
        public const int CallbackBase1200 = 1200;
        public const int CallbackBase1220 = 1220;
        public const int CallbackBase1250 = 1250;
        public const int CallbackBase1300 = 1300;
        public const int CallbackBase1400 = 1400;
        public const int CallbackBase1500 = 1500;
        public const int CallbackBase1600 = 1600;
        public const int CallbackBase1700 = 1700;
        public const int CallbackBase1800 = 1800;
        public const int CallbackBase1900 = 1900;
        public const int CallbackBase2000 = 2000;
        public const int CallbackBase2100 = 2100;
        public const int CallbackBase2200 = 2200;
        public const int CallbackBase2300 = 2300;
        public const int CallbackBase2400 = 2400;
        public const int CallbackBase2500 = 2500;
        public const int CallbackBase2600 = 2600;
        public const int CallbackBase2700 = 2700;
        public const int CallbackBase2800 = 2800;
        public const int CallbackBase2900 = 2900;
        public const int CallbackBase3000 = 3000;
        public const int CallbackBase3100 = 3100;
        public const int CallbackBase3200 = 3200;
        public const int CallbackBase3300 = 3300;
        public const int CallbackBase3400 = 3400;
        public const int CallbackBase3500 = 3500;
        public const int CallbackBase3600 = 3600;
        public const int CallbackBase3700 = 3700;
        public const int CallbackBase3800 = 3800;
        public const int CallbackBase3900 = 3900;
        public const int CallbackBase4000 = 4000;
        public const int CallbackBase4100 = 4100;
        public const int CallbackBase4200 = 4200;
        public const int CallbackBase4300 = 4300;
        public const int CallbackBase4400 = 4400;
        public const int CallbackBase4500 = 4500;
        public const int CallbackBase4600 = 4600;
        public const int CallbackBase4700 = 4700;
        public const int CallbackBase4800 = 4800;
        public const int CallbackBase4900 = 4900;
        public const int CallbackBase5000 = 5000;
        public const int CallbackBase5100 = 5100;
        public const int CallbackBase5200 = 5200;
        public const int CallbackBase5300 = 5300;
        public const int CallbackBase5400 = 5400;

        public const int InvalidValueA = -1;
        /// <summary>
        /// 1048575 is 2^20 − 1, hex FFFFF, so x &amp; Mask20Bit keeps the low 20 bits. For example,
        /// 1048577 &amp; Mask20Bit is 1, and 2097151 &amp; Mask20Bit is 1048575.
        /// </summary>
        public const int Mask20Bit = 1048575;
        public const int FlagGroupC1 = 1;
        public const int FlagGroupC2 = 2;
        public const int FlagGroupC4 = 4;
        public const int Limit64F = 64;
        public const int Limit32F = 32;
        public const int Limit8A = 8;

        /// <summary>
        /// 18446744073709551615 is ulong.MaxValue, with all 64 bits set, the same bits as -1 in a
        /// signed 64-bit integer. The Empty constants are 0 instead, so the invalid and empty value
        /// of each type never coincide.
        /// </summary>
        public const ulong InvalidUlongA = 18446744073709551615UL;
        public const ulong InvalidUlongB = 18446744073709551615UL;
        public const ulong EmptyUlongA = 0UL;
        public const int EmptyIntA = 0;
        public const int InvalidValueB = -1;
        public const ulong EmptyUlongB = 0UL;
        public const int EmptyIntB = 0;
        public const int InvalidValueC = -1;
        public const int EmptyIntC = 0;
        public const ulong EmptyUlongC = 0UL;
        /// <summary>
        /// This run of Limit16A, Limit16B, Limit128E, Limit8B and InvalidUlongC is repeated with
        /// the same values further down as Limit16C, Limit16D, Limit128F, Limit8C and
        /// InvalidUlongD. Each is a separate const.
        /// </summary>
        public const int Limit16A = 16;
        public const int Limit16B = 16;
        public const int Limit128E = 128;
        public const int Limit8B = 8;
        public const ulong InvalidUlongC = 18446744073709551615UL;

        /// <summary>
        /// RangeMinA and RangeMaxA bound the closed range −1 to 1, and RangeMinB and RangeMaxB
        /// repeat the same bounds. Nothing in this class clamps a value to them.
        /// </summary>
        public const float RangeMinA = -1f;
        public const float RangeMaxA = 1f;
        /// <summary>
        /// 65535 is ushort.MaxValue and InvalidByte's 255 is byte.MaxValue, each the all-ones value
        /// of its type.
        /// </summary>
        public const ushort InvalidUshort = 65535;
        public const int EmptyIntD = 0;
        public const int Limit16C = 16;
        public const int Limit16D = 16;
        public const int Limit128F = 128;
        public const int Limit8C = 8;
        public const ulong InvalidUlongD = 18446744073709551615UL;
        public const float RangeMinB = -1f;
        public const float RangeMaxB = 1f;
        public const byte InvalidByte = 255;
        public const int Limit255C = 255;
        public const int Limit65535A = 65535;
        public const int Limit65535B = 65535;
        /// <summary>
        /// 65534 is one less than Limit65535A, so it is the largest value below the all-ones ushort
        /// 65535.
        /// </summary>
        public const int Limit65534 = 65534;
    }

    /// <summary>
    /// Codes run 0 to 17 with no gaps. None is 0, which is also default(SteamErrorCode).
    /// </summary>
    public enum SteamErrorCode : int
    {
        None = 0,
        Error1 = 1,
        Error2 = 2,
        Error3 = 3,
        Error4 = 4,
        Error5 = 5,
        Error6 = 6,
        Error7 = 7,
        Error8 = 8,
        Error9 = 9,
        Error10 = 10,
        Error11 = 11,
        Error12 = 12,
        Error13 = 13,
        Error14 = 14,
        Error15 = 15,
        Error16 = 16,
        Error17 = 17
    }

    /// <summary>
    /// Keys run 1 to 241 without gaps after None. Max is 32767, which is short.MaxValue and far
    /// above the last key. A loop from None to Max therefore passes 32,525 values that have no
    /// name.
    /// </summary>
    public enum SteamKeyCode : int
    {
        None = 0,
        Key1 = 1,
        Key2 = 2,
        Key3 = 3,
        Key4 = 4,
        Key5 = 5,
        Key6 = 6,
        Key7 = 7,
        Key8 = 8,
        Key9 = 9,
        Key10 = 10,
        Key11 = 11,
        Key12 = 12,
        Key13 = 13,
        Key14 = 14,
        Key15 = 15,
        Key16 = 16,
        Key17 = 17,
        Key18 = 18,
        Key19 = 19,
        Key20 = 20,
        Key21 = 21,
        Key22 = 22,
        Key23 = 23,
        Key24 = 24,
        Key25 = 25,
        Key26 = 26,
        Key27 = 27,
        Key28 = 28,
        Key29 = 29,
        Key30 = 30,
        Key31 = 31,
        Key32 = 32,
        Key33 = 33,
        Key34 = 34,
        Key35 = 35,
        Key36 = 36,
        Key37 = 37,
        Key38 = 38,
        Key39 = 39,
        Key40 = 40,
        Key41 = 41,
        Key42 = 42,
        Key43 = 43,
        Key44 = 44,
        Key45 = 45,
        Key46 = 46,
        Key47 = 47,
        Key48 = 48,
        Key49 = 49,
        Key50 = 50,
        Key51 = 51,
        Key52 = 52,
        Key53 = 53,
        Key54 = 54,
        Key55 = 55,
        Key56 = 56,
        Key57 = 57,
        Key58 = 58,
        Key59 = 59,
        Key60 = 60,
        Key61 = 61,
        Key62 = 62,
        Key63 = 63,
        Key64 = 64,
        Key65 = 65,
        Key66 = 66,
        Key67 = 67,
        Key68 = 68,
        Key69 = 69,
        Key70 = 70,
        Key71 = 71,
        Key72 = 72,
        Key73 = 73,
        Key74 = 74,
        Key75 = 75,
        Key76 = 76,
        Key77 = 77,
        Key78 = 78,
        Key79 = 79,
        Key80 = 80,
        Key81 = 81,
        Key82 = 82,
        Key83 = 83,
        Key84 = 84,
        Key85 = 85,
        Key86 = 86,
        Key87 = 87,
        Key88 = 88,
        Key89 = 89,
        Key90 = 90,
        Key91 = 91,
        Key92 = 92,
        Key93 = 93,
        Key94 = 94,
        Key95 = 95,
        Key96 = 96,
        Key97 = 97,
        Key98 = 98,
        Key99 = 99,
        Key100 = 100,
        Key101 = 101,
        Key102 = 102,
        Key103 = 103,
        Key104 = 104,
        Key105 = 105,
        Key106 = 106,
        Key107 = 107,
        Key108 = 108,
        Key109 = 109,
        Key110 = 110,
        Key111 = 111,
        Key112 = 112,
        Key113 = 113,
        Key114 = 114,
        Key115 = 115,
        Key116 = 116,
        Key117 = 117,
        Key118 = 118,
        Key119 = 119,
        Key120 = 120,
        Key121 = 121,
        Key122 = 122,
        Key123 = 123,
        Key124 = 124,
        Key125 = 125,
        Key126 = 126,
        Key127 = 127,
        Key128 = 128,
        Key129 = 129,
        Key130 = 130,
        Key131 = 131,
        Key132 = 132,
        Key133 = 133,
        Key134 = 134,
        Key135 = 135,
        Key136 = 136,
        Key137 = 137,
        Key138 = 138,
        Key139 = 139,
        Key140 = 140,
        Key141 = 141,
        Key142 = 142,
        Key143 = 143,
        Key144 = 144,
        Key145 = 145,
        Key146 = 146,
        Key147 = 147,
        Key148 = 148,
        Key149 = 149,
        Key150 = 150,
        Key151 = 151,
        Key152 = 152,
        Key153 = 153,
        Key154 = 154,
        Key155 = 155,
        Key156 = 156,
        Key157 = 157,
        Key158 = 158,
        Key159 = 159,
        Key160 = 160,
        Key161 = 161,
        Key162 = 162,
        Key163 = 163,
        Key164 = 164,
        Key165 = 165,
        Key166 = 166,
        Key167 = 167,
        Key168 = 168,
        Key169 = 169,
        Key170 = 170,
        Key171 = 171,
        Key172 = 172,
        Key173 = 173,
        Key174 = 174,
        Key175 = 175,
        Key176 = 176,
        Key177 = 177,
        Key178 = 178,
        Key179 = 179,
        Key180 = 180,
        Key181 = 181,
        Key182 = 182,
        Key183 = 183,
        Key184 = 184,
        Key185 = 185,
        Key186 = 186,
        Key187 = 187,
        Key188 = 188,
        Key189 = 189,
        Key190 = 190,
        Key191 = 191,
        Key192 = 192,
        Key193 = 193,
        Key194 = 194,
        Key195 = 195,
        Key196 = 196,
        Key197 = 197,
        Key198 = 198,
        Key199 = 199,
        Key200 = 200,
        Key201 = 201,
        Key202 = 202,
        Key203 = 203,
        Key204 = 204,
        Key205 = 205,
        Key206 = 206,
        Key207 = 207,
        Key208 = 208,
        Key209 = 209,
        Key210 = 210,
        Key211 = 211,
        Key212 = 212,
        Key213 = 213,
        Key214 = 214,
        Key215 = 215,
        Key216 = 216,
        Key217 = 217,
        Key218 = 218,
        Key219 = 219,
        Key220 = 220,
        Key221 = 221,
        Key222 = 222,
        Key223 = 223,
        Key224 = 224,
        Key225 = 225,
        Key226 = 226,
        Key227 = 227,
        Key228 = 228,
        Key229 = 229,
        Key230 = 230,
        Key231 = 231,
        Key232 = 232,
        Key233 = 233,
        Key234 = 234,
        Key235 = 235,
        Key236 = 236,
        Key237 = 237,
        Key238 = 238,
        Key239 = 239,
        Key240 = 240,
        Key241 = 241,
        Max = 32767
    }

    /// <summary>
    /// Values run 0 to 8 without gaps, and None is the default.
    /// </summary>
    public enum SteamLaunchKind : int
    {
        None = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
        Kind7 = 7,
        Kind8 = 8
    }

    /// <summary>
    /// Bits 1, 2, 4, 8, 16, 128, 256, 512, 1024 and 4096 have names. All is 65535, every one of the
    /// low 16 bits, so it also sets unnamed bits such as 32, 64 and 2048. Testing (value &amp;
    /// Flag4) != 0 checks one bit, while an equality comparison with All matches only when all 16
    /// bits are set.
    /// </summary>
    [Flags]
    public enum SteamAccountFlags : int
    {
        None = 0,
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16,
        Flag128 = 128,
        Flag256 = 256,
        Flag512 = 512,
        Flag1024 = 1024,
        Flag4096 = 4096,
        All = 65535
    }

    public enum SteamPersonaState : int
    {
        Offline = 0,
        Online = 1,
        Busy = 2
    }

    /// <summary>
    /// There are fifteen single bits from 1 to 16384 and no zero member. So default(SteamChatFlags)
    /// is 0, a value with no name, and ToString prints it as "0".
    /// </summary>
    [Flags]
    public enum SteamChatFlags : int
    {
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16,
        Flag32 = 32,
        Flag64 = 64,
        Flag128 = 128,
        Flag256 = 256,
        Flag512 = 512,
        Flag1024 = 1024,
        Flag2048 = 2048,
        Flag4096 = 4096,
        Flag8192 = 8192,
        Flag16384 = 16384
    }

    public enum SteamVoiceKind : int
    {
        None = 0,
        Enabled = 1,
        Muted = 2
    }

    /// <summary>
    /// Bits 1, 2 and 4 combine to at most 7, and None is 0.
    /// </summary>
    [Flags]
    public enum SteamFileFlags : int
    {
        None = 0,
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4
    }

    /// <summary>
    /// Inputs run 0 to 16. This enum is the type of SteamControllerState.Input in SteamRecords.cs,
    /// where its 4 bytes start that packed struct.
    /// </summary>
    public enum SteamInputKind : int
    {
        None = 0,
        Input1 = 1,
        Input2 = 2,
        Input3 = 3,
        Input4 = 4,
        Input5 = 5,
        Input6 = 6,
        Input7 = 7,
        Input8 = 8,
        Input9 = 9,
        Input10 = 10,
        Input11 = 11,
        Input12 = 12,
        Input13 = 13,
        Input14 = 14,
        Input15 = 15,
        Input16 = 16
    }

    /// <summary>
    /// Buttons run 0 to 28 with no gaps, and None is 0, the default.
    /// </summary>
    public enum SteamControllerButton : int
    {
        None = 0,
        Button1 = 1,
        Button2 = 2,
        Button3 = 3,
        Button4 = 4,
        Button5 = 5,
        Button6 = 6,
        Button7 = 7,
        Button8 = 8,
        Button9 = 9,
        Button10 = 10,
        Button11 = 11,
        Button12 = 12,
        Button13 = 13,
        Button14 = 14,
        Button15 = 15,
        Button16 = 16,
        Button17 = 17,
        Button18 = 18,
        Button19 = 19,
        Button20 = 20,
        Button21 = 21,
        Button22 = 22,
        Button23 = 23,
        Button24 = 24,
        Button25 = 25,
        Button26 = 26,
        Button27 = 27,
        Button28 = 28
    }
}
