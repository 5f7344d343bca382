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
        StatusCallback OnStatus { get; set; }
        /// <summary>
        /// Sends size bytes read from unmanaged memory at data on the named channel.
        /// </summary>
        void SendData(ms.String channel, ms.IntPtr data, UInt32 size);
        void Initialize();
        ms.String GetPlayerName(Int32 index);
        ms.String GetPlayerId(Int32 index);
        ms.String GetFriendName(Int32 index);
        /// <summary>
        /// Maps a player id back to its index.
        /// </summary>
        Int32 GetPlayerIndex(ms.String id);
        IItemSource GetItemSource(Int32 index);
        Discord.Entry FindEntry(ms.String key);
        Boolean IsConnected();
        void ReportWagon(WagonKind kind, Int32 level, Layout.SaveCode position, Int32 count, ms.String name);
        void Shutdown();
        void Update();
        void Flush();
        /// <summary>
        /// onComplete receives a success flag and a string.
        /// </summary>
        Boolean CreateLobby(ms.String name, ms.String password, Boolean isPublic, Int32 maxPlayers, ms.Action<Boolean, ms.String> onComplete);
        /// <summary>
        /// shortForm chooses between two forms of the current user's name.
        /// </summary>
        ms.String GetUserName(Boolean shortForm);
        ms.String GetUserId(Boolean shortForm);
        void JoinLobby(ms.String id);
        void LeaveLobby(ms.String id);
        void InviteFriend(ms.String id);
        void RequestStatistics(Int32 id, ms.Action onDone);
        /// <summary>
        /// force is passed through to the store; onDone runs when the call completes.
        /// </summary>
        void StoreStatistics(Boolean force, ms.Action onDone);
        /// <summary>
        /// Looks up text by key; fallback is passed with the key, and upperCase asks for upper-case
        /// text.
        /// </summary>
        ms.String FormatText(ms.String key, ms.String fallback, Boolean upperCase);
        Boolean UnlockAchievement(AchievementID achievement);
        void ResetAchievements();
        Boolean SetStatistic(StatisticsType type, Int32 value);
        Boolean HasStatistics();
        Boolean OwnsFeature(Feature feature);
        void ShowOverlay();
        /// <summary>
        /// Reads a boolean setting; fallback is passed for a missing key.
        /// </summary>
        Boolean GetSetting(ms.String key, Boolean fallback);
        void SetSetting(ms.String key, Boolean value);
        void OpenStore();
        /// <summary>
        /// Input suspend and resume come as a pair.
        /// </summary>
        void SuspendInput();
        Boolean IsOverlayActive { get; }
        void ResumeInput();
        Localization.LanguageID GetLanguage();
        void SubmitLeaderboard(LeaderboardID leaderboard, LeaderboardRequest request);
        /// <summary>
        /// Sets presence from in-game and in-lobby flags and a details string; ClearPresence
        /// removes it.
        /// </summary>
        void SetPresence(Boolean inGame, Boolean inLobby, ms.String details);
        void ClearPresence();
        void RegisterOverlayCallback(Callbacks.OverlayCallback callback);
    }
}
