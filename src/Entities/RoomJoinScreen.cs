/*
 * Builds the game world for an online room after joining, then hands the running session to
 * RoomLoadingScreen once every lobby player reports Loaded. Update drives the work. It first
 * aborts to the online lobby if the room info disappears or if a client becomes the connected
 * host. After a short frame delay it calls CreateScene once per frame until that reports
 * completion. CreateScene is a small state machine over _loadStep that either generates a world
 * from the save code and the lobby's player slots or loads a savegame through LoadSaveGame. Once
 * the map has parts, local sessions are marked Loaded, and AllPlayersLoaded checks the lobby's
 * player states.
 */
namespace Entities {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Callbacks;
    using Components;
    using Effects;
    using Layout;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Profiles;
    using Protocols;
    using Screens;
    using Scripting;
    using Statistics;
    using Support;
    using GameSession = Scripting.GameSession;

    /// <summary>
    /// Screen that builds the game world after joining a room and waits until all players have loaded.
    /// </summary>
    public class RoomJoinScreen : RenderPass {

        #region Fields

        /// <summary>
        /// Active screen captured at construction. It is queried for pending state and the player
        /// list while loading.
        /// </summary>
        private IController _lobby;
        private SaveCode _saveCode;
        private GameSession _session;
        private Boolean _sceneCreated;
        private Boolean _replicatorReset;
        /// <summary>
        /// Shared by every instance: the last non-null save code and its restart flag, so a
        /// RoomJoinScreen built without a save code recreates the previous world.
        /// </summary>
        private static SaveCode _lastSaveCode;
        private static Boolean _lastIsRestart;
        /// <summary>
        /// Host connection state at construction. A change from false to true during Update is
        /// treated as host migration and aborts loading.
        /// </summary>
        private Boolean _startedAsMaster;
        /// <summary>
        /// Savegame name, buffer and the integer passed with that buffer to LoadFromBuffer. A null
        /// tuple, null buffer or zero integer selects world generation instead of loading.
        /// </summary>
        private Tuple<String, Byte[], Int32> _saveData;
        private Boolean _isRestart;
        /// <summary>
        /// Result of a successful LoadFromBuffer. It stays null if loading threw, which keeps
        /// CommitSave from running later.
        /// </summary>
        private LoadOptions _loadOptions;
        /// <summary>
        /// Progress of CreateScene: 0 sets up the session and creates the scene, 1 waits for
        /// CanStartMode, 2 places the starting blocks.
        /// </summary>
        private Int32 _loadStep;
        /// <summary>
        /// Slots passed to scene creation, each holding player index, persistent id, player id and
        /// a controller that is always null here. Team 0 entries come first, followed by those of
        /// every other team.
        /// </summary>
        private List<Quad<Int32, Int32, Int32, Controller>> _playerSlots;
        /// <summary>
        /// Decremented at the end of every Update. CreateScene first runs when it has reached 0,
        /// which is on the 11th Update; setting it to 400 postpones the next check by that many
        /// frames.
        /// </summary>
        private Int32 _startDelay = 10;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomJoinScreen" /> class.
        /// </summary>
        /// <param name="session">An existing game session or null.</param>
        /// <param name="saveCode">Code of the world to create, null to reuse the last one.</param>
        /// <param name="saveFile">Savegame to load or null.</param>
        /// <param name="isRestart">Flag handed to the scene creation.</param>
        public RoomJoinScreen(GameSession session, SaveCode saveCode = null, Tuple<String, Stream> saveFile = null, Boolean isRestart = false) {
            _isRestart = isRestart;
            _saveData = WorldGenerationScreen.ReadSaveData(saveFile);
            _session = session;
            _saveCode = saveCode;
            _lobby = GameApp.GetActiveScreen();
            TransitionOnTime = 0f;
            TransitionOffTime = 0f;

            // Without a save code, the previous world and restart flag are reused; with one, they
            // become the defaults for later joins. On the very first join both statics can still
            // be null.
            if (saveCode == null) {
                _isRestart = _lastIsRestart;
                _saveCode = _lastSaveCode;
            } else {
                _lastSaveCode = saveCode;
                _lastIsRestart = isRestart;
            }

            _startedAsMaster = GameApp.GetActiveHost().GetIsConnected();

            if (_saveCode != null) {
                _saveCode.ResetCaches();
            }

            // Logs the argument rather than _saveCode, so a reused code is printed as [null].
            Console.WriteLine("GameSeed={0}", saveCode == null ? "[null]" : saveCode.ToString());
        }

        #endregion

        #region Update / Draw

        public override void Initialize() {
            base.Initialize();
            WorldGenerationScreen.LoadLoadingAssets();
        }

