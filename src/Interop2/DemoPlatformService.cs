/*
 * Provides a stand-alone IGameClient whose members do nothing or return fixed values. There is no
 * party, the user is "DemoUser", achievements and statistics report success, and lobby, join and
 * auth calls report failure or return empty values. Callback-taking methods invoke their action at
 * once on the caller's thread.
 */
namespace Interop2 {
    using Protocols;
    using Callbacks;
    using GameEngine;
    using Layout;
    using Discord;
    using System;

    public sealed class DemoPlatformService : IGameClient {
        /// <summary>
        /// Backs MessageCallback. This class stores the value but never invokes it.
        /// </summary>
        private StatusCallback session;
        public StatusCallback MessageCallback {
            get {
                return session;
            }
            set {
                session = value;
            }
        }

        /// <summary>
        /// Like the other void members without a body here, this accepts the call and changes no
        /// state.
        /// </summary>
        public void Reset() {

        }

        /// <summary>
        /// Reports no party while HasPendingUpdate and IsEnabled report true.
        /// </summary>
        public bool HasActiveParty() {
            return false;
        }

        /// <summary>
        /// Every slot yields an empty id, while GetUserName returns a fixed name.
        /// </summary>
        public string GetUserId(int slot) {

            return string.Empty;
        }

        public string GetPrefixedPartyId(int slot) {

            return string.Empty;
        }

        public string GetUserName(int slot) {
			return "DemoUser";
        }

        public int GetPlayerCount(string name) {

            return 0;
        }

        public IItemSource GetUserInfo(int slot) {

            // A new instance is returned on each call. It has the same name as GetUserName and an
            // id of 0.
            return new DemoUserInfo();
        }

        public void Flush() {

        }

        public void HandleJoinSecret(string message, IntPtr data, uint size) {

        }

        public void UpdatePresence(WagonKind kind, int value, SaveCode code, int index, string text) {

        }

        /// <summary>
        /// Reports success without recording anything, so callers treat every unlock as done.
        /// </summary>
        public bool TryUnlockAchievement(AchievementID achievement) {

            return true;
        }

        public void RunCallbacks() {

        }

        public void Shutdown() {

        }

        public bool TrySetStatistic(StatisticsType statistic, int amount) {

            return true;
        }

        /// <summary>
        /// Always reports a pending update, though MarkUpdatePending and Poll do nothing.
        /// </summary>
        public bool HasPendingUpdate() {

            return true;
        }

        public bool IsRequestAllowed(AchievementRequirement requirement) {

            return false;
        }

        public void Poll() {

        }

        public bool IsEnabled {
            get {
                return true;
            }
        }

        public void Pause() {

        }

        /// <summary>
        /// The flag is ignored and an empty ticket is returned.
        /// </summary>
        public string GetAuthTicket(bool flag) {
            return "";
        }

        /// <summary>
        /// Fails without ever invoking the callback, so code waiting on it gets no reply.
        /// </summary>
        public bool TryRequestLobby(string user, string token, bool interactive, int timeout, Action<bool, string> callback) {
            return false;
        }


        public FailureCode GetPlatformMode() {

            return FailureCode.Option0;
        }

        public Strings.LanguageID GetLanguage() {
            return Strings.LanguageID.English;
        }

        public void SubmitScore(LeaderboardID leaderboard, SpawnEntry entry) {

        }

        public void SetStatusText(string message) {

        }

        public void SetSecret(string message) {

        }

        public void SetPartyId(string status) {

        }

        /// <summary>
        /// The slot is ignored and the action runs synchronously before this returns.
        /// </summary>
        public void ScheduleCallback(int slot, Action action) {
            action.Invoke();
        }

        /// <summary>
        /// Runs the action even when the condition is false.
        /// </summary>
        public void RunOnCondition(bool condition, Action action) {
            action.Invoke();
        }

        /// <summary>
        /// Always returns the fallback and ignores the key.
        /// </summary>
        public string ResolveText(string key, string fallback, bool flag) {
            return fallback;
        }

        public Entry FindLobby(string name) {

            return null;
        }

        public bool CanJoin(string name, bool value) {
            return false;
        }

        public void NotifyLobbyChange(string name, bool value) {

        }

        /// <summary>
        /// Returns null rather than an empty string, so callers must handle null.
        /// </summary>
        public string GetStatusText(bool flag) {
            return null;
        }

        public void MarkUpdatePending() {

        }

        public void ResetState() {

        }

        public void NotifyStatus(bool first, bool second, string value) {

        }

        public void StartSession() {

        }

        public void RunImmediately(Action action) {
            action.Invoke();
        }

        public void SetFriendList(ServerEntry entry) {

        }

        private class DemoUserInfo : IItemSource {

            public string GetName() {

                return "DemoUser";
            }

            public ulong GetId() {

                return 0ul;
            }
        }

        public void Connect() {

        }


    }
}
