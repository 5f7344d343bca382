/*
 * Connects the game to the Discord client SDK for rich presence and join requests, implementing
 * the shared IGameClient interface, where most members are no-ops or fixed answers. StartSession
 * builds the client and wires logging, join-request prompts, activity messages and current-user
 * tracking. It also puts BindInviteCommand on GameApp.OnShutdown. Poll then pumps the client once
 * MarkUpdatePending has been called. UpdatePresence turns the game mode, player count, save code
 * and distance into an English activity and skips the send when nothing changed since the last
 * push. The isInitialized flag gates the members that touch discordClient. Shutdown, or a failing
 * Poll, clears it.
 */
using System;
using Callbacks;
using Discord;
using GameEngine;
using Interop2;
using Layout;
using Protocols;
using Statistics;

namespace Presentation
{
	public partial class DiscordPresenceService : IGameClient
	{
		/// <summary>
		/// Exposes a cached DiscordActivity as an IItemSource. The name comes from Details and the
		/// id from StartTime, which are the same fields GetUserName and GetUserId read. The long id
		/// is cast to ulong, so a negative value wraps.
		/// </summary>
		private class DiscordUserInfo : IItemSource
		{
			private DiscordActivity user;

			public DiscordUserInfo(DiscordActivity user)
			{
				this.user = user;
			}

			public string GetName()
			{
				return user.Details;
			}

			public ulong GetId()
			{
				return (ulong)user.StartTime;
			}
		}

		private DiscordClient discordClient;

		private const uint SteamAppId = 0u;

		private const long ClientId = 0L;

		private const string InviteCode = "exampleCode";

		/// <summary>
		/// GetPrefixedPartyId puts this in front of the user id; for example, id 42 gives
		/// DISCORD_42.
		/// </summary>
		private const string PartyIdPrefix = "DISCORD_";

		/// <summary>
		/// lastSeed and the four fields after it hold the inputs of the last pushed presence, and
		/// UpdatePresence compares against them. Because player count and distance start at -1, the
		/// first call differs for any non-negative input.
		/// </summary>
		private uint lastSeed;

		private DiscordActivity currentUser;

		/// <summary>
		/// Set true once the user-update callback has stored currentUser. GetUserId and GetUserName
		/// return empty strings until then.
		/// </summary>
		private bool hasCurrentUser;

		private IItemSource currentUserInfo;

		private StatusCallback messageCallback;

		private bool isInitialized;

		/// <summary>
		/// Set by MarkUpdatePending. Poll pumps the client only while it is true. No member here
		/// sets it back to false, so once it is set, Poll pumps on every call.
		/// </summary>
		private bool updatePending;

		private WagonKind lastKind = WagonKind.Endless2;

		private string lastSecret = string.Empty;

		private int lastPlayerCount = -1;

		private int lastDistance = -1;

		public StatusCallback MessageCallback
		{
			get
			{
				return messageCallback;
			}
			set
			{
				messageCallback = value;
			}
		}

