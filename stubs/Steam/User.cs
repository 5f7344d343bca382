// Stand-in for the store platform's user, utilities and apps interfaces: the local user (name and
// id from the STEAM_USER_NAME / STEAM_USER_ID settings, else the OS user), auth tickets made here,
// avatar images, the language, the beta branch (STEAM_BRANCH setting) and app ownership, which
// always answers "not owned": no purchase is checked or bypassed.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Records.Interop;
using Support;

namespace D
{
	/// <summary>The local user and auth tickets.</summary>
	public static class DisplayInfo
	{
		private const ulong IndividualBase = 76561197960265728UL;
		private static readonly Dictionary<uint, byte[]> tickets = new Dictionary<uint, byte[]>();
		private static uint lastTicket;

		/// <summary>The local user's name: the STEAM_USER_NAME setting, else the OS user.</summary>
		internal static string Name
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
				return string.IsNullOrEmpty(name) ? Environment.UserName : name;
			}
		}

		/// <summary>The local user's id: the STEAM_USER_ID setting, else one derived from the name.</summary>
		public static ViewHandle B()
		{
			ulong id;
			if (ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out id))
				return new ViewHandle(id);
			uint hash = 2166136261;
			foreach (char ch in Name)
				hash = (hash ^ ch) * 16777619;
			return new ViewHandle(IndividualBase + hash);
		}

		/// <summary>Makes a session ticket: 8 random bytes then the user id, written into buffer.</summary>
		public static ResourceView A(byte[] buffer, int size, out uint written)
		{
			byte[] ticket = new byte[16];
			RandomNumberGenerator.Fill(new System.Span<byte>(ticket, 0, 8));
			BitConverter.TryWriteBytes(new System.Span<byte>(ticket, 8, 8), B().Value);
			written = (uint)Math.Min(Math.Min(size, buffer.Length), ticket.Length);
			Array.Copy(ticket, buffer, written);
			lock (tickets)
			{
				tickets[++lastTicket] = ticket;
				return new ResourceView(lastTicket);
			}
		}

		/// <summary>Cancels a ticket made by A.</summary>
		public static void A(ResourceView ticket)
		{
			lock (tickets)
				tickets.Remove(ticket.Value);
		}

		internal static bool IsLive(ResourceView ticket)
		{
			lock (tickets)
				return tickets.ContainsKey(ticket.Value);
		}
	}

	/// <summary>Utilities: language, images and the overlay text keyboard.</summary>
	public static class FrameCapture
	{
		/// <summary>Image handle of the local user's avatar.</summary>
		internal const int LocalAvatar = 1;
		private const int AvatarSize = 32;

		/// <summary>The client's interface language: the STEAM_LANGUAGE setting, else "english".</summary>
		public static string f()
		{
			string language = Environment.GetEnvironmentVariable("STEAM_LANGUAGE");
			return string.IsNullOrEmpty(language) ? "english" : language;
		}

		/// <summary>The size of an image; false for an unknown handle.</summary>
		public static bool A(int image, out uint width, out uint height)
		{
			bool known = image == LocalAvatar;
			width = height = known ? (uint)AvatarSize : 0;
			return known;
		}

		/// <summary>
		/// Fills buffer with the image's RGBA pixels: the local avatar is one colour taken from the
		/// user id. False for an unknown handle or a buffer too small.
		/// </summary>
		public static bool A(int image, byte[] buffer, int size)
		{
			if (image != LocalAvatar || size < AvatarSize * AvatarSize * 4 || buffer.Length < size)
				return false;
			ulong id = DisplayInfo.B().Value;
			for (int i = 0; i < AvatarSize * AvatarSize * 4; i += 4)
			{
				buffer[i] = (byte)id;
				buffer[i + 1] = (byte)(id >> 8);
				buffer[i + 2] = (byte)(id >> 16);
				buffer[i + 3] = 255;
			}
			return true;
		}

		/// <summary>
		/// Opens the overlay text keyboard. The stand-in has no overlay (as outside the big-screen
		/// mode), so it answers false and no dismissal callback follows.
		/// </summary>
		public static bool A(int lineMode, int inputMode, string description, uint maxChars, string existingText)
		{
			return false;
		}

		/// <summary>The text entered on the overlay keyboard; none without an overlay.</summary>
		public static bool A(out string text, uint maxChars)
		{
			text = string.Empty;
			return false;
		}
	}

	/// <summary>A party beacon id.</summary>
	public struct PartyInfo
	{
		public ulong Value;

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	/// <summary>Where a party beacon is.</summary>
	public struct Gf
	{
		public int Type;
		public ulong LocationId;
	}

	/// <summary>Party beacons. No party is open in the stand-in.</summary>
	public static class Df
	{
		/// <summary>The owner, location and metadata of a beacon; false when the beacon is unknown.</summary>
		public static bool A(PartyInfo beacon, out ViewHandle owner, out Gf location, out string metadata, int size)
		{
			owner = default(ViewHandle);
			location = default(Gf);
			metadata = string.Empty;
			return false;
		}
	}

	/// <summary>Lobbies. The stand-in's lobbies hold only the local user.</summary>
	public static class DE
	{
		/// <summary>Member index of the lobby: the local user at 0, the empty id past the end.</summary>
		public static ViewHandle A(ViewHandle lobby, int index)
		{
			return index == 0 ? DisplayInfo.B() : default(ViewHandle);
		}
	}
}

namespace F
{
	/// <summary>The running app: branch, language and ownership.</summary>
	public static class SteamApps
	{
		/// <summary>The beta branch chosen in the STEAM_BRANCH setting; false with null when none is.</summary>
		public static bool A(out string name, int size)
		{
			name = Environment.GetEnvironmentVariable("STEAM_BRANCH");
			if (string.IsNullOrEmpty(name))
			{
				name = null;
				return false;
			}
			if (name.Length >= size)
				name = name.Substring(0, size - 1);
			return true;
		}

		/// <summary>Whether an app or extra pack is owned: never, in the stand-in.</summary>
		public static bool a(Support.Range app)
		{
			return false;
		}

		/// <summary>The game's language: the client's language.</summary>
		public static string C()
		{
			return D.FrameCapture.f();
		}
	}

	/// <summary>Controller input. The stand-in knows no platform controllers.</summary>
	public static class DD
	{
		public static bool Started { get; private set; }

		public static bool A()
		{
			Started = true;
			return true;
		}
	}
}
