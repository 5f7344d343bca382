/*
 * Runs the endless mode as a level scene, in which one train follows a track that is extended a
 * segment at a time. StartGame is polled through numbered steps until the start map is generated
 * and the train, workers and pieces are spawned. After that, UpdateFrame cycles through RunState
 * (Placing, Placed, Waiting, Approaching, Retreating, then Placing again), queuing map generators
 * through RaiseEvent and BuildEndSegment. Most scene state is kept in fields that Sender objects
 * built in Initialize read and write; code that changes such a field then calls Remove(this) on
 * its sender. OnFrame, UpdateDisplay and Prepare read the same state to set the camera zoom and
 * redraw the scoreboard, and EndTurn submits leaderboard scores.
 */
namespace Components
{
    using Callbacks;
    using Contracts;
    using Discord;
    using Entities;
    using Game.Terrain;
    using GameEngine;
    using Gameplay;
    using Layout;
    using Microsoft.Xna.Framework;
    using Presentation;
    using Profiles;
    using Protocols;
    using Rendering;
    using Screens;
    using Scripting;
    using Statistics;
    using Support;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Wagons;
    using Wagons2;

    /// <summary>Implementace nekonečného módu.</summary>
    public class EndlessRougeScene : Effects.LevelBase
    {
        /// <summary>
        /// Static switch read only by StartGame, where it keeps step 0 from calling base.StartGame.
        /// </summary>
        public static bool DebugSkipStart;
        /// <summary>
        /// Read once in the constructor from a new StringShifter; while it is true, StartGame does
        /// not take step 1, which sets the Starting state and queues the first generator.
        /// </summary>
        private bool shifterEnabled;

        #region Synchronizace
        /// <summary>
        /// Each Sender below is created in Initialize with a getter and a setter on one field of
        /// this scene. Code that changes that field calls Remove(this) on the matching sender
        /// afterwards, and Serialize pushes all of them in a fixed order.
        /// </summary>
        protected Sender DistanceChanged;
        protected Sender BoltChanged;
        protected Sender SkullChanged;
        protected Sender PrimaryChanged;
        protected Sender ScoreboardChanged;
        protected Sender ModeChanged;
        protected Sender RootChanged;
        protected Sender SpeedChanged;
        protected Sender ThrottleChanged;
        protected Sender SwapChanged;
        protected Sender PauseChanged;
        protected Sender MapChanged;
        protected Sender DifficultyChanged;
        protected Sender TileCountChanged;
        protected Sender ProgressChanged;
        protected Sender FinishChanged;
        protected Sender InputHandlerChanged;
        protected Sender TrackerChanged;
        #endregion

        /// <summary>
        /// The three pieces kept on the map: SpawnInitialUnits places them at the start, and
        /// RespawnPieces recreates any of them that is null or removed.
        /// </summary>
        protected Breakable BoltPiece;
        protected Gameplay.Rock CornerPiece;
        protected Barrel HeadPiece;
        /// <summary>
        /// Set to the X of the first start track when the run begins; GetBaseValue measures from 10
        /// plus this value, and the DistanceChanged sender carries it.
        /// </summary>
        protected int DistanceReached;
        /// <summary>
        /// Filter over PlayerProgress children, built in OnAttached; ClearJobs reads its first
        /// item, so OnAttached has to run before ClearJobs.
        /// </summary>
        protected EntityFilter<PlayerProgress> LogEntries;
        private PlayerProgress progress;
        /// <summary>
        /// Random source stored by the Idle event and handed to the blend generator by the
        /// UpdateSummary event, so Idle has to be raised first.
        /// </summary>
        private SaveCode.SeedSink seedSink;
        /// <summary>
        /// Width of each generated map chunk; BuildEndSegment shifts its chunk to SegmentLength
        /// minus its own width, so a 3-wide end chunk starts at X 32.
        /// </summary>
        public const int SegmentLength = 35;
        /// <summary>
        /// Size passed to the UniformGenerator in StartGame step 1.
        /// </summary>
        private const int startSegmentSize = 20;
        /// <summary>
        /// Rewritten by every AreAllPlayersReady call outside replay mode from the save button;
        /// IsAutoPlay, HasPendingChange and HasFinished read it.
        /// </summary>
        private bool saveRequested;
        /// <summary>
        /// Set in Prepare from the context's demo flag while the state is Placed.
        /// </summary>
        private bool demoRequested;
        /// <summary>
        /// Track piece reached by walking forward from the head car in CompleteTurn; GetPathLength
        /// counts from here to the root tile.
        /// </summary>
        private TrackPiece pathTile;
        /// <summary>
        /// Cell count of the train's optimal path, stored in CompleteTurn and carried by
        /// ProgressChanged; the track-usage task is spaced from it.
        /// </summary>
        private int level;
        /// <summary>
        /// Track piece the train has to reach: startTracks[1] at first, then the Hub popped from
        /// endTiles each turn, or a new Hub in the final stage.
        /// </summary>
        private TrackPiece rootTile;
        protected global::Effects.Train ActiveBolt;
        private RunState state;
        /// <summary>
        /// Set in StartGame step 1 and when the root's station holds a Floppy; cleared on entering
        /// Placed. CanTurnFinish requires it.
        /// </summary>
        private bool routeReady;
        /// <summary>
        /// Lets OnFrame take the pull-back screenshot once; UpdateDisplay clears it in the Placing
        /// state.
        /// </summary>
        private bool pullbackHandled;
        /// <summary>
        /// Whether a stand has stopped or the Locomotive is held at the end of Retreating; it
        /// decides whether AdvanceBiome runs, is passed to BlendedLayer.Rebuild, and sets the
        /// progress level on UpdateSummary.
        /// </summary>
        private bool isWinning;
        /// <summary>
        /// Durations for speedTimer and throttleTimer: the camera zoom follows the 1.5 speed phase,
        /// and all players must stay ready for the whole 4 throttle phase before Retreating ends.
        /// </summary>
        private const float SpeedDuration = 1.5f;
        private const float ThrottleDuration = 4f;
        private bool paused;
        private StandScreen scoreboard;
        /// <summary>
        /// Keeps the task pick in Placed to once per turn; the Retreating state sets it back to
        /// false.
        /// </summary>
        private bool botTurnHandled;
        private List<SpriteAnimation> boltIcons;
        private List<SpriteAnimation> skullIcons;
        /// <summary>
        /// Last values drawn on the scoreboard; Prepare redraws only when screws, distance or stop
        /// force differ from these.
        /// </summary>
        private int lastScrews;
        private int lastDistance;
        private float lastStopForce;
        /// <summary>
        /// Pool of tasks handed to the input handler each turn; TrackUsageTask is added once, and
        /// OnTaskCompleted removes finished tasks.
        /// </summary>
        protected TaskPicker EventQueue;
        protected TimedBranchNode TrackUsageTask;
        private ActionPanel inputHandler;
        private SpeedGauge tracker;
        /// <summary>
        /// Used both as the X a character must pass in OnUpdate and as the search radius when
        /// PlacePiece looks for a cell.
        /// </summary>
        private const int SearchRadius = 15;
        /// <summary>
        /// Progress through StartGame's steps 0 to 5; it only moves forward, so each call resumes
        /// where the last one stopped.
        /// </summary>
        private int startStep;
        /// <summary>
        /// refreshBolt, refreshHead and refreshCorner ask RespawnPieces to move their piece again;
        /// refreshPieces, set during Retreating, makes Placing destroy all pieces so Placed can
        /// rebuild them.
        /// </summary>
        private bool refreshBolt;
        private bool refreshHead;
        private bool refreshCorner;
        private bool refreshPieces;
        /// <summary>
        /// crashLogged keeps HasFinished from logging the crash statistics twice; crashShown
        /// records that the scoreboard has drawn a reversed train, which ends Prepare's forced
        /// redraw.
        /// </summary>
        private bool crashLogged;
        private bool crashShown;

        /// <summary>
        /// Checked in Waiting, where ShowHelp runs once it expires; in bots-only mode CompleteTurn
        /// restarts it with a duration of MaxPlayers.
        /// </summary>
        private Protocols.Countdown botTimer = new Protocols.Countdown(1f, Priority.Low, (Action)null, false);
        /// <summary>
        /// Each BuildEndSegment call pushes its Hub and each CompleteTurn pops one, so every turn
        /// needs an end segment built beforehand; Pop on an empty Stack throws
        /// InvalidOperationException.
        /// </summary>
        protected Stack<TrackPiece> endTiles = new Stack<TrackPiece>();
        /// <summary>
        /// Nine track pieces from the start segment, left to right: index 0 sets the start
        /// position, 0 to 6 carry the first cars, 7 is made selectable, and 1 is the first root.
        /// </summary>
        private List<TrackPiece> startTracks = new List<TrackPiece>();
        /// <summary>
        /// Biome of the stretch being played, while Biome holds the next one; AdvanceBiome moves
        /// Biome into this field.
        /// </summary>
        protected Kind CurrentBiome = Kind.Option1;
        private Protocols.Countdown speedTimer = new Protocols.Countdown(SpeedDuration, Priority.Low, (Action)null, false);
        private Protocols.Countdown throttleTimer = new Protocols.Countdown(ThrottleDuration, Priority.Low, (Action)null, false);
        /// <summary>
        /// Runs while the train waits at the root in UpdateApproaching; IsMusicAllowed returns
        /// false while it runs.
        /// </summary>
        protected Protocols.Countdown StopTimer = new Protocols.Countdown(5.5f, Priority.Low, (Action)null, false);
        /// <summary>
        /// Frames left before game over in replay mode once the action count passes its threshold;
        /// starting at 100 it drops below zero on the 101st decrement.
        /// </summary>
        private int replayCountdown = 100;

        /// <summary>
        /// Only fills fields; the senders are made in Initialize and the child panels in
        /// AttachChildren.
        /// </summary>
        public EndlessRougeScene(TrackMap map, SaveCode saveCode) : base(map, saveCode)
        {
            EventQueue = new TaskPicker(GameEngine.GameMode.EndlessRouge);
            // Icon lists used in scoreboard prompt bindings, each holding one node looked up by
            // name from the screen manager.
            boltIcons = new List<SpriteAnimation> { GameContext.GetCurrent().GetScreenManager().FindNode("Bolt") };
            skullIcons = new List<SpriteAnimation> { GameContext.GetCurrent().GetScreenManager().FindNode("Skull") };
            AnalyticsId = WagonKind.Endless2;
            // The track-usage task compares GetPathLength with its limit, 99 at first:
            // RenderMode.Kept while the value is at most the limit and Broken above it, so 12
            // against 99 is Kept.
            TrackUsageTask = new TimedBranchNode(Strings.Instance.TaskUseLessThanNTracks, 99f, false, new Func<IStatisticsTracker, float>(GetTrackUsage), new Func<float, float, RenderMode>((value, limit) => value <= limit ? RenderMode.Kept : RenderMode.Broken), null);
            shifterEnabled = new StringShifter().IsEnabled();
        }