		/// <summary>
		/// Always true. The composite's StartSession skips handlers that report true.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return true;
			}
		}

		public void StartSession()
		{
			// Starting while the client runs does nothing; after a failed start or a Shutdown the
			// client is made anew.
			if (isInitialized)
			{
				return;
			}
			// Set before the SDK calls. If any of them throws, the catch drops the client and
			// resets the flag, so a later StartSession tries again from scratch.
			isInitialized = true;
			try
			{
				discordClient = new DiscordClient(ClientId, 1ul);
				discordClient.A(DiscordFlags.Debug, new DiscordClient.dzj(delegate(DiscordFlags level, string message)
				{
					Console.WriteLine("DiscordLog[{0}] {1}", level, message);
				}));
				ActivityManager activityManager = discordClient.c();
				// On a join request, a confirm dialog asks the local player, but only when the
				// renderer is enabled; otherwise the request gets no reply. Accept sends Yes and
				// reject sends No for the requester's StartTime id, and the result is only logged.
				activityManager.A(new ActivityManager.e(delegate(ref DiscordActivity user)
				{
					// Ignores requests that arrive after Shutdown has cleared isInitialized.
					if (!isInitialized)
					{
						return;
					}
					Console.WriteLine("Join request from: {0}", user.StartTime);
					// A ref parameter cannot be captured by the nested lambdas, so the id is
					// copied into a local for the accept and reject replies.
					long userId = user.StartTime;
					if (GameContext.GetCurrent().GetRenderer().IsEnabled())
					{
						MenuFactory2.CreateConfirmDialog(Strings.GetText(Strings.Instance.AllowToJoin), string.Format(Strings.GetText(Strings.Instance.DiscordUserXWantsToJoinYourGame), user.Details), delegate
						{
							activityManager.A(userId, DiscordActivityType.Yes, new ActivityManager.C(delegate(DiscordEntityKind result)
							{
								Console.WriteLine("Result join req: {0}", result);
							}));
						}, delegate
						{
							activityManager.A(userId, DiscordActivityType.No, new ActivityManager.C(delegate(DiscordEntityKind result)
							{
								Console.WriteLine("Result join req: {0}", result);
							}));
						}, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
					}
				}));
				activityManager.A(SteamAppId);
				// Activity messages go to RaiseMessage and from there to MessageCallback.
				activityManager.A(new ActivityManager.d(RaiseMessage));
				ActivityService activityService = discordClient.b();
				// Each time the service reports the current user, that user replaces any earlier
				// one, and currentUserInfo is rebuilt from it.
				activityService.A(new ActivityService.b(delegate
				{
					if (isInitialized)
					{
						currentUser = activityService.a();
						currentUserInfo = new DiscordUserInfo(currentUser);
						hasCurrentUser = true;
					}
				}));
				// This is an assignment, not +=, so any handler already on GameApp.OnShutdown is
				// replaced.
				GameApp.OnShutdown = BindInviteCommand;
			}
			catch (Exception ex)
			{
				discordClient = null;
				Console.WriteLine(ex.ToString());
				isInitialized = false;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetStatusText(string text)
		{
		}

		public void MarkUpdatePending()
		{
			updatePending = true;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public string GetPrefixedPartyId(int index)
		{
			// The index is not used. When the client is initialized but the user is not yet known,
			// GetUserId returns an empty string and only the prefix comes back.
			if (!isInitialized)
			{
				return string.Empty;
			}
			return PartyIdPrefix + GetUserId(index);
		}

		private void RaiseMessage(string message)
		{
			MessageCallback?.Invoke(message);
		}

		public string GetUserId(int index)
		{
			if (!isInitialized || !hasCurrentUser)
			{
				return string.Empty;
			}
			return currentUser.StartTime.ToString();
		}

		public string GetUserName(int index)
		{
			if (!isInitialized || !hasCurrentUser)
			{
				return string.Empty;
			}
			return currentUser.Details;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public int GetPlayerCount(string lobbyId)
		{
			return 0;
		}

		/// <summary>
		/// May be null until the user-update callback has run. Shutdown does not reset it, so the
		/// last user stays visible.
		/// </summary>
		public IItemSource GetUserInfo(int index)
		{
			return currentUserInfo;
		}

		public void UpdatePresence(WagonKind kind, int playerCount, SaveCode saveCode, int distance, string secret)
		{
			if (!isInitialized)
			{
				return;
			}
			// Skips the send when all five inputs match the last push. With a null saveCode, the
			// lifted comparison of lastSeed against null is false, so such calls always send.
			if (lastPlayerCount == playerCount && lastKind == kind && lastSeed == saveCode?.GetSeed() && lastDistance == distance && lastSecret == secret)
			{
				return;
			}
			lastKind = kind;
			// A null save code is stored as seed 0.
			lastSeed = ((saveCode == null) ? 0u : saveCode.GetSeed());
			lastPlayerCount = playerCount;
			lastDistance = distance;
			lastSecret = secret;
			ActivityManager activityManager = discordClient.c();
			discordClient.d();
			// Stays empty for any kind not listed below, which then sends an empty metadata
			// string.
			string details = string.Empty;
			switch (kind)
			{
			case WagonKind.MainMenu:
				details = Strings.GetTextInLanguage(Strings.Instance.MainMenu, Strings.LanguageID.English);
				break;
			case WagonKind.Lobby:
				details = Strings.GetTextInLanguage(Strings.Instance.Lobby, Strings.LanguageID.English);
				break;
			case WagonKind.LobbyPrivate:
				details = Strings.GetTextInLanguage(Strings.Instance.LobbyPrivate, Strings.LanguageID.English);
				break;
			case WagonKind.Endless2:
				// saveCode is appended through its ToString. A null saveCode leaves empty
				// parentheses.
				details = Strings.GetTextInLanguage(Strings.Instance.GameModeEndless, Strings.LanguageID.English) + " " + distance + "m (" + saveCode + ")";
				break;
			case WagonKind.Quick2:
				details = Strings.GetTextInLanguage(Strings.Instance.GameModeQuick, Strings.LanguageID.English) + " (" + saveCode + ")";
				break;
			case WagonKind.Versus:
				details = Strings.GetTextInLanguage(Strings.Instance.GameModeVersus, Strings.LanguageID.English) + " (" + saveCode + ")";
				break;
			case WagonKind.TimeAttack2:
			{
				// For time attack, distance packs two values. The high 16 bits are divided by 60
				// and rounded to minutes; the low 16 bits are meters. Example: (180 << 16) | 320 =
				// 11796800 gives 320m 3min. A high part of 150 gives 2.5, which Math.Round's
				// default to-even mode turns into 2.
				int minutes = (int)Math.Round((distance >> 16) / 60f);
				int meters = distance & 0xFFFF;
				details = Strings.GetTextInLanguage(Strings.Instance.TimeAttackMode, Strings.LanguageID.English) + " " + meters + "m " + minutes + "min (" + saveCode + ")";
				break;
			}
			}
			DiscordLobby activity = default(DiscordLobby);
			activity.LobbyMetadata = details;
			activity.Assets.Join = secret;
			activity.Instance = true;
			// The party block is filled only for a lobby or private lobby that has players and a
			// non-empty secret. Its id is the secret with a fixed prefix, and its size is capped
			// at 4.
			if (playerCount > 0)
			{
				if (kind == WagonKind.LobbyPrivate || kind == WagonKind.Lobby)
				{
					if (secret != string.Empty)
					{
						activity.Image.Id = "party_id" + secret;
						activity.Image.Size.Current = playerCount;
						activity.Image.Size.Max = 4;
					}
				}
			}
			// Time attack reuses the endless image. Menus, lobbies and any other kind fall to the
			// default image.
			switch (kind)
			{
			case WagonKind.Quick2:
				activity.Party.LargeImage = "large_image_quick";
				activity.Party.LargeText = "quick";
				break;
			case WagonKind.Endless2:
				activity.Party.LargeImage = "large_image_endless";
				activity.Party.LargeText = "endless";
				break;
			case WagonKind.Versus:
				activity.Party.LargeImage = "large_image_versus";
				activity.Party.LargeText = "versus";
				break;
			case WagonKind.TimeAttack2:
				activity.Party.LargeImage = "large_image_endless";
				activity.Party.LargeText = "time";
				break;
			default:
				activity.Party.LargeImage = "large_image_default";
				activity.Party.LargeText = "Unrailed!";
				break;
			}
			// Sent with a callback that ignores the result, so a failed update is not reported
			// anywhere.
			activityManager.A(activity, new ActivityManager.B(delegate(DiscordEntityKind result)
			{
			}));
		}

		public void Poll()
		{
			// The client is pumped only after a start has succeeded and an update has been marked
			// pending.
			if (isInitialized && updatePending)
			{
				try
				{
					discordClient.a();
				}
				catch (Exception)
				{
					// A throwing pump shuts the client down. Later calls then return early until
					// StartSession rebuilds it.
					Shutdown();
				}
			}
		}

		public void Shutdown()
		{
			if (!isInitialized)
			{
				return;
			}
			try
			{
				// Dispose errors are only logged. The client is dropped and the flag cleared
				// either way, so StartSession can make a fresh client.
				discordClient.Dispose();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			discordClient = null;
			isInitialized = false;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void HandleJoinSecret(string secret, nint handle, uint flags)
		{
		}

		/// <summary>
		/// This member and the achievement, statistic, score and party members below return false
		/// or do nothing. Inside the composite, the other handlers therefore decide the combined
		/// answers.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public bool TryUnlockAchievement(AchievementID achievement)
		{
			return false;
		}

		public void Reset()
		{
		}

		public void Flush()
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public bool TrySetStatistic(StatisticsType statistic, int value)
		{
			return false;
		}

		public bool HasPendingUpdate()
		{
			return false;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public bool IsRequestAllowed(AchievementRequirement requirement)
		{
			return false;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SubmitScore(LeaderboardID leaderboard, SpawnEntry entry)
		{
		}

		public bool HasActiveParty()
		{
			return false;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetSecret(string secret)
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetPartyId(string partyId)
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetReadyCallback(Action callback)
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void ScheduleCallback(int delay, Action callback)
		{
		}

		public void RunOnCondition(bool condition, Action action)
		{
			// Runs the action at once; the condition argument is not read.
			action();
		}

		public string ResolveText(string key, string fallback, bool useFallback)
		{
			// Returns the fallback whatever the key and useFallback are.
			return fallback;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public Entry FindLobby(string lobbyId)
		{
			return null;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void NotifyStatus(bool success, bool visible, string message)
		{
		}

		public void ResetState()
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetFriendList(ServerEntry entry)
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public FailureCode GetPresenceMode()
		{
			return FailureCode.Option0;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public bool CanJoin(string lobbyId, bool isPrivate)
		{
			return false;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void NotifyLobbyChange(string lobbyId, bool joined)
		{
		}

		public void RunCallbacks()
		{
		}

		public void Pause()
		{
		}

		private void BindInviteCommand()
		{
			// Runs when GameApp shuts down. If the client was already shut down it does nothing;
			// otherwise it binds the invite code and ignores the result.
			if (!isInitialized)
			{
				return;
			}
			discordClient.e().A(InviteCode, new CommandBinder.C(delegate(DiscordEntityKind result)
			{
			}));
		}
	}
}
