using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    using GameEngine;

    /// <summary>
    /// The game's interface to the online platform: lobbies, presence, statistics, achievements,
    /// settings and overlay.
    /// </summary>
    public interface IGameClient
    {
        /// <summary>
        /// Callback that receives status messages from the client.
        /// </summary>
        StatusCallback MessageCallback { get; set; }
        /// <summary>
        /// False until StartSession has run.
        /// </summary>
        Boolean IsEnabled { get; }
        /// <summary>
        /// The current user's authentication ticket; the flag asks for a stand-in when there is none.
        /// </summary>
        ms.String GetAuthTicket(Boolean useFallback);
        void SetStatusText(ms.String text);
        ms.String GetUserId(Int32 index);
        ms.String GetPrefixedPartyId(Int32 index);
        ms.String GetUserName(Int32 index);
        Int32 GetPlayerCount(ms.String lobbyId);
        IItemSource GetUserInfo(Int32 index);
        void MarkUpdatePending();
        /// <summary>
        /// Sets presence from what the player does, how many play, the game's code, a distance
        /// and a join secret.
        /// </summary>
        void UpdatePresence(WagonKind kind, Int32 playerCount, Layout.SaveCode saveCode, Int32 distance, ms.String secret);
        void RunCallbacks();
        void Shutdown();
        /// <summary>
        /// Sends size bytes read from unmanaged memory at handle on the named channel.
        /// </summary>
        void HandleJoinSecret(ms.String secret, ms.IntPtr handle, UInt32 flags);
        Boolean TryUnlockAchievement(AchievementID achievement);
        void Reset();
        Boolean TrySetStatistic(StatisticsType statistic, Int32 value);
        Boolean HasPendingUpdate();
        Boolean IsRequestAllowed(AchievementRequirement requirement);
        void Flush();
        void SubmitScore(LeaderboardID leaderboard, SpawnEntry entry);
        void StartSession();
        /// <summary>
        /// Asks the player for a text (title, current text, read-only, maximum length); the
        /// callback receives a success flag and the text.
        /// </summary>
        Boolean TryRequestLobby(ms.String lobbyId, ms.String password, Boolean isPrivate, Int32 maxPlayers, ms.Action<Boolean, ms.String> callback);
        Strings.LanguageID GetLanguage();
        Boolean HasActiveParty();
        void SetSecret(ms.String secret);
        void SetPartyId(ms.String partyId);
        /// <summary>
        /// Runs the callback for the given id once the platform is ready for it.
        /// </summary>
        void ScheduleCallback(Int32 delay, ms.Action callback);
        void RunOnCondition(Boolean condition, ms.Action action);
        /// <summary>
        /// Looks up a player's display name by id; fallback is given back when there is none.
        /// </summary>
        ms.String ResolveText(ms.String key, ms.String fallback, Boolean useFallback);
        /// <summary>
        /// A player's picture by id.
        /// </summary>
        Discord.Entry FindLobby(ms.String lobbyId);
        void NotifyStatus(Boolean success, Boolean visible, ms.String message);
        void ResetState();
        void SetFriendList(Callbacks.ServerEntry entry);
        /// <summary>
        /// Whether the player with this id is blocked.
        /// </summary>
        Boolean CanJoin(ms.String lobbyId, Boolean isPrivate);
        /// <summary>
        /// Blocks or unblocks the player with this id.
        /// </summary>
        void NotifyLobbyChange(ms.String lobbyId, Boolean joined);
        /// <summary>
        /// Called once a frame.
        /// </summary>
        void Poll();
        void Pause();
        ms.String GetStatusText(Boolean detailed);
        void Connect();
    }
}
