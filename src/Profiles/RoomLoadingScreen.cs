/*
 * Runs an online room during a match. Update advances the session's systems, drives a reconnect
 * state machine when room info is lost or the host role changes, and reacts to the room's run
 * state. In Running the host switches to Paused; Paused is the playing state; Stopped leads to the
 * result screen; Idle or Failed send clients to the lobby. Update only sets _leaveToLobby and
 * _wasKicked, and LateUpdate performs those switches along with input and the open state.
 * FinishMatch stores results once, guarded by the recorder's stopped state. The session is
 * disposed on Unload unless ResultScreen took it over.
 */
namespace Profiles {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using App.Contracts;
    using Callbacks;
    using Components;
    using Contracts;
    using Effects;
    using Entities;
    using Game.Terrain;
    using Gameplay;
    using Interop2;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Protocols;
    using Scripting;
    using Screens;
    using Statistics;
    using Support;
    using GameSession = Scripting.GameSession;

    /// <summary>
    /// Screen that runs an online room while the match is being played.
    /// </summary>
    public class RoomLoadingScreen : IScreen {
        #region Fields

        private GameSession _session;
        private SceneRenderer _sceneRenderer;
        private ReplayRecorder _replayRecorder;
        /// <summary>
        /// Active screen at construction. It receives room flags from the host and is handed to the
        /// result screen.
        /// </summary>
        private IController _lobby;

        /// <summary>
        /// True if the level has to be updated once the map has units.
        /// </summary>
        private Boolean _pendingLevelUpdate;

        /// <summary>
        /// True if we go back to the lobby with the next overlay update.
        /// </summary>
        private Boolean _leaveToLobby;

        /// <summary>
        /// True if we lost the room and go back to the online lobby.
        /// </summary>
        private Boolean _wasKicked;

        /// <summary>
        /// True if we started the room (true) or are just a player in it (false).
        /// </summary>
        private Boolean _startedAsMaster;

        /// <summary>
        /// True if we try to reconnect right now.
        /// </summary>
        private Boolean _reconnecting;

        /// <summary>
        /// Valid room which was last seen.
        /// </summary>
        private ServerEntry _lastRoomInfo;

        /// <summary>
        /// Roomname of the last valid room.
        /// </summary>
        private String _lastRoomName;

        /// <summary>
        /// Set once the reconnect dialog is open, so it is not recreated every frame while the
        /// failed task stays stored. Cleared when Update gets past the reconnect checks.
        /// </summary>
        private Boolean _reconnectPopupShown;

        /// <summary>
        /// Task to collect the information about rejoining the room
        /// </summary>
        private Task<Boolean> _reconnectTask;

        /// <summary>
        /// Level entities of the session. All logic here uses only the first item.
        /// </summary>
        private EntityFilter<LevelBase> _levels;
        /// <summary>
        /// Game time in seconds when SyncPlayers last queued a unit for removal. LateUpdate keeps
        /// the room open for 5 seconds after it; its start value of 0 also keeps the room open
        /// during the first 5 seconds of game time.
        /// </summary>
        private Double _lastPlayerLeftTime;
        private OptInPanel _disconnectPanel;

        private BlueprintRenderer _viewManager = GameContext.GetCurrent().GetViewManager();
        /// <summary>
        /// Cleared when the session is handed to ResultScreen, so Unload skips disposal. Also
        /// cleared after the first disposal, so it happens at most once.
        /// </summary>
        private Boolean _disposeOnExit = true;
        private Stopwatch _matchStopwatch = new Stopwatch();
        /// <summary>
        /// Set by RoomJoinScreen from a save's menu flag. FinishMatch keeps the replay and
        /// refreshes file storage only when it is true.
        /// </summary>
        public Boolean allowOpen = true;
        /// <summary>
        /// Buffer reused by SyncPlayers, refilled from the active screen on each call.
        /// </summary>
        private List<PlayerInfo> _players = new List<PlayerInfo>();

        #endregion
        #region constructor & content