        /// <summary>
        /// Builds the world step by step and starts the game when every player has loaded.
        /// </summary>
        /// <param name="gameTime">Time since last Update() call.</param>
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            // Missing room info means the room connection ended. A paused host separates blocked
            // (also closing) from kicked; otherwise the reason stays ConnectionLost. The session
            // is disposed and all screens are replaced by the online lobby with an error dialog.
            if (GameApp.GetActiveHost().GetServerInfo() == null) {
                Strings.Instance reason = Strings.Instance.ConnectionLost;
                if (GameApp.GetActiveHost().GetIsPaused()) {
                    if (GameApp.GetActiveHost().GetIsClosing()) {
                        reason = Strings.Instance.YouHaveBeenBlocked;
                    } else {
                        reason = Strings.Instance.YouHaveBeenKicked;
                    }
                }
                Log.Write("Abort loading due to missing roomInfo", Log.LogLevel.Error);
                if (_session != null) {
                    _session.Dispose();
                }
                GameApp.GetActiveScreen().Restart();
                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new OnlineLobbyScreen(), true));
                MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(reason), () => { }, false);
                return;
            }

            // A client whose host became connected mid-load has been promoted by host migration.
            // The half-built world is dropped the same way, reporting ConnectionLost.
            if (!_startedAsMaster && GameApp.GetActiveHost().GetIsConnected()) {
                Log.Write("Abort loading due to host migration", Log.LogLevel.Error);
                if (_session != null) {
                    _session.Dispose();
                }
                GameApp.GetActiveScreen().Restart();
                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new OnlineLobbyScreen(), true));
                MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.ConnectionLost), () => { }, false);
                return;
            }

            // Any run state other than Paused or Running swaps to the lobby screen. There is no
            // return here, so the rest of this Update still runs.
            if (GameApp.GetActiveHost().GetServerInfo().Connection != RunState.Paused && GameApp.GetActiveHost().GetServerInfo().Connection != RunState.Running) {
                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new LobbyScreen(), false));
            }

            // Session systems are advanced only after CreateScene has finished, so a partly built
            // session is never ticked.
            if (_session != null && _sceneCreated) {
                _session.GetEntityManager().Present(gameTime, gameTime);
                _session.GetSystem<NetworkReplicator>().Present(gameTime, gameTime);
                _session.GetSystem<SceneRenderer>().Present(gameTime, gameTime);
            }

            if (_startDelay <= 0 && GetState() == IScreen.ActionState.Active) {
                if (!_sceneCreated) {
                    _sceneCreated = CreateScene();
                } else if (!_lobby.HasPending() && _session.FindEntity<LevelBase>() == null) {
                    _startDelay = 400;
                }
            }

            if (_session != null && _sceneCreated) {
                TrackMap map = _session.FindEntity<TrackMap>();
                // Once the map has at least one part, a connected host resets replication state
                // exactly once. Every local session is then set to Loaded on each such frame.
                if (_session != null && map != null && map.GetMapParts().GetCount() > 0) {
                    if (GameApp.GetActiveHost().GetIsConnected() && !_replicatorReset) {
                        _session.GetSystem<NetworkReplicator>().ResetState();
                        _replicatorReset = true;
                    }
                    foreach (Protocols.GameSession player in Protocols.GameSession.GetAll()) {
                        player.SetState(GameEngine.Network.NetworkPlayerState.Loaded);
                    }
                }
            }

            // An empty player list counts as all loaded. The session moves to RoomLoadingScreen,
            // which disposes it on unload unless it passes it on.
            if (_session != null && AllPlayersLoaded()) {
                ExitScreen();
                RoomLoadingScreen loadingScreen = new RoomLoadingScreen(_session);
                ScreenManager.AddScreen(loadingScreen);
                if (_saveData != null) {
                    SaveManager saveManager = _session.GetSystem<SaveManager>();
                    // Only a named save loaded with version 3 or later is committed. The new
                    // screen's allowOpen follows the menu controller's flag for that save name.
                    if (!String.IsNullOrEmpty(_saveData.Item1) && _loadOptions != null && _loadOptions.LoadedVersion >= 3) {
                        loadingScreen.allowOpen = GameContext.GetCurrent().GetMenuController().HasFlag(_saveData.Item1);
                        saveManager.CommitSave(_loadOptions, _saveData.Item1);
                    }
                }
            }

            _startDelay--;
        }

        /// <summary>
        /// Returns false at the first lobby player not in Loaded state, and true for an empty list.
        /// </summary>
        private Boolean AllPlayersLoaded() {
            foreach (PlayerInfo player in _lobby.GetPlayers()) {
                if (player.State != GameEngine.Network.NetworkPlayerState.Loaded) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the savegame into the session, on failure the broken file is stored and we return to the online lobby.
        /// </summary>
        private void LoadSaveGame() {
            // On any exception, the buffer is written to brokenSavegame.sav and the screens are
            // replaced by the online lobby with an error dialog. _loadOptions then stays null.
            SaveManager saveManager = _session.GetSystem<SaveManager>();
            try {
                saveManager.SetSaveBuffer(_saveData.Item2);
                _loadOptions = saveManager.LoadFromBuffer(_saveData.Item2, _saveData.Item3);
            } catch (Exception) {
                SaveManager.WriteSaveFile(_saveData.Item2, _saveData.Item3, "brokenSavegame.sav");
                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new OnlineLobbyScreen(), true));
                MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.saveGameReadingError), () => { }, false);
            }
        }

        /// <summary>
        /// Creates the session and the world, one step per call.
        /// </summary>
        /// <returns>True when the scene is complete.</returns>
        private Boolean CreateScene() {
            // Step 0 runs once. It resets sounds, view objects, join policy and id counters before
            // building or extending the session.
            if (_loadStep == 0) {
                GameContext.GetCurrent().GetUserSession().StopAllSounds();
                GameContext.GetCurrent().GetViewManager().ResetObjects();
                GameContext.GetCurrent().SetJoinPolicy(Difficulty.Open);
                Context.ResetIdCounters();

                if (_session == null) {
                    // A new session gets the full system set, including NetworkReplicator,
                    // ReplayRecorder and SaveManager, which later code fetches with GetSystem. The
                    // scene renderer starts paused when the context reports ready. A passed-in
                    // session only gains a ReplayRecorder.
                    BatchBuilder builder = new BatchBuilder().Add(new NetworkReplicator(new EntityCreator(), ChannelKind.Option3, ChannelKind.Option4, ChannelKind.Option5)).Add(new PhysicsSystem()).Add(new ConnectionResolver()).Add(new SceneRenderer()).Add(new OrderedUpdateSystem(false)).Add(new EntityUpdater()).Add(new EmptyGameSystem()).Add(new ReplayRecorder(new EntityCreator())).Add(new SaveManager());
                    _session = builder.ToBatch();
                    if (GameContext.GetCurrent().GetIsReady()) {
                        _session.SetSystemPaused<SceneRenderer>(true);
                    }
                } else {
                    _session.Add(new ReplayRecorder(new EntityCreator()));
                }

                // Without a pending lobby, nothing is created and the scene counts as complete at
                // once.
                if (_lobby.HasPending()) {
                    // Generation is used when no usable savegame exists. Otherwise the save is
                    // loaded and the scene is reported complete, even if loading failed and the
                    // lobby dialog is showing.
                    if (_saveData == null || _saveData.Item2 == null || _saveData.Item3 == 0) {
                        IReadOnlyCollection<PlayerInfo> entries = _lobby.GetPlayers();
                        _playerSlots = new List<Quad<Int32, Int32, Int32, Controller>>();
                        List<Quad<Int32, Int32, Int32, Controller>> secondTeam = new List<Quad<Int32, Int32, Int32, Controller>>();

                        foreach (PlayerInfo player in entries) {
                            if (player.Team == 0) {
                                _playerSlots.Add(PairFactory.Create<Int32, Int32, Int32, Controller>((Int32) player.PlayerIndex, player.PersistentId, player.PlayerId, null));
                            } else {
                                secondTeam.Add(PairFactory.Create<Int32, Int32, Int32, Controller>((Int32) player.PlayerIndex, player.PersistentId, player.PlayerId, null));
                            }
                        }

                        // In QuickVS with chat shown, a team of one gets a second slot. It shares
                        // the first player's persistent id and uses AssetLibrary.LevelCount as
                        // index and DefaultLocalId as player id. Example: team 0 holds only (0, 7,
                        // 1, null), so (LevelCount, 7, DefaultLocalId, null) is appended.
                        if (_saveCode.GetGameMode() == GameEngine.GameMode.QuickVS && GameContext.GetCurrent().GetShowChat()) {
                            if (_playerSlots.Count == 1) {
                                _playerSlots.Add(PairFactory.Create<Int32, Int32, Int32, Controller>(AssetLibrary.LevelCount, _playerSlots[0].Second, Protocols.GameSession.DefaultLocalId, null));
                            }
                            if (secondTeam.Count == 1) {
                                secondTeam.Add(PairFactory.Create<Int32, Int32, Int32, Controller>(AssetLibrary.LevelCount, secondTeam[0].Second, Protocols.GameSession.DefaultLocalId, null));
                            }
                        }

                        _playerSlots.AddRange(secondTeam);
                        GameApp.CreateScene(_session, _saveCode.GetGameMode(), _playerSlots, _saveCode, _isRestart);
                        _loadStep++;
                    } else {
                        LoadSaveGame();
                        return true;
                    }
                } else {
                    return true;
                }
            }

            // The steps are not else-branches, so one call can go from 0 through 2 when
            // CanStartMode is already true. Otherwise step 1 is retried on later Updates.
            if (_loadStep == 1 && GameApp.CanStartMode(_session, _saveCode.GetGameMode(), _playerSlots, _saveCode, _isRestart)) {
                _loadStep++;
            }

            if (_loadStep == 2) {
                GameApp.PlaceStartingBlocks(_session, _saveCode.GetGameMode(), _playerSlots, _saveCode, _isRestart);
                return true;
            }

            // Returning false leaves _sceneCreated unset, so Update calls again on a later frame.
            return false;
        }

        /// <summary>
        /// This method is called when its time to draw a frame.
        /// </summary>
        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime) {
            WorldGenerationScreen.DrawLoadingScreen(target, renderer, gameTime);
        }
        #endregion
    }
}
