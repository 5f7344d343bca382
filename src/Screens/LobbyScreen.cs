/*
 * Runs the pre-game lobby screen, both offline and as an online room, and hands off to world
 * generation or the room-join screen when a game starts. The constructors record the online and
 * public flags and may start an async connection; BuildItems either builds the lobby props at once
 * or, online, shows a connecting label until UpdateNetwork does the setup. Each Apply pass waits
 * for any pending connect task, then runs the slow-host check, the packet-state machine in
 * UpdateNetwork, presence refresh and the guide bot's hints in that order. The pickers found as
 * children hold the chosen seed, mode, difficulty and checkpoint setting, and every read falls
 * back to a default when a picker is absent. EndLobby and ExitToScreen tear the lobby down, store
 * worker positions back on the sessions, and move to the next screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using GameEngine.Network;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Layout;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;
using Wagons2;
using GameSession = Protocols.GameSession;

namespace Screens
{
    public class LobbyScreen : GameModeBase, IMovement, Scripting.IUpdatable, IEntityBehavior, IAnimatable, IRenderVisitor, IScalable
    {
        /// <summary>
        /// Mode that GameMode() reports when no GameModePicker child exists.
        /// </summary>
        private const GameEngine.GameMode FallbackGameMode = (GameEngine.GameMode)5;

        /// <summary>
        /// Box returned by GetBounds; nothing in this class writes it.
        /// </summary>
        private BoundingBox bounds;

        /// <summary>
        /// Makes EndLobby run at most once, because several branches of UpdateNetwork can request
        /// an exit in the same pass.
        /// </summary>
        private bool hasExited;

        private FrameRateMonitor frameMonitor = new FrameRateMonitor();

        protected bool isOnline;

        /// <summary>
        /// Online flag of the most recently built lobby. The parameterless and (started,
        /// spawnWorkers) constructors reuse it, so returning from a game reopens the lobby in the
        /// same mode.
        /// </summary>
        private static bool lastIsOnline;

        /// <summary>
        /// Public-room flag of the most recently built lobby, reused in the same way as
        /// lastIsOnline.
        /// </summary>
        private static bool lastIsPublicRoom;

        /// <summary>
        /// Count of create/join requests for a private room. It rises once per Hello pass and is
        /// capped by maxPrivateJoinAttempts.
        /// </summary>
        private int privateJoinAttempts;

        /// <summary>
        /// Count of random-room join requests. Once it reaches maxRandomJoinAttempts, the next
        /// Hello pass creates a public room instead.
        /// </summary>
        private int randomJoinAttempts;

        /// <summary>
        /// Set by StartGame. When true, the Running branch passes no SaveCode to RoomJoinScreen.
        /// </summary>
        private bool resumeGame;

        /// <summary>
        /// When true in an offline lobby, BuildItems spawns one worker per local session.
        /// </summary>
        private bool spawnLocalWorkers;

        /// <summary>
        /// Set once the connected lobby has been rebuilt in the Idle/Failed branch. It is cleared
        /// whenever the client is seen as not connected, so a reconnect rebuilds again.
        /// </summary>
        private bool isHostSetupDone;

        /// <summary>
        /// Limit on consecutive Apply passes in the Timeout state. The 601st such pass triggers
        /// HandleDisconnect.
        /// </summary>
        private const int MaxTimeoutTicks = 600;

        /// <summary>
        /// Consecutive Timeout passes. Every Hello, Ping, Ack or Error pass sets it back to zero.
        /// </summary>
        private int timeoutTicks;

        /// <summary>
        /// Seed, mode and difficulty saved by the last non-resumed StartGame. An offline
        /// SetupLobbyObjects restores the mode and difficulty from it.
        /// </summary>
        protected static SaveCode lastSnapshot;

        /// <summary>
        /// Private-room key without its trailing region character, or null for public lobbies.
        /// </summary>
        private string sessionKey;

        private bool createPrivateRoom;

        /// <summary>
        /// Whether this client created the room rather than joining one. It is reported once
        /// through Profiler.NotifyStatus.
        /// </summary>
        private bool createdRoom;

        /// <summary>
        /// Set when a create/join request is sent. The first later Ping pass with room info reports
        /// the join and clears it.
        /// </summary>
        private bool pendingJoinReport;

        /// <summary>
        /// Set by the first Idle/Failed pass. A Running state seen before that only makes the
        /// client leave the room.
        /// </summary>
        private bool wasInRoom;

        /// <summary>
        /// Players of the current room, trimmed to at most four by dropping the highest
        /// PersistentId.
        /// </summary>
        private List<PlayerInfo> roomPlayers = new List<PlayerInfo>();

        /// <summary>
        /// Path and open stream of the loaded savegame, or null when none is loaded.
        /// </summary>
        protected Tuple<string, Stream> savegame;

        /// <summary>
        /// Gate that lets each bot hint play once. It reopens only when UpdateHints reaches its
        /// final idle branch.
        /// </summary>
        private bool canShowHint = true;

        /// <summary>
        /// Keeps the slow-host notice to a single showing per lobby.
        /// </summary>
        private bool slowHostShown;

        protected bool isPublicRoom = true;

        private int maxRandomJoinAttempts = 4;

        private int maxPrivateJoinAttempts = 4;

        private Task connectTask;

        private TextEntity statusText;

        /// <summary>
        /// Countdown created with 40 that controls how long the guide bot keeps reacting to workers
        /// on the stand area.
        /// </summary>
        private Countdown standTimer = new Countdown(40f, Priority.Low, null, false);

        /// <summary>
        /// The lobby's guide bot; guideNotifier carries the reference to the peers.
        /// </summary>
        protected Robot Bot { get; set; }

        /// <summary>
        /// Network sender for Bot, pushed first by Serialize.
        /// </summary>
        private Sender guideNotifier;

        public override void Initialize()
        {
            // The getter and setter cast the owner back to LobbyScreen, and FindById resolves a
            // received id to a context. The sender is built before base initialization runs.
            this.guideNotifier = NetSerializers.CreateSender<Robot>(Priority.Low, (Context owner) => (owner as LobbyScreen).Bot, delegate (Context owner, Robot value)
            {
                (owner as LobbyScreen).Bot = value;
            }, new Func<int, Context>(this.FindById));
            base.Initialize();
        }

        public bool IsOfflineMode()
        {
            // Returns the global cross flag. The offline constructor path clears that flag, so an
            // offline lobby reports false here.
            return GameApp.CrossEnabled;
        }

        public bool ShowsLobbyControls()
        {
            // Controls show when offline, in cross mode, or with telemetry allowed, and only if
            // the current context's notification setting is on.
            return (!this.isOnline || this.IsOfflineMode() || GameContext.AllowTelemetry) && GameContext.GetCurrent().GetShowNotifications();
        }

        public override void Serialize(ref LqBuffer buffer)
        {
            // Pushes the bot sender and the other position, world, parent and slot senders
            // together in one call.
            buffer.PushAll(this.guideNotifier, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
        }

        public BoundingBox GetBounds()
        {
            return this.bounds;
        }

        public MeshBuilder GetStaticMesh()
        {
            return null;
        }

        public bool IsReady()
        {
            // False when there is no CheckpointsOption child, for example an online lobby before
            // host setup.
            bool ready = this.FindChild<CheckpointsOption>()?.IsOn() ?? false;
            return ready;
        }

        public void SetReady(bool value)
        {
            CheckpointsOption checkpoints = this.FindChild<CheckpointsOption>();
            if (checkpoints != null) {
                checkpoints.SetOn(value);
            }
        }

        public GameEngine.GameMode GameMode()
        {
            // Reads the mode picker and uses FallbackGameMode when the picker is missing.
            GameEngine.GameMode mode = this.FindChild<GameModePicker>()?.SelectedValue() ?? FallbackGameMode;
            return mode;
        }

        public void SetGameMode(GameEngine.GameMode mode)
        {
            GameModePicker picker = this.FindChild<GameModePicker>();
            if (picker != null) {
                picker.SelectValue(mode);
            }
        }

        public Contracts.Mode Difficulty()
        {
            // Reads the difficulty picker and uses Option1 when the picker is missing.
            Contracts.Mode difficulty = this.FindChild<DifficultyPicker>()?.SelectedValue() ?? Contracts.Mode.Option1;
            return difficulty;
        }

        public void SetDifficulty(Contracts.Mode difficulty)
        {
            DifficultyPicker picker = this.FindChild<DifficultyPicker>();
            if (picker != null) {
                picker.SelectValue(difficulty);
            }
        }

        public uint MaxPlayers()
        {
            // Returns the SeedPicker's seed, or 0 without a picker. The value goes in as the first
            // argument of every SaveCode built here.
            uint seed = this.FindChild<SeedPicker>()?.GetSeed() ?? 0;
            return seed;
        }

        public void SetMaxPlayers(uint seed)
        {
            SeedPicker picker = this.FindChild<SeedPicker>();
            if (picker != null) {
                picker.SetSeed(seed);
            }
        }

        /// <summary>
        /// Every connection and handshake check in this class goes through the active host client
        /// returned here.
        /// </summary>
        protected NetworkClient GetLobbyState()
        {
            return GameApp.GetActiveHost();
        }

        public override bool CanAcceptPlayers()
        {
            // True only for offline lobbies. SetupLobbyObjects uses it to tell online lobbies
            // apart.
            return !this.isOnline;
        }

        /// <summary>
        /// Loads a savegame and copies its seed, difficulty, mode and checkpoint settings into the
        /// pickers. Does nothing when there is no SaveGameButton child, which is the case when the
        /// debug flag swapped in the tutorial option.
        /// </summary>
        public void LoadSavegame(string path)
        {
            SaveGameButton button = this.FindChild<SaveGameButton>();
            if (button == null) {
                return;
            }
            // A null or empty path clears the loaded savegame and tells the button that nothing is
            // loaded.
            if (string.IsNullOrEmpty(path)) {
                this.savegame = null;
                button.OnSaveLoaded(null, null);
                return;
            }
            try {
                // The file is opened once to read the options, then disposed and opened again, so
                // the stored stream is a fresh one rather than one the header read has already
                // consumed.
                Stream stream = SaveManager.OpenFile(path);
                LoadOptions options = SaveManager.ReadSaveStream(stream);
                try {
                    stream.Dispose();
                } catch (Exception) {
                    Log.Write("Dispose of Cryptostream failed for savegame " + path, Log.LogLevel.Error);
                }
                stream = SaveManager.OpenFile(path);
                this.savegame = Tuple.Create<string, Stream>(path, stream);
                // IsHeadless is set to whether the save's build is incompatible, and the throw
                // below sends incompatible saves to the shared error path.
                GameContext.GetCurrent().IsHeadless = !GameVersion.IsCompatibleVersion(options.Build);
                if (GameContext.GetCurrent().IsHeadless) {
                    throw new Exception("Incompatible Savegame");
                }
                this.SetMaxPlayers(options.Progress.GetSeed());
                this.SetDifficulty(options.Progress.GetVariant());
                this.SetGameMode(options.Progress.GetGameMode());
                // The checkpoint option is turned on exactly when the save is not Hardcore.
                this.SetReady(!options.Hardcore);
                button.OnSaveLoaded(path, options);
            } catch (Exception) {
                MenuFactory2.CreateInfoDialogWithSource(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.saveGameReadingError), () => { }, null);
                this.savegame = null;
            }
        }

        public LobbyScreen() : this(false, true)
        {
        }

        /// <summary>
        /// Reopens the lobby with the previous online and public flags. Online, it marks the room
        /// Stopped if a game had started or Idle otherwise, and pushes that with the difficulty in
        /// Port.
        /// </summary>
        public LobbyScreen(bool started, bool spawnWorkers) : this(lastIsOnline, lastIsPublicRoom, spawnWorkers, true)
        {
            if (!isOnline) return;
            ServerEntry room = GameApp.GetActiveHost().GetServerInfo();
            RunState state = started ? RunState.Stopped : RunState.Idle;
            // No update is sent when there is no room info or the room already has the target
            // state.
            if (room == null) return;
            if (room.Connection == state) return;
            room.Connection = state;
            // Difficulty() falls back to Option1 when the difficulty picker is not present.
            room.Port = (int)Difficulty();
            GameApp.GetActiveScreen().UpdateRoom(room);
        }

        /// <summary>
        /// Private-room lobby. It is built as online and non-public, and connects through the base
        /// constructor only when creating a room.
        /// </summary>
        public LobbyScreen(string key, bool createRoom) : this(true, false, false, createRoom)
        {
            GameSession.Refresh();
            this.sessionKey = key;
            this.createPrivateRoom = createRoom;
            this.createdRoom = false;
            this.pendingJoinReport = false;
            // When joining, the key is expected to be the session key plus one region character.
            // For example, with a session-key length of 5, "ABCDEX" becomes sessionKey "ABCDE" and
            // region code 'X', and a connect to that region starts.
            int keyLength = GameApp.GetActiveScreen().GetSessionKeyLength();
            // Creating a room, or a key of any other length, keeps the key unchanged and starts no
            // connection here.
            if (createRoom || key.Length != keyLength + 1) return;
            char regionCode = key.Substring(keyLength, 1)[0];
            this.sessionKey = key.Substring(0, keyLength);
            string region = GameApp.GetActiveScreen().GetRegionForCode(regionCode);
            GameApp.GetActiveScreen().Restart();
            this.connectTask = GameApp.GetActiveScreen().ConnectAsync(region, false);
        }

        /// <summary>
        /// Main constructor. It stores the flags and the static "last" copies. Online, it puts
        /// every session into the Lobby state and either starts a fresh connection or, if a
        /// handshake is already under way, takes the public flag from the room's visibility.
        /// </summary>
        public LobbyScreen(bool online, bool publicRoom, bool spawnWorkers, bool connect = true) : base(Switch.On)
        {
            NativeInterop2.DoNothing();
            GameSession.Refresh();
            this.isPublicRoom = publicRoom;
            this.isOnline = online;
            LobbyScreen.lastIsOnline = online;
            LobbyScreen.lastIsPublicRoom = publicRoom;
            this.spawnLocalWorkers = spawnWorkers;
            if (online) {
                foreach (GameSession session in GameSession.GetAll()) {
                    session.SetState(NetworkPlayerState.Lobby);
                }
                if (!GetLobbyState().GetIsHandshaking()) {
                    // With connect false and no handshake, no connection starts here. The
                    // private-join constructor then connects using the region parsed from the key.
                    if (!connect) return;
                    GameApp.GetActiveScreen().Restart();
                    this.connectTask = GameApp.GetActiveScreen().ConnectAsync(null, false);
                    return;
                }
                ServerEntry room = GameApp.GetActiveHost().GetServerInfo();
                if (room == null) return;
                this.isPublicRoom = room.IsVisible;
            } else {
                // Offline lobbies clear the cross flag, which IsOfflineMode then reports.
                GameApp.CrossEnabled = false;
            }
        }

        public bool IsConnecting()
        {
            // Returns true when the connect task has finished but the client is not handshaking.
            // Each such call also opens a "not connected" dialog.
            bool failed = this.connectTask != null && this.connectTask.IsCompleted && !GetLobbyState().GetIsHandshaking();
            if (failed) {
                MenuFactory2.CreateInfoDialogWithSource(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.NotConnected), () => { }, null);
            }
            return failed;
        }

        public void OnConnectionChanged(bool connected)
        {
        }

        /// <summary>
        /// Virtual so subclasses can place local players differently. The default is the session's
        /// stored position.
        /// </summary>
        protected virtual Vector3 GetPlayerPosition(GameSession session)
        {
            return session.GetPosition();
        }

        /// <summary>
        /// Builds the initial contents. Online lobbies only show a connecting label and a back
        /// screen here, and UpdateNetwork builds the real lobby once the client is connected.
        /// </summary>
        public override void BuildItems()
        {
            if (Bot != null) {
                Bot.ResetState();
            }
            // Offline with spawning enabled, each local session gets a worker at its stored
            // position, with its tool index set to the session's local id.
            if (spawnLocalWorkers && !isOnline) {
                foreach (GameSession session in GameSession.GetAll()) {
                    Worker worker = new Worker(0, session.GetPlayerIndex(), session.Controller, -1);
                    worker.Position2 = session.GetPosition();
                    worker.SetToolIndex(session.GetLocalId());
                    this.AddChild(worker);
                }
            }
            if (isOnline) {
                TextEntity connectingText = new TextEntity(Switch.Off);
                connectingText.SetText(Strings.Instance.Connecting, null, Axis.Option0, null);
                connectingText.Parent = this;
                // The label colour comes from the palette entry picked by the gameplay setting
                // code.
                connectingText.GetTextBox().SetColor(AssetLibrary.colorPalette[GameplayScreen.GetSettingCode()].ToVector4());
                this.AddChild(connectingText);
                new BackScreen().Attach(this);
                return;
            }
            this.SetupLobbyObjects();
        }

        private void DestroyChildren()
        {
            List<Context> children = new List<Context>();
            // Children are copied into a list before destroying so the loop does not enumerate a
            // collection that the destroy calls may change.
            foreach (IMovable child in Children) {
                children.Add(child as Context);
            }
            children.ForEach(delegate(Context obj) {
                obj.Destroy(false);
            });
        }

        /// <summary>
        /// Takes every worker off the map, dropping what it carries, so the lobby can spawn them
        /// afresh.
        /// </summary>
        private void RemoveWorkers(TrackMap map)
        {
            // The units are copied with ToList first because RemoveFromMap changes the collection
            // being enumerated.
            foreach (Worker worker in map.GetUnits().ToList()) {
                worker.RemoveFromMap(map);
            }
        }

        /// <summary>
        /// Builds the lobby props: a main menu column at x = 1 and a stand column at x = -7. The
        /// cross mode adds a time-attack screen far off at x = -1000. The picker order set here is
        /// the order the menu lays out.
        /// </summary>
        protected virtual void SetupLobbyObjects()
        {
            GameplayScreen gameplay = GameContext.GetCurrent().GetRenderer().GetScreen() as GameplayScreen;
            // Online lobbies inside a gameplay screen, unless telemetry is allowed, drop leftover
            // snowballs and tentacle hit effects from the world.
            if (gameplay != null && !GameContext.AllowTelemetry && !CanAcceptPlayers()) {
                gameplay.World().GetEntityManager().RemoveAllOfType<Snowball>();
                gameplay.World().GetEntityManager().RemoveAllOfType<TentacleHitEffect>();
            }
            this.AddChild(new LobbyMenu());
            MenuBuilder menu = new MenuBuilder();
            menu.Attach(new Vector3(1f, 0f, 0f));
            SeedPicker seedPicker = null;
            if (this.IsOfflineMode()) {
                TimeAttackScreen timeAttack = new TimeAttackScreen();
                timeAttack.Position2 = new Vector3(-1000f, 0f, 0f);
                this.AddChild(timeAttack);
            }
            menu.Add(new GameModePicker(this.ShowsLobbyControls(), this.IsOfflineMode()));
            if (this.isOnline && this.IsOfflineMode()) {
                this.AddChild(new ValueStore());
            }
            menu.Add(new DifficultyPicker());
            menu.Add(seedPicker = new SeedPicker());
            menu.Add(new CheckpointsOption(false));
            if (!this.isOnline) {
                this.SetNetworked(false);
            } else {
                menu.Add(new RandomJoinOption(this.isPublicRoom));
            }
            // The debug flag swaps the save button for the tutorial option. StartGame reads the
            // tutorial option, and LoadSavegame needs the save button.
            if (GameContext.GetCurrent().GetDebugModeFlag()) {
                menu.Add(new TutorialOption());
            } else {
                menu.Add(new SaveGameButton());
            }
            menu.Attach(this);
            if (this.ShowsLobbyControls() && seedPicker != null) {
                DailyChallengeButton challenge = new DailyChallengeButton();
                challenge.Attach(this);
                // The daily-challenge button sits 12.5 units to the right of the seed picker.
                challenge.Position2 = seedPicker.Position2 + new Vector3(12.5f, 0f, 0f);
            }
            MenuBuilder standMenu = new MenuBuilder();
            standMenu.Attach(new Vector3(-7f, 0f, 0f));
            if (this.isOnline) {
                standMenu.Add(new SessionStatusPage());
            }
            StandArea stands;
            standMenu.Add(stands = new StandArea());
            standMenu.Attach(this);
            new BackScreen().Attach(this);
            // Offline, the mode and difficulty from the last started game are restored, but the
            // seed is not.
            if (!this.isOnline && LobbyScreen.lastSnapshot != null) {
                this.SetDifficulty(LobbyScreen.lastSnapshot.GetVariant());
                this.SetGameMode(LobbyScreen.lastSnapshot.GetGameMode());
            }
            // The seed is always rerolled for the current difficulty and mode, so it comes after
            // the snapshot restore. The picker was added above, so FindChild finds it.
            this.FindChild<SeedPicker>().RandomizeSeed(Difficulty(), GameMode());
        }

        /// <summary>
        /// Counts workers on the input map that are local. The result is sent as the player count
        /// when creating or joining a room.
        /// </summary>
        private int CountLocalWorkers(UpdateContext context)
        {
            int count = 0;
            foreach (Worker worker in context.Input.GetUnits()) {
                if (worker.IsLocal) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Online state machine, run each Apply pass after any connect task has finished. The
        /// master first syncs room settings. The client's packet state then drives matchmaking,
        /// room membership, game start and disconnects.
        /// </summary>
        private void UpdateNetwork(UpdateContext context)
        {
            if (!this.isOnline) {
                return;
            }
            ServerEntry room = GameApp.GetActiveHost().GetServerInfo();
            RandomJoinOption randomJoin = this.FindChild<RandomJoinOption>();
            // Only the master with a random-join option and room info updates the room. Visibility
            // follows the toggle, Mode follows the picker, and Port carries the difficulty as an
            // int.
            if (randomJoin != null && room != null && this.IsMaster) {
                bool changed = false;
                if (randomJoin.IsOn() && !room.IsVisible) {
                    room.IsVisible = true;
                    changed = true;
                } else if (!randomJoin.IsOn() && room.IsVisible) {
                    room.IsVisible = false;
                    changed = true;
                }
                if (this.GameMode() != room.Mode) {
                    room.Mode = this.GameMode();
                    changed = true;
                }
                if ((int)this.Difficulty() != room.Port) {
                    room.Port = (int)this.Difficulty();
                    changed = true;
                }
                // IsPrivate is set to true on every pass. A change counts only the first time it
                // differs.
                bool isOpen = true;
                if (room.IsPrivate != isOpen) {
                    Log.Write($"Set room open state to {isOpen}", Log.LogLevel.Info);
                    room.IsPrivate = isOpen;
                    changed = true;
                }
                // The room is pushed only when at least one field changed, so a steady lobby sends
                // no updates.
                if (changed) {
                    GameApp.GetActiveScreen().UpdateRoom(room);
                }
            }
            switch (this.GetLobbyState().GetState())
            {
                case PacketKind.Hello:
                    {
                        this.timeoutTicks = 0;
                        int localWorkers = this.CountLocalWorkers(context);
                        // Each Hello pass sends one request. A public lobby tries random rooms
                        // while randomJoinAttempts is below the maximum, so with the default 4 it
                        // tries four joins, and the fifth Hello creates a public room.
                        if (this.isPublicRoom) {
                            if (this.randomJoinAttempts >= this.maxRandomJoinAttempts) {
                                global::System.Console.WriteLine("create public room");
                                GameApp.GetActiveScreen().CreatePublicRoom(localWorkers);
                                this.createdRoom = true;
                            } else {
                                global::System.Console.WriteLine("join random room " + this.randomJoinAttempts);
                                GameApp.GetActiveScreen().JoinRandomRoom(localWorkers);
                                this.randomJoinAttempts++;
                            }
                            this.pendingJoinReport = true;
                        } else if (this.privateJoinAttempts < this.maxPrivateJoinAttempts) {
                            // A private lobby without a key cannot create or join, so it exits
                            // with WrongSessionID.
                            if (this.sessionKey == null) {
                                Log.Write("No private key to join found. Exit lobby.", Log.LogLevel.Error);
                                this.EndLobby(context, Strings.Instance.WrongSessionID);
                            } else {
                                if (this.createPrivateRoom) {
                                    GameApp.GetActiveScreen().CreatePrivateRoom(this.sessionKey, localWorkers);
                                    this.createdRoom = true;
                                } else {
                                    GameApp.GetActiveScreen().JoinPrivateRoom(this.sessionKey);
                                }
                                this.pendingJoinReport = true;
                                this.privateJoinAttempts++;
                            }
                        } else {
                            // After the private attempts run out, the client leaves. Error code
                            // 32765 ends with LobbyFull, and any other code ends with
                            // WrongSessionID.
                            Log.Write("Too many queries. We could not find or start a game. Exit lobby.", Log.LogLevel.Error);
                            GameApp.GetActiveScreen().LeaveRoom();
                            if (GameApp.GetActiveScreen().GetLastErrorCode() == 32765) {
                                this.EndLobby(context, Strings.Instance.LobbyFull);
                            } else {
                                this.EndLobby(context, Strings.Instance.WrongSessionID);
                            }
                        }
                        // Every worker on the map is snapped to its work site on each Hello pass,
                        // whichever request was sent.
                        foreach (Worker worker in context.Input.GetUnits()) {
                            worker.SnapToWorkSite();
                        }
                        break;
                    }
                case PacketKind.Ping:
                    {
                        this.timeoutTicks = 0;
                        ServerEntry currentRoom = GameApp.GetActiveHost().GetServerInfo();
                        if (currentRoom != null) {
                            // The join report is sent once after a request. Its token is the room
                            // address followed by the single region-code character.
                            if (this.pendingJoinReport) {
                                char regionCode = GameApp.GetActiveScreen().GetRegionCode();
                                string token = currentRoom.Address + regionCode;
                                GameApp.Profiler.NotifyStatus(this.createdRoom, this.createPrivateRoom, token);
                                this.pendingJoinReport = false;
                            }
                            RunState roomState = currentRoom.Connection;
                            switch (roomState) {
                                // Idle or Failed means the room is gathering players. Nothing
                                // happens until the gameplay screen's switch is ready.
                                case RunState.Idle:
                                case RunState.Failed:
                                    {
                                        if (!GameplayScreen.IsSwitchReady) {
                                            return;
                                        }
                                        if (!this.GetLobbyState().GetIsConnected()) {
                                            this.isHostSetupDone = false;
                                        }
                                        // On the first connected pass, the lobby is rebuilt from
                                        // scratch. The bot, children and map workers are removed,
                                        // terrain is respawned and the props are built again, so
                                        // the master's layout replaces the connecting label.
                                        if (!this.isHostSetupDone && this.GetLobbyState().GetIsConnected()) {
                                            if (GameApp.GetActiveHost().GetServerInfo() != null) {
                                                this.isPublicRoom = GameApp.GetActiveHost().GetServerInfo().IsVisible;
                                            }
                                            if (this.Bot != null) {
                                                this.Bot.Destroy(false);
                                            }
                                            this.DestroyChildren();
                                            context.Input.Reset();
                                            this.RemoveWorkers(context.Input);
                                            GameplayScreen.SpawnTerrain(context.Input, false, true);
                                            this.SetupLobbyObjects();
                                            this.isHostSetupDone = true;
                                            GameApp.GetActiveScreen().SetRoomFlags(0);
                                        }
                                        // A room whose Status is nonzero and differs from this
                                        // client's crossplay mode makes the client leave with
                                        // WrongPlatform.
                                        if (currentRoom.Status != GameApp.GetCrossplayMode() && (int)currentRoom.Status != 0) {
                                            Log.Write("Wrong Platform. Exit lobby.", Log.LogLevel.Error);
                                            GameApp.GetActiveScreen().LeaveRoom();
                                            this.EndLobby(context, Strings.Instance.WrongPlatform);
                                        }
                                        this.wasInRoom = true;
                                        // The value from GetTimeoutSeconds is used as this
                                        // client's peer id throughout this branch.
                                        int ownPeerId = this.GetLobbyState().GetTimeoutSeconds();
                                        this.roomPlayers.Clear();
                                        this.roomPlayers.AddRange(GameApp.GetActiveScreen().GetPlayers());
                                        // Trims the list to four by repeatedly removing the player
                                        // with the highest PersistentId. For example, with ids 3,
                                        // 7, 9, 12 and 15, id 15 is dropped. If 15 is this
                                        // client's id and it is not connected, it leaves with
                                        // LobbyFull.
                                        while (this.roomPlayers.Count > 4) {
                                            int newestId = this.roomPlayers.Max((PlayerInfo player) => player.PersistentId);
                                            if (newestId == ownPeerId && !this.GetLobbyState().GetIsConnected()) {
                                                Log.Write("Room full. Exit lobby.", Log.LogLevel.Error);
                                                GameApp.GetActiveScreen().LeaveRoom();
                                                this.EndLobby(context, Strings.Instance.LobbyFull);
                                            }
                                            this.roomPlayers = this.roomPlayers.Where((PlayerInfo player) => player.PersistentId != newestId).ToList<PlayerInfo>();
                                        }
                                        // When connected, each room player must map to one worker.
                                        // A worker with the same tool index and no slot yet is
                                        // initialized and given ownPeerId. A worker already
                                        // holding the player's PersistentId counts as found.
                                        if (this.GetLobbyState().GetIsConnected()) {
                                            foreach (PlayerInfo info in this.roomPlayers) {
                                                bool found = false;
                                                Worker duplicate = null;
                                                foreach (Worker worker in context.Input.GetUnits()) {
                                                    if (worker.GetToolIndex() == info.PlayerId && !worker.Slots.IsSet(worker)) {
                                                        if (!worker.IsSetUp) {
                                                            worker.Initialize();
                                                        }
                                                        worker.Slots.Set(ownPeerId, worker);
                                                        // A second match on the same player is kept as the
                                                        // duplicate. Only the last duplicate seen is
                                                        // destroyed below.
                                                        if (found) {
                                                            duplicate = worker;
                                                        }
                                                        found = true;
                                                        continue;
                                                    }
                                                    if (worker.GetToolIndex() == info.PlayerId && (int)worker.Slots == info.PersistentId) {
                                                        if (found) {
                                                            duplicate = worker;
                                                        }
                                                        found = true;
                                                    }
                                                }
                                                if (duplicate != null) {
                                                    Log.Write("Found two characters with same local id " + info.PlayerId + " and peer id. Destroyed on of them.", Log.LogLevel.Info);
                                                    duplicate.Destroy(true);
                                                }
                                                // No worker matched this player, so a remote worker
                                                // is created at the player's reported position,
                                                // given the player's PersistentId, and passed to
                                                // OnPlayerAdded.
                                                if (!found) {
                                                    Log.Write("Create character with localid " + info.PlayerId + " locally at=" + context.Time.TotalGameTime.TotalMilliseconds, Log.LogLevel.Info);
                                                    Worker created = new Worker(0, info.PlayerIndex, null, -1);
                                                    created.Position2 = info.Position;
                                                    created.SetToolIndex(info.PlayerId);
                                                    if (!created.IsSetUp) {
                                                        created.Initialize();
                                                    }
                                                    created.Slots.Set(info.PersistentId, created);
                                                    this.AddChild(created);
                                                    this.OnPlayerAdded(context, created);
                                                }
                                            }
                                        }
                                        // Workers go into a set and are destroyed after both
                                        // scans. A worker hit by both rules is then destroyed only
                                        // once, and the scans never see a destroyed unit.
                                        HashSet<Worker> toRemove = new HashSet<Worker>();
                                        foreach (Worker worker in context.Input.GetUnits()) {
                                            // Workers that GetWorkerIds cannot match to any room
                                            // player are removed.
                                            if (worker.GetWorkerIds(this.roomPlayers) == null) {
                                                toRemove.Add(worker);
                                            }
                                        }
                                        // Workers holding this client's peer id get the controller
                                        // of the session whose local id equals their tool index. A
                                        // local worker with no such session is removed.
                                        foreach (Worker worker in context.Input.GetUnits()) {
                                            bool matched = false;
                                            foreach (GameSession session in GameSession.GetAll()) {
                                                if (worker.Slots.GetOrDefault2(-1, worker) == ownPeerId && !worker.IsBot && worker.GetToolIndex() == session.GetLocalId()) {
                                                    if (worker.Slots.GetOrDefault2(-1, worker) == ownPeerId) {
                                                        worker.SetAssignedController(session.Controller);
                                                        matched = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!matched && worker.IsLocal) {
                                                Log.Write("Player with localid=" + worker.GetToolIndex() + " and peerId=" + worker.Slots.GetOrDefault2(-1, worker) + " on map detected which has our peer but is not in localcharainfo -> destroy it at=" + context.Time.TotalGameTime.TotalMilliseconds, Log.LogLevel.Info);
                                                toRemove.Add(worker);
                                            }
                                        }
                                        foreach (Worker worker in toRemove) {
                                            worker.Destroy(true);
                                        }
                                    }
                                    return;
                                // Paused: the list is trimmed as above. A connected client leaves
                                // the room, and otherwise the client moves to a RoomJoinScreen
                                // with no save code or savegame.
                                case RunState.Paused:
                                    {
                                        this.roomPlayers.Clear();
                                        this.roomPlayers.AddRange(GameApp.GetActiveScreen().GetPlayers());
                                        int ownPeerId = this.GetLobbyState().GetTimeoutSeconds();
                                        while (this.roomPlayers.Count > 4) {
                                            int newestId = this.roomPlayers.Max((PlayerInfo player) => player.PersistentId);
                                            if (newestId == ownPeerId && !this.GetLobbyState().GetIsConnected()) {
                                                Log.Write("Room full. Exit lobby.", Log.LogLevel.Error);
                                                GameApp.GetActiveScreen().LeaveRoom();
                                                this.EndLobby(context, Strings.Instance.LobbyFull);
                                                return;
                                            }
                                            this.roomPlayers = this.roomPlayers.Where((PlayerInfo player) => player.PersistentId != newestId).ToList<PlayerInfo>();
                                        }
                                        if (this.GetLobbyState().GetIsConnected()) {
                                            GameApp.GetActiveScreen().LeaveRoom();
                                            return;
                                        }
                                        GameContext.GetCurrent().GetRenderer().ClearScreens();
                                        GameContext.GetCurrent().GetRenderer().AddScreen(new RoomJoinScreen(null, null, null, false));
                                        return;
                                    }
                                // Running: a client that never saw the gathering state leaves.
                                // Otherwise it hands the current settings, savegame and checkpoint
                                // choice to RoomJoinScreen, with no code when resuming.
                                case RunState.Running:
                                    {
                                        if (!this.wasInRoom) {
                                            GameApp.GetActiveScreen().LeaveRoom();
                                            return;
                                        }
                                        SaveCode code = new SaveCode(this.MaxPlayers(), this.GameMode(), this.Difficulty());
                                        bool checkpointsOff = false;
                                        if (this.FindChild<CheckpointsOption>() != null) {
                                            checkpointsOff = !this.FindChild<CheckpointsOption>().IsOn();
                                        }
                                        GameContext.GetCurrent().GetRenderer().ClearScreens();
                                        GameContext.GetCurrent().GetRenderer().AddScreen(new RoomJoinScreen(null, this.resumeGame ? null : code, this.savegame, checkpointsOff));
                                        return;
                                    }
                                default:
                                    return;
                            }
                        }
                        break;
                    }
                // Timeout passes add up, and the client disconnects only after more than
                // MaxTimeoutTicks of them in a row.
                case PacketKind.Timeout:
                    this.timeoutTicks++;
                    if (this.timeoutTicks > MaxTimeoutTicks) {
                        this.HandleDisconnect(context);
                    }
                    break;
                // Ack and Error disconnect at once.
                case PacketKind.Ack:
                case PacketKind.Error:
                    this.timeoutTicks = 0;
                    this.HandleDisconnect(context);
                    break;
            }
        }

        /// <summary>
        /// Picks the message shown on exit: unreachable server by default, or, when the client is
        /// paused, blocked if it is closing and kicked if not.
        /// </summary>
        private void HandleDisconnect(UpdateContext context)
        {
            Strings.Instance reason = Strings.Instance.CouldntReachMultiplayerServer;
            NetworkClient client = GameApp.GetActiveHost();
            if (client.GetIsPaused()) {
                reason = client.GetIsClosing() ? Strings.Instance.YouHaveBeenBlocked : Strings.Instance.YouHaveBeenKicked;
            }
            GameApp.Profiler.ResetState();
            this.EndLobby(context, reason);
        }

        protected virtual void OnPlayerAdded(UpdateContext context, Worker worker)
        {
        }

        /// <summary>
        /// Leaves the lobby once. Online, the room is left and the next screen is the joiner for a
        /// full lobby or a failed private join, and the online lobby for public or self-created
        /// rooms. Offline, the next screen is the main menu under the debug flag and the network
        /// screen otherwise.
        /// </summary>
        public void EndLobby(UpdateContext context, Strings.Instance rejectReason = Strings.Instance.None)
        {
            if (this.hasExited) {
                return;
            }
            this.hasExited = true;
            if (this.isOnline) {
                GameApp.Profiler.ResetState();
                GameApp.GetActiveScreen().LeaveRoom();
                if (rejectReason == Strings.Instance.LobbyFull) {
                    this.ExitToScreen(context, new LobbyJoiner(""));
                } else if (this.isPublicRoom) {
                    this.ExitToScreen(context, new OnlineLobbyScreen());
                } else if (this.createPrivateRoom) {
                    this.ExitToScreen(context, new OnlineLobbyScreen());
                } else {
                    this.ExitToScreen(context, new LobbyJoiner(""));
                }
            } else if (GameContext.GetCurrent().GetDebugModeFlag()) {
                this.ExitToScreen(context, new MainMenuScreen());
            } else {
                this.ExitToScreen(context, new NetworkScreen());
            }
            // A non-None reason shows a dialog after the switch. Kicks use the warning title and
            // every other reason uses the error title.
            if (rejectReason != Strings.Instance.None) {
                if (rejectReason == Strings.Instance.YouHaveBeenKicked) {
                    MenuFactory2.CreateInfoDialogWithSource(Strings.GetText(Strings.Instance.WarningTitle), Strings.GetText(rejectReason), null, null);
                    return;
                }
                MenuFactory2.CreateInfoDialogWithSource(Strings.GetText(Strings.Instance.Error), Strings.GetText(rejectReason), null, null);
            }
        }

        /// <summary>
        /// Stores each worker's position on the session whose controller is the same object, so a
        /// later lobby places players where they stood. It then destroys this screen, rebuilds the
        /// world and attaches the next screen.
        /// </summary>
        public void ExitToScreen(UpdateContext context, GameModeBase next)
        {
            foreach (Worker worker in context.Input.GetUnits()) {
                GameSession.GetAll().FirstOrDefault((GameSession session) => ReferenceEquals(session.Controller, worker.GetAssignedController()))?.SetPosition(worker.Position2);
            }
            this.Destroy();
            GameplayScreen gameplay = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>();
            // PendingFrames is set to 1 before the world rebuild.
            GameContext.GetCurrent().GetRenderer().PendingFrames = 1;
            gameplay.BuildWorld();
            // An OnlineLobbyScreen is added directly. Any other screen is reached through a new
            // OnlineLobbyScreen that navigates to it.
            if (next is OnlineLobbyScreen) {
                gameplay.AddCharacter(next, true);
            } else {
                OnlineLobbyScreen onlineLobby = new OnlineLobbyScreen();
                gameplay.AddCharacter(onlineLobby, true);
                onlineLobby.NavigateTo(context, next);
            }
            GameContext.GetCurrent().GetRenderer().EndFrame();
        }

        /// <summary>
        /// Starts a game from the lobby. Online, it only marks the room Running, and every client
        /// then leaves through the Running branch of UpdateNetwork. Offline, it opens world
        /// generation directly.
        /// </summary>
        public void StartGame(UpdateContext context, List<Worker> selected, bool resume)
        {
            this.resumeGame = resume;
            // Only a fresh start updates lastSnapshot, so resuming a save keeps the previous seed,
            // mode and difficulty.
            if (!resume) {
                lastSnapshot = new SaveCode(this.MaxPlayers(), this.GameMode(), this.Difficulty());
            }
            if (this.isOnline) {
                // Online, only a connected client that is not mid-transition can start. A client
                // without room info falls through without doing anything.
                if (this.GetLobbyState().GetIsConnected()) {
                    if (GameContext.GetCurrent().GetRenderer().IsTransitioning()) {
                        return;
                    }
                    if (this.GameMode() == GameEngine.GameMode.QuickVS) {
                        int teamZero = 0;
                        IReadOnlyCollection<PlayerInfo> players = GameApp.GetActiveScreen().GetPlayers();
                        foreach (PlayerInfo player in players) {
                            if (player.Team == 0) {
                                teamZero++;
                            }
                        }
                        // In QuickVS the start is skipped when no player is on team 0 and the
                        // player list is empty.
                        if (teamZero < 1 && players.Count <= teamZero) {
                            return;
                        }
                    }
                    ServerEntry room = GameApp.GetActiveHost().GetServerInfo();
                    if (room != null) {
                        room.Mode = this.GameMode();
                        room.Connection = RunState.Running;
                        room.Port = (int)this.Difficulty();
                        GameApp.GetActiveScreen().UpdateRoom(room);
                        return;
                    }
                }
            } else {
                if (GameContext.GetCurrent().GetRenderer().IsTransitioning()) {
                    return;
                }
                // Resuming a save offline goes straight to world generation with the stored
                // savegame.
                if (this.resumeGame) {
                    GameContext.GetCurrent().GetRenderer().ClearScreens();
                    GameContext.GetCurrent().GetRenderer().AddScreen(new WorldGenerationScreen(false, false, this.savegame));
                    return;
                }
                // Builds one entry per participant: worker id, slot (or -1), tool index and
                // controller. Selected workers come first, then other map workers.
                List<Quad<int, int, int, Controller>> list = new List<Quad<int, int, int, Controller>>();
                new Loader();
                foreach (Worker worker in selected) {
                    list.Add(PairFactory.Create<int, int, int, Controller>(worker.GetWorkerId(), worker.Slots.GetOrDefault2(-1, worker), worker.GetToolIndex(), worker.GetAssignedController()));
                }
                // Filler entries have LevelCount as id, this screen's slot, the default local id
                // and no controller. One is added when the chat flag is set and fewer than two
                // workers are selected.
                if (GameContext.GetCurrent().GetShowChat() && selected.Count < 2) {
                    list.Add(PairFactory.Create<int, int, int, Controller>(AssetLibrary.LevelCount, this.Slots.GetOrDefault2(-1, this), GameSession.DefaultLocalId, null));
                }
                foreach (Worker worker in context.Input.GetUnits()) {
                    if (!selected.Contains(worker)) {
                        list.Add(PairFactory.Create<int, int, int, Controller>(worker.GetWorkerId(), worker.Slots.GetOrDefault2(-1, worker), worker.GetToolIndex(), worker.GetAssignedController()));
                    }
                }
                // More fillers with the chat flag: QuickVS tops up while the list has fewer than 4
                // entries, once. For example, one selected worker gives 1, plus the filler above
                // makes 2, and this makes 3. Endless, Quick and Sandbox add one only while the
                // list is below 2.
                if (GameContext.GetCurrent().GetShowChat()) {
                    if (list.Count < 4 && this.GameMode() == GameEngine.GameMode.QuickVS) {
                        list.Add(PairFactory.Create<int, int, int, Controller>(AssetLibrary.LevelCount, this.Slots.GetOrDefault2(-1, this), GameSession.DefaultLocalId, null));
                    }
                    if (list.Count < 2 && (this.GameMode() == GameEngine.GameMode.EndlessRouge || this.GameMode() == GameEngine.GameMode.Quick || this.GameMode() == GameEngine.GameMode.Sandbox)) {
                        list.Add(PairFactory.Create<int, int, int, Controller>(AssetLibrary.LevelCount, this.Slots.GetOrDefault2(-1, this), GameSession.DefaultLocalId, null));
                    }
                }
                TutorialOption tutorial = this.FindChild<TutorialOption>();
                bool withTutorial = tutorial?.IsOn() ?? false;
                // Assumes a CheckpointsOption child, which SetupLobbyObjects always adds.
                bool checkpointsOff = !this.FindChild<CheckpointsOption>().IsOn();
                SaveCode code = new SaveCode(this.MaxPlayers(), this.GameMode(), this.Difficulty());
                GameContext.GetCurrent().GetRenderer().ClearScreens();
                GameContext.GetCurrent().GetRenderer().AddScreen(new WorldGenerationScreen(withTutorial, code, list, this.savegame, checkpointsOff));
                this.savegame?.Item2?.Close();
            }
        }

        public int Scale()
        {
            return 0;
        }

        public override void Apply(UpdateContext context)
        {
            base.Apply(context);
            // While a connect task is still running, only base.Apply runs. After it completes, the
            // four updates run in a fixed order each pass.
            if (this.connectTask == null || this.connectTask.IsCompleted) {
                this.CheckSlowHost(context);
                this.UpdateNetwork(context);
                this.RefreshPresence(context);
                this.UpdateHints(context);
            }
        }

        /// <summary>
        /// Moves the guide bot and shows at most one hint per opening of canShowHint. The first
        /// matching rule sets the text, plays the sound and returns, so earlier rules take priority
        /// over later ones.
        /// </summary>
        private void UpdateHints(UpdateContext context)
        {
            if (this.Bot == null) {
                return;
            }
            StandArea stands = this.FindChild<StandArea>();
            CheckpointsOption checkpoints = this.FindChild<CheckpointsOption>();
            SaveGameButton saveButton = this.FindChild<SaveGameButton>();
            SeedPicker seedPicker = this.FindChild<SeedPicker>();
            DifficultyPicker difficultyPicker = this.FindChild<DifficultyPicker>();
            int minPlayers = 2;
            if (this.IsMaster) {
                // On the master, the bot reacts while it stands on the stand area or the stand
                // timer is still running. It follows the first worker found on the stands, or
                // stops if there is none.
                if (stands != null && (stands.IsStandAt(this.Bot.WorldPosition) || (this.standTimer.IsRunning && !this.standTimer.IsExpired))) {
                    if (!this.standTimer.IsRunning) {
                        this.standTimer.Start();
                    }
                    this.standTimer.ApplyState(context);
                    bool following = false;
                    for (int i = 0; i < context.Input.GetUnits().Count; i++) {
                        Worker worker = context.Input.GetUnits()[i];
                        if (stands.IsStandAt(worker.WorldPosition)) {
                            this.Bot.OnTargetSeen(worker);
                            following = true;
                            break;
                        }
                    }
                    if (!following) {
                        this.Bot.Thrust(Vector3.Zero);
                    }
                } else if (this.standTimer.IsExpired && (this.Bot.WorldPosition - this.Bot.targetPosition).LengthSquared() > 1f) {
                    this.Bot.MoveToTarget();
                } else if (this.Bot.Thrust().LengthSquared() > 0f) {
                    this.Bot.Thrust(Vector3.Zero);
                    this.standTimer.Stop();
                }
            }
            // On an online master in cross mode, once the bot's play count reaches 3, its radio is
            // swapped for an exploding radio prop at the same spot on the ground plane (Z = 0).
            if (this.IsMaster && this.IsOfflineMode() && this.isOnline && this.Bot.playCount >= 3) {
                RadioSpeaker radio = this.Bot.FindChild<RadioSpeaker>();
                if (radio != null) {
                    Vector3 position = radio.WorldPosition;
                    radio.Destroy(true);
                    position.Z = 0f;
                    this.AddChild(new PropSpawner("ExplodingRadio", position));
                }
            }
            // With replays enabled, every mode except Endless shows the full-version notice and
            // stops here.
            if (GameContext.EnableReplays && this.GameMode() != GameEngine.GameMode.EndlessRouge) {
                if (this.canShowHint) {
                    this.Bot.SetLabelText(Strings.GetText(Strings.Instance.GameModesFullVersionOnly));
                    this.Bot.PlaySound();
                    this.canShowHint = false;
                }
                return;
            }
            // QuickVS with fewer than minPlayers (2) human workers while someone is on the stands
            // shows the formatted "need at least 2 players" hint.
            if (this.GameMode() == GameEngine.GameMode.QuickVS && context.Input.GetUnits().FindAll((Worker worker) => !worker.IsBot).Count < minPlayers && stands != null && stands.HasPlayersOnStands(context)) {
                if (this.canShowHint) {
                    this.Bot.SetLabelText(string.Format(Strings.GetText(Strings.Instance.YouNeedAtLeastXPlayersToStart), minPlayers));
                    this.Bot.PlaySound();
                    this.canShowHint = false;
                }
                return;
            }
            // QuickVS and Sandbox show the bot's lobby tutorial hint until the
            // "EndlessIntroductionBeta" setting is true.
            if ((this.GameMode() == GameEngine.GameMode.QuickVS || this.GameMode() == GameEngine.GameMode.Sandbox) && !GameContext.GetCurrent().GetSettings().GetBool("EndlessIntroductionBeta", false) && stands != null && stands.HasPlayersOnStands(context)) {
                if (this.canShowHint) {
                    this.Bot.SetLabelText(Strings.GetText(Strings.Instance.TutorialBotLobby));
                    this.Bot.PlaySound();
                    this.canShowHint = false;
                }
                return;
            }
            // Fewer than two humans with someone on the stands ends the pass without touching the
            // hint gate, so the current hint stays.
            if (context.Input.GetUnits().FindAll((Worker worker) => !worker.IsBot).Count < 2 && stands != null && stands.HasPlayersOnStands(context)) {
                return;
            }
            if (GameContext.EnableReplays && seedPicker != null && seedPicker.HasStandPlayers(context)) {
                if (this.canShowHint) {
                    this.Bot.SetLabelText(Strings.GetText(Strings.Instance.SeedFullVersionOnly));
                    this.Bot.PlaySound();
                    this.canShowHint = false;
                }
                return;
            }
            // Endless at difficulty Option4 explains that difficulty when the pointer is over the
            // difficulty picker or a local worker is on the checkpoint option. In the second case
            // the difficulty name is added in parentheses.
            if (this.GameMode() == GameEngine.GameMode.EndlessRouge && this.Difficulty() == Contracts.Mode.Option4 && (difficultyPicker.IsPointerOverControl(context) || checkpoints.HasMatch(context, (Worker worker) => worker.IsLocal))) {
                if (this.canShowHint) {
                    if (checkpoints.HasMatch(context, (Worker worker) => worker.IsLocal)) {
                        this.Bot.SetLabelText(Strings.GetText(Strings.Instance.DifficultyKidsExplanation) + "\n(" + Strings.GetText(Strings.Instance.DifficultyDescription) + ": " + Strings.GetText(Strings.Instance.DifficultyKids) + ")");
                    } else {
                        this.Bot.SetLabelText(Strings.GetText(Strings.Instance.DifficultyKidsExplanation));
                    }
                    this.Bot.PlaySound();
                    this.canShowHint = false;
                }
                return;
            }
            if (this.GameMode() == GameEngine.GameMode.EndlessRouge && checkpoints != null && checkpoints.HasMatch(context, (Worker worker) => worker.IsLocal)) {
                if (this.canShowHint) {
                    if (GameContext.EnableReplays) {
                        this.Bot.SetLabelText(Strings.GetText(Strings.Instance.CheckpointsFullVersionOnly));
                    } else {
                        this.Bot.SetLabelText(Strings.GetText(Strings.Instance.CheckpointsExplanation));
                    }
                    this.Bot.PlaySound();
                    this.canShowHint = false;
                }
                return;
            }
            // The gate reopens, and ResetHint is called, only when no local worker is on the save
            // button and the master has no loaded savegame with players on the stands. Otherwise a
            // savegame hint is chosen from the replay flag and master status.
            if ((saveButton == null || !saveButton.HasMatch(context, (Worker worker) => worker.IsLocal)) && (!this.IsMaster || this.savegame == null || this.savegame.Item2 == null || string.IsNullOrEmpty(this.savegame.Item1) || stands == null || !stands.HasAnyPlayerOnStands(context))) {
                if (!this.canShowHint) {
                    this.canShowHint = true;
                    this.ResetHint(context.Input);
                }
            } else if (this.canShowHint) {
                if (GameContext.EnableReplays) {
                    this.Bot.SetLabelText(Strings.GetText(Strings.Instance.SavegamesFullVersionOnly));
                } else if (this.IsMaster) {
                    this.Bot.SetLabelText(Strings.GetText(Strings.Instance.SavegamesOnlyLoadedOnce));
                } else {
                    this.Bot.SetLabelText(Strings.GetText(Strings.Instance.ChooseSavegameOnlyForHost));
                }
                this.Bot.PlaySound();
                this.canShowHint = false;
            }
        }

        public void PreDraw(FrameContext context)
        {
        }

        public void Draw(FrameContext context)
        {
            // Feeds each frame's elapsed seconds into the monitor that CheckSlowHost reads.
            this.frameMonitor.AddSample((float)context.Time.ElapsedGameTime.TotalSeconds);
        }

        private void CheckSlowHost(UpdateContext context)
        {
            // Shows the slow-host notice once, on an online master whose peak frame time is above
            // 150 ms and whose average rate is below 24 fps. The translation must exist. The flag
            // is set even when there is no bot to show the notice.
            if (this.isOnline && this.IsMaster && this.frameMonitor.PeakMilliseconds() > 150f && this.frameMonitor.AverageFps() < 24f && !this.slowHostShown && Strings.HasTranslation(Strings.Instance.SlowHostInformation)) {
                this.slowHostShown = true;
                ShapeTimeline timeline = new ShapeTimeline(Strings.GetText(Strings.Instance.SlowHostInformation), new List<SpriteAnimation>());
                if (this.Bot != null) {
                    this.Bot.SetLabelFromKey(timeline);
                }
            }
        }

        private void RefreshPresence(UpdateContext context)
        {
            // Online with room info, presence uses the public or private lobby kind and a join
            // string of "join " plus the room address and the region-code character. Otherwise
            // presence uses the plain lobby kind and an empty string. Both include the unit count
            // and current settings.
            if (this.isOnline && GameApp.GetActiveHost().GetServerInfo() != null) {
                GameApp.Profiler.UpdatePresence(this.isPublicRoom ? WagonKind.Lobby : WagonKind.LobbyPrivate, context.Input.GetUnits().Count, new SaveCode(this.MaxPlayers(), this.GameMode(), this.Difficulty()), 0, "join " + GameApp.GetActiveHost().GetServerInfo().Address + GameApp.GetActiveScreen().GetRegionCode().ToString());
            } else {
                GameApp.Profiler.UpdatePresence(WagonKind.Lobby, context.Input.GetUnits().Count, new SaveCode(this.MaxPlayers(), this.GameMode(), this.Difficulty()), 0, string.Empty);
            }
        }

        public void Resize(UpdateContext context)
        {
            // Resize adds a new NameplateHud child.
            this.AddChild(new NameplateHud());
        }

        public void PostUpdate(FrameContext context)
        {
        }
    }
}
