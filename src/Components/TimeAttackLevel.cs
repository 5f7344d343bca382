/*
 * Runs a single-player timed train level on top of LevelBase. StartGame builds the opening map
 * over several calls: it picks biomes, queues a uniform generator and then a start section, and
 * finally creates the train and gates. After that, UpdateFrame steps a PlayState machine once per
 * frame. The state machine requests new map sections in pairs (RaiseEvent Start queues a Voronoi
 * generator, Finish queues a layer generator), sets SpeedMultiplier from the round countdown, and
 * eases the train's speed limit toward ComputeSpeed, which reads the static remainingTime that
 * OnFrame copies from RoundClock. UpdateRunning and OnActionCompleted turn hubs the train
 * approaches into item draws, actions on ActiveTool and awarded wagons. Initialize pairs each
 * synced field with a Sender, and the property setters call that Sender's Remove with this level
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Rendering;
using Screens;
using Scripting;
using Statistics;
using Support;
using Wagons;
using Wagons2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using LevelBase = Effects.LevelBase;
using Train = Effects.Train;
using Rock = Gameplay.Rock;

namespace Components
{
	public class TimeAttackLevel : LevelBase
	{
		public const int DefaultSpeed = 7;

		/// <summary>
		/// Sender for StartColumn, built in Initialize with SetStartColumn as its setter.
		/// </summary>
		protected Sender ScoreSync;

		/// <summary>
		/// Sender for CenterGate.
		/// </summary>
		protected Sender TrackSync;

		/// <summary>
		/// Sender for RightGate.
		/// </summary>
		protected Sender CounterSync;

		/// <summary>
		/// Sender for LeftGate.
		/// </summary>
		protected Sender GateSync;

		/// <summary>
		/// Sender for state, carried as a byte.
		/// </summary>
		protected Sender ModeSync;

		/// <summary>
		/// Sender for pendingBlock.
		/// </summary>
		protected Sender BlockSync;

		/// <summary>
		/// Sender for paused.
		/// </summary>
		protected Sender PauseSync;

		/// <summary>
		/// Sender for Board3; its setter also reruns ConfigureBoard on the received train.
		/// </summary>
		protected Sender PieceSync;

		protected Sender OutcomeSync;

		/// <summary>
		/// Sender for SpeedMultiplier, with SetSpeedMultiplier as its setter.
		/// </summary>
		protected Sender DifficultySync;

		/// <summary>
		/// The three gate entities are placed by SpawnInitialUnits at fixed offsets from the first
		/// start track.
		/// </summary>
		protected Breakable CenterGate;

		protected Rock LeftGate;

		protected Barrel RightGate;

		/// <summary>
		/// World X of the first start track, set in StartGame step 5; GetBaseValue uses 10 plus
		/// this as its lower bound.
		/// </summary>
		protected int StartColumn;

		/// <summary>
		/// Stream passed to taskPicker.PickTask when an action begins.
		/// </summary>
		protected Loader MarketRandom;

		/// <summary>
		/// Stream behind every committed item draw in DrawItem.
		/// </summary>
		protected Loader RewardRandom;

		/// <summary>
		/// Scratch stream loaded from RewardRandom for preview draws, so previews never call
		/// PickFrom on RewardRandom itself.
		/// </summary>
		protected Loader DrawRandom;

		/// <summary>
		/// Rng of the most recent Voronoi generator; the following Finish layer generator reuses
		/// it.
		/// </summary>
		private SaveCode.SeedSink seedSink;

		/// <summary>
		/// Width of each queued map section. UpdateRunning also uses it as the distance threshold
		/// that triggers the next section request.
		/// </summary>
		public const int RoundLength = 35;

		private const int StartLength = 20;

		private bool autoPlay;

		/// <summary>
		/// Hub reached while an action was still running. OnActionCompleted prefers it, and
		/// UpdateRunning clears it when the next hub index moves on.
		/// </summary>
		private Hub targetHub;

		/// <summary>
		/// Item whose wagon OnActionCompleted places on a hub.
		/// </summary>
		private ItemKind nextItem;

		/// <summary>
		/// Lowest-valued of the three biomes drawn in StartGame; the start section and first animal
		/// sections use it.
		/// </summary>
		private Kind startBiome;

		/// <summary>
		/// Track piece at cell (2,3) of the start section; PlaceBlockAhead extends the line from
		/// it.
		/// </summary>
		private TrackPiece pendingBlock;

		protected Train Board3;

		/// <summary>
		/// Taken from RoundClock.Sampler in Initialize.
		/// </summary>
		protected Sender ClockSync;

		/// <summary>
		/// Same value as the RoundClock duration; UpdateFrame divides Remaining by 60, so this is
		/// 20 minutes.
		/// </summary>
		public const float TimeLimit = 1200f;

		/// <summary>
		/// Set when a section request goes out. Cleared once TryAdvanceMapPart reports an advance,
		/// or after WaitForMapParts.
		/// </summary>
		private bool paused;

		/// <summary>
		/// Last action counter shown. Together with lastRemainingSeconds it limits HUD refreshes in
		/// Prepare.
		/// </summary>
		private int lastDistance;

		/// <summary>
		/// Count of committed item draws. The first draw swaps itemTable for the full item list.
		/// </summary>
		private int itemDrawCount;

		private TaskPicker taskPicker;

		private ScrollingActionPanel activeTool;

		private MiningSpeedGauge miningGauge;

		private ProjectedSpeedGauge projectedGauge;

		private TimeGauge timeGauge;

		private ValueLabel nextItemLabel;

		private ValueLabel afterNextItemLabel;

		protected Sender BonusSync;

		protected Sender LevelSync;

		protected Sender StreakSync;

		protected Sender TimerSync;

		/// <summary>
		/// Radius passed to Map.TryFindRoute when placing a reward balloon near a reached hub.
		/// </summary>
		private const int SearchRadius = 15;

		/// <summary>
		/// Progress of StartGame across calls, from 0 to 5; step 5 finishes setup.
		/// </summary>
		private int startStep;

		/// <summary>
		/// Frames between SpeedMultiplier recalculations in UpdateFrame.
		/// </summary>
		private const int SpeedUpdateInterval = 600;

		/// <summary>
		/// Starts at 0, so the first eligible frame recalculates at once.
		/// </summary>
		private int speedUpdateTimer;

		/// <summary>
		/// Static copy of RoundClock.Remaining written in OnFrame so the static ComputeSpeed can
		/// read it; all instances share it.
		/// </summary>
		private static float remainingTime;

		/// <summary>
		/// Ensures the score and runs-finished statistics are scheduled only once in HasFinished.
		/// </summary>
		private bool statsReported;

		/// <summary>
		/// Ensures the tender's type effects are applied only once in Prepare.
		/// </summary>
		private bool effectsApplied;

		/// <summary>
		/// Ranges from 1 to 2.5 under the formula in UpdateFrame; copied to every worker in
		/// OnFrame.
		/// </summary>
		protected float SpeedMultiplier = 1f;

		/// <summary>
		/// Indices into hubs that have not yet been handled as reached. Each one is added in
		/// CreateHubSection.
		/// </summary>
		private List<int> freeHubIndices = new List<int>();

		/// <summary>
		/// Hubs in creation order, one for each hub section.
		/// </summary>
		private List<Hub> hubs = new List<Hub>();

		/// <summary>
		/// Highest index FindNextHub has returned; a larger index means the train passed a hub.
		/// </summary>
		private int lastHubIndex = -1;

		/// <summary>
		/// Biomes that map sections can pick from. SelectBiome adds to it and doubles the weight of
		/// each pick.
		/// </summary>
		private WeightedTable<Kind> biomeTable = new WeightedTable<Kind>();

		private WeightedTable<ItemKind> itemTable = new WeightedTable<ItemKind>();

		/// <summary>
		/// Drawn biomes not yet in biomeTable; SelectBiome moves some of them in at set action
		/// indices.
		/// </summary>
		private List<Kind> remainingBiomes = new List<Kind>();

		private Stack<TrackPiece> hubTracks = new Stack<TrackPiece>();

		/// <summary>
		/// The ten track pieces laid along row 3 of the start section.
		/// </summary>
		private List<TrackPiece> startTracks = new List<TrackPiece>();

		private PlayState state = PlayState.Running;

		protected Protocols.Countdown RoundClock = new Protocols.Countdown(1200f, Priority.Low, (Action)null, true);

		/// <summary>
		/// Starts at -1, so the first Prepare call always refreshes the HUD.
		/// </summary>
		private int lastRemainingSeconds = -1;

		/// <summary>
		/// Countdown in frames for RefreshWagons.
		/// </summary>
		private int refreshTimer = 120;

		public TimeAttackLevel(TrackMap map, SaveCode saveCode) : base(map, saveCode)
		{
			taskPicker = new TaskPicker(GameEngine.GameMode.TimeAttack);
			AnalyticsId = WagonKind.TimeAttack2;
		}

		/// <summary>
		/// Setter calls BlockSync's Remove; the sender's own setter in Initialize writes the field
		/// directly and skips this.
		/// </summary>
		private TrackPiece PendingBlock
		{
			get
			{
				return pendingBlock;
			}
			set
			{
				pendingBlock = value;
				BlockSync.Remove(this);
			}
		}

		/// <summary>
		/// Same pattern as PendingBlock: local changes go through ModeSync, while received values
		/// write state directly.
		/// </summary>
		private PlayState State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
				ModeSync.Remove(this);
			}
		}

		/// <summary>
		/// Calls PauseSync's Remove only on an actual change.
		/// </summary>
		private bool IsPaused
		{
			get
			{
				return paused;
			}
			set
			{
				if (value != paused)
				{
					paused = value;
					PauseSync.Remove(this);
				}
			}
		}

		/// <summary>
		/// Registers OnActionCompleted on every panel assigned. BonusSync's setter goes through
		/// this property, so a received panel gets the callback too.
		/// </summary>
		private ScrollingActionPanel ActiveTool
		{
			get
			{
				return activeTool;
			}
			set
			{
				activeTool = value;
				if (activeTool != null)
				{
					ActiveTool.SetOnCompleted(new Action<ISceneNode, bool>(OnActionCompleted));
				}
			}
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(DifficultySync, StreakSync, TimerSync, ClockSync, ScoreSync, TrackSync, CounterSync, GateSync, ModeSync, BlockSync, PauseSync, PieceSync, BonusSync, LevelSync, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Sender)Slot);
		}

		/// <summary>
		/// base.Initialize runs first, then each Sender is paired with a getter and setter on this
		/// level; entity references are resolved through FindById.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			ClockSync = RoundClock.Sampler;
			ScoreSync = LqFactory.Create<int>(Priority.High, context => (context as TimeAttackLevel).StartColumn, SetStartColumn);
			PieceSync = NetSerializers.CreateSender<Train>(Priority.High, context => (context as TimeAttackLevel).Board3, (context, value) =>
			{
				TimeAttackLevel level = context as TimeAttackLevel;
				level.Board3 = value;
				level.ConfigureBoard();
			}, FindById);
			TrackSync = NetSerializers.CreateSender<Breakable>(Priority.High, context => (context as TimeAttackLevel).CenterGate, (context, value) => (context as TimeAttackLevel).CenterGate = value, FindById);
			GateSync = NetSerializers.CreateSender<Rock>(Priority.High, context => (context as TimeAttackLevel).LeftGate, (context, value) => (context as TimeAttackLevel).LeftGate = value, FindById);
			CounterSync = NetSerializers.CreateSender<Barrel>(Priority.High, context => (context as TimeAttackLevel).RightGate, (context, value) => (context as TimeAttackLevel).RightGate = value, FindById);
			BlockSync = NetSerializers.CreateSender<TrackPiece>(Priority.High, context => (context as TimeAttackLevel).pendingBlock, (context, value) => (context as TimeAttackLevel).pendingBlock = value, FindById);
			ModeSync = LqFactory.Create<byte>(Priority.High, context => (byte)(context as TimeAttackLevel).state, (context, value) => (context as TimeAttackLevel).state = (PlayState)value);
			PauseSync = LqFactory.Create<bool>(Priority.High, context => (context as TimeAttackLevel).paused, (context, value) => (context as TimeAttackLevel).paused = value);
			BonusSync = NetSerializers.CreateSender<ScrollingActionPanel>(Priority.High, context => (context as TimeAttackLevel).ActiveTool, (context, value) => (context as TimeAttackLevel).ActiveTool = value, FindById);
			LevelSync = NetSerializers.CreateSender<ProjectedSpeedGauge>(Priority.High, context => (context as TimeAttackLevel).projectedGauge, (context, value) => (context as TimeAttackLevel).projectedGauge = value, FindById);
			TimerSync = NetSerializers.CreateSender<TimeGauge>(Priority.High, context => (context as TimeAttackLevel).timeGauge, (context, value) => (context as TimeAttackLevel).timeGauge = value, FindById);
			StreakSync = NetSerializers.CreateSender<MiningSpeedGauge>(Priority.High, context => (context as TimeAttackLevel).miningGauge, (context, value) => (context as TimeAttackLevel).miningGauge = value, FindById);
			DifficultySync = LqFactory.Create<float>(Priority.High, context => (context as TimeAttackLevel).SpeedMultiplier, SetSpeedMultiplier);
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.TimeAttack;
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
		/// Returns the index of the first hub in creation order that is live, managed, enabled,
		/// empty and still ahead of the train head, or -1 if there is none.
		/// </summary>
		private int FindFreeHub()
		{
			Vector3 head = Board3.GetHeadPosition();
			for (int i = 0; i < hubs.Count; i++)
			{
				Hub hub = hubs[i];
				if (!hub.Removed && hub.Managed && !hub.IsDisabled && hub.GetWagon() == null && head.X < hub.WorldPosition.X)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Like FindFreeHub, but ignores whether the hub is disabled or already has a wagon, so the
		/// index only grows as the head passes hubs.
		/// </summary>
		private int FindNextHub()
		{
			Vector3 head = Board3.GetHeadPosition();
			for (int i = 0; i < hubs.Count; i++)
			{
				Hub hub = hubs[i];
				if (!hub.Removed && hub.Managed && head.X < hub.WorldPosition.X)
				{
					return i;
				}
			}
			return -1;
		}

		public override bool IsAutoPlay()
		{
			return autoPlay;
		}

		public bool ClearJobs()
		{
			return false;
		}

		protected override void OnAttached()
		{
			base.OnAttached();
		}

		/// <summary>
		/// The HUD widgets are created only when isNew. Several of them also have senders that can
		/// assign them.
		/// </summary>
		protected override void AttachChildren(bool isNew)
		{
			base.AttachChildren(isNew);
			if (isNew)
			{
				timeGauge = new TimeGauge();
				AddChild(timeGauge);
				ActiveLayer.AddItem(timeGauge);
				miningGauge = new MiningSpeedGauge();
				AddChild(miningGauge);
				ActiveLayer.AddItem(miningGauge);
				projectedGauge = new ProjectedSpeedGauge(GetModeSetting().GetVariant());
				AddChild(projectedGauge);
				ActiveLayer.AddItem(projectedGauge);
				ActiveTool = new ScrollingActionPanel();
				AddChild(ActiveTool);
				ActiveLayer.AddItem(ActiveTool);
				nextItemLabel = new ValueLabel();
				AddChild(nextItemLabel);
				nextItemLabel.MeasureWidth(0.8f);
				ActiveLayer.AddItem(nextItemLabel);
				afterNextItemLabel = new ValueLabel();
				AddChild(afterNextItemLabel);
				afterNextItemLabel.MeasureWidth(0.6f);
				ActiveLayer.AddItem(afterNextItemLabel);
			}
		}

		/// <summary>
		/// Scans map part 1 for the first tile whose child casts to a movable WorldEntity and gives
		/// it (or null) to TimeIntroduction. A BotIntroduction is added only when some worker's
		/// state machine is active. Map part 1 must exist.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();
			RefreshHud();
			WorldEntity startEntity = null;
			WorldObject[,] tiles = Map.GetMapParts()[1].tiles;
			foreach (WorldObject tile in tiles)
			{
				WorldEntity found;
				if (ObjectLookup.TryCast<WorldEntity, IMovable>(tile.Child, out found))
				{
					startEntity = found;
					break;
				}
			}
			Checkpoint = new TimeIntroduction(ActiveLayer, startEntity);
			AddChild(Checkpoint);
			if (Map.GetUnits().Any(worker => ((ComponentSlot<Worker>)worker.stateMachine).IsActive()))
			{
				Goal = new BotIntroduction(Checkpoint, Map.GetUnits().Find(worker => ((ComponentSlot<Worker>)worker.stateMachine).IsActive()), Map.GetUnits().Find(worker => !((ComponentSlot<Worker>)worker.stateMachine).IsActive()));
				AddChild(Goal);
			}
		}

		/// <summary>
		/// Builds a 12x5 start section. Row 4 holds the character and its wrapper at columns 1 and
		/// 2. Row 3 has a track end at column 0 and ten tracks at columns 1 to 10. Six wood blocks
		/// go on cell (2,2) and six stone blocks on (3,2). Cell (2,3) holds startTracks[1], and it
		/// becomes PendingBlock.
		/// </summary>
		private ControlBase CreateStartSection()
		{
			Biome = startBiome;
			ControlBase section = new ControlBase(12, 5, true, Kind.Option0);
			section.Overlay.X = (Scalar)0;
			section.IsDirty(true);
			section.ScrollX(3);
			int row = 4;
			section.TileAt(1, row).Hidden = false;
			section.TileAt(2, row).Hidden = false;
			Character character = new Character(Biome);
			PitWallWrapper wrapper = new PitWallWrapper(character);
			section.PlaceContentAt(1, row, wrapper);
			section.PlaceContentAt(2, row, character);
			if (!GetIsLive())
			{
				character.ShowMarker();
			}
			section.TileAt(3, row).Locked = false;
			TrackEnd trackEnd = new TrackEnd();
			trackEnd.SetVelocity(new Vector3(0f, 0f, 3.1415927f));
			section.PlaceContentAt(0, row - 1, trackEnd);
			for (int i = 1; i <= 10; i++)
			{
				startTracks.Add(new TrackPiece());
				section.PlaceContentAt(i, row - 1, startTracks.Last());
			}
			WorldObject woodTile = section.TileAt(2, row - 2);
			WorldObject stoneTile = section.TileAt(3, row - 2);
			WorldObject entityTile = section.TileAt(5, row - 3);
			WorldEntity entity = new WorldEntity();
			entity.Parent = entityTile;
			for (int i = 0; i < 6; i++)
			{
				new MaterialBlock(MaterialBlock.MaterialKind.Wood, MaterialBlock.WoodType.Dark).Parent = woodTile;
				new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark).Parent = stoneTile;
			}
			PendingBlock = section.ContentAt(2, 3) as TrackPiece;
			return section;
		}

		/// <summary>
		/// Puts the worker column tiles to the right of the first start track and one row below it.
		/// For example, a track at (1,3) with column 2 gives (3,2). startTracks must already be
		/// filled, which happens in step 3.
		/// </summary>
		public override Worker SpawnUnit(int column, int row, Controller controller)
		{
			Worker worker = new Worker(column, row, controller, -1);
			Vector3 start = startTracks[0].WorldPosition;
			GridPoint2 tile = new GridPoint2((int)start.X + column, (int)start.Y - 1);
			PlaceUnit(worker, tile.X, tile.Y);
			return worker;
		}

		/// <summary>
		/// Each call advances as far as it can. Steps 2 and 4 wait until TryAdvance succeeds, and
		/// only step 5 returns true. Step 0 moves on only when base.StartGame succeeds, but its
		/// draws run on every call that stays at step 0.
		/// </summary>
		public override bool StartGame(EntityManager entities, int index, bool restore)
		{
			if (startStep == 0)
			{
				if (base.StartGame(entities, index, restore))
				{
					startStep++;
				}
				// Each stream comes from the mode setting with its own constant, so the streams
				// are separate.
				MarketRandom = GetModeSetting().ForObject(this, 1541);
				RewardRandom = GetModeSetting().ForObject(this, 25);
				DrawRandom = new Loader();
				Loader random = GetModeSetting().ForObject(this, 123);
				random.NextNonNegativeInt();
				// Draws three different biomes without replacement, so the variant needs at least
				// three.
				List<Kind> biomes = DifficultyExtensions.GetAllBiomes(GetModeSetting().GetVariant());
				remainingBiomes.Add(biomes[random.NextIntBelow(biomes.Count)]);
				biomes.Remove(remainingBiomes[0]);
				remainingBiomes.Add(biomes[random.NextIntBelow(biomes.Count)]);
				biomes.Remove(remainingBiomes[1]);
				remainingBiomes.Add(biomes[random.NextIntBelow(biomes.Count)]);
				biomes.Remove(remainingBiomes[2]);
				// After sorting, the lowest value becomes the start biome. Up to two more with
				// values of 3 or less join biomeTable now. For example, draws 5, 1, 3 sort to 1,
				// 3, 5: 1 starts, 3 is added, and 5 waits in remainingBiomes.
				remainingBiomes.Sort();
				startBiome = remainingBiomes[0];
				remainingBiomes.Remove(startBiome);
				biomeTable.Add(startBiome);
				if ((int)remainingBiomes[0] <= 3)
				{
					biomeTable.Add(remainingBiomes[0]);
					remainingBiomes.Remove(remainingBiomes[0]);
					if ((int)remainingBiomes[0] <= 3)
					{
						biomeTable.Add(remainingBiomes[0]);
						remainingBiomes.Remove(remainingBiomes[0]);
					}
				}
			}
			if (startStep == 1)
			{
				// Queues the first uniform map, StartLength long. The active level is set to its
				// size plus 8, which is 13.
				State = PlayState.Setup;
				UniformGenerator generator = new UniformGenerator(Kind.Option1, StartLength);
				generator.Size = 5;
				Map.SetActiveLevel(generator.Size + 8);
				QueueAction(generator);
				startStep++;
			}
			if (startStep == 2 && base.TryAdvance())
			{
				startStep++;
			}
			if (startStep == 3)
			{
				QueueStartSection();
				startStep++;
			}
			if (startStep == 4 && base.TryAdvance())
			{
				startStep++;
			}
			if (startStep == 5)
			{
				// Couples the train to the first eight start tracks, then lays rail on all ten.
				// The item table starts with three kinds; Tank gets a second entry when any of
				// Option1 to Option4 remains, and SlotMachine is added only when all three
				// conditions hold.
				CreateBoard();
				SpawnInitialUnits();
				for (int i = 0; i <= 7; i++)
				{
					Board3.TryAppendCar(startTracks[i], true, false);
				}
				Board3.ScheduleRefresh(0f);
				foreach (TrackPiece track in startTracks)
				{
					track.TryPlaceRail(Board3, false);
				}
				State = PlayState.Setup;
				StartColumn = (int)startTracks[0].WorldPosition.X;
				ScoreSync.Remove(this);
				IsPaused = false;
				Board3.ReleaseBrakes();
				foreach (ItemKind kind in new ItemKind[] { ItemKind.Box, ItemKind.Crafting, ItemKind.Tank })
				{
					itemTable.Add(kind);
				}
				if (remainingBiomes.Contains(Kind.Option1) || remainingBiomes.Contains(Kind.Option2) || remainingBiomes.Contains(Kind.Option3) || remainingBiomes.Contains(Kind.Option4))
				{
					itemTable.Add(ItemKind.Tank);
				}
				if ((GetModeSetting().GetSeed() & 1u) != 0u && GameContext.GetCurrent().GetSettings().GetBool("SupporterWagon", false) && GameContext.GetUseDebugCamera())
				{
					itemTable.Add(ItemKind.SlotMachine);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// For layer copies and weighted grids, locks three tiles two rows above the spawn row at
		/// the right edge, and locks and hides one tile below it. With 35 columns, the locked
		/// columns are 32, 33 and 34, and the hidden tile is at column 34.
		/// </summary>
		protected override Rendering.LevelBase ProcessJob(Rendering.LevelBase level)
		{
			if (level is ConfigurableLayerGenerator.LayerCopy || level is WeightedGrid)
			{
				int row = level.GetSpawnRadius();
				int column = level.GetColumns() - 2;
				GridPoint2 tile = new GridPoint2(column, row);
				level.GetTiles()[tile.X + 1, tile.Y - 2].Locked = true;
				level.GetTiles()[tile.X, tile.Y - 2].Locked = true;
				level.GetTiles()[tile.X - 1, tile.Y - 2].Locked = true;
				level.GetTiles()[tile.X + 1, tile.Y + 1].Locked = true;
				level.GetTiles()[tile.X + 1, tile.Y + 1].Hidden = true;
			}
			return level;
		}

		/// <summary>
		/// At action indices 5, 3 and 2, a specific waiting biome joins the table before the roll
		/// picks. The picked biome's weight is then doubled.
		/// </summary>
		private void SelectBiome(Scalar roll, int index)
		{
			if (index == 5 && remainingBiomes.Contains(Kind.Option7))
			{
				biomeTable.Add(Kind.Option7);
				remainingBiomes.Remove(Kind.Option7);
			}
			if (index == 3 && remainingBiomes.Contains(Kind.Option5))
			{
				biomeTable.Add(Kind.Option5);
				remainingBiomes.Remove(Kind.Option5);
			}
			if (index == 2 && remainingBiomes.Contains(Kind.Option4))
			{
				biomeTable.Add(Kind.Option4);
				remainingBiomes.Remove(Kind.Option4);
			}
			Biome = biomeTable.Pick(roll);
			biomeTable.ScaleWeight(Biome, Scalar.FromInt(2));
			TerrainStore.Remove(this);
		}

		/// <summary>
		/// Chains the start section with the start biome's animal sections and hub section into one
		/// builder of width RoundLength.
		/// </summary>
		private void QueueStartSection()
		{
			ControlBase startSection = CreateStartSection();
			ParallelMapBuilder builder = new ParallelMapBuilder();
			builder.Size = RoundLength;
			builder.SetChunks(new ControlBase[] { startSection }.Concat(CreateAnimalSections(startBiome, GetModeSetting().ForObject(this, 0))).ToArray());
			builder.Rng = GameMode.CreateSink();
			builder.SetMirrored(true);
			builder.SetLooping(false);
			ModeStore.Remove(this);
			builder.SetVerbose(true);
			builder.SetSymmetric(true);
			builder.Style = Contracts.Mode.Option0;
			QueueAction(builder);
		}

		/// <summary>
		/// Uses the current track count as the train's index, attaches the four starting wagons,
		/// and points the projected gauge at the train. It must run before SpawnInitialUnits and
		/// the TryAppendCar loop in StartGame.
		/// </summary>
		protected virtual Train CreateBoard()
		{
			Board3 = new Train(Map.Tracks.Count());
			PieceSync.Remove(this);
			Map.Tracks.Add(Board3);
			AddChild(Board3);
			Board3.AppendWagon(new LimitedWagon());
			Board3.AppendWagon(new CraftingWagon());
			Board3.AppendWagon(new BoxWagon());
			Board3.AppendWagon(new TankWagon());
			Board3.SetTrainClass(Kind.Option1);
			ConfigureBoard();
			projectedGauge.SetTarget(Board3);
			return Board3;
		}

		/// <summary>
		/// Returns early on null, because PieceSync's setter calls it with whatever train was
		/// received.
		/// </summary>
		private void ConfigureBoard()
		{
			if (Board3 == null)
			{
				return;
			}
			Board3.predictsAhead = true;
			Board3.boostEnabled = true;
			Board3.brakeAccumulates = false;
			Board3.slopeFactor = 1f;
		}

		/// <summary>
		/// Places the rock, breakable and barrel in a row at 5, 6 and 7 tiles right of the first
		/// start track, two rows above it.
		/// </summary>
		protected override void SpawnInitialUnits()
		{
			GridPoint2 tile = TrackMap.ToTile(startTracks[0].WorldPosition);
			LeftGate = new Rock();
			RightGate = new Barrel();
			CenterGate = new Breakable();
			GateSync.Remove(this);
			CounterSync.Remove(this);
			TrackSync.Remove(this);
			PlaceEntity(LeftGate, tile.X + 5, tile.Y - 2);
			PlaceEntity(CenterGate, tile.X + 6, tile.Y - 2);
			PlaceEntity(RightGate, tile.X + 7, tile.Y - 2);
		}

		protected override void OnActionChanged(int index)
		{
		}

		/// <summary>
		/// Board is the base HUD board, not Board3. It shows the mode setting and the distance in
		/// metres. The time gauge receives the remaining seconds truncated to an int.
		/// </summary>
		private void RefreshHud()
		{
			if (Board != null)
			{
				ShapeTimeline[] segments = new ShapeTimeline[]
				{
					Strings.BuildPromptForGroup(GetModeSetting().ToString(), (Controller)null, new ControllerState.Button[0]),
					Strings.BuildPromptForGroup(GetActionCounter().ToString() + "m", (Controller)null, new ControllerState.Button[0])
				};
				Board.SetSegments(segments);
				Board.SetShadowTexts(new string[]
				{
					Strings.GetText(Strings.Instance.Seed).ToUpperInvariant(),
					Strings.GetText(Strings.Instance.Distance).ToUpper()
				});
			}
			if (timeGauge != null)
			{
				int seconds = (int)RoundClock.Remaining;
				timeGauge.RemainingSeconds = seconds;
			}
			if (miningGauge != null)
			{
				miningGauge.MiningRate = SpeedMultiplier;
			}
		}

		/// <summary>
		/// With lookAhead &gt; 0, it simulates lookAhead draws on a cloned table using DrawRandom
		/// and returns the next pick. This previews a later draw without touching itemTable or
		/// RewardRandom. With useRewardRandom, it makes the real draw. Otherwise it previews the
		/// next real draw.
		/// </summary>
		private ItemKind DrawItem(int lookAhead, bool useRewardRandom)
		{
			if (lookAhead > 0)
			{
				DrawRandom.CopyFrom(RewardRandom);
				WeightedTable<ItemKind> table = itemTable.Clone();
				int drawCount = itemDrawCount;
				for (int i = 0; i < lookAhead; i++)
				{
					ItemKind drawn = table.PickFrom(DrawRandom);
					drawCount++;
					UpdateItemTable(ref table, drawn, drawCount);
				}
				return table.PickFrom(DrawRandom);
			}
			if (useRewardRandom)
			{
				return itemTable.PickFrom(RewardRandom);
			}
			DrawRandom.CopyFrom(RewardRandom);
			return itemTable.PickFrom(DrawRandom);
		}

		/// <summary>
		/// The table is passed by ref so that the first draw can replace it with an eleven-entry
		/// list (Mine listed twice). The drawn kind's weight is then doubled, and the five kinds in
		/// the switch are disabled after one draw.
		/// </summary>
		private void UpdateItemTable(ref WeightedTable<ItemKind> table, ItemKind kind, int drawCount)
		{
			if (drawCount == 1)
			{
				table = new WeightedTable<ItemKind>();
				foreach (ItemKind item in new ItemKind[]
				{
					ItemKind.Ghost,
					ItemKind.Supercharger,
					ItemKind.Dynamite,
					ItemKind.Cannon,
					ItemKind.Transformer,
					ItemKind.Mine,
					ItemKind.Mine,
					ItemKind.Box,
					ItemKind.Crafting,
					ItemKind.Tank,
					ItemKind.Brake
				})
				{
					table.Add(item);
				}
			}
			table.ScaleWeight(kind, Scalar.FromInt(2));
			switch (kind)
			{
			case ItemKind.Locomotive:
			case ItemKind.Tank:
			case ItemKind.Brake:
			case ItemKind.Transformer:
			case ItemKind.Cannon:
				table.Disable(kind);
				break;
			}
		}

		/// <summary>
		/// The train class follows the tile kind 9 tiles ahead of the head. A non-natural kind
		/// ahead replaces it, and a non-natural kind 10 tiles behind wins over both.
		/// </summary>
		protected override void UpdateFrame(UpdateContext context)
		{
			base.UpdateFrame(context);
			GridPoint2 ahead;
			GridPoint2 behind = ahead = TrackMap.ToTile(Board3.GetHeadPosition());
			ahead.X += 9;
			behind.X -= 10;
			Kind biome = Map.GetTileAt(ahead).GetKind();
			Kind aheadBiome = Map.GetTileAt(ahead).GetKind();
			Kind behindBiome = Map.GetTileAt(behind).GetKind();
			if (!BiomeExtensions.IsNatural(aheadBiome))
			{
				biome = aheadBiome;
			}
			if (!BiomeExtensions.IsNatural(behindBiome))
			{
				biome = behindBiome;
			}
			if (biome != Board3.GetTrainClass())
			{
				Board3.SetTrainClass(biome);
				if (CenterGate != null)
				{
					CenterGate.SetLayer(biome);
				}
				if (!BiomeExtensions.IsNatural(biome))
				{
					Board3.RefreshWagons();
				}
			}
			bool advanced = base.TryAdvanceMapPart();
			// Any map-part advance this frame clears the outstanding-request flag.
			IsPaused = IsPaused & !advanced;
			RoundClock.ApplyState(context);
			speedUpdateTimer--;
			// Example of the three bands: 20 minutes gives 1.0 and 15 gives 1.5. Between 10 and 15
			// it stays at 1.5. At 10 it is 1.5, rising to 2.5 at 0, so the curve has no jumps.
			if (speedUpdateTimer <= 0 && RoundClock.IsRunning)
			{
				float minutes = RoundClock.Remaining / 60f;
				if (minutes < 0f)
				{
					minutes = 0f;
				}
				if (minutes >= 15f)
				{
					SpeedMultiplier = 1f + 0.5f * (1f - (minutes - 15f) / 5f);
				}
				else if (minutes > 10f)
				{
					SpeedMultiplier = 1.5f;
				}
				else if (minutes <= 10f)
				{
					SpeedMultiplier = 1.5f + (1f - minutes / 10f);
				}
				speedUpdateTimer = SpeedUpdateInterval;
				DifficultySync.Remove(this);
			}
			Board3.autoReverse = false;
			// Flow: Setup goes to Reset, which starts both clocks, queues a Voronoi part and moves
			// to Retry. Each advance then moves Retry to Running, or Resuming to Waiting, and
			// queues a layer part. UpdateRunning sends the state back to Retry or Resuming.
			switch (State)
			{
			case PlayState.Running:
				UpdateRunning(context);
				break;
			case PlayState.Retry:
				if (advanced)
				{
					State = PlayState.Running;
					RaiseEvent(LevelEvent.Finish);
					IsPaused = true;
				}
				break;
			case PlayState.Setup:
				Board3.autoReverse = false;
				foreach (Train train in Map.Tracks)
				{
					train.RefreshWagons();
				}
				if (IsPaused)
				{
					base.WaitForMapParts();
					IsPaused = false;
				}
				PlaceBlockAhead();
				State = PlayState.Reset;
				break;
			case PlayState.Reset:
				DayTimer.Start();
				RaiseEvent(LevelEvent.Start);
				State = PlayState.Retry;
				RoundClock.Start();
				break;
			case PlayState.Resuming:
				if (advanced)
				{
					State = PlayState.Waiting;
					RaiseEvent(LevelEvent.Finish);
					IsPaused = true;
				}
				break;
			case PlayState.Waiting:
				if (!DayTimer.IsRunning)
				{
					Board3.SetTargetSpeed(0f);
					DayTimer.Stop();
				}
				UpdateRunning(context);
				break;
			}
			Board3.SetPowerClass(context.Input.GetUnits().Count);
			// The limit moves toward the target by 0.0015 per frame and snaps to it once within
			// 0.1. For example, a limit of 0.2 and a target of 0.5 gives 0.2015 on the next frame.
			float targetSpeed = ComputeSpeed(context.Input.GetUnits().Count, Board3.GetTender().GetLevel());
			if (targetSpeed - Board3.GetSpeedLimit() > 0.1f)
			{
				Board3.SetSpeedLimit(Board3.GetSpeedLimit() + 0.0015f);
			}
			else if (targetSpeed - Board3.GetSpeedLimit() < -0.1f)
			{
				Board3.SetSpeedLimit(Board3.GetSpeedLimit() - 0.0015f);
			}
			else
			{
				Board3.SetSpeedLimit(targetSpeed);
			}
			PostUpdate(context);
			int carCount = Board3.GetCarCount();
			// Records the car count as a maximum once the train has at least five cars.
			if (carCount >= 5)
			{
				StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.TimeAttackWagons, StatisticsCategory.Max, (float)carCount, null, null);
			}
		}

		/// <summary>
		/// A free hub counts as reached once a rail connects to it. The track end to its right
		/// becomes a track piece, and a reward balloon is placed on a free tile found by a route
		/// search near it. Only the last matching position in this pass is removed from
		/// freeHubIndices.
		/// </summary>
		private void UpdateRunning(UpdateContext context)
		{
			int reachedIndex = -1;
			for (int i = 0; i < freeHubIndices.Count; i++)
			{
				int hubIndex = freeHubIndices[i];
				Hub hub = hubs[hubIndex];
				if (!hub.Removed && hub.Managed && !hub.IsDisabled && hub.ConnectedRail != null)
				{
					reachedIndex = i;
					GridPoint2 tile = TrackMap.ToTile(hub.WorldPosition);
					TrackEnd trackEnd = Map.GetNodeAtCell(tile.X + 1, tile.Y) as TrackEnd;
					if (trackEnd != null)
					{
						trackEnd.Destroy(true);
						Map.PlaceNode(new TrackPiece(true, false), tile.X + 1, tile.Y, false);
					}
					// The search starts one tile right of the hub, or diagonally up-left of that
					// when Y is 1 or more. For a hub at (10,4), it starts at (10,3).
					Vector3 target = new Vector3((float)(tile.X + 1), (float)tile.Y, 0f);
					if (tile.Y >= 1)
					{
						target.Y--;
						target.X--;
					}
					GridPoint2 freeTile;
					if (Map.TryFindRoute(target, null, out freeTile, SearchRadius))
					{
						Balloon balloon = new Balloon();
						balloon.SetState(Flavor.Reward);
						AddChild(balloon);
						Map.PlaceNode(balloon, freeTile.X, freeTile.Y, false);
					}
					if (ActiveTool.GetCurrentAction() != null)
					{
						targetHub = hub;
						ActiveTool.BeginLabeledAction(context, null, null);
					}
				}
			}
			if (reachedIndex >= 0)
			{
				freeHubIndices.RemoveAt(reachedIndex);
			}
			int nextHub = FindNextHub();
			// Passing a hub, or the head car matching targetHub, ends the wait. If no action is
			// running, one item is drawn and committed, and the next two are previewed for the
			// labels.
			if (nextHub > lastHubIndex || (object)Board3.GetHeadCar() == targetHub)
			{
				lastHubIndex = nextHub;
				targetHub = null;
				if (ActiveTool.GetCurrentAction() == null)
				{
					nextItem = DrawItem(0, true);
					itemDrawCount++;
					UpdateItemTable(ref itemTable, nextItem, itemDrawCount);
					ActiveTool.BeginLabeledAction(context, taskPicker.PickTask(MarketRandom, context), WagonNames.GetWagonName(nextItem));
					ItemKind upcoming = DrawItem(0, false);
					ItemKind afterUpcoming = DrawItem(1, false);
					nextItemLabel.SetShadowText(WagonNames.GetWagonName(upcoming));
					afterNextItemLabel.SetShadowText(WagonNames.GetWagonName(afterUpcoming));
				}
			}
			float headX = Board3.GetHeadPosition().X;
			// Distance from the head to the right edge of the last map part. For example, offset
			// 70, width 35 and head X 80 give 25, which is below RoundLength, so another section
			// is requested.
			int distanceLeft = Map.GetMapParts().PeekLast().OffsetX + Map.GetMapParts().PeekLast().GetWidth() - (int)headX;
			if (distanceLeft < 4 && IsPaused)
			{
				base.WaitForMapParts();
				IsPaused = false;
			}
			// When the remaining time falls to the default delay, the level switches to its final
			// phase. Restarting DayTimer begins the end sequence that Waiting checks in
			// UpdateRunning and Prepare.
			if (RoundClock.Remaining <= GetDefaultDelay() && State == PlayState.Running)
			{
				State = PlayState.Waiting;
				DayTimer.Stop();
				DayTimer.Start();
				WeatherTriggered = true;
			}
			if (distanceLeft < RoundLength && !IsPaused)
			{
				RaiseEvent(LevelEvent.Start);
				IsPaused = true;
				if (State == PlayState.Waiting)
				{
					State = PlayState.Resuming;
				}
				else
				{
					State = PlayState.Retry;
				}
			}
		}

		/// <summary>
		/// Base speed depends on player count: 0.05 for one or two players, 0.08 for three, 0.1 for
		/// four, and 0.065 otherwise. Once remainingTime is negative, each second past zero adds
		/// 0.001; before that, the tender level sets the resistance term.
		/// </summary>
		public static float ComputeSpeed(int players, int level)
		{
			float speed = 0.065f;
			switch (players)
			{
			case 1:
				speed = 0.05f;
				break;
			case 2:
				speed = 0.05f;
				break;
			case 3:
				speed = 0.08f;
				break;
			case 4:
				speed = 0.1f;
				break;
			}
			speed += Train.ComputeResistance(67f, players);
			if (remainingTime < 0f)
			{
				speed += Train.ComputeResistance(1400f, players);
				speed += -remainingTime * 0.001f;
			}
			else
			{
				speed += Train.ComputeResistance((float)(200 * level), players);
			}
			return speed;
		}

		/// <summary>
		/// Copies the score at index 0 into the action counter after each frame.
		/// </summary>
		protected virtual void PostUpdate(UpdateContext context)
		{
			base.SetActionCounter(GetScore(0));
		}

		protected override int GetAnalyticsCount()
		{
			// Packs the distance into the low 16 bits and the clock duration into the bits above.
			// A counter of 300 with a duration of 1200 gives 78643500.
			return (GetActionCounter() & 65535) | ((int)RoundClock.Duration << 16);
		}

		/// <summary>
		/// Start creates a fresh sink, saves it in seedSink and enqueues the Voronoi generator
		/// directly. Finish reuses that sink, so a Finish must follow a Start. The biome roll is
		/// seeded from ActionIndex.
		/// </summary>
		private void RaiseEvent(LevelEvent levelEvent)
		{
			if (levelEvent == LevelEvent.Start)
			{
				VoronoiGenerator generator = new VoronoiGenerator(RoundLength, false, false);
				generator.Rng = GetModeSetting().CreateSink();
				ModeStore.Remove(this);
				seedSink = generator.Rng;
				OutcomeSync.Remove(this);
				ActionQueue.Enqueue(generator);
				return;
			}
			if (levelEvent == LevelEvent.Finish)
			{
				ConfigurableLayerGenerator generator = new ConfigurableLayerGenerator(false, true);
				Loader random = GameMode.ForObject(this, ActionIndex);
				SelectBiome(random.NextFloat(), ActionIndex);
				generator.Kind = Biome;
				generator.Size = RoundLength;
				generator.ExtraLayers = CreateAnimalSections(Biome, random).ToArray();
				generator.Rng = seedSink;
				QueueAction(generator);
			}
		}

		/// <summary>
		/// Skips rails that are unconnected or left of X 15. Otherwise it clears and hides the next
		/// cell to the right and connects a new track piece there.
		/// </summary>
		private void ExtendFromRail(TrackPiece rail)
		{
			if (rail.ConnectedRail == null || rail.WorldPosition.X < 15f)
			{
				return;
			}
			Vector3 position = rail.WorldPosition;
			GridPoint2 tile = TrackMap.ToTile(position);
			Map.GetNodeAtCell(tile.X + 1, tile.Y)?.Destroy(true);
			Map.GetTileAtCell(tile.X + 1, tile.Y).Hidden = true;
			Map.TryConnectTrack(new TrackPiece(true, false), position + new Vector3(1f, 0f, 0f), null, rail, false);
		}

		/// <summary>
		/// Searches up to 6 tiles around the cell one step below the pending block, using LeftGate
		/// for the search. Three track pieces are then offered at the found tile's centre.
		/// </summary>
		private void PlaceBlockAhead()
		{
			ExtendFromRail(pendingBlock);
			Vector3 position = pendingBlock.WorldPosition;
			GridPoint2 tile;
			if (Map.TryFindFreeTile(position + new Vector3(0f, -1f, 0f), LeftGate, out tile, 6, null))
			{
				Vector3 center = Map.GetTileCenter(tile);
				Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
				Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
				Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
			}
		}

		/// <summary>
		/// Builds a 3x4 section with track, hub and track end on row 2 and the character on row 3.
		/// The index is recorded before the Add, so it matches the hub's position in hubs. The
		/// overlay X of 32 aligns the section with the right end of a 35-wide part.
		/// </summary>
		private ControlBase CreateHubSection(Scalar offset)
		{
			ControlBase section = new ControlBase(3, 4, true, Kind.Option0);
			section.ScrollY(2);
			section.PlaceContentAt(0, 2, new TrackPiece(true, false));
			Hub hub = new Hub(null);
			freeHubIndices.Add(hubs.Count);
			hubs.Add(hub);
			section.PlaceContentAt(1, 2, hub);
			section.PlaceContentAt(2, 2, new TrackEnd());
			Character character = new Character(Biome);
			PitWallWrapper wrapper = new PitWallWrapper(character);
			section.PlaceContentAt(0, 3, wrapper);
			section.PlaceContentAt(1, 3, character);
			section.TileAt(0, 3).Hidden = false;
			section.TileAt(1, 3).Hidden = false;
			section.TileAt(2, 3).Hidden = false;
			section.IsDirty(true);
			section.Overlay.X = (Scalar)(RoundLength - section.Width());
			hubTracks.Push(section.ContentAt(1, 2) as TrackPiece);
			return section;
		}

		/// <summary>
		/// Only Option1 to Option4 produce leaders and a herd. The random stream is read in a fixed
		/// order: herd rows, then two coin flips that decide whether each group is kept, then the
		/// hub section's float. Every result ends with a hub section.
		/// </summary>
		private ControlBase[] CreateAnimalSections(Kind biome, Loader random)
		{
			List<ControlBase> sections = new List<ControlBase>();
			ControlBase leaders = null;
			ControlBase herd = null;
			switch (biome)
			{
			case Kind.Option1:
			{
				leaders = new ControlBase(2, 1, true, Kind.Option0);
				Bandit first = new Bandit(Kind.Option1);
				Bandit second = new Bandit(Kind.Option1);
				first.SetFlock(new List<PhysicsBody> { first, second });
				second.SetFlock(new List<PhysicsBody> { first, second });
				leaders.AddContentAt(0, 0, first);
				leaders.AddContentAt(1, 0, second);
				int rows = random.NextIntBelow(3) + 1;
				herd = new ControlBase(2, rows, true, Kind.Option0);
				List<PhysicsBody> cows = new List<PhysicsBody>();
				for (int i = 0; i < rows; i++)
				{
					cows.Add(new Cow());
					cows.Add(new Cow());
				}
				for (int i = 0; i < rows; i++)
				{
					(cows[2 * i] as Cow).AssignHerd(cows, null);
					(cows[2 * i + 1] as Cow).AssignHerd(cows, null);
					herd.AddContentAt(0, i, (SceneObject)cows[2 * i]);
					herd.AddContentAt(1, i, (SceneObject)cows[2 * i + 1]);
				}
				break;
			}
			case Kind.Option3:
			{
				leaders = new ControlBase(1, 1, true, Kind.Option0);
				leaders.AddContentAt(0, 0, new RockTile(Kind.Option3));
				int rows = random.NextIntBelow(3) + 1;
				herd = new ControlBase(1, rows, true, Kind.Option0);
				List<PhysicsBody> walruses = new List<PhysicsBody>();
				for (int i = 0; i < rows; i++)
				{
					walruses.Add(new Walrus());
				}
				for (int i = 0; i < rows; i++)
				{
					(walruses[i] as Walrus).AssignHerd(walruses, null);
					herd.AddContentAt(0, i, (SceneObject)walruses[i]);
				}
				break;
			}
			case Kind.Option2:
			{
				leaders = new ControlBase(2, 1, true, Kind.Option0);
				Bandit first = new Bandit(Kind.Option2);
				Bandit second = new Bandit(Kind.Option2);
				first.SetFlock(new List<PhysicsBody> { first, second });
				second.SetFlock(new List<PhysicsBody> { first, second });
				leaders.AddContentAt(0, 0, first);
				leaders.AddContentAt(1, 0, second);
				int rows = random.NextIntBelow(3) + 1;
				herd = new ControlBase(2, rows, true, Kind.Option0);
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
					herd.AddContentAt(0, i, (SceneObject)camels[2 * i]);
					herd.AddContentAt(1, i, (SceneObject)camels[2 * i + 1]);
				}
				break;
			}
			case Kind.Option4:
			{
				leaders = new ControlBase(1, 1, true, Kind.Option0);
				leaders.SetTile(0, 0, new CraterTile(Kind.Option4, (GridPoint2)PairFactory.Create<int, int>(0, 0), false, 0));
				leaders.AddContentAt(0, 0, new BlobCreature());
				int rows = random.NextIntBelow(1) + 1;
				herd = new ControlBase(2, rows, true, Kind.Option0);
				List<Creature> ghosts = new List<Creature>();
				for (int i = 0; i < rows; i++)
				{
					ghosts.Add(new Ghost());
					ghosts.Add(new Ghost());
				}
				for (int i = 0; i < rows; i++)
				{
					herd.AddContentAt(0, i, ghosts[2 * i]);
					herd.AddContentAt(1, i, ghosts[2 * i + 1]);
				}
				break;
			}
			}
			// Each flip keeps its group only when the draw equals 1.
			bool addLeaders = random.NextIntInRange(0, 2) == 1;
			bool addHerd = random.NextIntInRange(0, 2) == 1;
			if (addLeaders && leaders != null)
			{
				sections.Add(leaders);
			}
			if (addHerd && herd != null)
			{
				sections.Add(herd);
			}
			sections.Add(CreateHubSection(random.NextFloat()));
			return sections.ToArray();
		}

		/// <summary>
		/// When the train reports reversed, the score and a finished run are scheduled once. The
		/// level is finished when all wagons report ready.
		/// </summary>
		public override bool HasFinished()
		{
			if (GetIsFinished())
			{
				return true;
			}
			if (Board3 == null)
			{
				return false;
			}
			if (Board3.IsReversed() && !statsReported)
			{
				StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.TimeAttackScore, StatisticsCategory.Max, (float)GetActionCount(), null, null);
				StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.TimeAttackRunsFinished, StatisticsCategory.Add, 1f, null, null);
				statsReported = true;
			}
			return Board3.AllWagonsReady();
		}

		public override bool EndTurn()
		{
			int carCount = Board3.GetCarCount();
			// The longest-track leaderboard accepts only trains of ten or more cars.
			if (carCount >= 10)
			{
				GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.LongestTrack, new SpawnEntry(GameApp.Profiler.GetUserInfo(-1), carCount));
			}
			// The submitted score is the best TimeAttackBestScore found in the game events, not
			// this run's counter.
			int best = (int)GameContext.GetCurrent().GetGameEvents().Find(SortOrder.Descending).GetMaximum(GameEngine.StatisticsType.TimeAttackBestScore, true);
			GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.TimeAttackScore, new SpawnEntry(GameApp.Profiler.GetUserInfo(-1), best));
			return true;
		}

		/// <summary>
		/// Always returns the existing train and ignores the position and source.
		/// </summary>
		public override Train CreateEntity(Vector3 position, SceneObject source)
		{
			return Board3;
		}

		/// <summary>
		/// Takes the head X or 10 past StartColumn, whichever is larger. When zoom is positive, it
		/// blends toward the nearest half unit by zoom/45. For example, head 12.3 at zoom 22.5
		/// gives 0.5 × 12.5 + 0.5 × 12.3 = 12.4.
		/// </summary>
		protected override float GetBaseValue()
		{
			int minimum = 10 + StartColumn;
			if (Board3 == null)
			{
				return minimum;
			}
			Board3.EnsureStarted();
			float value = Math.Max(Board3.GetHeadPosition().X, (float)minimum);
			float tilt = GameContext.GetCurrent().GetViewManager().ZoomLevel;
			if (tilt > 0f)
			{
				float blend = tilt / 45f;
				float rounded = (float)Math.Round((double)(value * 2f)) / 2f;
				value = blend * rounded + (1f - blend) * value;
			}
			return value;
		}

		/// <summary>
		/// Walks Board3's optimal path and tries to lay connected track on each tile without fixed
		/// track. Where connecting fails or an unconnected track already exists, it clears the
		/// tile. A crater without bridge support gets a wood block when walkable and a stone block
		/// otherwise; rocks lose their blocks and plants are felled.
		/// </summary>
		public override void ShowHelp()
		{
			bool first = true;
			Map.RecomputeOptimalPaths();
			if (Map.OptimalPaths.Count == 0)
			{
				return;
			}
			TrackPiece previous = null;
			foreach (GridPoint2 tile in Map.OptimalPaths[Board3])
			{
				TrackPiece track = Map.GetTrackAt(tile);
				if (track == null || !track.IsFixed)
				{
					if (track == null || track.ConnectedRail == null)
					{
						bool existed = track != null;
						track = new TrackPiece();
						if (existed || !Map.TryConnectTrack(track, Map.GetTileCenter(tile), Map.GetUnits()[0], previous, !first))
						{
							first = false;
							WorldObject worldTile = Map.GetTileAt(tile);
							CraterTile crater;
							if (ObjectLookup.TryCast<CraterTile, WorldObject>(worldTile, out crater))
							{
								if (crater.FindChild<BridgeSupport>() == null)
								{
									worldTile.Children.ForEach(child => (child as Context)?.Destroy(false));
									Map.CanPlaceOnPart(new MaterialBlock(BiomeExtensions.IsWalkable(crater.GetKind()) ? MaterialBlock.MaterialKind.Wood : MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark), crater.WorldPosition, false, false, null);
								}
								else
								{
									worldTile.Children.ForEach(child => (child as Context)?.Destroy(false));
								}
							}
							else
							{
								Game.Terrain.Rock rock;
								if (ObjectLookup.TryCast<Game.Terrain.Rock, WorldObject>(worldTile, out rock))
								{
									rock.FindChild<ObjectProperty>()?.ApplyState(true);
									rock.FindChild<ObjectProperty>()?.FindChild<MaterialBlock>()?.Destroy(true);
									rock.FindChild<MaterialBlock>()?.Destroy(true);
								}
								else
								{
									Plant plant;
									if (ObjectLookup.TryCast<Plant, WorldObject>(worldTile, out plant))
									{
										plant.FindChild<PropertyState>()?.FellTree();
										plant.FindChild<MaterialBlock>()?.Destroy(true);
									}
								}
								worldTile.Children.ForEach(child => (child as Context)?.Destroy(false));
							}
						}
					}
					previous = track;
				}
			}
		}

		public override Type GetUnitType()
		{
			// With no map parts yet, the first generator is the uniform one queued in StartGame
			// step 1.
			if (Map.GetMapParts().GetCount() == 0)
			{
				return typeof(UniformGenerator.UniformMap);
			}
			// Maps each state to the generator type expected next; ProcessJob recognises the
			// LayerCopy and WeightedGrid results.
			switch (State)
			{
			case PlayState.Setup:
				return typeof(WeightedGrid);
			case PlayState.Running:
				return typeof(ConfigurableLayerGenerator.LayerCopy);
			case PlayState.Retry:
			case PlayState.Resuming:
				return typeof(VoronoiGenerator.VoronoiMap);
			case PlayState.Waiting:
				return typeof(ConfigurableLayerGenerator.LayerCopy);
			default:
				return null;
			}
		}

		/// <summary>
		/// Publishes remainingTime for ComputeSpeed and pushes SpeedMultiplier to every worker each
		/// frame.
		/// </summary>
		protected override void OnFrame(UpdateContext context)
		{
			base.OnFrame(context);
			remainingTime = RoundClock.Remaining;
			RefreshWagons();
			for (int i = 0; i < context.Input.GetUnits().Count; i++)
			{
				Worker worker = context.Input.GetUnits()[i];
				if (worker != null)
				{
					worker.speedMultiplier = SpeedMultiplier;
				}
			}
			if (Board3.IsReversed())
			{
				CaptureScreenshot(true);
			}
		}

		/// <summary>
		/// Runs once every 121 calls, as the timer counts from 120 down to -1. It sets MaxLevel to
		/// 7 on every wagon except index 0.
		/// </summary>
		private void RefreshWagons()
		{
			refreshTimer--;
			if (refreshTimer < 0)
			{
				refreshTimer = 120;
				for (int i = 1; i < Board3.GetWagons().Count; i++)
				{
					Board3.GetWagons()[i].MaxLevel = 7;
				}
			}
		}

		public override void Prepare(UpdateContext context)
		{
			base.Prepare(context);
			// Refreshes the HUD only when the whole seconds or the distance change.
			if (lastRemainingSeconds != (int)RoundClock.Remaining || GetActionCounter() != lastDistance)
			{
				lastDistance = GetActionCounter();
				lastRemainingSeconds = (int)RoundClock.Remaining;
				RefreshHud();
			}
			// In Waiting, tender effects stop once DayTimer is at or below 7.75, and type effects
			// are applied once after it stops.
			if (State == PlayState.Waiting)
			{
				if (DayTimer.IsRunning && DayTimer.Remaining <= 7.75f)
				{
					Board3.GetTender()?.StopEffects();
				}
				if (!effectsApplied && !DayTimer.IsRunning)
				{
					effectsApplied = true;
					Board3.GetTender()?.ApplyTypeEffects();
				}
			}
		}

		protected override bool IsMusicAllowed(LevelBase.MusicTheme theme)
		{
			return base.IsMusicAllowed(theme);
		}

		private void SetStartColumn(Context context, int value)
		{
			StartColumn = value;
		}

		private void SetSpeedMultiplier(Context context, float value)
		{
			SpeedMultiplier = value;
		}

		/// <summary>
		/// On success, the wagon goes to targetHub if one is set, otherwise to the first free hub
		/// ahead. Its position is shifted left by half its width. The task is removed whether or
		/// not the action succeeded.
		/// </summary>
		private void OnActionCompleted(ISceneNode action, bool succeeded)
		{
			if (succeeded)
			{
				Hub hub = null;
				if (targetHub != null)
				{
					hub = targetHub;
				}
				else
				{
					int index = FindFreeHub();
					if (index >= 0)
					{
						hub = hubs[index];
					}
				}
				if (hub != null)
				{
					WagonBase wagon = WagonBase.Create(nextItem);
					wagon.Position2 = new Vector3(-wagon.RenderState.GetWidth() / 2f, 0f, 0f);
					hub.SetWagon(wagon);
				}
			}
			taskPicker.RemoveTask(action, succeeded);
		}

		private enum LevelEvent
		{
			Start = 0,
			Finish = 1
		}

		/// <summary>
		/// Values are cast to a byte by ModeSync; GetUnitType and the UpdateFrame switch cover
		/// every member.
		/// </summary>
		private enum PlayState
		{
			Setup = 0,
			Running = 1,
			Retry = 2,
			Reset = 3,
			Waiting = 4,
			Resuming = 5
		}
	}
}