        public GameSession Host {
            get {
                return _session;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomLoadingScreen" /> class.
        /// </summary>
        /// <param name="session">The running game session.</param>
        public RoomLoadingScreen(GameSession session) {
            _session = session;
            SetAcceptsInput(true);
            TransitionOnTime = 0f;
            TransitionOffTime = 0f;
            _sceneRenderer = session.GetSystem<SceneRenderer>();
            _replayRecorder = session.GetSystem<ReplayRecorder>();
            _lobby = GameApp.GetActiveScreen();
            // Start role captured here. Later comparisons with the current connection state detect
            // host migration.
            _startedAsMaster = GameApp.GetActiveHost().GetIsConnected();
            _levels = new EntityFilter<LevelBase>(session.GetEntityManager(), false, false);
            _levels.Refresh();
            GameContext.GetCurrent().GetGameEvents().ResetAndGet(SortOrder.Ascending);
        }

        /// <summary>
        /// Gives each local character without controller the controller of its local player.
        /// </summary>
        private void AssignControllers() {
            // Only alive human units (state machine inactive) without a controller are matched.
            // Each gets the controller of the local session whose local id equals its tool index.
            // The inner loop does not break, so a later matching session overwrites an earlier
            // one.
            if (_levels.Items.Count > 0) {
                TrackMap map = _levels.Items.First().Map;
                if (map != null && !map.Removed) {
                    foreach (Worker worker in map.GetUnits()) {
                        if (worker.IsAlive && worker.GetAssignedController() == null && !worker.stateMachine.IsActive()) {
                            foreach (Protocols.GameSession player in Protocols.GameSession.GetAll()) {
                                if (player.GetLocalId() == worker.GetToolIndex() && worker.IsAlive) {
                                    worker.SetAssignedController(player.Controller);
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Initialize() {
            // The master resets view objects while a client resets view settings. The stopwatch
            // measures match time for reports and the pause menu.
            if (_startedAsMaster) {
                _viewManager.ResetObjects();
            } else {
                _viewManager.ResetSettings();
            }
            _matchStopwatch.Start();
            Host.Add(new NameplateHud());
            _session.Add(new MinimapOverlay());
        }

        public override void Unload() {
            base.Unload();
            if (_disposeOnExit) {
                _session.Dispose();
                _disposeOnExit = false;
            }
        }

        #endregion
        #region Main logic

        /// <summary>
        /// Matches the characters of the map with the players in the room.
        /// </summary>
        /// <param name="gameTime">Time since last Update() call.</param>
        private void SyncPlayers(GameTime gameTime) {
            _players.Clear();
            _players.AddRange(GameApp.GetActiveScreen().GetPlayers());
            // localId holds the value returned by GetTimeoutSeconds. It is compared with
            // persistent ids below and becomes a new bot's peer id.
            Int32 localId = GameApp.GetActiveHost().GetTimeoutSeconds();
            NetworkClient host = GameApp.GetActiveHost();

            // At most 4 players are kept; each pass drops every player sharing the highest
            // persistent id. Example: ids 3, 5, 8, 9, 12 lose 12, leaving four; duplicates of the
            // top id can leave fewer. If the dropped id equals localId and the host is not
            // connected, the active screen is restarted.
            while (_players.Count > 4) {
                Int32 highestId = _players.Max(p => p.PersistentId);
                if (highestId == localId && !host.GetIsConnected()) {
                    GameApp.GetActiveScreen().Restart();
                }
                _players = _players.Where(p => p.PersistentId != highestId).ToList();
            }

            // The unit correction below runs only on the connected master during handshaking, and
            // only when a level with a map exists.
            if (GameApp.GetActiveHost().GetIsConnected() && _startedAsMaster && host.GetIsHandshaking()) {
                if (_levels.Items.Count == 0) {
                    return;
                }
                LevelBase level = _levels.Items.First();
                TrackMap map = level.Map;
                if (map == null) {
                    return;
                }

                HashSet<Worker> toRemove = new HashSet<Worker>();
                TrackedValue<Int32> peerId;

                // For each player, human units match on tool index equal to player id and Slots
                // equal to persistent id. When several match, only the last one found is removed.
                // When none matches, a new unit is created with the player's index and given both
                // ids.
                foreach (PlayerInfo player in _players) {
                    Boolean found = false;
                    Worker duplicate = null;
                    foreach (Worker worker in map.GetUnits()) {
                        if (worker.GetToolIndex() == player.PlayerId && (Int32) worker.Slots == player.PersistentId && !worker.stateMachine.IsActive()) {
                            if (found) {
                                duplicate = worker;
                            }
                            found = true;
                        }
                    }
                    if (duplicate != null) {
                        Log.Write("Found two characters with same local id and peer id. Destroyed on of them.", Log.LogLevel.Info);
                        toRemove.Add(duplicate);
                    }
                    if (!found) {
                        Log.Write("Create character locally at", Log.LogLevel.Info);
                        Worker created = new Worker(0, player.PlayerIndex, null, -1);
                        if (level != null) {
                            _session.Add(created);
                            level.OnUnitPlaced(created);
                        }
                        created.SetToolIndex(player.PlayerId);
                        peerId = created.Slots;
                        peerId.Set(player.PersistentId, created);
                    }
                }

                // Every unit whose Slots id maps to no lobby player is queued for removal, bots
                // included. The time is stored to keep the room open briefly.
                foreach (Worker worker in level.Map.GetUnits()) {
                    if (GameApp.GetActiveScreen().Find((Int32) worker.Slots) == null) {
                        toRemove.Add(worker);
                        _lastPlayerLeftTime = gameTime.TotalGameTime.TotalSeconds;
                    }
                }

                foreach (Worker worker in toRemove) {
                    if (map != null) {
                        worker.RemoveFromMap(map);
                    }
                    worker.SetAwake(false);
                }

                // Present with an empty GameTime lets the entity manager process these removals
                // before bots are examined.
                if (toRemove.Count > 0) {
                    _session.GetSystem<EntityManager>().Present(new GameTime(), null);
                }
                toRemove.Clear();

                // Each active bot takes the peer id of the first unit found on its own train,
                // which may be the bot itself. Example: a bot with peer id -1 shares a train with
                // a human holding 7 who is listed first, so the bot becomes 7; if the bot is found
                // first the ids match and nothing changes. Bots the level cannot place are queued
                // for removal.
                foreach (Worker bot in level.Map.GetUnits()) {
                    if (bot.stateMachine.IsActive()) {
                        Train train = map.TrackLocator(bot.WorldPosition, bot);
                        peerId = bot.Slots;
                        Int32 botPeerId = peerId.GetOrDefault2(-1, bot);
                        foreach (Worker other in map.GetUnits()) {
                            if (map.TrackLocator(other.WorldPosition, other) == train) {
                                peerId = other.Slots;
                                Int32 otherPeerId = peerId.GetOrDefault2(-1, other);
                                if (botPeerId == otherPeerId) {
                                    break;
                                }
                                peerId = bot.Slots;
                                peerId.Set(otherPeerId, bot);
                                break;
                            }
                        }
                        if (!level.CanPlaceUnit(bot, map)) {
                            toRemove.Add(bot);
                        }
                    }
                }

                // When the level reports open slots and chat is shown, one bot is added per call,
                // with index AssetLibrary.LevelCount and tool index DefaultLocalId. It gets
                // localId as peer id if placement left its Slots unset.
                if (level.HasOpenSlots(map) && GameContext.GetCurrent().GetShowChat()) {
                    Log.Write("Create BOT character", Log.LogLevel.Info);
                    Worker newBot = new Worker(0, AssetLibrary.LevelCount, null, -1);
                    newBot.SetToolIndex(Protocols.GameSession.DefaultLocalId);
                    newBot.stateMachine.SetActive(true);
                    level.OnUnitPlaced(newBot);
                    _session.Add(newBot);
                    peerId = newBot.Slots;
                    if (!peerId.IsSet(newBot)) {
                        peerId = newBot.Slots;
                        peerId.Set(localId, newBot);
                    }
                }

                // These bot removals are not followed by a Present call, unlike the first removal
                // pass.
                foreach (Worker worker in toRemove) {
                    if (map != null) {
                        worker.RemoveFromMap(map);
                    }
                    worker.SetAwake(false);
                }
            }
        }

        #region Update & Draw & Helper methods handling IO

        /// <summary>
        /// Handles reconnecting, host migration and the state of the room.
        /// </summary>
        /// <param name="gameTime">Time since last Update() call.</param>
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            // While a reconnect attempt is running nothing else happens, not even the session
            // systems.
            if (_reconnectTask != null && !_reconnectTask.IsCompleted) {
                return;
            }

            if (_reconnectTask != null) {
                // A failed attempt, or an error state while reconnecting, shows one dialog and
                // returns on every frame until answered. Accepting clears the task through
                // RetryReconnect so the state machine runs again; rejecting leaves to the online
                // lobby.
                if (!_reconnectTask.Result || GameApp.GetActiveHost().GetState() == PacketKind.Error) {
                    if (_reconnecting) {
                        if (!_reconnectPopupShown) {
                            if (_disconnectPanel != null) {
                                CloseDisconnectPanel();
                            }
                            GameContext.GetCurrent().GetRenderer().CloseMenus();
                            _reconnectPopupShown = true;
                            MenuFactory2.CreateConfirmDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.YouWantToReconnect), RetryReconnect, LeaveToOnlineLobby, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
                        }
                        return;
                    }
                }
            }
            _reconnectPopupShown = false;

            // Systems advance unless the game is paused, and always advance while reconnecting.
            if (!GameContext.GetCurrent().GetIsPaused() || _reconnecting) {
                _session.GetSystem<EntityManager>().Present(gameTime, gameTime);
                _session.GetSystem<NetworkReplicator>().Present(gameTime, gameTime);
                _session.GetSystem<SceneRenderer>().Present(gameTime, gameTime);
            }

            ServerEntry roomInfo;

            // Reconnect state machine keyed on the host's packet state. Hello recreates (master)
            // or joins (client) the last room by address, Error starts ConnectAsync with the last
            // room name, and Ping means the room is reached again. Any other state just waits.
            if (_reconnecting) {
                PacketKind state = GameApp.GetActiveHost().GetState();
                switch (state) {
                    case PacketKind.Hello:
                        if (_startedAsMaster) {
                            GameApp.GetActiveScreen().CreatePrivateRoom(_lastRoomInfo.Address, Protocols.GameSession.GetLocalCount());
                            return;
                        }
                        GameApp.GetActiveScreen().JoinPrivateRoom(_lastRoomInfo.Address);
                        return;

                    case PacketKind.Error:
                        _reconnectTask = GameApp.GetActiveScreen().ConnectAsync(_lastRoomName, true);
                        return;

                    // After reconnecting, the master restores its room settings. A client that
                    // came back as connected host has the wrong role, so it restarts and stays in
                    // reconnect mode. A master that came back unconnected keeps waiting.
                    case PacketKind.Ping:
                        _reconnecting = false;
                        if (_startedAsMaster) {
                            Log.Write("Restore room settings", Log.LogLevel.Info);
                            GameApp.GetActiveScreen().UpdateRoom(_lastRoomInfo);
                        }
                        if (!_startedAsMaster && GameApp.GetActiveHost().GetIsConnected()) {
                            _reconnecting = true;
                            Log.Write("Disconnect since we reconnected as master but we have not started as master...", Log.LogLevel.Info);
                            ShowDisconnectPanel(Strings.Instance.MasterDisconnected, Strings.Instance.WaitingForMasterToReconnect);
                            GameApp.GetActiveScreen().Restart();
                            return;
                        }
                        if (_startedAsMaster && !GameApp.GetActiveHost().GetIsConnected()) {
                            _reconnecting = true;
                            Log.Write("Wait for clients to disconnect to become master again...", Log.LogLevel.Info);
                        }
                        return;
                }
                return;
            }

            // Host migration while not reconnecting: a client that is now connected shows the
            // panel and restarts. Update then continues with the room info below.
            if (!_startedAsMaster && GameApp.GetActiveHost().GetIsConnected()) {
                ShowDisconnectPanel(Strings.Instance.MasterDisconnected, Strings.Instance.TryingToReconnect);
                _reconnecting = true;
                Log.Write("Disconnect since we are now master but we have not started as master...", Log.LogLevel.Info);
                GameApp.GetActiveScreen().Restart();
            }

            roomInfo = GameApp.GetActiveHost().GetServerInfo();

            // No room info: a paused host means kicked. A room seen before starts reconnecting
            // unless already reconnecting, exiting or leaving. Never having seen a room also
            // counts as kicked.
            if (roomInfo == null) {
                if (GameApp.GetActiveHost().GetIsPaused()) {
                    _wasKicked = true;
                    return;
                }
                if (_lastRoomInfo != null) {
                    if (!_reconnecting && !IsExiting() && !_leaveToLobby) {
                        Log.Write("Try Reconnecting...", Log.LogLevel.Info);
                        _reconnecting = true;
                        ShowDisconnectPanel(Strings.Instance.ConnectionLost, Strings.Instance.TryingToReconnect);
                        return;
                    }
                } else {
                    _wasKicked = true;
                    return;
                }
            } else if (_startedAsMaster == GameApp.GetActiveHost().GetIsConnected()) {
                if (_startedAsMaster) {
                    CloseDisconnectPanel();
                } else if (roomInfo.Connection == RunState.Paused && _session.GetSystem<NetworkReplicator>().IsEnabled()) {
                    CloseDisconnectPanel();
                }

                _reconnecting = false;
                // Stored for the reconnect branches, which use this address and room name.
                _lastRoomInfo = roomInfo;
                _lastRoomName = GameApp.GetActiveScreen().Title();

                // The camera is enabled only while the room is Running.
                GameContext.GetCurrent().GetViewManager().Camera.SetEnabled(roomInfo.Connection == RunState.Running);
                GameContext.GetCurrent().GetViewManager().Camera.Refresh();

                AssignControllers();

                switch (roomInfo.Connection) {
                    // Idle and Failed are acted on by clients only. They finish the match (Failed
                    // saves results, Idle does not) and queue the lobby for LateUpdate. On later
                    // frames FinishMatch returns early because the replay is already stopped.
                    case RunState.Idle:
                        if (_startedAsMaster) {
                            return;
                        }
                        FinishMatch(false);
                        _leaveToLobby = true;
                        return;

                    case RunState.Failed:
                        if (_startedAsMaster) {
                            return;
                        }
                        FinishMatch(true);
                        _leaveToLobby = true;
                        return;

                    // Paused is the playing state: players are synced and the session updated. The
                    // host publishes the level's action count as room flags. Once the level has
                    // finished, the host sets Idle and leaves for autoplay levels, otherwise it
                    // sets Stopped.
                    case RunState.Paused:
                        if (_leaveToLobby) {
                            return;
                        }
                        SyncPlayers(gameTime);
                        _session.Update(gameTime);
                        if (_levels.Items.Count == 0) {
                            return;
                        }
                        LevelBase level = _levels.Items.First();
                        if (GameApp.GetActiveHost().GetIsConnected()) {
                            _lobby.SetRoomFlags(level.GetActionCount());
                        }
                        if (!GameApp.GetActiveHost().GetIsConnected() || !level.HasFinished()) {
                            return;
                        }
                        if (level.IsAutoPlay()) {
                            roomInfo.Connection = RunState.Idle;
                            GameApp.GetActiveScreen().UpdateRoom(roomInfo);
                            _leaveToLobby = true;
                            return;
                        }
                        roomInfo.Connection = RunState.Stopped;
                        GameApp.GetActiveScreen().UpdateRoom(roomInfo);
                        return;

                    // Stopped saves results and keeps the session alive for ResultScreen.
                    // Replication updates are disabled and the entity updater paused, and a
                    // SaveTaskScene holding the save task is passed to the result screen.
                    case RunState.Stopped:
                        if (_leaveToLobby) {
                            return;
                        }
                        Task<String> saveTask = FinishMatch(true);
                        _disposeOnExit = false;
                        _session.GetSystem<NetworkReplicator>().DisableUpdates();
                        _session.SetSystemPaused<EntityUpdater>(true);
                        GameplayScreen gameplay = new GameplayScreen(new SaveTaskScene(saveTask), false);
                        ScreenManager.ClearScreens();
                        ScreenManager.AddScreen(new ResultScreen(_session, null, gameplay, _lobby));
                        return;

                    // The host switches Running to Paused. Every peer updates level timers and
                    // requests a level update, which LateUpdate runs once the map has units.
                    case RunState.Running:
                        if (GameApp.GetActiveHost().GetIsConnected()) {
                            roomInfo.Connection = RunState.Paused;
                            GameApp.GetActiveScreen().UpdateRoom(roomInfo);
                        }
                        if (_session.FindEntity<LevelBase>() != null) {
                            _session.FindEntity<LevelBase>().UpdateTimers();
                        }
                        _pendingLevelUpdate = true;
                        return;

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Handles input, the open state of the room and leaving the room.
        /// </summary>
        /// <param name="gameTime">Time since last Update() call.</param>
        public override void LateUpdate(GameTime gameTime) {
            base.LateUpdate(gameTime);
            // Input is handled before anything else, even when no level exists yet.
            HandleInput();

            if (_levels.Items.Count == 0) {
                return;
            }

            LevelBase level = _levels.Items.First();
            TrackMap map = level.Map;

            // Only the authority computes the open state: Open policy, or BetweenLevels with a
            // level that can continue, or under 5 seconds since a unit was removed. Example: a
            // player left at 100 s and it is now 103 s, so the room is open. The value is stored
            // in IsPrivate and sent only when it changes.
            if (level.IsLocalAuthority) {
                Boolean isOpen = GameContext.GetCurrent().GetJoinPolicy() == Difficulty.Open || GameContext.GetCurrent().GetJoinPolicy() == Difficulty.BetweenLevels && level.CanContinue();
                isOpen |= gameTime.TotalGameTime.TotalSeconds - _lastPlayerLeftTime < 5d;

                if (GameApp.GetActiveHost().GetServerInfo().IsPrivate != isOpen) {
                    Log.Write(String.Format("Set room open state to {0}", isOpen), Log.LogLevel.Info);
                    GameApp.GetActiveHost().GetServerInfo().IsPrivate = isOpen;
                    GameApp.GetActiveScreen().UpdateRoom(GameApp.GetActiveHost().GetServerInfo());
                }
            }

            // A null map makes the comparison false. The flag clears even when this peer is not
            // the authority.
            if (_pendingLevelUpdate && map?.GetUnits().Count > 0) {
                if (level.IsLocalAuthority) {
                    level.OnUpdate();
                }
                _pendingLevelUpdate = false;
            }

            // Screen switches queued by Update are applied here. Leaving goes to the room lobby;
            // being kicked goes to the online lobby with two dialogs.
            if (_leaveToLobby) {
                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new LobbyScreen(), false));
                _session.GetSystem<SaveManager>();
                _leaveToLobby = false;
                return;
            }

            if (_wasKicked) {
                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new OnlineLobbyScreen(), true));
                MenuFactory2.CreateInfoDialogWithSource(Strings.GetText(Strings.Instance.WarningTitle), Strings.GetText(Strings.Instance.YouHaveBeenKicked), null, null);
                _wasKicked = false;
                MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.ConnectionLost), null, false);
            }
        }

        /// <summary>
        /// Stops the match, stores the replay and the high score and reports the result.
        /// </summary>
        /// <param name="saveResults">True if replay and high score are saved.</param>
        /// <returns>Task that saves the replay.</returns>
        private Task<String> FinishMatch(Boolean saveResults) {
            // Once the recorder has stopped, an already completed empty task is returned, so
            // repeated calls do nothing.
            if (_replayRecorder.IsReplayStopped()) {
                return Task.FromResult(String.Empty);
            }

            _matchStopwatch.Stop();
            _replayRecorder.Stop();

            if (_levels.Items.Count == 0) {
                return Task.FromResult(String.Empty);
            }

            LevelBase level = _levels.Items.First();
            // EndTurn's result decides whether a high score is added and whether the result kind
            // is Quick.
            Boolean finished = level.EndTurn();
            String modeName = GameModeExtensions.GetModeDisplayName(level.GetGameMode());
            // The replay is named by mode display name and mode setting. It is kept only when
            // results are saved, this peer started as master and allowOpen is true.
            Task<String> replayTask = _replayRecorder.SaveReplayAsync(modeName + " " + level.GetModeSetting().ToString(), saveResults && _startedAsMaster && allowOpen);

            if (allowOpen & saveResults) {
                GameApp.FileStorage.Refresh();
            }

            Boolean hasSpecialTrack = false;
            ToolKind resultKind;

            // Any track with train class Option8 marks the high score table as a special-track
            // table.
            if (level != null && level.Map != null && level.Map.Tracks != null) {
                for (Int32 i = 0; i < level.Map.Tracks.Count; i++) {
                    if (level.Map.Tracks[i].GetTrainClass() == Kind.Option8) {
                        hasSpecialTrack = true;
                    }
                }
            }

            if (saveResults) {
                String date = DateTimeExtensions.Format(DateTime.Now, "dd MMM HH:mm");
                HighScoreTable table = new HighScoreTable(level.GetModeSetting());
                // Player count is the team count when there is more than one player, and -1 for a
                // single player. A score with the current time and the level's action count is
                // added only when the turn finished.
                table.SetPlayerCount(level.GetPlayerCount() > 1 ? level.GetTeamCount() : -1);
                table.SetHasSpecialTrack(hasSpecialTrack);
                if (finished) {
                    table.Load();
                    table.AddScore(date, level.GetActionCount());
                    table.Save();
                }
            }

            resultKind = ToolKind.Standard;
            // The result kind is Quick only for a finished QuickModeScreen level, otherwise
            // Standard.
            if (level is QuickModeScreen & finished) {
                resultKind = ToolKind.Quick;
            }

            MatchStatsReporter.ReportMatchResult(_session, _matchStopwatch.ElapsedMilliseconds, true, resultKind);
            return replayTask;
        }

        /// <summary>
        /// Handles respawn and menu buttons of the local players.
        /// </summary>
        private void HandleInput() {
            // Only one button is handled per frame, in the order Respawn, RespawnBot, Menu.
            // Respawn refreshes the pressing controller's unit if it is alive and not disabled.
            if (Input.IsPressed(ControllerState.Button.Respawn, false, false, null)) {
                Controller controller = Input.FindPressed(ControllerState.Button.Respawn, true);
                Worker worker = null;
                if (_levels.Items.Count > 0) {
                    foreach (Worker candidate in _levels.Items.First().Map.GetUnits()) {
                        if (candidate.GetAssignedController() == controller) {
                            worker = candidate;
                            break;
                        }
                    }
                }
                if (worker != null && !worker.IsDead() && !worker.isDisabled) {
                    worker.RequestRefresh();
                    return;
                }
            } else if (Input.IsPressed(ControllerState.Button.RespawnBot, false, false, null)) {
                // RespawnBot finds the controller's human unit and refreshes the first bot whose
                // state machine targets it, unless that bot is dead or disabled. The search ends
                // at the first such human unit.
                Controller controller = Input.FindPressed(ControllerState.Button.RespawnBot, true);
                if (_levels.Items.Count > 0) {
                    LevelBase level = _levels.Items.First();
                    foreach (Worker worker in level.Map.GetUnits()) {
                        if (worker.GetAssignedController() == controller && !worker.stateMachine.IsActive()) {
                            foreach (Worker bot in level.Map.GetUnits()) {
                                if (bot.stateMachine.MatchesTarget(level.Map, worker)) {
                                    if (bot.IsDead() || bot.isDisabled) {
                                        break;
                                    }
                                    bot.RequestRefresh();
                                    return;
                                }
                            }
                            return;
                        }
                    }
                }
            } else if (Input.IsPressed(ControllerState.Button.Menu, false, false, null)) {
                Controller controller = Input.FindPressed(ControllerState.Button.Menu, true);
                Worker worker = null;
                if (_levels.Items.Count > 0) {
                    foreach (Worker candidate in _levels.Items.First().Map.GetUnits()) {
                        if (candidate.GetAssignedController() == controller) {
                            worker = candidate;
                            break;
                        }
                    }
                }
                // The pause menu receives the session and the elapsed match time.
                ScreenManager.AddScreen(new PauseMenuScreen(_session, true, _matchStopwatch.ElapsedMilliseconds));
            }
        }

        public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime) {
            // The scene renderer is enabled before every draw of the session.
            _sceneRenderer.Enabled = true;
            _session.Draw(target, renderer, gameTime);
        }

        public override void DrawUi(GameTime gameTime) {
            _sceneRenderer.Enabled = true;
            _session.GetSystem<SceneRenderer>().UpdateObjects(gameTime, gameTime);
        }

        #endregion
        #endregion
        #region Panic handling

        /// <summary>
        /// Shows the panel that offers to leave the game while the connection is lost.
        /// </summary>
        private void ShowDisconnectPanel(Strings.Instance title, Strings.Instance message) {
            // Clients stop the replicator while the panel shows. Confirming the panel's disconnect
            // action returns to the online lobby.
            if (!_startedAsMaster) {
                _session.GetSystem<NetworkReplicator>().SetEnabled(false);
            }
            ScreenManager.CloseMenus();
            _disconnectPanel = (OptInPanel) (Object) MenuFactory2.CreateConfirmedActionDialog(Strings.GetText(title), Strings.GetText(message), Strings.GetText(Strings.Instance.Disconnect), Strings.GetText(Strings.Instance.DisconnectGameQuestion), DisconnectToOnlineLobby);
        }

        private void CloseDisconnectPanel() {
            _disconnectPanel?.ExitScreen();
            _disconnectPanel = null;
        }

        /// <summary>
        /// Clearing the task lets the next Update pass the reconnect checks while _reconnecting is
        /// still set, so the state machine starts over.
        /// </summary>
        private void RetryReconnect() {
            _reconnectTask = null;
        }

        private void LeaveToOnlineLobby() {
            // Resets the stored save size and the active screen before switching to the online
            // lobby.
            SaveManager.ResetLastSaveSize();
            GameApp.GetActiveScreen().Restart();
            ScreenManager.ClearScreens();
            ScreenManager.AddScreen(new GameplayScreen(new OnlineLobbyScreen(), true));
        }

        /// <summary>
        /// Reports the match time so far with the given result kind.
        /// </summary>
        private void ReportMatch(ToolKind kind) {
            MatchStatsReporter.ReportMatchResult(_session, _matchStopwatch.ElapsedMilliseconds, true, kind);
        }

        private void DisconnectToOnlineLobby() {
            SaveManager.ResetLastSaveSize();
            GameApp.GetActiveScreen().Restart();
            ScreenManager.ClearScreens();
            ScreenManager.AddScreen(new GameplayScreen(new OnlineLobbyScreen(), true));
        }

        #endregion
    }
}
