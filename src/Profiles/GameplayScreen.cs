/*
 * Runs the screen that owns a game session: it builds the world, places a game mode entity at a
 * fixed start point, and drives music, camera zoom, player joining, character switching and idle
 * demo playback each frame. A static setting is resolved once, in the static constructor, from the
 * game context, and chooses which terrain, ambient track and post-processing apply. Initialize
 * builds the world when no session was supplied, adds the mode and subscribes HandleCommand to the
 * profiler's message callback; Unload disposes the session and unsubscribes. HandleCommand only
 * stores a join code, and LateUpdate turns it into a LobbyJoiner. LateUpdate also stores a pressed
 * controller in joiningController, which AssignJoiningController consumes right away or from a
 * scheduled callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Entities;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Presentation;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Profiles
{
    /// <summary>
    /// One instance owns one session. The static fields are shared by every instance and persist
    /// when LateUpdate or the idle demo replaces this screen with a new GameplayScreen.
    /// </summary>
    public class GameplayScreen : IScreen
    {
        /// <summary>
        /// Created by BuildWorld or passed to the second constructor. It is disposed by Unload and
        /// by BuildWorld before a rebuild.
        /// </summary>
        private Scripting.GameSession session;
        /// <summary>
        /// Read again from the session in every Update, so a map added or replaced in the session
        /// is picked up on the next frame.
        /// </summary>
        private TrackMap map;
        /// <summary>
        /// Holds the mode only until Initialize hands it to the session. Initialize then sets it
        /// back to null.
        /// </summary>
        private GameModeBase mode;
        /// <summary>
        /// The Y coordinate used by MakeOffset for every start point.
        /// </summary>
        private const float SpawnHeight = 17f;
        /// <summary>
        /// Set to 13 by the static constructor. BuildWorld passes it to ObjectRenderer.SetDaytime.
        /// </summary>
        public static float BaseZoom;
        /// <summary>
        /// Used as the camera MoveX amount, as the X of the start point, and as the X of the zoom
        /// center that Update writes each frame.
        /// </summary>
        public const float CameraDistance = 12f;
        /// <summary>
        /// Recomputed in every LateUpdate from the NetworkReplicator's HasReplicatedState.
        /// </summary>
        public static bool IsSwitchReady;
        /// <summary>
        /// When true, AddCharacter calls SpawnPlayers. The first constructor forces it to true
        /// whenever it has to choose the mode itself.
        /// </summary>
        private bool spawnPlayersOnEnter;
        /// <summary>
        /// Started only when the debug mode flag is set. Update restarts it on any listed input,
        /// and its expiry swaps in a VideoScreen.
        /// </summary>
        private Protocols.Countdown demoCountdown;
        private static bool settingEnabled;
        /// <summary>
        /// Written by ApplySetting. LateUpdate also writes it directly, toggling between Option6
        /// and Option2, without changing settingEnabled.
        /// </summary>
        private static Kind currentSetting;
        /// <summary>
        /// Holds a single pending request, so a later QueueRequest overwrites an earlier one that
        /// has not been shown yet. Update shows it and clears it.
        /// </summary>
        private static Tuple<int, int, Contracts.Mode> pendingHighscore;
        /// <summary>
        /// Records whether the ambient stinger, rather than the music track, is current. It keeps
        /// the per-setting branches in Update from restarting the same sound every frame.
        /// </summary>
        private bool ambientPlaying;
        /// <summary>
        /// Set in LateUpdate from a Join press and cleared by AssignJoiningController.
        /// </summary>
        private Controller joiningController;

        public static bool IsSettingEnabled()
        {
            return settingEnabled;
        }

        public static Kind CurrentSetting()
        {
            return currentSetting;
        }

        /// <summary>
        /// Only Option6, Option4, Option3 and Option2 are accepted, and each enables the setting.
        /// Any other value, including the Option0 that ResolveSetting falls back to, logs an error,
        /// disables the setting and stores Option0.
        /// </summary>
        private static void ApplySetting(Kind q)
        {
            if (q == Kind.Option6)
            {
                currentSetting = Kind.Option6;
                settingEnabled = true;
            }
            else if (q == Kind.Option4)
            {
                currentSetting = q;
                settingEnabled = true;
            }
            else if (q == Kind.Option3)
            {
                currentSetting = q;
                settingEnabled = true;
            }
            else if (q == Kind.Option2)
            {
                currentSetting = q;
                settingEnabled = true;
            }
            else
            {
                Log.Write("Menu Setting not supported!", Log.LogLevel.Error);
                settingEnabled = false;
                currentSetting = Kind.Option0;
            }
        }

        /// <summary>
        /// Stores the three values for Update to pass to NotificationPopup.ShowHighscore once
        /// GetShowGrid is true. A request made before that waits across frames.
        /// </summary>
        public static void QueueRequest(int q, int r, Contracts.Mode s)
        {
            pendingHighscore = new Tuple<int, int, Contracts.Mode>(q, r, s);
        }

        /// <summary>
        /// Returns 54 while the setting is disabled. Otherwise it returns the sprite height from
        /// BiomeExtensions for the current setting, with false as the second argument.
        /// </summary>
        public static int GetSettingCode()
        {
            if (!IsSettingEnabled())
            {
                return 54;
            }
            return BiomeExtensions.GetSpriteHeight(CurrentSetting(), false);
        }

        /// <summary>
        /// Resets the defaults before resolving, so any first use of a static member sees an
        /// already-resolved setting. Static constructors run once, before the first access.
        /// </summary>
        static GameplayScreen()
        {
            BaseZoom = 13f;
            settingEnabled = false;
            currentSetting = Kind.Option0;
            ResolveSetting();
        }

        /// <summary>
        /// Takes the first match in priority order, and only when the themed menu is enabled: the
        /// first window check gives Option4, the second gives Option3, and AllowTelemetry gives
        /// Option2. Every other case reaches Option0, which ApplySetting logs as unsupported and
        /// disables.
        /// </summary>
        public static void ResolveSetting()
        {
            if (GameContext.GetCurrent().GetThemedMenuEnabled())
            {
                if (GameContext.GetCurrent().IsVersion2021Window())
                {
                    ApplySetting(Kind.Option4);
                    return;
                }
                if (GameContext.GetCurrent().IsVersion2022Window())
                {
                    ApplySetting(Kind.Option3);
                    return;
                }
                if (GameContext.AllowTelemetry)
                {
                    ApplySetting(Kind.Option2);
                    return;
                }
            }
            ApplySetting(Kind.Option0);
        }

        /// <summary>
        /// An empty string means no join is pending. HandleCommand sets it, and LateUpdate consumes
        /// it and resets it to empty.
        /// </summary>
        private string joinCode = string.Empty;

        /// <summary>
        /// q is the mode to show; r asks for players to be spawned when the mode is added. When q
        /// is null, the constructor picks a mode and always sets spawning on.
        /// </summary>
        public GameplayScreen(GameModeBase q = null, bool r = false)
        {
            this.spawnPlayersOnEnter = r;
            if (q == null)
            {
                int num = GameApp.GetActiveScreen().GetSessionKeyLength();
                // A LobbyJoiner is opened from Locale only when its length equals the value
                // returned by the active screen; otherwise the intro is used.
                if (GameApp.Locale.Length == num)
                {
                    q = new LobbyJoiner(GameApp.Locale);
                }
                else if (GameContext.GetCurrent().GetDebugMode())
                {
                    q = new IntroScreen();
                }
                else
                {
                    q = new IntroScreen();
                }
                // A mode chosen here always spawns the local players, whatever r was.
                this.spawnPlayersOnEnter = true;
            }
            this.mode = q;
            this.TransitionOffTime = 0f;
            this.TransitionOnTime = 0f;
            // The countdown is built with the context's scroll speed and no callback. It is only
            // started when the debug mode flag is set.
            this.demoCountdown = new Protocols.Countdown(GameContext.GetCurrent().GetScrollSpeed(), Priority.Low, (Action)null, false);
            if (GameContext.GetCurrent().GetDebugModeFlag())
            {
                this.demoCountdown.Start();
            }
            // The events for both sort orders are reset here. The constructor that takes an
            // existing session does not do this.
            GameContext.GetCurrent().GetGameEvents().ResetAndGet(SortOrder.Ascending);
            GameContext.GetCurrent().GetGameEvents().ResetAndGet(SortOrder.Descending);
        }

        public LobbyScreen FindMenu()
        {
            return this.session.FindEntity<LobbyScreen>();
        }

        /// <summary>
        /// Subscribed to the profiler's message callback in Initialize. The text is ignored while
        /// replays are enabled, when the session has no GameModeBase, or when that mode is a
        /// LobbyScreen. Only a split into exactly two parts is accepted: "join ABC" stores "ABC",
        /// but "join  ABC" with two spaces splits into three parts and is ignored.
        /// </summary>
        private void HandleCommand(string q)
        {
            if (GameContext.EnableReplays)
            {
                return;
            }
            GameModeBase currentMode = this.session.FindEntity<GameModeBase>();
            if (currentMode != null && !(currentMode is LobbyScreen))
            {
                string[] array = q.Split(new char[]
                {
                    ' '
                });
                if (array.Length == 2 && array[0] == "join")
                {
                    this.joinCode = array[1];
                }
            }
        }

        /// <summary>
        /// Reuses an existing session and takes the map from it. Because session is non-null,
        /// Initialize skips BuildWorld, and spawnPlayersOnEnter stays false.
        /// </summary>
        public GameplayScreen(Scripting.GameSession q, GameModeBase r)
        {
            this.session = q;
            this.map = q.FindEntity<TrackMap>();
            this.mode = r;
            this.TransitionOffTime = 0f;
            this.TransitionOnTime = 0f;
            this.demoCountdown = new Protocols.Countdown(GameContext.GetCurrent().GetScrollSpeed(), Priority.Low, (Action)null, false);
            if (GameContext.GetCurrent().GetDebugModeFlag())
            {
                this.demoCountdown.Start();
            }
        }

        /// <summary>
        /// For example, MakeOffset(12) gives (12, 17, 0), the start point used by AddCharacter and
        /// by the join code handling.
        /// </summary>
        public static Vector3 MakeOffset(float q)
        {
            return new Vector3(q, SpawnHeight, 0f);
        }

        /// <summary>
        /// Yields this screen first, then the entities of the session, the map and the mode, in
        /// that order. Each finally block disposes its enumerator even when the caller stops early,
        /// because disposing an iterator runs the pending finally.
        /// </summary>
        public override IEnumerable EnumerateEntities()
        {
            yield return this;
            IEnumerator enumerator = this.session.Enumerate().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object obj = enumerator.Current;
                    yield return obj;
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            enumerator = this.map.Enumerate().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object obj = enumerator.Current;
                    yield return obj;
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    IDisposable disposable2 = enumerator as IDisposable;
                    if (disposable2 != null)
                    {
                        disposable2.Dispose();
                    }
                }
            }
            enumerator = this.mode.Enumerate().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object obj = enumerator.Current;
                    yield return obj;
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    IDisposable disposable3 = enumerator as IDisposable;
                    if (disposable3 != null)
                    {
                        disposable3.Dispose();
                    }
                }
            }
            yield break;
        }

        public override void Initialize()
        {
            // The order matters: audio flags, view reset, renderer resize and ambient music come
            // first. The world must exist before AddCharacter, which adds the mode to the session
            // and looks up the TrackMap.
            base.Initialize();
            GameContext.GetCurrent().GetUserSession().SetMusicPlaying(true);
            GameContext.GetCurrent().GetUserSession().SetAtmospherePlaying();
            GameContext.GetCurrent().GetViewManager().ResetSettings();
            GameContext.GetCurrent().GetRenderer().OnResize();
            this.StartAmbientMusic();
            this.TransitionOffTime = 0f;
            this.TransitionOnTime = 0f;
            if (this.session == null)
            {
                // Only the constructor without a session reaches this path. The session-taking
                // constructor supplies a world already.
                this.BuildWorld();
            }
            this.AddCharacter(this.mode, false);
            IGameClient client = GameApp.Profiler;
            // Delegate.Combine appends the handler. Unload removes an equal delegate, one with the
            // same target and method, so the two calls must stay paired.
            client.MessageCallback = (StatusCallback)Delegate.Combine(client.MessageCallback, new StatusCallback(this.HandleCommand));
            GameApp.Profiler.MarkUpdatePending();
            // The presence update is skipped when the mode is a LobbyScreen.
            if (!(this.mode is LobbyScreen))
            {
                GameApp.Profiler.UpdatePresence(WagonKind.MainMenu, 0, (SaveCode)null, 0, (string)null);
            }
            // The mode now belongs to the session, and later code finds it there with FindEntity.
            this.mode = null;
        }

        /// <summary>
        /// When the setting is disabled, the main menu stinger plays without checking
        /// ambientPlaying. When enabled, the setting's stinger plays only if ambient is not already
        /// flagged, and a setting without a case plays nothing. ambientPlaying ends true on every
        /// path.
        /// </summary>
        private void StartAmbientMusic()
        {
            if (!GameplayScreen.IsSettingEnabled())
            {
                GameContext.GetCurrent().GetUserSession().PlayStinger("atm_main_menu");
            }
            else if (!this.ambientPlaying)
            {
                switch (GameplayScreen.CurrentSetting())
                {
                    case Kind.Option4:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_lava_atm");
                        break;
                    case Kind.Option6:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_underwater_atm");
                        break;
                    case Kind.Option2:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_desert_atm");
                        break;
                    case Kind.Option3:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_winter_atm");
                        break;
                }
            }
            this.ambientPlaying = true;
        }

        /// <summary>
        /// Creates one Worker for each protocol session, using that session's player index,
        /// controller and local id. Any stored position that IsNearCenter rejects with 0.9 is
        /// replaced by GameModeBase's spawn position before the worker is placed there. The session
        /// must already exist.
        /// </summary>
        public void SpawnPlayers()
        {
            foreach (Protocols.GameSession current in Protocols.GameSession.GetAll())
            {
                Worker worker = new Worker(0, current.GetPlayerIndex(), current.Controller, -1);
                worker.SetToolIndex(current.GetLocalId());
                if (!TrackMap.IsNearCenter(current.GetPosition(), 0.9f))
                {
                    current.SetPosition(GameModeBase.GetSpawnPosition((Loader)null));
                }
                ((SceneNode)worker).Position2 = current.GetPosition();
                this.session.Add(worker);
            }
        }

        /// <summary>
        /// The camera is shifted by CameraDistance, and the mode is placed at (12, 17, 0). The
        /// TrackMap is attached only outside debug mode. BuildItems runs before the mode is added,
        /// and the zoom center takes the camera's X offset at height 10.
        /// </summary>
        public void AddCharacter(GameModeBase q, bool r = false)
        {
            GameContext.GetCurrent().GetViewManager().Camera.MoveX(CameraDistance);
            Vector3 startPoint = GameplayScreen.MakeOffset(CameraDistance);
            ((SceneNode)q).Position2 = startPoint;
            if (!GameContext.GetCurrent().GetDebugMode())
            {
                q.SetTrackMap(this.session.FindEntity<TrackMap>());
            }
            q.BuildItems();
            this.session.Add(q);
            GameContext.GetCurrent().GetViewManager().ZoomCenter = new Vector3(GameContext.GetCurrent().GetViewManager().Camera.GetOffsetX(), 10f, 0f);
            // r lets a caller request spawning even when the screen was not constructed with
            // spawning on.
            if (this.spawnPlayersOnEnter || r)
            {
                this.SpawnPlayers();
            }
        }

        public Scripting.GameSession World()
        {
            return this.session;
        }

        /// <summary>
        /// The session is disposed and cleared, so a later Initialize on this instance would
        /// rebuild the world. The removal must match the Combine in Initialize to stop
        /// HandleCommand from receiving messages.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            base.SetBlocking(true);
            if (this.session != null)
            {
                this.session.Dispose();
            }
            this.session = null;
            this.mode = null;
            IGameClient client = GameApp.Profiler;
            client.MessageCallback = (StatusCallback)Delegate.Remove(client.MessageCallback, new StatusCallback(this.HandleCommand));
        }

        /// <summary>
        /// Nothing runs while the screen is exiting. The zoom center is forced to (12, 10, 0) every
        /// frame, which overrides the camera-derived value that AddCharacter set.
        /// </summary>
        public override void Update(GameTime q)
        {
            if (IsExiting())
            {
                return;
            }
            base.Update(q);
            // The zoom below is taken from FadeAlpha.
            float totalSeconds = this.FadeAlpha;
            GameContext.GetCurrent().GetViewManager().ZoomCenter = new Vector3(CameraDistance, 10f, 0f);
            if (GameplayScreen.pendingHighscore != null && GameContext.GetCurrent().GetShowGrid())
            {
                NotificationPopup.ShowHighscore(GameplayScreen.pendingHighscore.Item1, GameplayScreen.pendingHighscore.Item2, GameplayScreen.pendingHighscore.Item3);
                GameplayScreen.pendingHighscore = null;
            }
            this.map = this.session.FindEntity<TrackMap>();
            // With no map, no map parts, or an empty tile at (0,0), the zoom grows with the fourth
            // power of FadeAlpha. For example, 0.5 gives 0.0625 × 60 = 3.75. Once terrain is present the
            // zoom is 0.
            if (this.map == null || this.map.GetMapParts().GetCount() == 0 || this.map.GetTileAtCell(0, 0) is EmptyTile)
            {
                GameContext.GetCurrent().GetViewManager().ZoomLevel = totalSeconds * totalSeconds * totalSeconds * totalSeconds * 60f;
            }
            else
            {
                GameContext.GetCurrent().GetViewManager().ZoomLevel = 0f;
            }
            // Per-setting audio state machine. Option4 switches between the lava stinger by day
            // and the lava music at night. Option3 switches between the winter stinger and the
            // winter menu music on the renderer state. Option6 and Option2 hold daytime at 10 and
            // start their stinger once. A disabled setting replays the main menu stinger whenever
            // no music is playing.
            if (GameplayScreen.IsSettingEnabled())
            {
                if (GameplayScreen.CurrentSetting() == Kind.Option4)
                {
                    // At night the lava music starts only when no music is playing, with the
                    // atmosphere turned off and the music state set to Binding.Option4 with 3.
                    // Clearing ambientPlaying lets the daytime branch start the stinger again
                    // later.
                    if (GameContext.GetCurrent().GetViewManager().ObjectRenderer.IsDaytime())
                    {
                        if (!this.ambientPlaying)
                        {
                            GameContext.GetCurrent().GetUserSession().PlayStinger("music_lava_atm");
                            GameContext.GetCurrent().GetUserSession().SetMusicPlaying(true);
                            this.ambientPlaying = true;
                        }
                    }
                    else if (!GameContext.GetCurrent().GetUserSession().IsMusicPlaying())
                    {
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_lava");
                        GameContext.GetCurrent().GetUserSession().SetAtmospherePlaying(false);
                        GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option4, 3f);
                        this.ambientPlaying = false;
                    }
                }
                else if (GameplayScreen.CurrentSetting() == Kind.Option3)
                {
                    GameContext.GetCurrent().GetViewManager().ObjectRenderer.SetDaytime(10f);
                    // Either the current or the fading renderer state being Choice.Option2 selects
                    // the menu music. Checking ambientPlaying makes each direction switch happen
                    // only once per change.
                    if (GameContext.GetCurrent().GetViewManager().ObjectRenderer.GetState() == Choice.Option2 || GameContext.GetCurrent().GetViewManager().ObjectRenderer.GetFadingState() == Choice.Option2)
                    {
                        if (this.ambientPlaying)
                        {
                            GameContext.GetCurrent().GetUserSession().SetAtmospherePlaying(true);
                            GameContext.GetCurrent().GetUserSession().PlayMusic("music_main_menu_winter");
                            this.ambientPlaying = false;
                        }
                    }
                    else if (!this.ambientPlaying)
                    {
                        this.ambientPlaying = true;
                        GameContext.GetCurrent().GetUserSession().SetMusicPlaying(true);
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_winter_atm");
                    }
                }
                else if (GameplayScreen.CurrentSetting() == Kind.Option6)
                {
                    GameContext.GetCurrent().GetViewManager().ObjectRenderer.SetDaytime(10f);
                    if (!this.ambientPlaying)
                    {
                        this.ambientPlaying = true;
                        GameContext.GetCurrent().GetUserSession().SetMusicPlaying(true);
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_underwater_atm");
                    }
                }
                else if (GameplayScreen.CurrentSetting() == Kind.Option2)
                {
                    GameContext.GetCurrent().GetViewManager().ObjectRenderer.SetDaytime(10f);
                    if (!this.ambientPlaying)
                    {
                        this.ambientPlaying = true;
                        GameContext.GetCurrent().GetUserSession().SetMusicPlaying(true);
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_desert_atm");
                    }
                }
            }
            else if (!GameContext.GetCurrent().GetUserSession().IsMusicPlaying())
            {
                GameContext.GetCurrent().GetUserSession().PlayStinger("atm_main_menu");
                this.ambientPlaying = true;
            }
            // The session is updated after the audio and zoom changes of this frame.
            this.session.Update(q);
            // Idle demo, only under the debug mode flag and when the screen manager's screen is
            // not already a VideoScreen. Any listed button pressed or triggered restarts the
            // countdown, so only a frame with no such input lets it run down.
            if (GameContext.GetCurrent().GetDebugModeFlag() && !(this.ScreenManager.GetScreen() is VideoScreen))
            {
                if (!this.Input.IsPressed(ControllerState.Button.ReplayResume, false, false, null) && !this.Input.IsPressed(ControllerState.Button.ReplayHalt, false, false, null) && !this.Input.IsPressed(ControllerState.Button.Dash, false, false, null) && !this.Input.IsPressed(ControllerState.Button.Help, false, false, null) && !this.Input.IsTriggered(ControllerState.Button.ReplayFaster, false, null) && !this.Input.IsTriggered(ControllerState.Button.ReplaySlower, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameDown, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameRight, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameLeft, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameUp, false, null))
                {
                    this.demoCountdown.Update(q);
                }
                else
                {
                    this.demoCountdown.Start();
                }
                // On expiry, a fresh GameplayScreen with a MainMenuScreen is queued beneath a
                // VideoScreen. The return skips the rest of this frame's update.
                if (this.demoCountdown.IsExpired)
                {
                    VideoScreen nextGameState = new VideoScreen();
                    GameContext.GetCurrent().GetRenderer().ClearScreens();
                    Protocols.GameSession.e();
                    GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)new GameplayScreen(new MainMenuScreen(), false));
                    GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)nextGameState);
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing when no controller is waiting. If any unit already holds the controller, it
        /// logs and adds nobody. Otherwise it asks the session's current mode to add a player with
        /// it. The field is always cleared at the end, so one press adds at most one player.
        /// </summary>
        private void AssignJoiningController()
        {
            if (this.joiningController == null)
            {
                return;
            }
            bool flag = false;
            foreach (Worker current in this.map.GetUnits())
            {
                if (current.GetAssignedController() == this.joiningController)
                {
                    Log.Write("Controller assignment bug detected: there is an active player with a gamepad but it is not assigned !", Log.LogLevel.Info);
                    flag = true;
                }
            }
            if (!flag)
            {
                GameModeBase currentMode = this.session.FindEntity<GameModeBase>();
                if (currentMode != null)
                {
                    currentMode.AddPlayer(this.joiningController, this.map);
                }
            }
            this.joiningController = null;
        }

        /// <summary>
        /// Like Update, this returns at once while the screen is exiting.
        /// </summary>
        public override void LateUpdate(GameTime q)
        {
            if (IsExiting())
            {
                return;
            }
            base.LateUpdate(q);
            // Underwater setting. With UnderwaterVision on (the default), distortion eases toward
            // 0.5 through x = 0.99x + 0.005: from 0 it goes 0.005, then 0.00995, and so on. The
            // blur range is set to 0 to 20. The blue tint works out to (0, 0.06, 0.2), and
            // post-processing is enabled whether or not the vision option is on.
            if (GameplayScreen.CurrentSetting() == Kind.Option6)
            {
                bool flag2 = GameContext.GetCurrent().GetSettings().GetBool("UnderwaterVision", true);
                BlueprintRenderer settingsManager = GameContext.GetCurrent().GetViewManager();
                if (flag2)
                {
                    settingsManager.BlurScale = 0f * (settingsManager.BlurScale * 0.99f + 0.005f);
                    settingsManager.DistortionScale = settingsManager.DistortionScale * 0.99f + 0.005f;
                    settingsManager.BlurStart = 0f;
                    settingsManager.BlurEnd = 20f;
                }
                settingsManager.PostProcessTint = new Vector3(0f, 0.3f, 1f) * 0.2f;
                settingsManager.PostProcessEnabled = true;
            }
            GameModeBase currentMode = this.session.FindEntity<GameModeBase>();
            // The last save is flushed only while the screen is active, a scratch buffer exists,
            // and the mode is not a SaveTaskScene.
            if (IsActive() && !(currentMode is SaveTaskScene) && SaveManager.GetScratchBuffer() != null)
            {
                SaveManager.FlushLastSave();
            }
            // A join code replaces the active mode with a LobbyJoiner placed at the same start
            // point as AddCharacter uses.
            if (this.joinCode != string.Empty && currentMode != null && !(currentMode is LobbyScreen))
            {
                GameContext.GetCurrent().GetViewManager().Camera.MoveX(CameraDistance);
                Vector3 startPoint = GameplayScreen.MakeOffset(CameraDistance);
                // The old mode is destroyed before the replacement is added. Here BuildItems runs
                // after Add, the reverse of AddCharacter. Clearing joinCode makes one command
                // produce one replacement.
                currentMode.Destroy(false);
                currentMode = new LobbyJoiner(this.joinCode);
                ((SceneNode)currentMode).Position2 = startPoint;
                this.session.Add(currentMode);
                currentMode.BuildItems();
                this.joinCode = string.Empty;
            }
            // The replicator's timer is reset on every frame while the mode is a LobbyJoiner or an
            // OnlineLobbyScreen.
            if (currentMode is LobbyJoiner || currentMode is OnlineLobbyScreen)
            {
                this.session.GetSystem<NetworkReplicator>().ResetTimer();
            }
            TrackMap currentMap = this.session.FindEntity<TrackMap>();
            if (currentMap != null)
            {
                // The map's drawing flag is cleared on every frame.
                currentMap.SetIsDrawing(false);
            }
            // IsExiting is checked a second time, so the replication flag, menu and input handling
            // below are skipped if the screen is exiting by this point.
            if (IsExiting())
            {
                return;
            }
            GameplayScreen.IsSwitchReady = this.session.GetSystem<NetworkReplicator>().HasReplicatedState();
            // Under the debug mode flag, a held Menu button opens the demo menu. Otherwise a press
            // does, with the controller that pressed it.
            if (GameContext.GetCurrent().GetDebugModeFlag())
            {
                Controller controllerInfo = this.Input.FindHeld(ControllerState.Button.Menu, true);
                if (controllerInfo != null)
                {
                    MenuFactory.OpenDemoMenu(controllerInfo);
                }
            }
            else if (this.Input.IsPressed(ControllerState.Button.Menu, true, false, null))
            {
                MenuFactory.OpenDemoMenu(this.Input.FindPressed(ControllerState.Button.Menu, true));
            }
            // Joining needs a map, a mode that accepts players, and fewer than 4 local sessions.
            // In an OnlineLobbyScreen the assignment is deferred through a profiler callback keyed
            // by the controller's id, and the callback reads joiningController when it runs.
            if (currentMap != null && currentMode != null && currentMode.CanAcceptPlayers() && Protocols.GameSession.GetLocalCount() < 4)
            {
                this.joiningController = this.Input.FindPressed(ControllerState.Button.Join, false);
                if (this.joiningController != null && this.joiningController.IsUsable())
                {
                    if (currentMode is OnlineLobbyScreen)
                    {
                        GameApp.Profiler.ScheduleCallback(this.joiningController.GetId(), new Action(this.AssignJoiningController));
                    }
                    else
                    {
                        this.AssignJoiningController();
                    }
                }
            }
            // Runs only for modes that allow character changes, and re-enables any disabled unit
            // first. Each unit with a controller is checked in turn: ChangeCharacter1 selects the
            // next character, ChangeCharacter2 the previous one, and standing on a UnitProperty
            // tile means leaving or switching setting. The ids of all current units are passed to
            // both selection methods.
            if (currentMap != null && currentMode != null && currentMode.AllowsCharacterChange())
            {
                using (List<Worker>.Enumerator enumerator = currentMap.GetUnits().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Worker currentPlayer = enumerator.Current;
                        if (currentPlayer.isDisabled)
                        {
                            currentPlayer.isDisabled = false;
                        }
                        if (currentPlayer.GetAssignedController() != null)
                        {
                            if (currentPlayer.GetAssignedController().ConsumeHeld(ControllerState.Button.ChangeCharacter1, false))
                            {
                                currentPlayer.SelectNextCharacter(Worker.GetWorkerIds(currentMap.GetUnits()));
                            }
                            else if (currentPlayer.GetAssignedController().ConsumeHeld(ControllerState.Button.ChangeCharacter2, false))
                            {
                                currentPlayer.SelectPreviousCharacter(Worker.GetWorkerIds(currentMap.GetUnits()));
                            }
                            else if (this.map.GetNodeOnTile(TrackMap.ToTile(currentPlayer.WorldPosition - new Vector3(0f, 0.5f, 0f))) is UnitProperty)
                            {
                                if (currentMap.GetUnits().Count > 1)
                                {
                                    // A split controller is merged first. The merged controller
                                    // goes to the unit holding the split partner, or a warning is
                                    // logged if there is none.
                                    if (currentPlayer.GetAssignedController().IsSplit())
                                    {
                                        Worker otherPlayer = currentMap.GetUnits().Find(a => a.GetAssignedController() == currentPlayer.GetAssignedController().GetSplitPartner());
                                        Controller oldInfo = GameContext.GetCurrent().GetWorldState().Merge(currentPlayer.GetAssignedController());
                                        if (otherPlayer == null)
                                        {
                                            Log.Write("Warning: No split partner found", Log.LogLevel.Warning);
                                        }
                                        else
                                        {
                                            otherPlayer.SetAssignedController(oldInfo);
                                            otherPlayer.SetTutorialActive(true);
                                        }
                                    }
                                    Protocols.GameSession.A(currentPlayer);
                                    ((Context)currentPlayer).Destroy(true);
                                    currentMode.ResetHint(currentMap);
                                    GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_stone_throw", default(Vector3?), GameplayScreen.CurrentSetting(), (string)null);
                                }
                                else
                                {
                                    // With a single unit, the setting toggles: Option6 becomes
                                    // Option2, and every other value, Option2 included, becomes
                                    // Option6. settingEnabled is left as it is.
                                    if (GameplayScreen.currentSetting == Kind.Option6)
                                    {
                                        GameplayScreen.currentSetting = Kind.Option2;
                                    }
                                    else
                                    {
                                        GameplayScreen.currentSetting = Kind.Option6;
                                    }
                                    // The lone unit's position is kept so the rebuilt screen can
                                    // place the first protocol session there. SpawnPlayers may
                                    // still move it if IsNearCenter rejects it.
                                    Vector3 dcu = ((SceneNode)currentMap.GetUnits()[0]).Position2;
                                    GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>();
                                    GameContext.GetCurrent().GetRenderer().PendingFrames = 1;
                                    GameModeBase nextMode = null;
                                    try
                                    {
                                        if (currentMode is LobbyScreen)
                                        {
                                            nextMode = new LobbyScreen(false, false, false, false);
                                        }
                                        else
                                        {
                                            // A mode of the same type is created through its
                                            // parameterless constructor. If that throws, for
                                            // example because the type has none, a MainMenuScreen
                                            // is used instead.
                                            nextMode = Activator.CreateInstance(currentMode.GetType()) as GameModeBase;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        nextMode = new MainMenuScreen();
                                    }
                                    Protocols.GameSession.GetAll().First().SetPosition(dcu);
                                    this.ScreenManager.ClearScreens();
                                    // The new screen gets a non-null mode and spawning on. Its
                                    // Initialize builds a new world, so SpawnTerrain lays the
                                    // terrain for the toggled setting.
                                    this.ScreenManager.AddScreen((IScreen)new GameplayScreen(nextMode, true));
                                }
                            }
                        }
                    }
                }
            }
            // For units this client owns, the squared distance from the origin is compared with
            // the stored MaxDistance value plus 100. For example, with 400 stored, a unit at (25,
            // 0, 0) gives 625 > 500, so 625 is scheduled. At (21, 0, 0), 441 is not enough.
            if (currentMap != null)
            {
                foreach (Worker current2 in currentMap.GetUnits())
                {
                    if (((Context)current2).IsOwner)
                    {
                        float height = GameContext.GetCurrent().GetGameEvents().Find(SortOrder.Ascending).GetAtPosition(current2, StatisticsType.MaxDistance);
                        if (((SceneNode)current2).Position2.LengthSquared() > height + 100f)
                        {
                            StatisticsUpdate.Schedule(current2, StatisticsType.MaxDistance, StatisticsCategory.Max, ((SceneNode)current2).Position2.LengthSquared(), current2, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The camera moves by CameraDistance on every draw. PendingFrames is 2 while the
        /// SceneRenderer has no cameras and 0 otherwise, and the session then draws itself.
        /// </summary>
        public override void Draw(RenderTarget2D q, BlueprintRenderer r, GameTime s)
        {
            GameContext.GetCurrent().GetViewManager().Camera.MoveX(CameraDistance);
            this.ScreenManager.PendingFrames = (this.session.GetSystem<SceneRenderer>().NoCameras ? 2 : 0);
            this.session.Draw(q, r, s);
        }

        /// <summary>
        /// Any previous session is disposed and replaced with a new batch of systems, added in the
        /// order shown. The SceneRenderer is paused when the context reports ready. The view
        /// manager is reinitialized before its Camera and ObjectRenderer are read and added, so the
        /// session gets the objects that exist after reinitialization.
        /// </summary>
        internal void BuildWorld()
        {
            this.ScreenManager.PendingFrames = 5;
            bool hadPreviousGame = this.session != null;
            if (this.session != null)
            {
                this.session.Dispose();
            }
            this.session = new BatchBuilder().Add(new NetworkReplicator(new EntityCreator(), ChannelKind.Option6, ChannelKind.Option7, ChannelKind.Option8)).Add(new PhysicsSystem()).Add(new ConnectionResolver()).Add(new SceneRenderer()).Add(new OrderedUpdateSystem(false)).Add(new EntityUpdater()).Add(new EmptyGameSystem()).ToBatch();
            if (GameContext.GetCurrent().GetIsReady())
            {
                this.session.SetSystemPaused<SceneRenderer>(true);
            }
            this.map = new TrackMap();
            GameContext.GetCurrent().GetViewManager().Reinitialize();
            this.session.Add(this.map);
            this.session.Add(GameContext.GetCurrent().GetViewManager().Camera);
            this.session.Add(GameContext.GetCurrent().GetViewManager().ObjectRenderer);
            // Whether a previous session existed is passed on as the Suppressed flag for the
            // terrain part. UnitProperty nodes stay enabled because the last argument is false.
            GameplayScreen.SpawnTerrain(this.map, hadPreviousGame, false);
            GameContext.GetCurrent().GetViewManager().ObjectRenderer.Load((SaveCode)null, true);
            GameContext.GetCurrent().GetViewManager().ObjectRenderer.SetDaytime(GameplayScreen.BaseZoom);
        }

        /// <summary>
        /// Adds nothing when the setting is disabled, the map is null, or the map already has
        /// parts, so repeated calls add terrain at most once. q is the map, r becomes each part's
        /// Suppressed flag, and s disables UnitProperty nodes for Option2 and Option6. Each case
        /// wraps its layout in a PlayLevel with Kind.Option1 and a TileMap built with 0, no parent
        /// and 10, at OffsetY -5. Option0 has no case and adds nothing.
        /// </summary>
        public static void SpawnTerrain(TrackMap q, bool r, bool s)
        {
            if (!GameplayScreen.IsSettingEnabled() || q == null || q.GetMapParts().GetCount() != 0)
            {
                return;
            }
            switch (GameplayScreen.CurrentSetting())
            {
                case Kind.Option2:
                {
                    GridLayout gridLayout = new GridLayout();
                    Screens.TileMap part = new Screens.TileMap(0, new PlayLevel(gridLayout, Kind.Option1), (Screens.TileMap)null, 10);
                    part.OffsetY = -5;
                    part.Suppressed = r;
                    q.AddMapPart(part);
                    part.UpdateTiles();
                    if (s)
                    {
                        gridLayout.FindAll(new Func<SceneObject, bool>(node => node is UnitProperty)).ForEach(node => node.SetEnabled(false));
                    }
                    // Bridge supports stay enabled only once Kind.Option6 is among the unlocked
                    // achievements. Otherwise they are all disabled, whether or not s was set.
                    if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(Kind.Option6))
                    {
                        return;
                    }
                    gridLayout.FindAll(new Func<SceneObject, bool>(node => node is BridgeSupport)).ForEach(node => node.SetEnabled(false));
                    return;
                }
                case Kind.Option6:
                {
                    GridPanel gridPanel = new GridPanel();
                    Screens.TileMap part2 = new Screens.TileMap(0, new PlayLevel(gridPanel, Kind.Option1), (Screens.TileMap)null, 10);
                    part2.OffsetY = -5;
                    part2.Suppressed = r;
                    q.AddMapPart(part2);
                    part2.UpdateTiles();
                    if (s)
                    {
                        gridPanel.FindAll(new Func<SceneObject, bool>(node => node is UnitProperty)).ForEach(node => node.SetEnabled(false));
                        return;
                    }
                    break;
                }
                case Kind.Option4:
                {
                    GridPanel2 gridPanel2 = new GridPanel2();
                    Screens.TileMap part3 = new Screens.TileMap(0, new PlayLevel(gridPanel2, Kind.Option1), (Screens.TileMap)null, 10);
                    part3.OffsetY = -5;
                    part3.Suppressed = r;
                    q.AddMapPart(part3);
                    part3.UpdateTiles();
                    break;
                }
                case Kind.Option3:
                {
                    GridBoard gridBoard = new GridBoard();
                    // Every tile of this board has its stage raised once before the board is
                    // wrapped in a level.
                    for (int i = 0; i < gridBoard.Width(); i++)
                    {
                        for (int j = 0; j < gridBoard.Height(); j++)
                        {
                            gridBoard.TileAt(i, j).IncrementStage();
                        }
                    }
                    Screens.TileMap part4 = new Screens.TileMap(0, new PlayLevel(gridBoard, Kind.Option1), (Screens.TileMap)null, 10);
                    part4.OffsetY = -5;
                    q.AddMapPart(part4);
                    part4.Suppressed = r;
                    part4.UpdateTiles();
                    break;
                }
            }
        }
    }
}
