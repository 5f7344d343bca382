// Stand-in for the store platform's friends interface: the local user's name, persona state and
// rich presence keys (kept and read back), an empty friend list, nicknames, and overlay requests
// (kept as the last one asked for, since there is no overlay).
using System;
using System.Collections.Generic;
using Records.Interop;

namespace L
{
	/// <summary>Which friends to list.</summary>
	[Flags]
	public enum Fl
	{
		None = 0,
		aAO = 4
	}

	/// <summary>How the overlay opens a web page.</summary>
	public enum FN
	{
		aAy = 0,
		Modal = 1
	}

	/// <summary>A friend asked to join the local user's game with the connect string PJ.</summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Pack = 4)]
	[RecordId(337)]
	public struct JoinRequest
	{
		public ViewHandle Friend;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
		public string PJ;
	}

	/// <summary>The overlay text keyboard closed; vf tells whether text was submitted.</summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
	[RecordId(714)]
	public struct FF
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
		public bool vf;
		public uint Length;
	}
}

namespace c
{
	public static class SteamFriends
	{
		/// <summary>Persona state: 1 is online (the local user is, once the platform runs).</summary>
		private const int Online = 1;
		private static readonly object gate = new object();
		private static readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();
		private static readonly Dictionary<ulong, string> nicknames = new Dictionary<ulong, string>();
		private static readonly List<ViewHandle> friends = new List<ViewHandle>();

		/// <summary>The last overlay dialog or page asked for, with its target.</summary>
		public static string LastOverlay { get; private set; }

		/// <summary>The local user's name.</summary>
		public static string A()
		{
			return D.DisplayInfo.Name;
		}

		/// <summary>The local user's persona state: 0 offline, 1 online.</summary>
		public static int a()
		{
			return F.GR.IsRunning ? Online : 0;
		}

		/// <summary>Sets a rich presence key; an empty value removes it.</summary>
		public static bool A(string key, string value)
		{
			lock (gate)
			{
				if (string.IsNullOrEmpty(value))
					richPresence.Remove(key);
				else
					richPresence[key] = value;
			}
			return true;
		}

		/// <summary>The local user's rich presence value for key, or "" when unset.</summary>
		public static string GetRichPresence(string key)
		{
			lock (gate)
			{
				string value;
				return richPresence.TryGetValue(key, out value) ? value : string.Empty;
			}
		}

		/// <summary>A user's name: the local user's, a nickname given, or "[unknown]".</summary>
		public static string B(ViewHandle user)
		{
			if (user.Equals(D.DisplayInfo.B()))
				return A();
			lock (gate)
			{
				string name;
				return nicknames.TryGetValue(user.Value, out name) ? name : "[unknown]";
			}
		}

		/// <summary>Gives a user a nickname.</summary>
		public static void a(ViewHandle user, string nickname)
		{
			lock (gate)
				nicknames[user.Value] = nickname;
		}

		/// <summary>Asks for a user's data; true while it is still on its way (never, here: all is local).</summary>
		public static bool a(ViewHandle user, bool nameOnly)
		{
			return false;
		}

		/// <summary>Number of friends matching flags.</summary>
		public static int A(L.Fl flags)
		{
			lock (gate)
				return friends.Count;
		}

		/// <summary>The friend at index.</summary>
		public static ViewHandle A(int index, L.Fl flags)
		{
			lock (gate)
				return friends[index];
		}

		/// <summary>Large avatar image handle of a user; 0 when there is none.</summary>
		public static int f(ViewHandle user)
		{
			return user.Equals(D.DisplayInfo.B()) ? D.FrameCapture.LocalAvatar : 0;
		}

		/// <summary>Medium avatar image handle of a user; 0 when there is none.</summary>
		public static int G(ViewHandle user)
		{
			return f(user);
		}

		/// <summary>Opens an overlay dialog ("chat", "friendadd", ...) on a user.</summary>
		public static void A(string dialog, ViewHandle user)
		{
			LastOverlay = dialog + " " + user;
		}

		/// <summary>Opens a web page in the overlay.</summary>
		public static void A(string url, L.FN mode)
		{
			LastOverlay = url;
		}

		/// <summary>Sends a chat message to a friend; false for a user who is not one.</summary>
		public static bool b(ViewHandle user, string message)
		{
			lock (gate)
				return friends.Contains(user);
		}
	}
}