        /// <summary>
        /// Writes every sender, then the base class stores, then Slot, into the buffer in this
        /// exact order; changing the order changes the layout written.
        /// </summary>
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(DistanceChanged, BoltChanged, SkullChanged, PrimaryChanged, ScoreboardChanged, ModeChanged, RootChanged, SpeedChanged, ThrottleChanged, SwapChanged, PauseChanged, MapChanged, DifficultyChanged, TileCountChanged, ProgressChanged, FinishChanged, InputHandlerChanged, TrackerChanged, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Sender)Slot);
        }

        /// <summary>
        /// Returns the single PlayerProgress, created lazily: the cached one, else the first found
        /// by LogEntries, else a new child. Despite its name it clears nothing, and later calls
        /// return the same object.
        /// </summary>
        protected PlayerProgress ClearJobs()
        {
            if (progress == null)
            {
                if (LogEntries.Items.Count > 0)
                {
                    progress = LogEntries.Items.First();
                }
                else
                {
                    progress = new PlayerProgress();
                    AddChild(progress);
                }
            }
            return progress;
        }

        public override GameEngine.GameMode GetGameMode()
        {
            return GameEngine.GameMode.EndlessRouge;
        }

        protected virtual bool IsIntroSkipped()
        {
            return false;
        }

        public override int GetPlayerCount()
        {
            return 1;
        }

        public override int GetTeamCount()
        {
            return -1;
        }

        /// <summary>
        /// Reports the save request last stored by AreAllPlayersReady.
        /// </summary>
        public override bool IsAutoPlay()
        {
            return saveRequested;
        }

        /// <summary>
        /// Only reads level; the base method of the same name is reached through
        /// base.TryAdvanceMapPart.
        /// </summary>
        public int TryAdvanceMapPart()
        {
            return level;
        }

        private void SetLevel(int value)
        {
            level = value;
        }

        /// <summary>
        /// Only returns rootTile; the base method of the same name is reached through
        /// base.WaitForMapParts.
        /// </summary>
        protected TrackPiece WaitForMapParts()
        {
            return rootTile;
        }

        /// <summary>
        /// Root changes made here also call RootChanged with this scene; the RootChanged setter
        /// writes the field directly instead.
        /// </summary>
        protected void SetRootTile(TrackPiece value)
        {
            rootTile = value;
            RootChanged.Remove(this);
        }

        protected RunState TryAdvance()
        {
            return state;
        }

        /// <summary>
        /// StartGame, UpdateFrame and UpdateApproaching change state only through here, so
        /// ModeChanged is called after each transition; the sender carries the state as a byte.
        /// </summary>
        protected void SetState(RunState value)
        {
            state = value;
            ModeChanged.Remove(this);
        }

        /// <summary>
        /// True only in the Placed state; IsIdleState, CanTurnFinish and HasPendingChange build on
        /// it.
        /// </summary>
        public bool GetTotalOffset()
        {
            return TryAdvance() == RunState.Placed;
        }

        /// <summary>
        /// True while approaching with the crash warning muted; UpdateDisplay mutes it in
        /// Approaching only when the root has a connected rail.
        /// </summary>
        public bool IsPullingBack()
        {
            return TryAdvance() == RunState.Approaching && ActiveBolt.crashWarningMuted;
        }

        /// <summary>
        /// Requires the Placed state, routeReady set and a session that is not live.
        /// </summary>
        public bool CanTurnFinish()
        {
            return GetTotalOffset() && routeReady && !GetIsLive();
        }

        public bool IsIdleState()
        {
            return GetTotalOffset();
        }

        /// <summary>
        /// True only during Retreating and once a train exists.
        /// </summary>
        public override bool CanContinue()
        {
            return ActiveBolt != null && TryAdvance() == RunState.Retreating;
        }

        /// <summary>
        /// True in Placed when a save was requested or Prepare picked up the demo flag.
        /// </summary>
        public bool HasPendingChange()
        {
            return GetTotalOffset() && (saveRequested || demoRequested);
        }

        protected bool IsPaused()
        {
            return paused;
        }

        /// <summary>
        /// PauseChanged is called only on a real change, so repeated SetPaused(true) calls in one
        /// state don't call it again.
        /// </summary>
        protected void SetPaused(bool value)
        {
            if (value != paused)
            {
                paused = value;
                PauseChanged.Remove(this);
            }
        }

        public StandScreen GetScoreboard()
        {
            return scoreboard;
        }

        protected ActionPanel GetInputHandler()
        {
            return inputHandler;
        }

        /// <summary>
        /// Also used by the InputHandlerChanged setter, so a handler received that way is hooked to
        /// OnTaskCompleted too; null just clears the field.
        /// </summary>
        protected void SetInputHandler(ActionPanel value)
        {
            inputHandler = value;
            if (inputHandler != null)
            {
                GetInputHandler().SetOnCompleted(new Action<ISceneNode, bool>(OnTaskCompleted));
            }
        }

        /// <summary>
        /// base.Initialize runs first, then each sender is bound to one field through a getter and
        /// setter that cast the scene back to this type. Object references (train, pieces, tiles,
        /// scoreboard, tracker, input handler) go through NetSerializers with FindById to turn ids
        /// back into objects, while plain values use LqFactory.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            DistanceChanged = LqFactory.Create<int>(Priority.High, scene => (scene as EndlessRougeScene).DistanceReached, new ItemHandler<int>(OnDistanceReached));
            // Setting the train through this sender also runs ConfigureBolt, so a received train
            // gets the same flags as one made by SpawnBolt.
            MapChanged = NetSerializers.CreateSender<global::Effects.Train>(Priority.High, scene => (scene as EndlessRougeScene).ActiveBolt, (scene, value) =>
            {
                (scene as EndlessRougeScene).ActiveBolt = value;
                (scene as EndlessRougeScene).ConfigureBolt();
            }, new Func<int, Context>(FindById));
            BoltChanged = NetSerializers.CreateSender<Breakable>(Priority.High, scene => (scene as EndlessRougeScene).BoltPiece, (scene, value) => (scene as EndlessRougeScene).BoltPiece = value, new Func<int, Context>(FindById));
            PrimaryChanged = NetSerializers.CreateSender<Gameplay.Rock>(Priority.High, scene => (scene as EndlessRougeScene).CornerPiece, (scene, value) => (scene as EndlessRougeScene).CornerPiece = value, new Func<int, Context>(FindById));
            SkullChanged = NetSerializers.CreateSender<Barrel>(Priority.High, scene => (scene as EndlessRougeScene).HeadPiece, (scene, value) => (scene as EndlessRougeScene).HeadPiece = value, new Func<int, Context>(FindById));
            // The two timer senders are the timers' own Sampler objects.
            SpeedChanged = speedTimer.Sampler;
            RootChanged = NetSerializers.CreateSender<TrackPiece>(Priority.High, scene => (scene as EndlessRougeScene).rootTile, (scene, value) => (scene as EndlessRougeScene).rootTile = value, new Func<int, Context>(FindById));
            // RunState and Kind are carried as single bytes, so their values have to stay within 0
            // to 255.
            ModeChanged = LqFactory.Create<byte>(Priority.High, scene => (byte)(scene as EndlessRougeScene).state, (scene, value) => (scene as EndlessRougeScene).state = (RunState)value);
            ThrottleChanged = throttleTimer.Sampler;
            ScoreboardChanged = NetSerializers.CreateSender<StandScreen>(Priority.High, scene => (scene as EndlessRougeScene).scoreboard, (scene, value) => (scene as EndlessRougeScene).scoreboard = value, new Func<int, Context>(FindById));
            SwapChanged = LqFactory.Create<byte>(Priority.High, scene => (byte)(scene as EndlessRougeScene).CurrentBiome, (scene, value) => (scene as EndlessRougeScene).CurrentBiome = (Kind)value);
            PauseChanged = LqFactory.Create<bool>(Priority.High, scene => (scene as EndlessRougeScene).paused, (scene, value) => (scene as EndlessRougeScene).paused = value);
            DifficultyChanged = LqFactory.Create<SaveCode.SeedSink>(Priority.High, scene => (scene as EndlessRougeScene).seedSink, (scene, value) => (scene as EndlessRougeScene).seedSink = value);
            TileCountChanged = NetSerializers.CreateSender<TrackPiece>(Priority.High, scene => (scene as EndlessRougeScene).pathTile, (scene, value) => (scene as EndlessRougeScene).pathTile = value, new Func<int, Context>(FindById));
            // Goes through TryAdvanceMapPart and SetLevel, which only read and write level.
            ProgressChanged = LqFactory.Create<int>(Priority.High, scene => (scene as EndlessRougeScene).TryAdvanceMapPart(), (scene, value) => (scene as EndlessRougeScene).SetLevel(value));
            FinishChanged = LqFactory.Create<bool>(Priority.High, scene => (scene as EndlessRougeScene).isWinning, (scene, value) => (scene as EndlessRougeScene).isWinning = value);
            TrackerChanged = NetSerializers.CreateSender<SpeedGauge>(Priority.High, scene => (scene as EndlessRougeScene).tracker, (scene, value) => (scene as EndlessRougeScene).tracker = value, new Func<int, Context>(FindById));
            InputHandlerChanged = NetSerializers.CreateSender<ActionPanel>(Priority.High, scene => (scene as EndlessRougeScene).GetInputHandler(), (scene, value) => (scene as EndlessRougeScene).SetInputHandler(value), new Func<int, Context>(FindById));
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // LogEntries exists only from here on, so ClearJobs has to be called after attachment.
            LogEntries = CreateFilter<PlayerProgress>(false);
            LogEntries.Refresh();
        }

        /// <summary>
        /// The tracker, upgrade warning and input handler are made only when created is true, each
        /// added as a child and to ActiveLayer. The warning is bound to the tracker, so the tracker
        /// comes first, and SpawnBolt later points the tracker at the train.
        /// </summary>
        protected override void AttachChildren(bool created)
        {
            base.AttachChildren(created);
            if (created)
            {
                tracker = new SpeedGauge(GetModeSetting().GetVariant());
                AddChild(tracker);
                ActiveLayer.AddItem(tracker);
                UpgradeWarningPanel warning = new UpgradeWarningPanel(tracker);
                AddChild(warning);
                ActiveLayer.AddItem(warning);
                SetInputHandler(new ActionPanel());
                AddChild(GetInputHandler());
                ActiveLayer.AddItem(GetInputHandler());
            }
        }

        /// <summary>
        /// Each update, scans map part 1 for a screw part and the rightmost character past X 15,
        /// then adds the introduction: the HasComponent check keeps it to one EndlessIntroduction,
        /// and a BotIntroduction is added with it only when some worker's state machine is active.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            ScrewPart screw = null;
            Character farthest = null;
            WorldObject[,] tiles = Map.GetMapParts()[1].tiles;
            // The screw kept is the last one met in the scan; the character kept has the largest
            // world X among tiles past SearchRadius, and either may stay null.
            foreach (WorldObject tile in tiles)
            {
                ScrewPart foundScrew;
                if (ObjectLookup.TryCast<ScrewPart, IMovable>(tile.Child, out foundScrew))
                {
                    screw = foundScrew;
                }
                Character character;
                if (tile.Position3.X > SearchRadius && ObjectLookup.TryCast<Character, IMovable>(tile.Child, out character))
                {
                    if (farthest == null || farthest.WorldPosition.X < character.WorldPosition.X)
                    {
                        farthest = character;
                    }
                }
            }
            if (!HasComponent<EndlessIntroduction>())
            {
                Checkpoint = new EndlessIntroduction(ActiveLayer, screw, farthest);
                AddChild(Checkpoint);
                if (Map.GetUnits().Any(worker => ((ComponentSlot<Worker>)worker.stateMachine).IsActive()))
                {
                    // BotIntroduction gets the first active worker and the first inactive one;
                    // Find returns null when every worker is active.
                    Goal = new BotIntroduction(Checkpoint, Map.GetUnits().Find(worker => ((ComponentSlot<Worker>)worker.stateMachine).IsActive()), Map.GetUnits().Find(worker => !((ComponentSlot<Worker>)worker.stateMachine).IsActive()));
                    AddChild(Goal);
                }
            }
        }

        /// <summary>
        /// Builds the 12-by-5 first chunk: a station with its pit wall on row 4, a TrackEnd at
        /// column 0 and nine tracks at columns 1 to 9 on row 3, and six wood and six stone blocks
        /// on row 2. It also makes startTracks[1] (column 2) the first root and creates the
        /// scoreboard, so it must run before anything reads rootTile or scoreboard.
        /// </summary>
        private ControlBase BuildStartSegment()
        {
            ControlBase chunk = new ControlBase(12, 5, true, Kind.Option0);
            chunk.Overlay.X = (Scalar)0;
            chunk.IsDirty(true);
            chunk.ScrollX(3);
            int row = 4;
            chunk.TileAt(1, row).Hidden = false;
            chunk.TileAt(2, row).Hidden = false;
            Character station = new Character(Biome);
            PitWallWrapper wall = new PitWallWrapper(station);
            chunk.PlaceContentAt(1, row, wall);
            chunk.PlaceContentAt(2, row, station);
            // The marker over the start station is shown only outside live sessions.
            if (!GetIsLive())
            {
                station.ShowMarker();
            }
            chunk.TileAt(3, row).Locked = false;
            TrackEnd end = new TrackEnd();
            // The end piece is turned half a turn about Z, unlike the tracks placed beside it.
            end.SetVelocity(new Vector3(0f, 0f, 3.1415927f));
            chunk.PlaceContentAt(0, row - 1, end);
            for (int column = 1; column <= 9; column++)
            {
                startTracks.Add(new TrackPiece());
                chunk.PlaceContentAt(column, row - 1, startTracks.Last());
            }
            WorldObject woodTile = chunk.TileAt(2, row - 2);
            WorldObject stoneTile = chunk.TileAt(3, row - 2);
            for (int i = 0; i < 6; i++)
            {
                ((SceneNode)new MaterialBlock(MaterialBlock.MaterialKind.Wood, MaterialBlock.WoodType.Dark)).Parent = woodTile;
                ((SceneNode)new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark)).Parent = stoneTile;
            }
            SetRootTile(chunk.ContentAt(2, 3) as TrackPiece);
            scoreboard = new StandScreen(GetModeSetting());
            ScoreboardChanged.Remove(this);
            AddChild(scoreboard);
            return chunk;
        }

        /// <summary>
        /// Places worker number index one column per index right of startTracks[0] and one row
        /// below; with the first track at (4, 3), worker 2 goes to cell (6, 2). The start segment
        /// has to be built first.
        /// </summary>
        public override Worker SpawnUnit(int index, int team, Controller controller)
        {
            Worker worker = new Worker(index, team, controller, -1);
            Vector3 start = startTracks[0].WorldPosition;
            GridPoint2 cell = new GridPoint2((int)start.X + index, (int)start.Y - 1);
            PlaceUnit(worker, cell.X, cell.Y);
            return worker;
        }

        /// <summary>
        /// Polled until it returns true; each call runs every step whose condition now holds, so
        /// several steps can pass in one call. Steps: 0 base start, 1 Starting state and uniform
        /// generator, 2 wait for base.TryAdvance, 3 start and generated segments, 4 wait again, 5
        /// train, units, pieces and the Placing state.
        /// </summary>
        public override bool StartGame(EntityManager entities, int count, bool force)
        {
            if (startStep == 0 && !DebugSkipStart && base.StartGame(entities, count, force))
            {
                startStep++;
            }
            if (startStep == 1 && !shifterEnabled)
            {
                SetState(RunState.Starting);
                routeReady = true;
                // The size is set to 5 right after construction, and the active level becomes 5 +
                // 8 = 13.
                UniformGenerator generator = new UniformGenerator(Kind.Option1, startSegmentSize);
                generator.Size = 5;
                Map.SetActiveLevel(generator.Size + 8);
                base.QueueAction(generator);
                startStep++;
            }
            if (startStep == 2 && base.TryAdvance())
            {
                startStep++;
            }
            if (startStep == 3)
            {
                StartLevelSequence();
                startStep++;
            }
            if (startStep == 4 && base.TryAdvance())
            {
                startStep++;
            }
            if (startStep == 5)
            {
                SpawnBolt();
                SpawnInitialUnits();
                // Seven cars are appended on startTracks[0] through [6]; after the refresh is
                // scheduled, track 7 is made selectable.
                for (int i = 0; i <= 6; i++)
                {
                    ActiveBolt.TryAppendCar(startTracks[i], true, false);
                }
                ActiveBolt.ScheduleRefresh(0f);
                ((SceneObject)startTracks[7]).Selectable = true;
                // Every start track gets a rail for the train; then the biome advances, and
                // DistanceReached takes the first track's X so GetBaseValue measures from there.
                foreach (TrackPiece track in startTracks)
                {
                    track.TryPlaceRail(ActiveBolt, false);
                }
                AdvanceBiome();
                SetState(RunState.Placing);
                DistanceReached = (int)startTracks[0].WorldPosition.X;
                DistanceChanged.Remove(this);
                SetPaused(false);
                ActiveBolt.ReleaseBrakes();
                // The only path that returns true; every earlier call returns false.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a new turn: pops the next Hub from endTiles as root, points the train at it,
        /// locks tiles around that cell and recomputes optimal paths. Then it sets pathTile and
        /// level from the train's track and path, and in bots-only mode restarts the bot timer.
        /// BuildEndSegment must have pushed a Hub for this turn first.
        /// </summary>
        protected void CompleteTurn()
        {
            SetRootTile(endTiles.Pop());
            Vector3 root = WaitForMapParts().WorldPosition;
            // With reconnect allowed the next cell is one column left of the root, so a root at
            // (40, 6) gives (39, 6), otherwise (40, 6).
            if (GameContext.GetCurrent().AllowReconnect)
            {
                ActiveBolt.SetNextCell(new GridPoint2((int)root.X - 1, (int)root.Y));
            }
            else
            {
                ActiveBolt.SetNextCell(new GridPoint2((int)root.X, (int)root.Y));
            }
            // Locks the tiles at X−1, X and X+1 on row Y−2 of the next cell and the tile at (X+1,
            // Y+1), which is also hidden; optimal paths are recomputed after these changes.
            Map.GetTileAtCell(ActiveBolt.GetNextCell().X + 1, ActiveBolt.GetNextCell().Y - 2).Locked = true;
            Map.GetTileAtCell(ActiveBolt.GetNextCell().X, ActiveBolt.GetNextCell().Y - 2).Locked = true;
            Map.GetTileAtCell(ActiveBolt.GetNextCell().X - 1, ActiveBolt.GetNextCell().Y - 2).Locked = true;
            Map.GetTileAtCell(ActiveBolt.GetNextCell().X + 1, ActiveBolt.GetNextCell().Y + 1).Locked = true;
            Map.GetTileAtCell(ActiveBolt.GetNextCell().X + 1, ActiveBolt.GetNextCell().Y + 1).Hidden = true;
            Map.RecomputeOptimalPaths();
            // The node at Y+1, the root and the node one column back take the current biome layer;
            // missing neighbours are skipped.
            SceneObject above = Map.GetNodeAtCell(ActiveBolt.GetNextCell().X, ActiveBolt.GetNextCell().Y + 1);
            if (above != null)
            {
                above.SetLayer(CurrentBiome);
            }
            ((SceneObject)WaitForMapParts()).SetLayer(CurrentBiome);
            SceneObject behind = Map.GetNodeAtCell(ActiveBolt.GetNextCell().X - 1, ActiveBolt.GetNextCell().Y);
            if (behind != null)
            {
                behind.SetLayer(CurrentBiome);
            }
            // Walks forward from the head car until the next neighbour is missing or selectable,
            // leaving pathTile on the piece before it: head → A → B with B selectable leaves
            // pathTile at A.
            pathTile = ActiveBolt.GetHeadCar();
            TrackPiece next = pathTile;
            do
            {
                pathTile = next;
                next = pathTile?.NeighbourAtEnd(Map);
            } while (next != null && !((SceneObject)next).Selectable);
            TileCountChanged.Remove(this);
            // level takes the cell count of the train's optimal path from the recompute above.
            SetLevel(Map.OptimalPaths[ActiveBolt].Count());
            ProgressChanged.Remove(this);
            if (GetModeSetting().GetGameMode() == GameEngine.GameMode.BotsOnly)
            {
                botTimer.Stop();
                // The bot timer's duration becomes MaxPlayers, so with 4 players ShowHelp waits 4
                // before running in Waiting.
                botTimer.Duration = GameContext.GetCurrent().MaxPlayers;
                botTimer.Start();
            }
        }

        /// <summary>
        /// Counts track steps from pathTile to the root, adding 1 per piece and subtracting 1 per
        /// Hub. Returns 0 when pathTile is null.
        /// </summary>
        protected int GetPathLength()
        {
            if (pathTile == null)
            {
                return 0;
            }
            // With a rail at the root, end points are followed until the root is reached or a gap
            // appears.
            if (WaitForMapParts().ConnectedRail != null)
            {
                int count = 0;
                TrackPiece next;
                // Example: pathTile → A → B → root, where the root is a Hub, counts A +1, B +1 and
                // the root −1, giving 1.
                for (TrackPiece current = pathTile; current != WaitForMapParts(); current = next)
                {
                    next = Map.GetTrackAt(TrackMap.ToTile(current.EndPoint()));
                    if (next == null)
                    {
                        break;
                    }
                    if (next is Hub)
                    {
                        count--;
                    }
                    else
                    {
                        count++;
                    }
                }
                return count;
            }
            int length = 0;
            // Without a rail at the root the walk stops at a gap or at a piece seen before, so a
            // loop of track cannot run forever.
            HashSet<TrackPiece> visited = new HashSet<TrackPiece>();
            TrackPiece step = pathTile;
            while (step != null && !visited.Contains(step))
            {
                visited.Add(step);
                TrackPiece following = Map.GetTrackAt(TrackMap.ToTile(step.EndPoint()));
                if (following == null)
                {
                    break;
                }
                if (following is Hub)
                {
                    length--;
                }
                else
                {
                    length++;
                }
                step = following;
            }
            return length;
        }

        /// <summary>
        /// Blended layer jobs are rebuilt with the current isWinning before they are returned;
        /// other jobs pass through unchanged.
        /// </summary>
        protected override Rendering.LevelBase ProcessJob(Rendering.LevelBase job)
        {
            (job as LayerBlendGenerator.BlendedLayer)?.Rebuild(isWinning);
            return job;
        }

        /// <summary>
        /// Fixes the train's track chain in place. When the cell right of the last piece holds a
        /// BlockObject, fixing stops after the first piece where CanFinishAt holds, that piece
        /// included; otherwise every piece is fixed.
        /// </summary>
        private void LockPathTracks()
        {
            List<TrackPiece> chain = Map.GetTrackChain(ActiveBolt, null);
            TrackPiece last = chain.LastOrDefault();
            if (last != null && Map.GetTileAtCell((int)last.WorldPosition.X + 1, (int)last.WorldPosition.Y) is BlockObject)
            {
                foreach (TrackPiece track in chain)
                {
                    track.IsFixed = true;
                    if (CanFinishAt(track.WorldPosition))
                    {
                        return;
                    }
                }
            }
            else
            {
                foreach (TrackPiece track in chain)
                {
                    track.IsFixed = true;
                }
            }
        }

        /// <summary>
        /// Does nothing while Biome is Option0. Otherwise the current biome takes the old next one
        /// and the next moves on by NextBiome; the bolt piece is relayered, and SwapChanged and
        /// TerrainStore are called.
        /// </summary>
        private void AdvanceBiome()
        {
            if (Biome == Kind.Option0)
            {
                return;
            }
            CurrentBiome = Biome;
            Biome = BiomeExtensions.NextBiome(Biome);
            if (BoltPiece != null)
            {
                ((SceneObject)BoltPiece).SetLayer(CurrentBiome);
            }
            SwapChanged.Remove(this);
            TerrainStore.Remove(this);
        }

        /// <summary>
        /// Queues the first map build: the start chunk, segments for Option1 from ForObject(this,
        /// 0) and the mode variant, then an end segment, which pushes the first Hub onto endTiles.
        /// The builder runs verbose, symmetric and looping with an Rng from GameMode.CreateSink,
        /// and ModeStore is called after that draw.
        /// </summary>
        protected virtual void StartLevelSequence()
        {
            ControlBase start = BuildStartSegment();
            ParallelMapBuilder builder = new ParallelMapBuilder();
            builder.Size = SegmentLength;
            List<ControlBase> chunks = new List<ControlBase>();
            chunks.Add(start);
            chunks.AddRange(BuildSegments(Kind.Option1, GetModeSetting().ForObject(this, 0), GetModeSetting().GetVariant()));
            chunks.Add(BuildEndSegment());
            builder.SetChunks(chunks.ToArray());
            builder.Rng = GameMode.CreateSink();
            ModeStore.Remove(this);
            builder.SetVerbose(true);
            builder.SetSymmetric(true);
            builder.SetLooping(true);
            base.QueueAction(builder);
        }

        /// <summary>
        /// The train's id is the number of trains already in Map.Tracks, so the first gets 0. It is
        /// added to the map and as a child, given default wagons, configured and set as the
        /// tracker's target, so AttachChildren must have made the tracker already.
        /// </summary>
        protected virtual global::Effects.Train SpawnBolt()
        {
            ActiveBolt = new global::Effects.Train(Map.Tracks.Count());
            MapChanged.Remove(this);
            Map.Tracks.Add(ActiveBolt);
            AddChild(ActiveBolt);
            ActiveBolt.AddDefaultWagons();
            ConfigureBolt();
            tracker.SetTarget(ActiveBolt);
            return ActiveBolt;
        }

        /// <summary>
        /// Sets the three train flags used in this mode; returns at once when MapChanged delivers
        /// no train.
        /// </summary>
        private void ConfigureBolt()
        {
            if (ActiveBolt == null)
            {
                return;
            }
            ActiveBolt.predictsAhead = true;
            ActiveBolt.boostEnabled = true;
            ActiveBolt.brakeAccumulates = false;
        }

        /// <summary>
        /// Places the rock, breakable and barrel in a row five to seven columns right of the first
        /// start track and two rows below: a start of (4, 3) gives (9, 1), (10, 1) and (11, 1).
        /// </summary>
        protected override void SpawnInitialUnits()
        {
            GridPoint2 start = TrackMap.ToTile(startTracks[0].WorldPosition);
            CornerPiece = new Gameplay.Rock();
            HeadPiece = new Barrel();
            BoltPiece = new Breakable();
            PrimaryChanged.Remove(this);
            SkullChanged.Remove(this);
            BoltChanged.Remove(this);
            PlaceEntity(CornerPiece, start.X + 5, start.Y - 2);
            PlaceEntity(BoltPiece, start.X + 6, start.Y - 2);
            PlaceEntity(HeadPiece, start.X + 7, start.Y - 2);
        }

        /// <summary>
        /// Left empty, so action changes have no effect in this mode.
        /// </summary>
        protected override void OnActionChanged(int action)
        {
        }

        /// <summary>
        /// With a rail at the root, near means the head within 1 unit of the root; without one, the
        /// root must be removed and the head must stand where CanFinishAt holds.
        /// </summary>
        public virtual bool IsBoltNearRoot()
        {
            Vector3 head = ActiveBolt.GetHeadPosition();
            if (WaitForMapParts().ConnectedRail != null)
            {
                return Vector3.Distance(WaitForMapParts().WorldPosition, head) < 1f;
            }
            return WaitForMapParts().Removed && CanFinishAt(ActiveBolt.GetHeadPosition());
        }

        /// <summary>
        /// True when the train's chain has fewer than 5 pieces and the tile's X is at least 33 or
        /// at most 3. A 3-piece chain at X 34 passes, at X 10 it fails, and a 6-piece chain always
        /// fails.
        /// </summary>
        private bool CanFinishAt(Vector3 position)
        {
            WorldObject tile = Map.GetTileAt(TrackMap.ToTile(position));
            return Map.GetTrackChain(ActiveBolt, null).Count < 5 && (tile.Position3.X >= 33 || !(tile.Position3.X > 3));
        }

        /// <summary>
        /// True at once when the root has a rail. Otherwise a BlockObject right of the chain's last
        /// piece blows up the station and counts as finished; any other case returns false and
        /// Waiting keeps going.
        /// </summary>
        public virtual bool TryFinishRoute(TrackMap map)
        {
            if (WaitForMapParts().ConnectedRail != null)
            {
                return true;
            }
            TrackPiece last = map.GetTrackChain(ActiveBolt, null).LastOrDefault();
            if (last != null && map.GetTileAtCell((int)last.WorldPosition.X + 1, (int)last.WorldPosition.Y) is BlockObject)
            {
                BlowUpStation();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A worker standing on a ScrewPart picks it up: it scores on the scoreboard, becomes a
        /// SelectableTotem or ItemSlot child, is destroyed on the map and the worker is nudged by
        /// MoveTowardTarget. A totem's layer is also flagged in the player's progress.
        /// </summary>
        private void CollectCarriedItems()
        {
            foreach (Worker worker in Map.GetUnits())
            {
                ScrewPart part = Map.GetNodeOnTile(TrackMap.ToTile(worker.WorldPosition)) as ScrewPart;
                if (part is TotemPiece)
                {
                    ClearJobs().AddFlag(part.GetLayer());
                    scoreboard.AddLevel(1);
                }
                if (part != null)
                {
                    scoreboard.AddLevel(1);
                    if (part is TotemPiece)
                    {
                        AddChild(new SelectableTotem(part));
                    }
                    else
                    {
                        AddChild(new ItemSlot(part));
                    }
                    part.Destroy(false);
                    worker.MoveTowardTarget(0.5f, 0.1f);
                }
            }
        }

        /// <summary>
        /// Redraws the board segments: seed, distance in metres and screws in live sessions, with a
        /// crash count before the screws otherwise. Returns early when there is no board.
        /// </summary>
        private void UpdateScoreboard()
        {
            if (Board == null)
            {
                return;
            }
            if (GetIsLive())
            {
                ShapeTimeline[] liveSegments = new ShapeTimeline[]
                {
                    Strings.BuildPromptForGroup(GetModeSetting().ToString(), (Controller)null, new ControllerState.Button[0]),
                    Strings.BuildPromptForGroup(GetActionCounter().ToString() + "m", (Controller)null, new ControllerState.Button[0]),
                    Strings.BuildPromptFromBindings(scoreboard.GetFreeSpace().ToString() + "{0}", boltIcons),
                };
                Board.SetSegments(liveSegments);
                Board.SetShadowTexts(new string[] { Strings.GetText(Strings.Instance.Seed).ToUpperInvariant(), Strings.GetText(Strings.Instance.Distance).ToUpper(), Strings.GetText(Strings.Instance.Screws).ToUpper() });
                return;
            }
            // The crash count adds 1 while the train is reversed, so GetTick 2 with a reversed
            // train shows 3; drawing that state also sets crashShown, which ends Prepare's forced
            // redraw.
            int crashes = GetTick() + (ActiveBolt.IsReversed() ? 1 : 0);
            if (ActiveBolt.IsReversed())
            {
                crashShown = true;
            }
            ShapeTimeline[] segments = new ShapeTimeline[]
            {
                Strings.BuildPromptForGroup(GetModeSetting().ToString(), (Controller)null, new ControllerState.Button[0]),
                Strings.BuildPromptForGroup(GetActionCounter().ToString() + "m", (Controller)null, new ControllerState.Button[0]),
                Strings.BuildPromptFromBindings(crashes.ToString() + "{0}", skullIcons),
                Strings.BuildPromptFromBindings(scoreboard.GetFreeSpace().ToString() + "{0}", boltIcons),
            };
            Board.SetSegments(segments);
            Board.SetShadowTexts(new string[] { Strings.GetText(Strings.Instance.Seed).ToUpperInvariant(), Strings.GetText(Strings.Instance.Distance).ToUpper(), Strings.GetText(Strings.Instance.Crashes).ToUpper(), Strings.GetText(Strings.Instance.Screws).ToUpper() });
        }

        /// <summary>
        /// Asks RespawnPieces to move all three pieces on its next call; refreshPieces is left
        /// alone.
        /// </summary>
        public void MarkAllRefresh()
        {
            refreshBolt = true;
            refreshHead = true;
            refreshCorner = true;
        }

        /// <summary>
        /// Despite its name, destroys every barrel and rock and every Breakable not held by a
        /// BuffWagon that still exists, disposing each filter, then clears refreshPieces.
        /// RespawnPieces, run in Placed, recreates any piece that is now removed.
        /// </summary>
        protected void ClearRefreshFlags(UpdateContext context)
        {
            if (ActiveBolt == null)
            {
                return;
            }
            EntityFilter<Barrel> barrels = CreateFilter<Barrel>(false);
            barrels.Refresh();
            foreach (Barrel barrel in barrels.Items)
            {
                barrel.Destroy(true);
            }
            barrels.Dispose();
            EntityFilter<Breakable> bolts = CreateFilter<Breakable>(false);
            bolts.Refresh();
            foreach (Breakable bolt in bolts.Items)
            {
                if (!(bolt.Parent is BuffWagon) || (bolt.Parent as BuffWagon).Removed)
                {
                    bolt.Destroy(true);
                }
            }
            bolts.Dispose();
            EntityFilter<Gameplay.Rock> rocks = CreateFilter<Gameplay.Rock>(false);
            rocks.Refresh();
            foreach (Gameplay.Rock rock in rocks.Items)
            {
                rock.Destroy(true);
            }
            rocks.Dispose();
            refreshPieces = false;
        }

        /// <summary>
        /// For each piece, a null or removed one is recreated as a child and its sender called,
        /// then PlacePiece moves it when its flag asks or it was just made. A bolt piece inside a
        /// BuffWagon is not moved, so refreshBolt stays set.
        /// </summary>
        private void RespawnPieces(UpdateContext context)
        {
            if (refreshBolt || BoltPiece == null || BoltPiece.Removed)
            {
                if (BoltPiece == null || BoltPiece.Removed)
                {
                    BoltPiece = new Breakable();
                    ((SceneObject)BoltPiece).SetLayer(ActiveBolt.GetTrainClass());
                    AddChild(BoltPiece);
                    BoltChanged.Remove(this);
                }
                if (!(BoltPiece.Parent is BuffWagon))
                {
                    PlacePiece(context, BoltPiece, ref refreshBolt);
                }
            }
            if (refreshHead || HeadPiece == null || HeadPiece.Removed)
            {
                if (HeadPiece == null || HeadPiece.Removed)
                {
                    HeadPiece = new Barrel();
                    AddChild(HeadPiece);
                    SkullChanged.Remove(this);
                }
                PlacePiece(context, HeadPiece, ref refreshHead);
            }
            if (refreshCorner || CornerPiece == null || CornerPiece.Removed)
            {
                if (CornerPiece == null || CornerPiece.Removed)
                {
                    CornerPiece = new Gameplay.Rock();
                    AddChild(CornerPiece);
                    PrimaryChanged.Remove(this);
                }
                PlacePiece(context, CornerPiece, ref refreshCorner);
            }
        }

        /// <summary>
        /// Only a piece at the origin, without a parent, lying on a world tile or whose parent is
        /// removed is moved; a piece held elsewhere just has pending cleared. When neither search
        /// finds a cell, pending stays true and the next call tries again.
        /// </summary>
        private void PlacePiece(UpdateContext context, Tool piece, ref bool pending)
        {
            if (piece.WorldPosition == Vector3.Zero || piece.Parent == null || piece.Parent is WorldObject || (piece.Parent as Context).Removed)
            {
                GridPoint2 cell;
                // Last() throws on an empty chain, so the train needs at least one track piece
                // here.
                Vector3 tail = Map.GetTrackChain(ActiveBolt, null).Last().WorldPosition;
                Vector3 below = tail + new Vector3(0f, -1f, 0f);
                // The tile below the tail is tried first. Success there places the piece and
                // clears pending; otherwise the search at the tail places the piece.
                if (Map.GetTileAt(TrackMap.ToTile(below)) is TerrainTile && context.Input.TryFindRoute(below, piece, out cell, SearchRadius) && context.Input.CanPlaceOnPart(piece, context.Input.GetTileCenter(cell), false, false, null))
                {
                    pending = false;
                    return;
                }
                if (context.Input.TryFindRoute(tail, piece, out cell, SearchRadius))
                {
                    context.Input.CanPlaceOnPart(piece, context.Input.GetTileCenter(cell), false, false, null);
                    pending = false;
                    return;
                }
            }
            else
            {
                pending = false;
            }
        }

        /// <summary>
        /// Runs the turn state machine each frame: base update, pause and replay bookkeeping, one
        /// RunState case, then train power, speed limit, score and train-length statistics. The
        /// Waiting case returns early while paused, which also skips that tail.
        /// </summary>
        protected override void UpdateFrame(UpdateContext context)
        {
            base.UpdateFrame(context);
            // Pause clears once the base reports an advanced map part: paused with advanced false
            // stays paused, and advanced true clears it.
            bool advanced = base.TryAdvanceMapPart();
            SetPaused(IsPaused() & !advanced);
            if (GameContext.EnableReplays)
            {
                // Reads as (count ≥ 60 and Retreating) or count ≥ 61; from then on every frame
                // decrements the countdown until game over.
                if (GetActionCount() >= 60 && TryAdvance() == RunState.Retreating || GetActionCount() >= 61)
                {
                    replayCountdown--;
                    if (replayCountdown < 0)
                    {
                        SetIsGameOver(true);
                    }
                }
            }
            switch (TryAdvance())
            {
                // Waiting: bot help runs after its timer, pieces are respawned and items
                // collected. Once unpaused, a train near the root runs the approach logic here
                // without a state change, so it can pass straight to Retreating; a finished route
                // moves to Approaching instead.
                case RunState.Waiting:
                    botTimer.ApplyState(context);
                    if (botTimer.IsExpired)
                    {
                        ShowHelp();
                    }
                    ActiveBolt.autoReverse = false;
                    isWinning = false;
                    RespawnPieces(context);
                    CollectCarriedItems();
                    MessagePump.Paused = false;
                    if (IsPaused())
                    {
                        return;
                    }
                    if (IsBoltNearRoot())
                    {
                        LockPathTracks();
                        RootChanged.Remove(this);
                        UpdateApproaching(context);
                        break;
                    }
                    if (TryFinishRoute(context.Input))
                    {
                        SetState(RunState.Approaching);
                        RootChanged.Remove(this);
                        LockPathTracks();
                    }
                    break;
                case RunState.Approaching:
                    UpdateApproaching(context);
                    break;
                // Retreating: at a station. On an advancing frame the scoreboard is attached to
                // the root's station and the puzzle board loads the blended layer; on other frames
                // winning is tracked and the players' ready state is timed.
                case RunState.Retreating:
                    // A paused Retreating state unpauses, waits on the base map parts and then
                    // acts as if the map part had advanced.
                    if (IsPaused())
                    {
                        SetPaused(false);
                        base.WaitForMapParts();
                        advanced = true;
                    }
                    if (advanced)
                    {
                        GridPoint2 cell = TrackMap.ToTile(WaitForMapParts().WorldPosition);
                        Character station = Map.GetNodeAtCell(cell.X, cell.Y + 1) as Character;
                        scoreboard.AttachEngine(station, cell);
                        PuzzleBoard board = GameContext.GetCurrent().GetEntities().Last()?.GetSystem<PuzzleBoard>();
                        if (board != null)
                        {
                            LayerBlendGenerator.BlendedLayer layer = FindJob<LayerBlendGenerator.BlendedLayer>();
                            if (layer != null)
                            {
                                board.LoadFrom(layer, context.Input.GetMapParts().PeekLast().OffsetX, false);
                            }
                        }
                    }
                    else
                    {
                        // In bots-only mode, once the head X minus its speed passes TickRate, a
                        // shop placement is added for the scoreboard's Locomotive if there is one.
                        if (GetModeSetting().GetGameMode() == GameEngine.GameMode.BotsOnly && !botTurnHandled && ActiveBolt.GetHeadPosition().X - ActiveBolt.GetCurrentSpeed() > GameContext.GetCurrent().TickRate)
                        {
                            Locomotive locomotive = scoreboard.GetPieces().FirstOrDefault(piece => piece is Locomotive) as Locomotive;
                            if (locomotive != null)
                            {
                                AddChild(new ShopPlacement(locomotive, ActiveBolt));
                            }
                        }
                        botTurnHandled = false;
                        refreshPieces = true;
                        // Winning means any stand has stopped or the Locomotive is held by a
                        // Worker; only a change rebuilds the blended layer and reloads the puzzle
                        // board, passing winning to LoadFrom only when the next biome is Option8.
                        bool winning = scoreboard.HasAnyStopped() || scoreboard.GetPieces().FirstOrDefault(piece => piece is Locomotive)?.Parent is Worker;
                        if (isWinning != winning)
                        {
                            isWinning = winning;
                            PuzzleBoard board = GameContext.GetCurrent().GetEntities().Last()?.GetSystem<PuzzleBoard>();
                            if (board != null)
                            {
                                if (BiomeExtensions.NextBiome(CurrentBiome) == Kind.Option8)
                                {
                                    LayerBlendGenerator.BlendedLayer layer = FindJob<LayerBlendGenerator.BlendedLayer>();
                                    if (layer != null)
                                    {
                                        layer.Rebuild(winning);
                                        board.LoadFrom(layer, context.Input.GetMapParts().PeekLast().OffsetX, winning);
                                    }
                                }
                                else
                                {
                                    LayerBlendGenerator.BlendedLayer layer = FindJob<LayerBlendGenerator.BlendedLayer>();
                                    if (layer != null)
                                    {
                                        layer.Rebuild(winning);
                                        board.LoadFrom(layer, context.Input.GetMapParts().PeekLast().OffsetX, false);
                                    }
                                }
                            }
                        }
                        // While all players are ready after the speed timer, the throttle timer
                        // starts, then counts, then on expiry switches to Placing. Any frame that
                        // is not ready stops the throttle timer, so readiness must hold for its
                        // whole length.
                        if (AreAllPlayersReady() && speedTimer.IsExpired)
                        {
                            if (!throttleTimer.IsRunning)
                            {
                                throttleTimer.Start();
                            }
                            else if (!throttleTimer.IsExpired)
                            {
                                throttleTimer.Update(context.Time);
                            }
                            else
                            {
                                SetState(RunState.Placing);
                                SetPaused(true);
                                speedTimer.Start();
                                // On leaving, isWinning is recomputed from stopped stands alone,
                                // and only a win advances the biome; a current biome of Option8 is
                                // left unpaused.
                                isWinning = scoreboard.HasAnyStopped();
                                FinishChanged.Remove(this);
                                if (isWinning)
                                {
                                    AdvanceBiome();
                                }
                                if (CurrentBiome == Kind.Option8)
                                {
                                    SetPaused(false);
                                }
                                scoreboard.ResetStand();
                            }
                        }
                        else
                        {
                            throttleTimer.Stop();
                            speedTimer.ApplyState(context);
                            scoreboard.SetProgress(0f, saveRequested);
                        }
                    }
                    break;
                // Finishing: the run ends once the train is near the final root.
                case RunState.Finishing:
                    ActiveBolt.autoReverse = false;
                    isWinning = false;
                    if (IsBoltNearRoot())
                    {
                        SetIsFinished(true);
                    }
                    break;
                // Placing: every train's brakes are released. In the Option8 biome the final
                // station and a route to a new Hub are built and the state becomes Finishing;
                // otherwise pieces are rebuilt if asked, the speed timer is waited out, the next
                // turn starts and the state becomes Placed.
                case RunState.Placing:
                    ActiveBolt.autoReverse = false;
                    MessagePump.Paused = false;
                    foreach (global::Effects.Train train in Map.Tracks)
                    {
                        train.ReleaseBrakes();
                    }
                    if (CurrentBiome == Kind.Option8)
                    {
                        SetState(RunState.Finishing);
                        RaiseEvent(RunEvent.ResetStreak);
                        PrepareTileBelow();
                        DayTimer.Start();
                        Screens.TileMap lastPart = Map.GetMapParts().Last();
                        SetRootTile(new Hub(null));
                        // The final Hub goes two columns left of the last part's right edge on its
                        // layer row: OffsetX 70 and width 35 give column 103.
                        int end = lastPart.OffsetX + lastPart.GetWidth();
                        Map.PlaceNodeAt(WaitForMapParts(), new GridPoint2(end - 2, lastPart.GetLayer()), false);
                        ActiveBolt.SetNextCell(new GridPoint2(end - 2, lastPart.GetLayer()));
                        Character finalStation = new Character(CurrentBiome);
                        Map.PlaceNode(finalStation, ActiveBolt.GetNextCell().X, ActiveBolt.GetNextCell().Y + 1, false);
                        // The pit wall sits left of the station, and a TrackEnd closes the track
                        // one column right of the Hub.
                        Map.PlaceNode(new PitWallWrapper(finalStation), ActiveBolt.GetNextCell().X - 1, ActiveBolt.GetNextCell().Y + 1, false);
                        Map.PlaceNode(new TrackEnd(), ActiveBolt.GetNextCell().X + 1, ActiveBolt.GetNextCell().Y, false);
                        BuildFinishRoute();
                    }
                    else
                    {
                        if (IsPaused())
                        {
                            base.WaitForMapParts();
                            SetPaused(false);
                        }
                        if (refreshPieces)
                        {
                            // Pieces are cleared only when Retreating asked for it, before the new
                            // turn respawns them in Placed.
                            ClearRefreshFlags(context);
                        }
                        if (speedTimer.IsRunning && !speedTimer.IsExpired)
                        {
                            speedTimer.ApplyState(context);
                        }
                        else
                        {
                            GridPoint2 cell = TrackMap.ToTile(WaitForMapParts().WorldPosition);
                            Character station = Map.GetNodeAtCell(cell.X, cell.Y + 1) as Character;
                            // A Floppy on the root's station sets routeReady before the turn
                            // advances.
                            if (station != null && station.FindChild<Floppy>() != null)
                            {
                                routeReady = true;
                            }
                            PrepareTileBelow();
                            if (CurrentBiome != Kind.Option8)
                            {
                                CompleteTurn();
                                // The next station's marker is shown outside live sessions when
                                // winning or on the Option4 variant.
                                if (isWinning || GetModeSetting().GetVariant() == Contracts.Mode.Option4)
                                {
                                    if (!GetIsLive())
                                    {
                                        GridPoint2 nextCell = TrackMap.ToTile(WaitForMapParts().WorldPosition);
                                        Character nextStation = Map.GetNodeAtCell(nextCell.X, nextCell.Y + 1) as Character;
                                        if (nextStation != null)
                                        {
                                            nextStation.ShowMarker();
                                        }
                                    }
                                }
                            }
                            SetState(RunState.Placed);
                        }
                    }
                    break;
                // Placed: runs once per turn. It starts the day timer when GetTick is above 0 or
                // the head is past X 20, respawns pieces, raises Idle and UpdateSummary around the
                // switch to a paused Waiting, and picks the turn's task once.
                case RunState.Placed:
                    routeReady = false;
                    if (GetTick() > 0 || ActiveBolt.GetHeadPosition().X > 20f)
                    {
                        DayTimer.Start();
                    }
                    RespawnPieces(context);
                    // Idle comes before UpdateSummary because it stores seedSink, which
                    // UpdateSummary gives to the blend generator.
                    RaiseEvent(RunEvent.Idle);
                    SetState(RunState.Waiting);
                    SetPaused(true);
                    RaiseEvent(RunEvent.UpdateSummary);
                    if (!botTurnHandled)
                    {
                        botTurnHandled = true;
                        GetPathLength();
                        // The track-usage task's spacing is level minus 3, so level 12 gives 9.
                        TrackUsageTask.Spacing(TryAdvanceMapPart() - 3);
                        if (!EventQueue.ContainsTask(TrackUsageTask))
                        {
                            EventQueue.AddTask(TrackUsageTask);
                        }
                        GetInputHandler().BeginAction(context, EventQueue.PickTask(GetModeSetting().ForObject(this, ActionIndex), context));
                    }
                    break;
            }
            // After the state case, train power and speed limit follow the unit count and current
            // biome, and a train of 5 or more cars is recorded as a maximum length.
            ActiveBolt.SetPowerClass(context.Input.GetUnits().Count);
            ActiveBolt.SetSpeedLimit(GetDelayFor(context.Input.GetUnits().Count, CurrentBiome));
            UpdateScore(context);
            int cars = ActiveBolt.GetCarCount();
            if (cars >= 5)
            {
                global::Effects.StatisticsUpdate.Schedule(this, StatisticsType.TrainLength, StatisticsCategory.Max, cars, null, null);
            }
        }

        /// <summary>
        /// Brings the train into the root: starts the stop timer, eases the target speed, and once
        /// the head is at the root and the timer has run out, moves to Retreating or back to
        /// Placing. Items are collected only while the train is away from the root.
        /// </summary>
        private void UpdateApproaching(UpdateContext context)
        {
            ActiveBolt.autoReverse = true;
            bool near = Vector3.Distance(WaitForMapParts().WorldPosition, ActiveBolt.GetHeadPosition()) < 4f;
            // A removed root starts the stop timer at once; a connected root starts it when the
            // head first comes within 4 units.
            if (!StopTimer.IsRunning && WaitForMapParts().Removed)
            {
                StopTimer.Start();
                StopTimer.Reset(true);
            }
            else if (!StopTimer.IsRunning & near && WaitForMapParts().ConnectedRail != null)
            {
                // Reaching a connected root scores one level, starts the task action with no task
                // and updates the station there.
                GetPathLength();
                scoreboard.AddLevel(1);
                GridPoint2 cell = TrackMap.ToTile(WaitForMapParts().WorldPosition);
                Character station = Map.GetNodeAtCell(cell.X, cell.Y + 1) as Character;
                StopTimer.Start();
                GetInputHandler().BeginAction(context, null);
                if (station != null && WaitForMapParts().ConnectedRail != null)
                {
                    station.ApplyState(true);
                }
            }
            // Near the root the target speed drops by 0.5 per second of game time down to 0.4;
            // away from it, it rises by 0.9 per second up to 3. Near, 1.0 over a 1/60 frame
            // becomes about 0.992; away, 2.99 becomes 3.005 and is clamped to 3.
            if (near)
            {
                if (ActiveBolt.GetTargetSpeed() >= 0.4f)
                {
                    ActiveBolt.SetTargetSpeed(ActiveBolt.GetTargetSpeed() - 0.5f * (float)context.Time.ElapsedGameTime.TotalSeconds);
                }
                else
                {
                    ActiveBolt.SetTargetSpeed(0.4f);
                }
            }
            else
            {
                ActiveBolt.SetTargetSpeed(ActiveBolt.GetTargetSpeed() + 0.9f * (float)context.Time.ElapsedGameTime.TotalSeconds);
                if (ActiveBolt.GetTargetSpeed() >= 3f)
                {
                    ActiveBolt.SetTargetSpeed(3f);
                }
            }
            StopTimer.ApplyState(context);
            // At the root the train is held at target speed 0 until the stop timer expires.
            if (IsBoltNearRoot())
            {
                ActiveBolt.SetTargetSpeed(0f);
                ActiveBolt.ReleaseBrakes();
                if (StopTimer.IsExpired)
                {
                    StopTimer.Stop();
                    // A connected root outside Biome Option6 counts as a reached station and leads
                    // to Retreating; otherwise the train runs on, the action index rises and the
                    // state returns to Placing, with a missed station logged outside Option6.
                    if (WaitForMapParts().ConnectedRail != null && Biome != Kind.Option6)
                    {
                        SetState(RunState.Retreating);
                        RaiseEvent(RunEvent.ShowHint);
                        speedTimer.Start();
                        foreach (global::Effects.Train train in Map.Tracks)
                        {
                            train.ReleaseBrakes();
                        }
                        ActiveBolt.RecordHeadSpeed();
                        global::Effects.StatisticsUpdate.Schedule(this, StatisticsType.StationReachedEndless, StatisticsCategory.Add, 1f, null, null);
                    }
                    else
                    {
                        ActiveBolt.StartRunning();
                        ActionIndex++;
                        SetState(RunState.Placing);
                        ActiveBolt.RecordHeadSpeed();
                        if (Biome != Kind.Option6)
                        {
                            global::Effects.StatisticsUpdate.Schedule(this, StatisticsType.StationMissedEndless, StatisticsCategory.Add, 1f, null, null);
                        }
                    }
                    SetPaused(true);
                }
            }
            else
            {
                CollectCarriedItems();
            }
        }

        /// <summary>
        /// Lays track from the head car to rootTile one cell at a time, trying three directions per
        /// step and reusing a spare piece; with no direction open it steps back one piece. It stops
        /// at the root or after 200 steps, then calls OnRouteBuilt.
        /// </summary>
        private void BuildFinishRoute()
        {
            HashSet<TrackPiece> visited = new HashSet<TrackPiece>(IdentityComparer<TrackPiece>.Instance);
            TrackPiece current = ActiveBolt.GetHeadCar();
            Vector3 position = current.WorldPosition;
            position.Z = 0f;
            // Target row of the root; steering toward it starts after the first three steps.
            int targetRow = TrackMap.ToTile(rootTile.WorldPosition).Y;
            int steps = 0;
            TrackPiece spare = new TrackPiece();
            Vector3 previousPosition = Vector3.Zero;
            Vector3[] directions = new Vector3[3];
            Loader rng = new Loader(0ul, 0ul);
            bool preferDown = true;
            while (current != rootTile)
            {
                steps++;
                // The first three steps try forward first with a random order for up and down;
                // after that the route turns toward the target row first, and on that row goes
                // forward with preferDown choosing the vertical order. At row 4 with target 7 the
                // order is +Y, +X, −Y.
                if (steps <= 3)
                {
                    directions[0] = new Vector3(1f, 0f, 0f);
                    if (rng.NextBool())
                    {
                        directions[1] = new Vector3(0f, -1f, 0f);
                        directions[2] = new Vector3(0f, 1f, 0f);
                    }
                    else
                    {
                        directions[1] = new Vector3(0f, 1f, 0f);
                        directions[2] = new Vector3(0f, -1f, 0f);
                    }
                }
                else if ((int)position.Y < targetRow)
                {
                    directions[0] = new Vector3(0f, 1f, 0f);
                    directions[1] = new Vector3(1f, 0f, 0f);
                    directions[2] = new Vector3(0f, -1f, 0f);
                }
                else if ((int)position.Y > targetRow)
                {
                    directions[0] = new Vector3(0f, -1f, 0f);
                    directions[1] = new Vector3(1f, 0f, 0f);
                    directions[2] = new Vector3(0f, 1f, 0f);
                }
                else
                {
                    directions[0] = new Vector3(1f, 0f, 0f);
                    if (preferDown)
                    {
                        directions[1] = new Vector3(0f, -1f, 0f);
                        directions[2] = new Vector3(0f, 1f, 0f);
                    }
                    else
                    {
                        directions[1] = new Vector3(0f, 1f, 0f);
                        directions[2] = new Vector3(0f, -1f, 0f);
                    }
                }
                bool placed = false;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 target = position + directions[i];
                    SceneObject node = Map.GetNodeAt(target, false);
                    if (node == null)
                    {
                        node = Map.GetTrackAt(TrackMap.ToTile(target));
                    }
                    // Cells already laid are skipped, so the route doesn't re-enter its own
                    // pieces.
                    if (Enumerable.Contains<SceneObject>(visited, node))
                    {
                        continue;
                    }
                    // Reaching the root connects it to the current piece and places its rail;
                    // current then equals rootTile, which ends the loop.
                    if (node == rootTile)
                    {
                        ((SceneNode)rootTile).Parent = null;
                        Map.TryConnectTrack(rootTile, target, null, current, false);
                        current = rootTile;
                        previousPosition = position;
                        position = target;
                        current.TryPlaceRail(ActiveBolt, false);
                        placed = true;
                        break;
                    }
                    // Anything else at the target is destroyed, node by node, before the spare
                    // track is tried there.
                    while (node != null)
                    {
                        ((SceneNode)node).Parent = null;
                        node.Destroy(false);
                        node = Map.GetNodeAt(target, true);
                    }
                    if (Map.TryConnectTrack(spare, target, null, current, false))
                    {
                        current = spare;
                        previousPosition = position;
                        position = target;
                        spare = new TrackPiece();
                        placed = true;
                        break;
                    }
                }
                // Second try: only empty crater tiles that accept a stone block; a move that
                // changes the column re-rolls preferDown.
                if (!placed)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Vector3 target = position + directions[i];
                        if (Map.GetTrackAt(TrackMap.ToTile(target)) == null && (Map.GetTileAt(TrackMap.ToTile(target)) as CraterTile) != null && Map.CanPlaceOnPart(new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark), target, true, false, null) && Map.TryConnectTrack(spare, target, null, current, false))
                        {
                            current = spare;
                            if ((int)position.X != (int)target.X)
                            {
                                preferDown = rng.NextBool();
                            }
                            previousPosition = position;
                            position = target;
                            spare = new TrackPiece();
                            placed = true;
                            break;
                        }
                    }
                }
                // Dead end: the position goes back one step, the current piece becomes the next
                // spare, and current moves to its start neighbour.
                if (!placed)
                {
                    position = previousPosition;
                    spare = current;
                    current = current.NeighbourAtStart(Map);
                }
                else
                {
                    visited.Add(current);
                }
                // The 200-step cap ends the loop even if the root was not reached; OnRouteBuilt
                // still runs.
                if (steps > 200)
                {
                    break;
                }
            }
            OnRouteBuilt();
        }

        protected virtual void OnRouteBuilt()
        {
        }

        /// <summary>
        /// Speed limit for a player count and biome: 0.05 for 1 or 2 players, 0.08 for 3, 0.1 for 4
        /// and 0.065 otherwise, plus a biome multiple (1 to 4, none for unlisted biomes) of
        /// Train.ComputeResistance(67, players). Option8 replaces all of this with 0.7; 3 players
        /// in Option4 give 0.08 plus three times the resistance.
        /// </summary>
        public static float GetDelayFor(int players, Kind biome)
        {
            float delay = 0.065f;
            switch (players)
            {
                case 1:
                    delay = 0.05f;
                    break;
                case 2:
                    delay = 0.05f;
                    break;
                case 3:
                    delay = 0.08f;
                    break;
                case 4:
                    delay = 0.1f;
                    break;
            }
            float resistance = global::Effects.Train.ComputeResistance(67f, players);
            switch (biome)
            {
                case Kind.Option2:
                    delay += resistance;
                    break;
                case Kind.Option3:
                    delay += resistance * 2f;
                    break;
                case Kind.Option4:
                    delay += resistance * 3f;
                    break;
                case Kind.Option5:
                    delay += resistance * 4f;
                    break;
                case Kind.Option6:
                    delay += resistance * 2f;
                    break;
                case Kind.Option7:
                    delay += resistance * 3f;
                    break;
                case Kind.Option8:
                    delay = 0.7f;
                    break;
            }
            return delay;
        }

        /// <summary>
        /// Removes the station one row above the root with an explosion effect, destroys the nodes
        /// beside it and the root, then hides and locks the three tiles in the station's row; a
        /// root at (40, 6) puts the station at (40, 7).
        /// </summary>
        private void BlowUpStation()
        {
            GridPoint2 cell = TrackMap.ToTile(WaitForMapParts().WorldPosition);
            cell = (GridPoint2)global::Effects.PairFactory.Create<int, int>(cell.X, cell.Y + 1);
            Character station = Map.GetNodeOnTile(cell) as Character;
            AddChild(new global::Effects.ModelExplosion(station.RenderState.GetMesh(), station.WorldPosition, station.Velocity(), station.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
            station.Destroy(false);
            Map.GetNodeAtCell(cell.X + 1, cell.Y - 1).Destroy(false);
            Map.GetNodeAtCell(cell.X - 1, cell.Y - 1)?.Destroy(false);
            Map.GetNodeAtCell(cell.X - 1, cell.Y)?.Destroy(false);
            WaitForMapParts().Destroy(false);
            Map.GetTileAtCell(cell.X + 1, cell.Y).Hidden = true;
            Map.GetTileAtCell(cell.X - 1, cell.Y).Hidden = true;
            Map.GetTileAtCell(cell.X, cell.Y).Hidden = true;
            Map.GetTileAtCell(cell.X + 1, cell.Y).Locked = true;
            Map.GetTileAtCell(cell.X - 1, cell.Y).Locked = true;
            Map.GetTileAtCell(cell.X, cell.Y).Locked = true;
        }

        /// <summary>
        /// False without a scoreboard or while any worker carries a WagonVehicle or a ShopItem
        /// whose GetLayer is false. In replay mode only the continue button counts; otherwise no
        /// dead worker may be inside either button and one must be pressed. Outside replay mode
        /// each call also stores the save button in saveRequested, including calls from
        /// UpdateDisplay.
        /// </summary>
        private bool AreAllPlayersReady()
        {
            if (scoreboard == null)
            {
                return false;
            }
            foreach (Worker worker in Map.GetUnits())
            {
                // Reads as (ShopItem with a false layer) or WagonVehicle, since && binds tighter
                // than ||.
                if (worker.GetCarriedItem() is ShopItem && !(worker.GetCarriedItem() as ShopItem).GetLayer() || worker.GetCarriedItem() is WagonVehicle)
                {
                    return false;
                }
            }
            if (GameContext.EnableReplays)
            {
                bool anyDead = scoreboard.GetContinueButton().FindInside(Map.GetUnits(), worker => worker.IsDead()) != null;
                bool continuePressed = scoreboard.GetContinueButton().IsPressed(Map.GetUnits());
                return !anyDead & continuePressed;
            }
            bool blocked = scoreboard.GetContinueButton().FindInside(Map.GetUnits(), worker => worker.IsDead()) != null
                || scoreboard.GetSaveButton().FindInside(Map.GetUnits(), worker => worker.IsDead()) != null;
            bool continueReady = scoreboard.GetContinueButton().IsPressed(Map.GetUnits());
            bool saveReady = scoreboard.GetSaveButton().IsPressed(Map.GetUnits());
            saveRequested = saveReady;
            // Reads as !blocked && (continueReady | saveReady), since | binds tighter than &&.
            return !blocked && continueReady | saveReady;
        }

        protected virtual void UpdateScore(UpdateContext context)
        {
            // The action counter, shown as the distance, takes GetScore(0).
            base.SetActionCounter(GetScore(0));
        }

        protected virtual void OnSummary(LayerBlendGenerator generator)
        {
        }

        /// <summary>
        /// ResetStreak queues a patch generator and waits on the base map parts for as long as the
        /// generator stays open-ended, even in the Option8 biome; the other events are ignored in
        /// Option8.
        /// </summary>
        protected void RaiseEvent(RunEvent runEvent)
        {
            if (runEvent == RunEvent.ResetStreak)
            {
                PatchLayerGenerator patches = new PatchLayerGenerator();
                while (patches.IsOpenEnded)
                {
                    base.QueueAction(patches);
                    base.WaitForMapParts();
                }
            }
            if (CurrentBiome == Kind.Option8)
            {
                return;
            }
            if (runEvent == RunEvent.Idle)
            {
                // Idle queues a Voronoi generator of SegmentLength with a fresh sink from the mode
                // setting, keeps that sink in seedSink, and calls ModeStore and DifficultyChanged.
                VoronoiGenerator voronoi = new VoronoiGenerator(SegmentLength, false, false);
                voronoi.Rng = GetModeSetting().CreateSink();
                ModeStore.Remove(this);
                seedSink = voronoi.Rng;
                DifficultyChanged.Remove(this);
                ActionQueue.Enqueue(voronoi);
                return;
            }
            if (runEvent == RunEvent.UpdateSummary)
            {
                // When winning, ProgressLevel becomes ActionIndex − 2, so the IsDirty branch sees
                // a difference of exactly 2 and sets streak. In the other branch, ActionIndex 9
                // with ProgressLevel 7 is a streak only when WriteTo returns 1.
                bool streak = false;
                if (GameContext.GetCurrent().GetShowCredits())
                {
                    PlayerProgress playerProgress = ClearJobs();
                    if (isWinning)
                    {
                        playerProgress.ProgressLevel = ActionIndex - 2;
                    }
                    if (!GameContext.GetCurrent().IsDirty)
                    {
                        streak = ActionIndex - playerProgress.ProgressLevel == 2 * playerProgress.WriteTo(GetModeSetting(), CurrentBiome);
                    }
                    else
                    {
                        streak = ActionIndex - playerProgress.ProgressLevel == 2;
                    }
                }
                // One end segment, pushing one Hub for the next CompleteTurn, is shared by both
                // lists: base layers use the next Biome and overlay layers the CurrentBiome, both
                // seeded from ActionIndex.
                ControlBase end = BuildEndSegment();
                LayerBlendGenerator blend = new LayerBlendGenerator(streak, false);
                blend.Size = SegmentLength;
                List<ControlBase> chunks = new List<ControlBase>();
                chunks.AddRange(BuildSegments(Biome, GameMode.ForObject(this, ActionIndex), GetModeSetting().GetVariant()));
                chunks.Add(end);
                blend.BaseLayers = chunks.ToArray();
                chunks.Clear();
                chunks.AddRange(BuildSegments(CurrentBiome, GameMode.ForObject(this, ActionIndex), GetModeSetting().GetVariant()));
                chunks.Add(end);
                blend.OverlayLayers = chunks.ToArray();
                blend.Rng = seedSink;
                OnSummary(blend);
                base.QueueAction(blend);
                return;
            }
            // ShowHint queues a sparse fill of 30 built from the scoreboard's grid for the train
            // and the next biome.
            if (runEvent == RunEvent.ShowHint)
            {
                base.QueueAction(new SparseFillGenerator(30, scoreboard.BuildGrid(ActiveBolt, Biome)));
            }
        }

        /// <summary>
        /// Extends the track one cell past a rail-connected root at X 15 or more: clears and hides
        /// the cell to its right and connects a new track there; if a free tile lies within 6 of
        /// the cell below, three new tracks are tried at its centre.
        /// </summary>
        protected void PrepareTileBelow()
        {
            if (rootTile.ConnectedRail == null || rootTile.WorldPosition.X < 15f)
            {
                return;
            }
            Vector3 position = rootTile.WorldPosition;
            GridPoint2 cell = TrackMap.ToTile(position);
            Map.GetNodeAtCell(cell.X + 1, cell.Y)?.Destroy(true);
            Map.GetTileAtCell(cell.X + 1, cell.Y).Hidden = true;
            Map.TryConnectTrack(new TrackPiece(true, false), position + new Vector3(1f, 0f, 0f), null, rootTile, false);
            GridPoint2 free;
            if (Map.TryFindFreeTile(position + new Vector3(0f, -1f, 0f), CornerPiece, out free, 6, null))
            {
                Vector3 center = Map.GetTileCenter(free);
                Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
                Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
                Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
            }
        }

        /// <summary>
        /// Builds the 3-by-4 chunk that ends each stretch: track, Hub and TrackEnd on row 2, the
        /// station and its wall on row 3, shifted to the right end of a SegmentLength chunk (35 − 3
        /// = 32). Its Hub goes onto endTiles, so each call adds one future root for CompleteTurn.
        /// </summary>
        protected virtual ControlBase BuildEndSegment()
        {
            ControlBase chunk = new ControlBase(3, 4, true, Kind.Option0);
            chunk.ScrollY(2);
            chunk.PlaceContentAt(0, 2, new TrackPiece(true, false));
            chunk.PlaceContentAt(1, 2, new Hub(null));
            chunk.PlaceContentAt(2, 2, new TrackEnd());
            Character station = new Character(CurrentBiome);
            PitWallWrapper wall = new PitWallWrapper(station);
            chunk.PlaceContentAt(0, 3, wall);
            chunk.PlaceContentAt(1, 3, station);
            chunk.TileAt(0, 3).Hidden = false;
            chunk.TileAt(1, 3).Hidden = false;
            chunk.TileAt(2, 3).Hidden = false;
            chunk.IsDirty(true);
            chunk.Overlay.X = (Scalar)(SegmentLength - chunk.Width());
            endTiles.Push(chunk.ContentAt(1, 2) as TrackPiece);
            return chunk;
        }

        /// <summary>
        /// Builds the optional enemy and animal chunks for one biome from rng and difficulty.
        /// Option0 first resolves to Option8, Option7 or Option5 from context flags, and biomes
        /// with no case here yield an empty array; every kept chunk and its tiles take the biome as
        /// kind and style.
        /// </summary>
        public static ControlBase[] BuildSegments(Kind biome, Loader rng, Contracts.Mode difficulty)
        {
            if (biome == Kind.Option0)
            {
                if (GameContext.GetCurrent().GetShowCredits() || GameContext.GetCurrent().GetLogEnabled())
                {
                    biome = Kind.Option8;
                }
                else if (GameContext.GetCurrent().GetAllowTrades())
                {
                    biome = Kind.Option7;
                }
                else
                {
                    biome = Kind.Option5;
                }
            }
            List<ControlBase> segments = new List<ControlBase>();
            ControlBase enemies = null;
            ControlBase animals = null;
            bool noEnemies = false;
            // Enemies are dropped only on the Option4 difficulty with the
            // disableEnemiesOnKidsDifficulty setting on; the Option1, Option2 and Option3 animals
            // are still built then.
            if (difficulty == Contracts.Mode.Option4 && GameContext.GetCurrent().GetSettings().GetBool("disableEnemiesOnKidsDifficulty", false))
            {
                noEnemies = true;
            }
            switch (biome)
            {
                case Kind.Option1:
                {
                    if (!noEnemies)
                    {
                        enemies = new ControlBase(2, 1, true, biome);
                        Bandit first = new Bandit(Kind.Option1);
                        Bandit second = new Bandit(Kind.Option1);
                        // Both bandits get a flock list holding the pair.
                        first.SetFlock(new List<PhysicsBody> { first, second });
                        second.SetFlock(new List<PhysicsBody> { first, second });
                        enemies.AddContentAt(0, 0, first);
                        enemies.AddContentAt(1, 0, second);
                    }
                    // Herd rows are NextIntBelow(3) + 1 with two cows per row; each cow gets the
                    // whole herd list, and cows 2i and 2i+1 fill row i.
                    int rows = rng.NextIntBelow(3) + 1;
                    animals = new ControlBase(2, rows, true, biome);
                    List<PhysicsBody> herd = new List<PhysicsBody>();
                    for (int i = 0; i < rows; i++)
                    {
                        herd.Add(new Cow());
                        herd.Add(new Cow());
                    }
                    for (int i = 0; i < rows; i++)
                    {
                        (herd[2 * i] as Cow).AssignHerd(herd, null);
                        (herd[2 * i + 1] as Cow).AssignHerd(herd, null);
                        animals.AddContentAt(0, i, (SceneObject)herd[2 * i]);
                        animals.AddContentAt(1, i, (SceneObject)herd[2 * i + 1]);
                    }
                    break;
                }
                case Kind.Option3:
                {
                    if (!noEnemies)
                    {
                        enemies = new ControlBase(1, 1, true, biome);
                        enemies.AddContentAt(0, 0, new RockTile(Kind.Option3));
                    }
                    int count = rng.NextIntBelow(3) + 1;
                    animals = new ControlBase(1, count, true, biome);
                    List<PhysicsBody> walruses = new List<PhysicsBody>();
                    for (int i = 0; i < count; i++)
                    {
                        walruses.Add(new Walrus());
                    }
                    for (int i = 0; i < count; i++)
                    {
                        (walruses[i] as Walrus).AssignHerd(walruses, null);
                        animals.AddContentAt(0, i, (SceneObject)walruses[i]);
                    }
                    break;
                }
                case Kind.Option2:
                {
                    if (!noEnemies)
                    {
                        enemies = new ControlBase(2, 1, true, biome);
                        Bandit first = new Bandit(Kind.Option2);
                        Bandit second = new Bandit(Kind.Option2);
                        first.SetFlock(new List<PhysicsBody> { first, second });
                        second.SetFlock(new List<PhysicsBody> { first, second });
                        enemies.AddContentAt(0, 0, first);
                        enemies.AddContentAt(1, 0, second);
                    }
                    int rows = rng.NextIntBelow(3) + 1;
                    animals = new ControlBase(2, rows, true, biome);
                    List<PhysicsBody> camels = new List<PhysicsBody>();
                    for (int i = 0; i < rows; i++)
                    {
                        camels.Add(new CamelCreature(Kind.Option2));
                        camels.Add(new CamelCreature(Kind.Option2));
                    }
                    for (int i = 0; i < rows; i++)
                    {
                        (camels[2 * i] as CamelCreature).SetFollowers(camels, null);
                        (camels[2 * i + 1] as CamelCreature).SetFollowers(camels, null);
                        animals.AddContentAt(0, i, (SceneObject)camels[2 * i]);
                        animals.AddContentAt(1, i, (SceneObject)camels[2 * i + 1]);
                    }
                    break;
                }
                case Kind.Option4:
                {
                    if (!noEnemies)
                    {
                        enemies = new ControlBase(1, 1, true, biome);
                        enemies.SetTile(0, 0, new CraterTile(Kind.Option4, (GridPoint2)global::Effects.PairFactory.Create<int, int>(0, 0), false, 0));
                        enemies.AddContentAt(0, 0, new BlobCreature());
                        // In this biome the ghost chunk is built only when enemies are allowed,
                        // two ghosts per row.
                        int rows = rng.NextIntBelow(1) + 1;
                        animals = new ControlBase(2, rows, true, biome);
                        List<Creature> ghosts = new List<Creature>();
                        for (int i = 0; i < rows; i++)
                        {
                            ghosts.Add(new Ghost());
                            ghosts.Add(new Ghost());
                        }
                        for (int i = 0; i < rows; i++)
                        {
                            animals.AddContentAt(0, i, (SceneObject)ghosts[2 * i]);
                            animals.AddContentAt(1, i, (SceneObject)ghosts[2 * i + 1]);
                        }
                    }
                    break;
                }
                case Kind.Option6:
                {
                    if (!noEnemies)
                    {
                        // One school group on the Option0 or Option4 difficulty, else three; a
                        // group is kept when NextIntBelow(3) is not 1 and holds NextIntInRange(1,
                        // groups + 1) fish placed by index at (i / 2, i % 2), so fish 2 goes to
                        // (1, 0). Each fish gets the school list as it grows.
                        int groups = difficulty == Contracts.Mode.Option0 || difficulty == Contracts.Mode.Option4 ? 1 : 3;
                        for (int group = 0; group < groups; group++)
                        {
                            if (rng.NextIntBelow(3) != 1)
                            {
                                int fishCount = rng.NextIntInRange(1, groups + 1);
                                ControlBase school = new ControlBase(2, 2, true, biome);
                                List<PhysicsBody> fish = new List<PhysicsBody>();
                                for (int i = 0; i < fishCount; i++)
                                {
                                    Pufferfish pufferfish = new Pufferfish();
                                    school.AddContentAt(i / 2, i % 2, pufferfish);
                                    fish.Add(pufferfish);
                                    pufferfish.SetTargets(fish, null);
                                }
                                segments.Add(school);
                            }
                        }
                        // In this biome only the schools are kept, so the enemy and animal chunks
                        // are cleared.
                        enemies = null;
                        animals = null;
                    }
                    break;
                }
            }
            // Each chunk is kept on its own draw of NextIntInRange(0, 2) equal to 1; both draws
            // happen even when a chunk is null.
            bool addEnemies = rng.NextIntInRange(0, 2) == 1;
            bool addAnimals = rng.NextIntInRange(0, 2) == 1;
            if (addEnemies && enemies != null)
            {
                segments.Add(enemies);
            }
            if (addAnimals && animals != null)
            {
                segments.Add(animals);
            }
            foreach (ControlBase segment in segments)
            {
                foreach (WorldObject tile in segment.GetTiles())
                {
                    tile.SetKind(biome);
                }
                segment.Style = biome;
            }
            return segments.ToArray();
        }

        /// <summary>
        /// Finished when flagged, when all wagons are ready, or when a save was requested in
        /// Placed. Crash statistics are logged on the first check that sees a reversed train; with
        /// no train it never reports finished.
        /// </summary>
        public override bool HasFinished()
        {
            if (GetIsFinished())
            {
                return true;
            }
            if (ActiveBolt == null)
            {
                return false;
            }
            if (ActiveBolt.IsReversed() && !crashLogged)
            {
                global::Effects.StatisticsUpdate.Schedule(this, StatisticsType.CrashLocation, StatisticsCategory.Max, GetActionCount(), null, null);
                global::Effects.StatisticsUpdate.Schedule(this, StatisticsType.TrainCrashed, StatisticsCategory.Add, 1f, null, null);
                crashLogged = true;
            }
            if (ActiveBolt.AllWagonsReady())
            {
                return true;
            }
            if (saveRequested && TryAdvance() == RunState.Placed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Submits the overall record, then a per-difficulty record split by live session for
        /// variants Option0 to Option2 only, the train length at 10 or more cars, and distance,
        /// missed-station and best-score values from the first ascending statistics record, the
        /// last two only when above 0. Returns true.
        /// </summary>
        public override bool EndTurn()
        {
            IItemSource source = GameApp.Profiler.GetUserInfo(-1);
            GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecord, new SpawnEntry(source, GetActionCount()));
            if (GetIsLive())
            {
                switch (GetModeSetting().GetVariant())
                {
                    case Contracts.Mode.Option0:
                        GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecordEasy, new SpawnEntry(source, GetActionCount()));
                        break;
                    case Contracts.Mode.Option1:
                        GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecordMedium, new SpawnEntry(source, GetActionCount()));
                        break;
                    case Contracts.Mode.Option2:
                        GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecordHard, new SpawnEntry(source, GetActionCount()));
                        break;
                }
            }
            else
            {
                switch (GetModeSetting().GetVariant())
                {
                    case Contracts.Mode.Option0:
                        GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecordEasyNonHardcore, new SpawnEntry(source, GetActionCount()));
                        break;
                    case Contracts.Mode.Option1:
                        GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecordMediumNonHardcore, new SpawnEntry(source, GetActionCount()));
                        break;
                    case Contracts.Mode.Option2:
                        GameApp.Profiler.SubmitScore(LeaderboardID.EndlessRecordHardNonHardcore, new SpawnEntry(source, GetActionCount()));
                        break;
                }
            }
            int cars = ActiveBolt.GetCarCount();
            if (cars >= 10)
            {
                GameApp.Profiler.SubmitScore(LeaderboardID.LongestTrack, new SpawnEntry(source, cars));
            }
            global::Effects.StatisticsRecord record = GameContext.GetCurrent().GetGameEvents().Find(SortOrder.Ascending);
            int longestRun = (int)record.GetMaximum(StatisticsType.TrackLength, true);
            GameApp.Profiler.SubmitScore(LeaderboardID.RunningDistance, new SpawnEntry(source, longestRun));
            int skipped = (int)record.GetStatisticValue(StatisticsType.StationMissedEndless);
            if (skipped > 0)
            {
                GameApp.Profiler.SubmitScore(LeaderboardID.StationsMissed, new SpawnEntry(source, skipped));
            }
            int bestScore = (int)record.GetMaximum(StatisticsType.MaxDistance, true);
            if (bestScore > 0)
            {
                GameApp.Profiler.SubmitScore(LeaderboardID.EndlessBestScore, new SpawnEntry(source, bestScore));
            }
            return true;
        }

        /// <summary>
        /// Hands back the existing train, ignoring position and owner.
        /// </summary>
        public override global::Effects.Train CreateEntity(Vector3 position, SceneObject owner)
        {
            return ActiveBolt;
        }

        /// <summary>
        /// Score distance: the larger of the head X and 10 + DistanceReached, or that start value
        /// when there is no train. While the zoom level is positive the distance is rounded to the
        /// nearest half, so 12.3 becomes 12.5.
        /// </summary>
        protected override float GetBaseValue()
        {
            int start = 10 + DistanceReached;
            if (ActiveBolt == null)
            {
                return start;
            }
            ActiveBolt.EnsureStarted();
            float distance = Math.Max(ActiveBolt.GetHeadPosition().X, (float)start);
            float scrollSpeed = GameContext.GetCurrent().GetViewManager().ZoomLevel;
            if (scrollSpeed > 0f)
            {
                float blend = scrollSpeed / 45f;
                float rounded = (float)Math.Round((double)(distance * 2f)) / 2f;
                distance = blend * rounded + (1f - blend) * rounded;
            }
            return distance;
        }

        /// <summary>
        /// Turns the first unit's finished ping line into cells by path-finding between each pair
        /// of consecutive nodes and truncating positions to integers. A failed leg adds no cells;
        /// returns null with no line or no cells at all.
        /// </summary>
        private GridPoint2[] GetPingPath()
        {
            PingLine line = Map.GetUnits()[0].GetInteractionMenu().FinishedLine();
            if (line != null)
            {
                List<GridPoint2> path = new List<GridPoint2>();
                Vector3 from = line.GetNodePosition(0);
                for (int i = 1; i < line.NodeCount(); i++)
                {
                    Vector3 to = line.GetNodePosition(i);
                    LinkedList<Vector3> route = Map.Pathfinder.FindPathWithinLimit(new SpawnArea(), from, to, null, 1, -1, true);
                    from = to;
                    if (route != null)
                    {
                        foreach (Vector3 point in route)
                        {
                            path.Add(new GridPoint2((int)point.X, (int)point.Y));
                        }
                    }
                }
                if (path.Count > 0)
                {
                    return path.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Lays track along the ping path, or the train's optimal path, until the root. Fixed
        /// tracks are passed over; an empty cell gets a new connected track, and when that fails or
        /// an unconnected track is already there, the tile is cleared: craters without bridge
        /// support get a material block, rocks and plants are broken down. After the first failure,
        /// later connections pass true as the last argument.
        /// </summary>
        public override void ShowHelp()
        {
            bool connected = true;
            Map.RecomputeOptimalPaths();
            TrackPiece previous = null;
            GridPoint2[] path = GetPingPath() ?? Map.OptimalPaths[ActiveBolt];
            foreach (GridPoint2 cell in path)
            {
                TrackPiece track = Map.GetTrackAt(cell);
                if (track == WaitForMapParts())
                {
                    break;
                }
                if (track == null || !track.IsFixed)
                {
                    if (track == null || track.ConnectedRail == null)
                    {
                        bool existed = track != null;
                        track = new TrackPiece();
                        if (existed || !Map.TryConnectTrack(track, Map.GetTileCenter(cell), Map.GetUnits()[0], previous, !connected))
                        {
                            connected = false;
                            WorldObject tile = Map.GetTileAt(cell);
                            CraterTile crater;
                            if (ObjectLookup.TryCast<CraterTile, WorldObject>(tile, out crater))
                            {
                                if (crater.FindChild<BridgeSupport>() == null)
                                {
                                    tile.Children.ForEach(child => (child as Context)?.Destroy(false));
                                    // The block is kind 0 on a walkable crater kind and kind 1
                                    // otherwise.
                                    Map.CanPlaceOnPart(new MaterialBlock((MaterialBlock.MaterialKind)(BiomeExtensions.IsWalkable(crater.GetKind()) ? 0 : 1), MaterialBlock.WoodType.Dark), crater.WorldPosition, false, false, null);
                                }
                                else
                                {
                                    tile.Children.ForEach(child => (child as Context)?.Destroy(false));
                                }
                            }
                            else
                            {
                                global::Game.Terrain.Rock rock;
                                if (ObjectLookup.TryCast<global::Game.Terrain.Rock, WorldObject>(tile, out rock))
                                {
                                    rock.FindChild<ObjectProperty>()?.ApplyState(true);
                                    rock.FindChild<ObjectProperty>()?.FindChild<MaterialBlock>()?.Destroy(true);
                                    rock.FindChild<MaterialBlock>()?.Destroy(true);
                                }
                                else
                                {
                                    Plant plant;
                                    if (ObjectLookup.TryCast<Plant, WorldObject>(tile, out plant))
                                    {
                                        plant.FindChild<PropertyState>()?.FellTree();
                                        plant.FindChild<MaterialBlock>()?.Destroy(true);
                                    }
                                }
                                tile.Children.ForEach(child => (child as Context)?.Destroy(false));
                            }
                        }
                    }
                    // previous becomes the new track even when its connection failed, so the next
                    // cell connects to it.
                    previous = track;
                }
            }
        }

        /// <summary>
        /// Maps the state to the expected map type; with no map parts yet it is the uniform map.
        /// The Waiting and Retreating types match the Voronoi and sparse fill generators that
        /// RaiseEvent queues on entering those states; Approaching and unlisted states give null.
        /// </summary>
        public override Type GetUnitType()
        {
            if (Map.GetMapParts().GetCount() == 0)
            {
                return typeof(UniformGenerator.UniformMap);
            }
            switch (TryAdvance())
            {
                case RunState.Finishing:
                    return typeof(PlayLevel);
                case RunState.Retreating:
                    return typeof(SparseFillGenerator.FilledMap);
                case RunState.Placing:
                    return typeof(LayerBlendGenerator.BlendedLayer);
                case RunState.Waiting:
                    return typeof(VoronoiGenerator.VoronoiMap);
                case RunState.Approaching:
                    return null;
                case RunState.Starting:
                    return typeof(WeightedGrid);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Per-frame display work: updates the camera, records each active worker's squared
        /// distance to the head during Retreating (also as a local statistic unless remote), and
        /// takes screenshots for a reversed train and, once per pull-back, while pulling back.
        /// </summary>
        protected override void OnFrame(UpdateContext context)
        {
            base.OnFrame(context);
            UpdateDisplay(context);
            if (TryAdvance() == RunState.Retreating && ActiveBolt != null)
            {
                Vector3 head = ActiveBolt.GetHeadPosition();
                foreach (Worker worker in Map.GetUnits())
                {
                    if (worker.IsActive)
                    {
                        float distance = Vector3.DistanceSquared(head, worker.WorldPosition);
                        GameContext.GetCurrent().GetGameEvents().UpdateGlobalMax(StatisticsType.DistanceToTrain, distance);
                        if (!IsRemote())
                        {
                            GameContext.GetCurrent().GetMenuController().SetStatisticIfHigher(StatisticsType.DistanceToTrain, distance);
                        }
                    }
                }
            }
            if (ActiveBolt.IsReversed())
            {
                CaptureScreenshot(true);
            }
            if (IsPullingBack() && !pullbackHandled)
            {
                CaptureScreenshot(false);
                pullbackHandled = true;
            }
        }

        /// <summary>
        /// Sets the camera zoom and the crash-warning mute from the state. In Retreating the zoom
        /// follows the speed timer's elapsed fraction, then 0.99 when everyone is ready, else 1,
        /// and the progress bar shows the throttle fraction; in Placing the zoom shrinks with the
        /// speed timer's remaining fraction. Approaching without a rail at the root changes
        /// nothing.
        /// </summary>
        protected virtual void UpdateDisplay(UpdateContext context)
        {
            switch (TryAdvance())
            {
                case RunState.Waiting:
                    if (!ActiveBolt.IsReversed())
                    {
                        SetScrollSpeed(0f);
                    }
                    ActiveBolt.crashWarningMuted = false;
                    return;
                case RunState.Retreating:
                    ActiveBolt.crashWarningMuted = true;
                    if (speedTimer.IsRunning && !speedTimer.IsExpired)
                    {
                        SetScrollSpeed(speedTimer.GetElapsedFraction());
                    }
                    else if (AreAllPlayersReady() && speedTimer.IsExpired)
                    {
                        SetScrollSpeed(0.99f);
                    }
                    else
                    {
                        SetScrollSpeed(1f);
                    }
                    bool saving = scoreboard.GetSaveButton().IsPressed(Map.GetUnits());
                    if (!throttleTimer.IsRunning)
                    {
                        scoreboard.SetProgress(0f, saving);
                        return;
                    }
                    scoreboard.SetProgress(throttleTimer.GetElapsedFraction(), saving);
                    return;
                case RunState.Approaching:
                    if (rootTile.ConnectedRail != null)
                    {
                        ActiveBolt.crashWarningMuted = true;
                        return;
                    }
                    break;
                case RunState.Placing:
                    pullbackHandled = false;
                    if (speedTimer.IsRunning && !speedTimer.IsExpired)
                    {
                        SetScrollSpeed(0.99f * speedTimer.GetRemainingFraction());
                        return;
                    }
                    SetScrollSpeed(0f);
                    return;
                default:
                    SetScrollSpeed(0f);
                    break;
            }
        }

        /// <summary>
        /// Before the base prepare, a handled context in Placed moves the demo flag into
        /// demoRequested and clears it on the context. Afterwards the scoreboard is redrawn only
        /// when screws, distance or stop force changed, or a reversed train has not been drawn yet;
        /// remote scenes also update the display here.
        /// </summary>
        public override void Prepare(UpdateContext context)
        {
            if (state == RunState.Placed && context.Handled)
            {
                GameContext current = GameContext.GetCurrent();
                demoRequested = current.IsDemo;
                if (demoRequested)
                {
                    current.IsDemo = false;
                }
            }
            base.Prepare(context);
            if (ActiveBolt != null)
            {
                if (lastScrews != scoreboard.GetFreeSpace() || lastDistance != GetActionCounter() || lastStopForce != ActiveBolt.GetStopForce() || !crashShown && ActiveBolt.IsReversed())
                {
                    UpdateScoreboard();
                    lastScrews = scoreboard.GetFreeSpace();
                    lastDistance = GetActionCounter();
                    lastStopForce = ActiveBolt.GetStopForce();
                }
            }
            if (IsRemote())
            {
                UpdateDisplay(context);
            }
        }

        /// <summary>
        /// Zoom level is speed to the fourth power times 60: 0.5 gives 3.75, 0.99 about 57.6 and 1
        /// gives 60. The zoom centre follows the root tile when one is set.
        /// </summary>
        private void SetScrollSpeed(float speed)
        {
            GameContext.GetCurrent().GetViewManager().ZoomLevel = speed * speed * speed * speed * 60f;
            if (rootTile != null)
            {
                GameContext.GetCurrent().GetViewManager().ZoomCenter = rootTile.WorldPosition;
            }
        }

        protected override bool IsMusicAllowed(MusicTheme theme)
        {
            return base.IsMusicAllowed(theme) && !StopTimer.IsRunning;
        }

        /// <summary>
        /// A succeeded task adds one level to the scoreboard; either way the task leaves EventQueue
        /// with its result.
        /// </summary>
        private void OnTaskCompleted(ISceneNode task, bool succeeded)
        {
            if (succeeded)
            {
                scoreboard.AddLevel(1);
            }
            EventQueue.RemoveTask(task, succeeded);
        }

        /// <summary>
        /// Setter handed to the DistanceChanged sender.
        /// </summary>
        private void OnDistanceReached(Context scene, int distance)
        {
            DistanceReached = distance;
        }

        /// <summary>
        /// Metric for the track-usage task; the statistics argument is ignored.
        /// </summary>
        private float GetTrackUsage(IStatisticsTracker statistics)
        {
            return GetPathLength();
        }

        /// <summary>
        /// Events for RaiseEvent: Placed raises Idle then UpdateSummary, reaching a station raises
        /// ShowHint, and the final stage raises ResetStreak.
        /// </summary>
        protected enum RunEvent
        {
            Idle = 0,
            UpdateSummary = 1,
            ShowHint = 2,
            ResetStreak = 3,
        }

        /// <summary>
        /// Turn cycle as used in UpdateFrame: Starting during setup, then Placing, Placed, Waiting,
        /// Approaching, Retreating and Placing again. Approaching returns straight to Placing on a
        /// missed station, and Placing goes to Finishing in the Option8 biome; values travel as
        /// bytes through ModeChanged.
        /// </summary>
        protected enum RunState
        {
            Waiting = 0,
            Approaching = 1,
            Retreating = 2,
            Placing = 3,
            Placed = 4,
            Starting = 5,
            Finishing = 6,
            Recovering = 7,
            Ending = 8,
            Cancelled = 9,
        }
    }
}
