/*
 * Implements IGameClient on top of the Steam wrappers. The constructor registers four callbacks,
 * sets game flags from a branch string and creates the item source. Callback handlers leave data
 * in fields that later calls consume: OnStatsReceived fills steamAchievements and sets
 * achievementsPending, and Poll merges them into the save manager once MarkUpdatePending has
 * enabled it. Rich presence, friend pickers, a name cache, an auth ticket and a block list stored
 * in blocklist.txt make up the rest, and several members are empty or return fixed values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using GameEngine;
using Records.Interop;
using Layout;
using Protocols;
using Callbacks;
using Effects;
using D;
using Codes;
using Interop;
using F;
using c;
using Support;
using Statistics;
using Rendering;
using Discord;
using L;
using Game.Terrain;

namespace Presentation
{
    public class SteamPlatform : IGameClient
    {
        public const int AltAppId = 1016920;
        public const int GameAppId = 1150940;
        public const string ClosedBetaBranch = "closed-beta";
        public const string ExperimentalBranch = "experimental";
        public const string PresentationBranch = "presentation";
        /// <summary>
        /// Holds every object returned by a callback registration so it stays referenced.
        /// SubmitScore adds its own entry and removes it when that callback fires.
        /// </summary>
        private readonly List<object> callbacks = new List<object>();
        private bool isEnabled = true;
        private bool achievementsEnabled = false;
        /// <summary>
        /// These last* fields hold the previous UpdatePresence arguments. lastStatusId starts at
        /// -1, so a first call with any non-negative statusID always publishes.
        /// </summary>
        private ulong lastSeed = 0;
        private WagonKind lastStatus = WagonKind.Endless2;
        private MS itemSource = null;
        private string lastConnectString = String.Empty;
        private bool achievementsPending = false;
        private int lastStatusId = -1;
        private int lastValue2 = -1;
        /// <summary>
        /// Filled from the stats callback and drained by Poll; null means nothing is
        /// waiting to be merged.
        /// </summary>
        private ConcurrentBag<AchievementID> steamAchievements = null;
        private Action<bool, string> textInputCallback = null;
        public const string SteamIdPrefix = "STEAM_";
        /// <summary>
        /// Keyed by the numeric id parsed in ResolveText. Nothing removes entries, and the
        /// TryGetValue check runs before each Add.
        /// </summary>
        private Dictionary<ulong, string> nameCache = new Dictionary<ulong, string>();
        /// <summary>
        /// Item1 is the handle that Shutdown passes back; Item2 holds only the bytes
        /// actually written.
        /// </summary>
        private Tuple<ResourceView, byte[]> authTicket = null;
        /// <summary>
        /// Loaded by StartSession, changed by NotifyLobbyChange and written by Flush. CanJoin
        /// returns true exactly when an id is in this set.
        /// </summary>
        private HashSet<string> blockList = new HashSet<string>();
        private StringBuilder blockListBuilder = new StringBuilder();
        /// <summary>
        /// Runs once before the type is first used, so the SteamPhoto factory exists before any UI
        /// parsing that happens after that point.
        /// </summary>
        static SteamPlatform()
        {
            SteamPhotoWidget.GetHorizontalSpace();
        }
        public bool IsEnabled
        {
            get { return isEnabled; }
        }
        /// <summary>
        /// Invoked with the join request's PJ string, or with a party id in OnPartyJoined. A null
        /// value makes both handlers skip it.
        /// </summary>
        StatusCallback partyJoinHandler;
        public StatusCallback MessageCallback
        {
            get { return partyJoinHandler; }
            set { partyJoinHandler = value; }
        }
        public bool IsAvailable()
        {
            return true;
        }
        /// <summary>
        /// Each Gj&lt;T&gt;.B registration object goes into callbacks. itemSource is built from
        /// DisplayInfo.B() before the branch checks below.
        /// </summary>
        public SteamPlatform()
        {
            GR.A();
            this.callbacks.Add(Gj<JoinRequest>.B(new Gj<JoinRequest>.dba(this.OnJoinRequested)));
            this.callbacks.Add(Gj<DetailRecord>.B(new Gj<DetailRecord>.dba(this.OnDetailReceived)));
            this.callbacks.Add(Gj<FF>.B(new Gj<FF>.dba(this.OnTextInputDismissed)));
            this.callbacks.Add(Gj<UnionRecord>.B(new Gj<UnionRecord>.dba(this.OnStatsReceived)));
            this.itemSource = new MS(DisplayInfo.B());
            SteamUserStats.A();
            string value;
            // value is the out string from SteamApps.A. When the call returns true and value is
            // "closed-beta" or "experimental", login becomes required and telemetry is allowed.
            if (SteamApps.A(out value, 1024))
            {
                if (value == ClosedBetaBranch || value == ExperimentalBranch)
                {
                    GameContext.SetRequireLogin(true);
                    GameContext.AllowTelemetry = true;
                }
            }
            // The same string becomes the server region, or "Default" when it is null. A value of
            // "presentation" then also turns on editor mode and telemetry.
            GameContext.SetServerRegion(value ?? "Default");
            if (GameContext.GetServerRegion() == PresentationBranch)
            {
                GameContext.SetIsEditorMode(true);
                GameContext.AllowTelemetry = true;
            }
            // The debug camera is turned on only when SteamApps.a returns true for GameAppId and
            // replays are off.
            if (SteamApps.a((Support.Range)(uint)GameAppId) && !GameContext.EnableReplays)
            {
                GameContext.SetUseDebugCamera(true);
            }
            DD.A();
        }
        private void OnJoinRequested(JoinRequest p)
        {
            Log.Write("request join to " + p.PJ, Log.LogLevel.Info);
            MessageCallback?.Invoke(p.PJ);
        }
        /// <summary>
        /// Forwards the string form of the party id, not the name, to MessageCallback. The name and
        /// flags outputs are discarded.
        /// </summary>
        private void OnPartyJoined(PartyInfo p)
        {
            ViewHandle partyId;
            string partyName;
            Gf partyFlags;
            Df.A(p, out partyId, out partyFlags, out partyName, 0);
            Log.Write("joined party " + p.ToString(), Log.LogLevel.Info);
            MessageCallback?.Invoke(partyId.ToString());
        }
        /// <summary>
        /// Returns true when the string from FrameCapture.f maps to ChineseSimpl, for example
        /// "schinese". Any other string maps to some other language or to English and gives false.
        /// </summary>
        public bool HasActiveParty()
        {
            if (!isEnabled)
            {
                return true;
            }
            return ParseLanguage(FrameCapture.f()) == Strings.LanguageID.ChineseSimpl;
        }
        /// <summary>
        /// Asks SteamApps.C first and FrameCapture.f second, and only uses English when both calls
        /// throw. ParseLanguage itself never throws, since a null string falls to the default case.
        /// </summary>
        public Strings.LanguageID GetLanguage()
        {
            try
            {
                return ParseLanguage(SteamApps.C());
            }
            catch (Exception)
            {
                try
                {
                    return ParseLanguage(FrameCapture.f());
                }
                catch (Exception)
                {
                    return Strings.LanguageID.English;
                }
            }
        }
        /// <summary>
        /// Strings that are not listed, null included, give English. "portuguese" and "brazilian"
        /// both give BrazilianPortuguese.
        /// </summary>
        private Strings.LanguageID ParseLanguage(string language)
        {
            switch (language)
            {
                case "german":
                    return Strings.LanguageID.German;
                case "english":
                    return Strings.LanguageID.English;
                case "schinese":
                    return Strings.LanguageID.ChineseSimpl;
                case "portuguese":
                case "brazilian":
                    return Strings.LanguageID.BrazilianPortuguese;
                case "tchinese":
                    return Strings.LanguageID.ChineseTrad;
                case "koreana":
                    return Strings.LanguageID.Korean;
                case "russian":
                    return Strings.LanguageID.Russian;
                case "french":
                    return Strings.LanguageID.French;
                case "spanish":
                    return Strings.LanguageID.Spanish;
                case "latam":
                    return Strings.LanguageID.SpanishLat;
                case "turkish":
                    return Strings.LanguageID.Turkish;
                case "japanese":
                    return Strings.LanguageID.Japanese;
                case "polish":
                    return Strings.LanguageID.Polish;
                case "italian":
                    return Strings.LanguageID.Italian;
                default:
                    return Strings.LanguageID.English;
            }
        }
        /// <summary>
        /// The ticket is created on the first call and reused until it is cancelled. Each byte becomes two
        /// lowercase hex digits, e.g. bytes 0x0A 0xFF give "0aff". The argument is not read.
        /// </summary>
        public string GetAuthTicket(bool shouldSpoof)
        {
            if (authTicket == null)
            {
                byte[] data = new byte[1024];
                uint outSize;
                // Only the first outSize bytes of the 1024-byte buffer are kept. For example,
                // outSize 234 keeps 234 bytes, which the loop below turns into 468 hex characters.
                ResourceView error = DisplayInfo.A(data, 1024, out outSize);
                authTicket = Tuple.Create(error, data.Take((int)outSize).ToArray());
            }
            if (authTicket == null) return "";
            var t = authTicket;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < t.Item2.Length; i++)
            {
                sb.AppendFormat("{0:x2}", t.Item2[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Passes the stored handle back and clears the field, so the next GetAuthTicket call
        /// creates a new ticket.
        /// </summary>
        public void Shutdown()
        {
            if (authTicket != null)
            {
                DisplayInfo.A(authTicket.Item1);
                authTicket = null;
            }
        }
        public void UpdatePresence(WagonKind status, int statusID, SaveCode optionalValue1, int optionalValue2, string optionalString1)
        {
            if (!isEnabled)
            {
                return;
            }
            // Skips all Steam calls when status, statusID, seed, optionalValue2 and the connect
            // string all match the previous call.
            if (lastStatusId == statusID && lastStatus == status)
            {
                if (lastSeed == optionalValue1?.GetSeed() && lastValue2 == optionalValue2 && lastConnectString == optionalString1)
                    return;
            }
            lastStatus = status;
            lastSeed = (optionalValue1 == null) ? 0 : optionalValue1.GetSeed();
            lastStatusId = statusID;
            lastValue2 = optionalValue2;
            lastConnectString = optionalString1;
            string friendlyStatus = string.Empty;
            switch (status)
            {
                case WagonKind.MainMenu:
                    friendlyStatus = Strings.GetText(Strings.Instance.MainMenu);
                    break;
                case WagonKind.Lobby:
                    friendlyStatus = Strings.GetText(Strings.Instance.Lobby);
                    break;
                case WagonKind.LobbyPrivate:
                    friendlyStatus = Strings.GetText(Strings.Instance.LobbyPrivate);
                    break;
                case WagonKind.Endless2:
                    // Endless shows optionalValue2 as metres, followed by the string form of
                    // optionalValue1 in parentheses. A status with no case here publishes an empty
                    // "status".
                    friendlyStatus = Strings.GetText(Strings.Instance.GameModeEndless) + " " + optionalValue2 + "m (" + optionalValue1 + ")";
                    break;
                case WagonKind.Quick2:
                    friendlyStatus = Strings.GetText(Strings.Instance.GameModeQuick) + " (" + optionalValue1 + ")";
                    break;
                case WagonKind.Versus:
                    friendlyStatus = Strings.GetText(Strings.Instance.GameModeVersus) + " (" + optionalValue1 + ")";
                    break;
                case WagonKind.TimeAttack2:
                    // optionalValue2 packs seconds in the bits above 16 and a distance in the low
                    // 16 bits. For example, (300 << 16) | 500 = 19661300 gives 5 min and 500 m.
                    int timeInMinutes = (int)Math.Round(((optionalValue2 >> 16) / 60f));
                    int targetDistance = (optionalValue2 & 0xFFFF);
                    friendlyStatus = Strings.GetText(Strings.Instance.TimeAttackMode) + " " + targetDistance + "m " + timeInMinutes + "min (" + optionalValue1 + ")";
                    break;
            }
            SteamFriends.A("status", friendlyStatus);
            // "connect" is published only for public or private lobbies with a non-empty string
            // while replays are off. In every other case it is set to empty, so a string from an
            // earlier lobby does not remain.
            if (!GameContext.EnableReplays && optionalString1 != string.Empty
                && (status == WagonKind.LobbyPrivate || status == WagonKind.Lobby))
            {
                SteamFriends.A("connect", optionalString1);
            }
            else
            {
                SteamFriends.A("connect", string.Empty);
            }
        }
        /// <summary>
        /// Returns the DisplayInfo.B() id without a prefix. GetPrefixedPartyId adds "STEAM_", which
        /// is the form that SetSecret, SetPartyId and ResolveText expect.
        /// </summary>
        public string GetUserId(int language)
        {
            if (!isEnabled)
            {
                return string.Empty;
            }
            return DisplayInfo.B().ToString();
        }
        public string GetPrefixedPartyId(int language)
        {
            if (!isEnabled)
            {
                return string.Empty;
            }
            return SteamIdPrefix + DisplayInfo.B().ToString();
        }
        public string GetUserName(int language)
        {
            if (!isEnabled)
            {
                return string.Empty;
            }
            return SteamFriends.A();
        }
        public int GetPlayerCount(string token)
        {
            return 0;
        }
        public IItemSource GetUserInfo(int id)
        {
            return itemSource;
        }
        /// <summary>
        /// Does nothing when SteamFriends.a() converts to 0. Otherwise the chosen friend is passed
        /// to SteamFriends.a together with nickname, but only if SteamFriends.B returns non-null
        /// for that friend.
        /// </summary>
        public void SetStatusText(string nickname)
        {
            if ((int)SteamFriends.a() == 0)
            {
                return;
            }
            ShowFriendPicker(friend =>
            {
                if (SteamFriends.B(friend) == null)
                {
                    return;
                }
                SteamFriends.a(friend, nickname);
            });
        }
        /// <summary>
        /// Uses the same SteamFriends.a() check as SetStatusText, but shows the can't-gift dialog
        /// instead of returning silently.
        /// </summary>
        public void Connect()
        {
            if ((int)SteamFriends.a() == 0)
            {
                MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.CantGiftNotOnline), () => { }, false);
                return;
            }
            ShowFriendPicker(OfferGift);
        }
        /// <summary>
        /// count is read once before the loop, and each index becomes one PartyInviteItem in index
        /// order. With zero friends the popup still opens, with an empty panel.
        /// </summary>
        private void ShowFriendPicker(Action<ViewHandle> onSelected)
        {
            StackPanel menu = new StackPanel();
            for (int count = SteamFriends.A(Fl.aAO), i = 0; i < count; i++)
            {
                var id = SteamFriends.A(i, Fl.aAO);
                ((Profiles.ContainerBase)menu).AddChild(new PartyInviteItem(id, onSelected));
            }
            MenuFactory2.CreateMenuPopup(Strings.GetText(Strings.Instance.ChooseFriendToInviteToGame), menu, true);
        }
        public void HandleJoinSecret(string component, System.IntPtr userCallback, uint callbackSize)
        {
        }
        /// <summary>
        /// Stays inert until MarkUpdatePending sets achievementsEnabled. After that, GR.b() runs on
        /// every call.
        /// </summary>
        public void Poll()
        {
            if (!isEnabled || !achievementsEnabled)
                return;
            GR.b();
            // The flag is cleared first, so one OnStatsReceived batch is merged only once. Each
            // Steam id is added to the save manager's N() collection, then the bag is dropped.
            if (achievementsPending)
            {
                achievementsPending = false;
                Log.Write("> Synchronizing achievements with Steam:", Log.LogLevel.Info);
                Log.Write(">> Local Achievements:", Log.LogLevel.Info);
                foreach (AchievementID id in GameContext.GetCurrent().GetSaveManager().N())
                {
                    Log.Write("    " + id.ToString(), Log.LogLevel.Info);
                }
                Log.Write("--- /local", Log.LogLevel.Info);
                if (steamAchievements != null)
                {
                    Log.Write(">> Steam Achievements:", Log.LogLevel.Info);
                    foreach (AchievementID id in steamAchievements)
                    {
                        GameContext.GetCurrent().GetSaveManager().N().Add(id);
                        Log.Write("    " + id.ToString(), Log.LogLevel.Info);
                    }
                    Log.Write("--- /steam", Log.LogLevel.Info);
                    steamAchievements = null;
                }
            }
        }
        public void MarkUpdatePending()
        {
            achievementsEnabled = true;
        }
        /// <summary>
        /// The enum name is used as the Steam achievement name, and the result of SteamUserStats.A
        /// is returned unchanged.
        /// </summary>
        public bool TryUnlockAchievement(AchievementID id)
        {
            Log.Write("Unlocking achievement " + id.ToString() + " on Steam", Log.LogLevel.Info);
            return SteamUserStats.A(id.ToString());
        }
        public void ResetState()
        {
            SteamUserStats.A(true);
        }
        /// <summary>
        /// Acts only when p.Owner is ActionCode.Option1. It builds a fresh bag that replaces any
        /// batch Poll has not merged yet, then walks every index from SteamUserStats.B(). A name is
        /// added only when the out flag is true and it parses as an AchievementID; other names are
        /// skipped.
        /// </summary>
        private void OnStatsReceived(UnionRecord p)
        {
            if (p.Owner == ActionCode.Option1)
            {
                steamAchievements = new ConcurrentBag<AchievementID>();
                for (uint max = SteamUserStats.B(), i = 0; i < max; ++i)
                {
                    string name = SteamUserStats.A(i);
                    // This name triggers Tower.ResetLimit(1000) whether or not the achievement is
                    // unlocked.
                    if (name.Equals("_01_00_DISTANCE_100_EASY"))
                    {
                        Tower.ResetLimit(1000);
                    }
                    bool a = false;
                    SteamUserStats.A(name, out a);
                    AchievementID ai;
                    if (a && Enum.TryParse(name, out ai))
                    {
                        steamAchievements.Add(ai);
                    }
                }
                achievementsPending = true;
            }
        }
        public void Reset()
        {
            SteamUserStats.A();
        }
        public bool TrySetStatistic(StatisticsType id, int value)
        {
            return SteamUserStats.A(id.ToString(), value);
        }
        public bool HasPendingUpdate()
        {
            return SteamUserStats.a();
        }
        /// <summary>
        /// Progress is reported only while it is below the maximum; when the goal is reached the
        /// method returns false, which leaves the unlock itself to TryUnlockAchievement.
        /// </summary>
        public bool IsRequestAllowed(AchievementRequirement details)
        {
            // For example, cur 3 and max 10 report 3/10 and return Steam's result, while cur 10
            // and max 10 return false without any call.
            int cur = (int)details.StatValue();
            int max = (int)details.Progress();
            if (cur < max)
            {
                return SteamUserStats.A(details.AchievementId().ToString(), (uint)cur, (uint)max);
            }
            return false;
        }
        private void OnDetailReceived(DetailRecord p)
        {
        }
        /// <summary>
        /// Looks up the leaderboard by its enum name. When the callback fires with a non-zero
        /// ep.Level, scoreCollector.Level is uploaded to ep.State. In both cases the callback then
        /// removes itself from callbacks.
        /// </summary>
        public void SubmitScore(LeaderboardID leaderboard, SpawnEntry scoreCollector)
        {
            gN steamLeaderboard = SteamUserStats.b(leaderboard.ToString());
            // Declared as null first so the lambda can refer to cb when it removes itself.
            GK<StateRecord> cb = null;
            cb = GK<StateRecord>.B((ep, failure) =>
            {
                if (ep.Level != 0)
                {
                    SteamUserStats.A(ep.State, (int)Visibility.Option1, scoreCollector.Level, null, 0);
                }
                callbacks.Remove(cb);
            });
            cb.A(steamLeaderboard, null);
            callbacks.Add(cb);
        }
        /// <summary>
        /// onDone is stored only when FrameCapture.A returns true. OnTextInputDismissed later calls
        /// it with the confirm flag and the text.
        /// </summary>
        public bool TryRequestLobby(string errorMessage, string actionName, bool usePasswordKeyboard, int maxChars, Action<bool, string> onDone)
        {
            bool result = FrameCapture.A((int)Codes.Difficulty.Option0, (int)(Language)(usePasswordKeyboard ? 1 : 0), errorMessage, (uint)maxChars, actionName);
            if (result)
            {
                textInputCallback = onDone;
            }
            return result;
        }
        /// <summary>
        /// The text is read only when pParam.vf is true and is empty otherwise. textInputCallback
        /// is not cleared after the call.
        /// </summary>
        private void OnTextInputDismissed(FF pParam)
        {
            string text = string.Empty;
            if (pParam.vf)
            {
                FrameCapture.A(out text, 1024u);
            }
            textInputCallback?.Invoke(pParam.vf, text);
        }
        /// <summary>
        /// Acts only on "STEAM_" strings whose rest parses as a ulong. For example, "STEAM_123"
        /// sends handle 123 with "friendadd". Anything else is ignored.
        /// </summary>
        public void SetSecret(string steamId)
        {
            if (steamId.StartsWith(SteamIdPrefix))
            {
                steamId = steamId.Substring(SteamIdPrefix.Length);
                ulong id;
                if (UInt64.TryParse(steamId, out id))
                {
                    SteamFriends.A("friendadd", new ViewHandle(id));
                }
            }
        }
        /// <summary>
        /// The prefix is optional here, but Convert.ToUInt64 throws FormatException on non-numeric
        /// text and OverflowException on values above ulong.MaxValue.
        /// </summary>
        public void SetPartyId(string steamId)
        {
            if (steamId.StartsWith(SteamIdPrefix))
            {
                steamId = steamId.Substring(SteamIdPrefix.Length);
            }
            SteamFriends.A("chat", new ViewHandle(Convert.ToUInt64(steamId)));
        }
        /// <summary>
        /// This method and RunOnCondition ignore their arguments and run onCallback at once, on the
        /// calling thread.
        /// </summary>
        public void ScheduleCallback(int rewardedAdState, System.Action onCallback)
        {
            onCallback();
        }
        public void RunOnCondition(bool enable, System.Action onCallback)
        {
            onCallback();
        }
        /// <summary>
        /// Null, empty or unprefixed input returns fallback. Prefixed input goes through
        /// ulong.Parse, which throws on bad digits, and a cached name is returned before any Steam
        /// call.
        /// </summary>
        public string ResolveText(string steamIDString, string fallback, bool block)
        {
            if (string.IsNullOrEmpty(steamIDString))
            {
                return fallback;
            }
            if (steamIDString.StartsWith(SteamIdPrefix))
            {
                ulong ulongId = ulong.Parse(steamIDString.Substring(SteamIdPrefix.Length));
                ViewHandle id = new ViewHandle(ulongId);
                string cachedName = null;
                if (nameCache.TryGetValue(ulongId, out cachedName))
                {
                    return cachedName;
                }
                // Blocks the calling thread. It sleeps 100 ms while SteamFriends.a(id, true) stays
                // true and gives up after the fifth sleep, about 500 ms, by returning fallback.
                if (block)
                {
                    int tries = 0;
                    bool failure = false;
                    while (SteamFriends.a(id, true))
                    {
                        Thread.Sleep(100);
                        tries++;
                        if (tries > 4)
                        {
                            failure = true;
                            break;
                        }
                    }
                    if (failure)
                    {
                        return fallback;
                    }
                }
                // The string from SteamFriends.B is cached only when this check passes. When it
                // fails, the method returns null rather than fallback, and nothing is cached.
                if (!SteamFriends.a(id, true))
                {
                    string t = SteamFriends.B(id);
                    nameCache.Add(ulongId, t);
                    return t;
                }
                return null;
            }
            return fallback;
        }
        public Entry FindLobby(string id)
        {
            return null;
        }
        public void NotifyStatus(bool foldPauseScreen, bool allowNetworkPause, string pauseScreenText)
        {
        }
        public void RunCallbacks()
        {
        }
        public void SetFriendList(ServerEntry client)
        {
        }
        public FailureCode GetDefaultOverlayMode()
        {
            return FailureCode.Option0;
        }
        /// <summary>
        /// Writes one id per line using AppendLine, which ends lines with Environment.NewLine, the
        /// same separator StartSession splits on.
        /// </summary>
        public void Flush()
        {
            blockListBuilder.Clear();
            foreach (string id in blockList)
            {
                blockListBuilder.AppendLine(id);
            }
            GameApp.FileStorage.WriteText("blocklist.txt", blockListBuilder.ToString());
        }
        /// <summary>
        /// A missing file or a failed read leaves the current set unchanged; only a successful read
        /// replaces it. .Result blocks until the storage task finishes, and empty lines are
        /// dropped.
        /// </summary>
        public void StartSession()
        {
            string text = null;
            if (!GameApp.FileStorage.Exists("blocklist.txt").Result)
            {
                return;
            }
            try
            {
                text = GameApp.FileStorage.ReadText("blocklist.txt").Result;
            }
            catch (Exception)
            {
                return;
            }
            blockList.Clear();
            foreach (string id in text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                blockList.Add(id);
            }
        }
        /// <summary>
        /// True exactly when the id is stored in blockList; silent is not read.
        /// </summary>
        public bool CanJoin(string id, bool silent)
        {
            if (blockList.Contains(id))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Remove followed by an optional Add leaves the id present when mute is true and absent
        /// when it is false. The change reaches the file only on the next Flush.
        /// </summary>
        public void NotifyLobbyChange(string id, bool mute)
        {
            blockList.Remove(id);
            if (mute)
            {
                blockList.Add(id);
            }
        }
        public string GetStatusText(bool allowAutomatedEdits)
        {
            return null;
        }
        public void Pause()
        {
            SteamFriends.A("https://store.example/wishlist.html", FN.aAy);
        }
        /// <summary>
        /// Returns without a dialog if SteamFriends.B gives null for the friend. Otherwise the
        /// friend's name replaces "{0}" in the confirm text.
        /// </summary>
        private void OfferGift(ViewHandle id)
        {
            string friendName = SteamFriends.B(id);
            if (friendName == null)
            {
                return;
            }
            MenuFactory2.CreateConfirmDialog(Strings.GetText(Strings.Instance.WarningTitle), Strings.GetText(Strings.Instance.SureToGift).Replace("{0}", friendName.ToString()), async () =>
            {
                // Creates the auth ticket on first use. An empty hex string is treated as no
                // connection and stops the request before any network call.
                string ticket = WebUtility.UrlEncode(GetAuthTicket(false));
                if (ticket == "")
                {
                    MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), "Could not connect to Steam!", () => { }, false);
                    return;
                }
                string targetId = WebUtility.UrlEncode(id.ToString());
                var httpClient = new HttpClient();
                try
                {
                    var response = await httpClient.GetAsync(GameContext.ServerUrl() + "/inviteFriend?ticket=" + ticket + "&steamId=" + targetId);
                    Console.WriteLine("invite friend result:" + response);
                    var content = response.Content.ReadAsStringAsync().Result;
                    // On OK, the response body is passed to SteamFriends.b with the friend's id
                    // and a success dialog follows. Any other status shows the body itself as the
                    // error text.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        SteamFriends.b(id, content);
                        MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Success), Strings.GetText(Strings.Instance.YouGiftedYourKeyToYourFriend), () => { }, false);
                    }
                    else
                    {
                        MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), content, () => { }, false);
                    }
                }
                catch (Exception)
                {
                    // Any exception, including network failures from GetAsync, ends here with the
                    // must-be-online message.
                    MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.YouNeedToBeOnlineToGrantACopy), () => { }, false);
                }
            }, () => { }, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
        }
    }
}
