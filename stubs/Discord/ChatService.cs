// Stand-in for the chat service's native game SDK (discord_game_sdk) and the chat client it talks
// to: a started core with its local user (DISCORD_USER_NAME / DISCORD_USER_ID settings, else the OS
// user), a log hook, the published activity (set, read back, cleared), replies to join requests,
// and guild invites. Events queue up and reach their handlers when RunCallbacks pumps them; join
// requests and joins only arrive when a test raises one.
using System;
using System.Collections.Generic;

namespace ChatService
{
	/// <summary>Result codes: 0 is ok.</summary>
	public static class Result
	{
		public const int Ok = 0;
		public const int NotRunning = 1;
	}

	/// <summary>What the game publishes as its activity.</summary>
	public sealed class Activity
	{
		public int Type;
		public long ApplicationId;
		public string Name;
		public string State;
		public string Details;
		public long StartTime;
		public long EndTime;
		public string LargeImage;
		public string LargeText;
		public string SmallImage;
		public string SmallText;
		public string PartyId;
		public int PartySize;
		public int PartyMax;
		public string MatchSecret;
		public string JoinSecret;
		public string SpectateSecret;
		public bool Instance;
	}

	/// <summary>One started SDK core.</summary>
	public sealed class Core : IDisposable
	{
		private readonly Queue<Action> events = new Queue<Action>();
		private Action<int, string> logHook;
		private int logLevel;

		/// <summary>The core created last (what the running game talks to).</summary>
		public static Core Current { get; private set; }

		public readonly long ClientId;
		public bool IsDisposed { get; private set; }
		public uint SteamAppId { get; private set; }
		/// <summary>The published activity; null when none is.</summary>
		public Activity Activity { get; private set; }
		/// <summary>Replies sent to join requests: user id and reply (0 no, 1 yes, 2 ignore).</summary>
		public readonly List<KeyValuePair<long, int>> Replies = new List<KeyValuePair<long, int>>();
		/// <summary>Guild invite codes opened.</summary>
		public readonly List<string> Invites = new List<string>();

		public event Action CurrentUserUpdated;
		public event Action<long, string> JoinRequested;
		public event Action<string> Joined;

		public Core(long clientId, ulong flags)
		{
			ClientId = clientId;
			Current = this;
			// The client reports its user once connected.
			events.Enqueue(() => CurrentUserUpdated?.Invoke());
		}

		/// <summary>The local user's id: the DISCORD_USER_ID setting, else one derived from the name.</summary>
		public long UserId
		{
			get
			{
				long id;
				if (long.TryParse(Environment.GetEnvironmentVariable("DISCORD_USER_ID"), out id))
					return id;
				long hash = 1469598103934665603L;
				foreach (char ch in UserName)
					hash = (hash ^ ch) * 1099511628211L;
				return hash & long.MaxValue;
			}
		}

		/// <summary>The local user's name: the DISCORD_USER_NAME setting, else the OS user.</summary>
		public string UserName
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("DISCORD_USER_NAME");
				return string.IsNullOrEmpty(name) ? Environment.UserName : name;
			}
		}

		public void SetLogHook(int minLevel, Action<int, string> hook)
		{
			logLevel = minLevel;
			logHook = hook;
		}

		private void Log(int level, string message)
		{
			if (logHook != null && level <= logLevel)
				logHook(level, message);
		}

		/// <summary>Delivers every event queued since the last call.</summary>
		public void RunCallbacks()
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Core");
			int count = events.Count;
			for (int i = 0; i < count; i++)
				events.Dequeue()();
		}

		public void RegisterSteam(uint steamAppId)
		{
			SteamAppId = steamAppId;
		}

		public void UpdateActivity(Activity activity, Action<int> done)
		{
			Activity = activity;
			Log(3, "activity updated: " + activity.State);
			events.Enqueue(() => done?.Invoke(Result.Ok));
		}

		public void ClearActivity(Action<int> done)
		{
			Activity = null;
			events.Enqueue(() => done?.Invoke(Result.Ok));
		}

		public void SendRequestReply(long userId, int reply, Action<int> done)
		{
			Replies.Add(new KeyValuePair<long, int>(userId, reply));
			events.Enqueue(() => done?.Invoke(Result.Ok));
		}

		public void OpenGuildInvite(string code, Action<int> done)
		{
			Invites.Add(code);
			events.Enqueue(() => done?.Invoke(Result.Ok));
		}

		/// <summary>A user asks to join the published game (raised by a test).</summary>
		public void RaiseJoinRequest(long userId, string userName)
		{
			events.Enqueue(() => JoinRequested?.Invoke(userId, userName));
		}

		/// <summary>The local user accepted an invite with this join secret (raised by a test).</summary>
		public void RaiseJoin(string secret)
		{
			events.Enqueue(() => Joined?.Invoke(secret));
		}

		public void Dispose()
		{
			IsDisposed = true;
			Activity = null;
			if (Current == this)
				Current = null;
		}
	}
}
