/*
 * Fans one IGameClient interface out over a list of registered handlers, so callers talk to a
 * single object while each backend receives the calls. Calls that change or tick state (presence,
 * callbacks, polling, shutdown, scores) loop over the handlers in the order AddHandler added them.
 * Calls that need one answer (user ids, names, language, lobby requests, text) go only to the
 * handler marked primary. Boolean queries combine the handlers' results. Messages a handler raises
 * through its MessageCallback are passed on to this object's own MessageCallback. A primary must
 * be registered through AddHandler before any primary-only member is used, because primary starts
 * out null.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Discord;
using GameEngine;
using Layout;
using Protocols;

namespace Presentation
{
	public class CompositePresenceService : IGameClient
	{
		/// <summary>
		/// Handlers are kept in registration order. A handler added twice receives every fan-out
		/// call twice and has RaiseMessage subscribed twice.
		/// </summary>
		private List<IGameClient> handlers = new List<IGameClient>();

		/// <summary>
		/// Set by AddHandler when isPrimary is true. A later primary replaces an earlier one, but
		/// both stay in handlers and still get fan-out calls. It is null until then, so a forwarded
		/// call would throw.
		/// </summary>
		private IGameClient primary;

		/// <summary>
		/// Receives every message any registered handler raises, by way of RaiseMessage.
		/// </summary>
		private StatusCallback messageCallback;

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
		/// Reports false for the composite itself, whatever its handlers report. StartSession below
		/// reads this flag on each handler.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Subscribes RaiseMessage to the handler's MessageCallback, so the handler's messages
		/// reach this object's subscribers. That includes messages from handlers that are not
		/// primary.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void AddHandler(IGameClient handler, bool isPrimary)
		{
			if (isPrimary)
			{
				primary = handler;
			}
			handlers.Add(handler);
			handler.MessageCallback += RaiseMessage;
		}

		public string GetAuthTicket(bool large)
		{
			// Only the primary is asked for a ticket; the other handlers are never consulted.
			return primary.GetAuthTicket(large);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetStatusText(string text)
		{
			primary.SetStatusText(text);
		}

		public string GetUserId(int index)
		{
			return primary.GetUserId(index);
		}

		public string GetPrefixedPartyId(int index)
		{
			return primary.GetPrefixedPartyId(index);
		}

		public string GetUserName(int index)
		{
			return primary.GetUserName(index);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public int GetPlayerCount(string lobbyId)
		{
			// Returns 0 without asking any handler.
			return 0;
		}

		public IItemSource GetUserInfo(int index)
		{
			return primary.GetUserInfo(index);
		}

		public void MarkUpdatePending()
		{
			foreach (IGameClient item in handlers)
			{
				item.MarkUpdatePending();
			}
		}

		public void UpdatePresence(WagonKind kind, int playerCount, SaveCode saveCode, int distance, string secret)
		{
			foreach (IGameClient item in handlers)
			{
				item.UpdatePresence(kind, playerCount, saveCode, distance, secret);
			}
		}

		public void RunCallbacks()
		{
			foreach (IGameClient item in handlers)
			{
				item.RunCallbacks();
			}
		}

		public void Shutdown()
		{
			foreach (IGameClient item in handlers)
			{
				item.Shutdown();
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void HandleJoinSecret(string secret, nint handle, uint flags)
		{
			foreach (IGameClient item in handlers)
			{
				item.HandleJoinSecret(secret, handle, flags);
			}
		}

		public bool TryUnlockAchievement(AchievementID achievement)
		{
			// The results are ORed together. The result is true if at least one handler unlocked
			// the achievement. Because |= does not short-circuit, every handler is still called.
			// With no handlers, the result is false.
			bool flag = false;
			foreach (IGameClient item in handlers)
			{
				flag |= item.TryUnlockAchievement(achievement);
			}
			return flag;
		}

		public void Reset()
		{
			foreach (IGameClient item in handlers)
			{
				item.Reset();
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public bool TrySetStatistic(StatisticsType statistic, int value)
		{
			// Same OR rule as TryUnlockAchievement: each handler gets the value, and one success
			// is enough for true.
			bool flag = false;
			foreach (IGameClient item in handlers)
			{
				flag |= item.TrySetStatistic(statistic, value);
			}
			return flag;
		}

		public bool HasPendingUpdate()
		{
			// True while any handler has a pending update. An empty list gives false.
			bool flag = false;
			foreach (IGameClient item in handlers)
			{
				flag |= item.HasPendingUpdate();
			}
			return flag;
		}

		public bool IsRequestAllowed(AchievementRequirement requirement)
		{
			// Allowed if at least one handler allows it. Every handler is still asked.
			bool flag = false;
			foreach (IGameClient item in handlers)
			{
				flag |= item.IsRequestAllowed(requirement);
			}
			return flag;
		}

		public void Flush()
		{
			foreach (IGameClient item in handlers)
			{
				item.Flush();
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SubmitScore(LeaderboardID leaderboard, SpawnEntry entry)
		{
			foreach (IGameClient item in handlers)
			{
				item.SubmitScore(leaderboard, entry);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void StartSession()
		{
			// Only handlers whose IsEnabled is false are started here; a handler reporting true is
			// skipped.
			foreach (IGameClient item in handlers)
			{
				if (!item.IsEnabled)
				{
					item.StartSession();
				}
			}
		}

		public bool TryRequestLobby(string lobbyId, string password, bool isPrivate, int maxPlayers, Action<bool, string> callback)
		{
			// The lobby request and its callback are handled by the primary alone.
			return primary.TryRequestLobby(lobbyId, password, isPrivate, maxPlayers, callback);
		}

		public Strings.LanguageID GetLanguage()
		{
			return primary.GetLanguage();
		}

		public bool HasActiveParty()
		{
			return primary.HasActiveParty();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetSecret(string secret)
		{
			primary.SetSecret(secret);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void SetPartyId(string partyId)
		{
			// The party id is forwarded through SetPartyId.
			primary.SetPartyId(partyId);
		}

		bool IGameClient.TryRequestLobby(string lobbyId, string password, bool isPrivate, int maxPlayers, Action<bool, string> callback)
		{
			return primary.TryRequestLobby(lobbyId, password, isPrivate, maxPlayers, callback);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public void ScheduleCallback(int delay, Action callback)
		{
			primary.ScheduleCallback(delay, callback);
		}

		public void RunOnCondition(bool condition, Action action)
		{
			// Runs the action at once on the caller's thread. The condition argument is not read.
			action();
		}

		public string ResolveText(string key, string fallback, bool useFallback)
		{
			return primary.ResolveText(key, fallback, useFallback);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
		public Entry FindLobby(string lobbyId)
		{
			return primary.FindLobby(lobbyId);
		}

		/// <summary>
		/// This method, ResetState and SetFriendList accept their input and do nothing. None of
		/// them reach the handlers.
		/// </summary>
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

		public bool CanJoin(string lobbyId, bool isPrivate)
		{
			// Stops at the first handler that allows joining, so later handlers are not asked once
			// one says true. Returns false when none allow it or the list is empty.
			foreach (IGameClient item in handlers)
			{
				if (item.CanJoin(lobbyId, isPrivate))
				{
					return true;
				}
			}
			return false;
		}

		public void NotifyLobbyChange(string lobbyId, bool joined)
		{
			foreach (IGameClient item in handlers)
			{
				item.NotifyLobbyChange(lobbyId, joined);
			}
		}

		/// <summary>
		/// Each handler polls in turn. A handler that throws stops the loop, and the exception
		/// reaches the caller.
		/// </summary>
		public void Poll()
		{
			foreach (IGameClient item in handlers)
			{
				item.Poll();
			}
		}

		public void Pause()
		{
			foreach (IGameClient item in handlers)
			{
				item.Pause();
			}
		}

		public string GetStatusText(bool detailed)
		{
			// The primary's status text is returned; other handlers are ignored.
			return primary.GetStatusText(detailed);
		}

		public void Connect()
		{
			primary.Connect();
		}

		private void RaiseMessage(string message)
		{
			// With no subscriber, the message is dropped.
			MessageCallback?.Invoke(message);
		}
	}
}
