using System;

namespace Discord
{
	/// <summary>
	/// The chat service's game SDK core (its C# side; the native side is ChatService.Core): log
	/// hook, callback pump, and the activity, user and overlay managers.
	/// </summary>
	public class DiscordClient : IDisposable
	{
		public delegate void dzj(DiscordFlags level, string message);

		private readonly ChatService.Core core;
		private readonly ActivityManager activityManager;
		private readonly ActivityService activityService;
		private readonly CommandBinder commandBinder;

		public DiscordClient(long clientId, ulong flags)
		{
			core = new ChatService.Core(clientId, flags);
			activityManager = new ActivityManager(core);
			activityService = new ActivityService(core);
			commandBinder = new CommandBinder(core);
		}

		/// <summary>Sends the SDK's log lines up to minLevel to hook.</summary>
		public void A(DiscordFlags minLevel, dzj hook)
		{
			core.SetLogHook((int)minLevel, (level, message) => hook((DiscordFlags)level, message));
		}

		/// <summary>Runs the callbacks of every event since the last call.</summary>
		public void a()
		{
			core.RunCallbacks();
		}

		/// <summary>The user manager.</summary>
		public ActivityService b()
		{
			return activityService;
		}

		/// <summary>The activity manager.</summary>
		public ActivityManager c()
		{
			return activityManager;
		}

		/// <summary>Clears the published activity.</summary>
		public void d()
		{
			core.ClearActivity(null);
		}

		/// <summary>The overlay manager.</summary>
		public CommandBinder e()
		{
			return commandBinder;
		}

		public void Dispose()
		{
			core.Dispose();
		}
	}

	/// <summary>Publishes the activity and answers join requests.</summary>
	public class ActivityManager
	{
		public delegate void B(DiscordEntityKind result);

		public delegate void C(DiscordEntityKind result);

		public delegate void d(string secret);

		public delegate void e(ref DiscordActivity user);

		private readonly ChatService.Core core;

		internal ActivityManager(ChatService.Core core)
		{
			this.core = core;
		}

		/// <summary>Calls handler for each user asking to join.</summary>
		public void A(e handler)
		{
			core.JoinRequested += (id, name) =>
			{
				DiscordActivity user = new DiscordActivity { StartTime = id, Details = name };
				handler(ref user);
			};
		}

		/// <summary>Answers a user's join request.</summary>
		public void A(long userId, DiscordActivityType reply, C done)
		{
			core.SendRequestReply(userId, (int)reply, result => done?.Invoke((DiscordEntityKind)result));
		}

		/// <summary>Registers the store app id the chat client can launch.</summary>
		public void A(uint steamAppId)
		{
			core.RegisterSteam(steamAppId);
		}

		/// <summary>Calls handler with the join secret when the local user joins a game.</summary>
		public void A(d handler)
		{
			core.Joined += secret => handler(secret);
		}

		/// <summary>Publishes the activity.</summary>
		public void A(DiscordLobby activity, B done)
		{
			core.UpdateActivity(new ChatService.Activity
			{
				Type = (int)activity.Type,
				ApplicationId = activity.ApplicationId,
				Name = activity.LobbySecret,
				State = activity.LobbyMetadata,
				Details = activity.State,
				StartTime = activity.Timestamps.Start,
				EndTime = activity.Timestamps.End,
				LargeImage = activity.Party.LargeImage,
				LargeText = activity.Party.LargeText,
				SmallImage = activity.Party.SmallImage,
				SmallText = activity.Party.SmallText,
				PartyId = activity.Image.Id,
				PartySize = activity.Image.Size.Current,
				PartyMax = activity.Image.Size.Max,
				MatchSecret = activity.Assets.Match,
				JoinSecret = activity.Assets.Join,
				SpectateSecret = activity.Assets.Spectate,
				Instance = activity.Instance
			}, result => done?.Invoke((DiscordEntityKind)result));
		}
	}

	/// <summary>The local user.</summary>
	public class ActivityService
	{
		public delegate void b();

		private readonly ChatService.Core core;

		internal ActivityService(ChatService.Core core)
		{
			this.core = core;
		}

		/// <summary>Calls handler whenever the local user changes.</summary>
		public void A(b handler)
		{
			core.CurrentUserUpdated += () => handler();
		}

		/// <summary>The local user: id and name.</summary>
		public DiscordActivity a()
		{
			return new DiscordActivity { StartTime = core.UserId, Details = core.UserName };
		}
	}

	/// <summary>The chat client's overlay.</summary>
	public class CommandBinder
	{
		public delegate void C(DiscordEntityKind result);

		private readonly ChatService.Core core;

		internal CommandBinder(ChatService.Core core)
		{
			this.core = core;
		}

		/// <summary>Opens the invite to a guild.</summary>
		public void A(string code, C done)
		{
			core.OpenGuildInvite(code, result => done?.Invoke((DiscordEntityKind)result));
		}
	}
}
