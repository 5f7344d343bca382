// Stand-in for the store platform library's handle and id value types: the user id (ViewHandle),
// the auth ticket handle (ResourceView), the callback id attribute (RecordIdAttribute), a server
// address (RecordDefaults), and the plain numeric handles the callback records carry.
using System;
using System.Runtime.InteropServices;

namespace Records.Interop
{
	/// <summary>A 64-bit user (or lobby, party) id.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ViewHandle : IEquatable<ViewHandle>
	{
		public ulong Value;

		public ViewHandle(ulong value)
		{
			Value = value;
		}

		public static explicit operator ViewHandle(ulong value)
		{
			return new ViewHandle(value);
		}

		public bool Equals(ViewHandle other)
		{
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is ViewHandle && Equals((ViewHandle)obj);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	/// <summary>Handle of an auth session ticket.</summary>
	public struct ResourceView
	{
		public uint Value;

		public ResourceView(uint value)
		{
			Value = value;
		}
	}

	/// <summary>The callback id a record struct is delivered under.</summary>
	[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
	public sealed class RecordIdAttribute : Attribute
	{
		public readonly int Id;

		public RecordIdAttribute(int id)
		{
			Id = id;
		}
	}

	/// <summary>A game server's network address: connection port, query port and IPv4 address.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct RecordDefaults
	{
		public ushort ConnectionPort;
		public ushort QueryPort;
		public uint Address;

		/// <summary>"a.b.c.d:port" of the connection address.</summary>
		public string GetLocation()
		{
			return string.Format("{0}.{1}.{2}.{3}:{4}", (Address >> 24) & 0xFF, (Address >> 16) & 0xFF, (Address >> 8) & 0xFF, Address & 0xFF, ConnectionPort);
		}
	}

	/// <summary>Where a controller action's input comes from.</summary>
	public enum SteamButtonState
	{
		None = 0
	}

	/// <summary>A 32-bit handle (screenshot, server query).</summary>
	public struct SteamHandleId
	{
		public uint Value;
	}
}

namespace Support
{
	/// <summary>An app id.</summary>
	public struct Range
	{
		public uint Value;

		public static explicit operator Range(uint value)
		{
			return new Range { Value = value };
		}
	}

	/// <summary>A published file id.</summary>
	public struct Target
	{
		public ulong Value;
	}

	/// <summary>A content handle.</summary>
	public struct Target2
	{
		public ulong Value;
	}

	/// <summary>A content handle.</summary>
	public struct Link
	{
		public ulong Value;
	}

	/// <summary>A query handle.</summary>
	public struct Session
	{
		public ulong Value;
	}

	/// <summary>A 32-bit handle.</summary>
	public struct Span
	{
		public uint Value;
	}

	/// <summary>A leaderboard handle.</summary>
	public struct Source
	{
		public ulong Value;
	}

	/// <summary>The handle of an asynchronous call, whose result GK&lt;T&gt; receives.</summary>
	public struct gN
	{
		public ulong Value;
	}

	/// <summary>Leaderboard entries handle.</summary>
	public struct gi
	{
		public ulong Value;
	}

	/// <summary>IPv4 address of a server.</summary>
	public struct ge
	{
		public uint Value;
	}

	/// <summary>IPv4 address of a server's query port.</summary>
	public struct gE
	{
		public uint Value;
	}
}
