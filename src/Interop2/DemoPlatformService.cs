namespace Interop2 {
    using Protocols;
    using Callbacks;
    using GameEngine;
    using Layout;
    using Discord;
    using System;

    public sealed class DemoPlatformService : IGameClient {
        private StatusCallback session;
        public StatusCallback Session {
            get {
                return session;
            }
            set {
                session = value;
            }
        }

        public void Reset() {

        }

        /// <summary>
        /// Reports no connection while IsSignedIn and IsAvailable report true.
        /// </summary>
        public bool IsConnected() {
            return false;
        }

        public string GetSaveSlotLabel(int slot) {

            return string.Empty;
        }

        public string GetSlotDescription(int slot) {

            return string.Empty;
        }

        public string GetUserName(int slot) {
			return "DemoUser";
        }

        public int GetCounterValue(string name) {

            return 0;
        }

        public IItemSource CreateUserInfo(int slot) {

            return new DemoUserInfo();
        }

        public void Flush() {

        }

        public void Post(string message, IntPtr data, uint size) {

        }

        public void RecordEvent(WagonKind kind, int value, SaveCode code, int index, string text) {

        }

        /// <summary>
        /// Reports success so callers proceed as if the unlock was recorded.
        /// </summary>
        public bool UnlockAchievement(AchievementID achievement) {

            return true;
        }

        public void Sync() {

        }

        public void Disconnect() {

        }

        public bool IncrementStatistic(StatisticsType statistic, int amount) {

            return true;
        }

        public bool IsSignedIn() {

            return true;
        }

        public bool TryShowOverlay(AchievementRequirement requirement) {

            return false;
        }

        public void Poll() {

        }

        public bool IsAvailable {
            get {
                return true;
            }
        }

        public void Close() {

        }

        public string FormatFlag(bool flag) {
            return "";
        }

        /// <summary>
        /// Authentication always fails and the callback is never invoked.
        /// </summary>
        public bool RequestAuthentication(string user, string token, bool interactive, int timeout, Action<bool, string> callback) {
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

        public void Trace(string message) {

        }

        public void ShowMessage(string message) {

        }

        public void SetRichPresence(string status) {

        }

        /// <summary>
        /// Runs the action at once on the calling thread, whatever the slot.
        /// </summary>
        public void RunForSlot(int slot, Action action) {
            action.Invoke();
        }

        /// <summary>
        /// The condition is not checked; the action always runs.
        /// </summary>
        public void RunIf(bool condition, Action action) {
            action.Invoke();
        }

        /// <summary>
        /// Always hands back the fallback, so the caller's default text is shown.
        /// </summary>
        public string ResolveText(string key, string fallback, bool flag) {
            return fallback;
        }

        /// <summary>
        /// Returns null, so callers must handle the case of no save data.
        /// </summary>
        public Entry LoadSaveData(string name) {

            return null;
        }

        public bool TryGetFlag(string name, bool value) {
            return false;
        }

        public void SetFlag(string name, bool value) {

        }

        public string GetOptionalText(bool flag) {
            return null;
        }

        public void Commit() {

        }

        public void ResetProgress() {

        }

        public void ApplyOptions(bool first, bool second, string value) {

        }

        public void ClearCache() {

        }

        public void RunImmediately(Action action) {
            action.Invoke();
        }

        public void HandleEvent(ServerEntry entry) {

        }

        /// <summary>
        /// Fixed user with display name DemoUser and id zero.
        /// </summary>
        private class DemoUserInfo : IItemSource {

            public string GetDisplayName() {

                return "DemoUser";
            }

            public ulong GetUserId() {

                return 0ul;
            }
        }

        public void Refresh() {

        }


    }
}
