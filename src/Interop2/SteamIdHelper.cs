/*
 * Converts between numeric ViewHandle ids and "steam_"-prefixed strings, and forwards a few index
 * lookups. ParseSteamId cuts off as many leading characters as the prefix has, without checking
 * them, and parses the rest as a ulong: "steam_42" gives handle 42. FormatSteamId adds the prefix
 * back.
 */
using Records.Interop;
using Support;
using D;
using System.Collections.Generic;
using System.Linq;

namespace Interop2
{
    public class SteamIdHelper
    {
        private const string STEAM_ID_PREFIX = "steam_";
        public static ViewHandle ParseSteamId(string friendCode)
        {
            friendCode = friendCode.Substring(STEAM_ID_PREFIX.Length);
            return new ViewHandle(ulong.Parse(friendCode));
        }
        public static string FormatSteamId(ViewHandle steamId)
        {
            return STEAM_ID_PREFIX + steamId.ToString();
        }
        public static string GetPlayerNameFrom(PartyInfo user)
        {
            string name;
            ViewHandle id;
            Gf flags;
            // Only the name output is returned; the id and flags outputs are discarded.
            Df.A(user, out id, out flags, out name, 1024);
            return name;
        }
        public static bool IsSteamIdFormat(string id)
        {
            string[] split = id.Split(new char[] { '_' });
            // Needs exactly one underscore with "steam" before it. "steam_42" splits into
            // ["steam", "42"] and gives true; "steam_4_2" has three parts and gives false. The
            // part after the underscore is not checked for digits.
            return split.Length == 2 && split[0] == STEAM_ID_PREFIX.Substring(0, STEAM_ID_PREFIX.Length - 1);
        }
        // steam wrapper specific
        public static ViewHandle GetFriendAt(IEnumerable<ViewHandle> array, int index)
        {
            // ToArray copies the whole sequence on every call, and an index outside its range
            // throws IndexOutOfRangeException.
            return array.ToArray()[index];
        }
        public static ViewHandle GetIdAt(ViewHandle id, int index)
        {
            return DE.A(id, index);
        }
    }
}
