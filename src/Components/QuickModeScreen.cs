/*
 * Runs a single-player quick level. StartGame is called repeatedly and moves loadStep through
 * stages until it returns true. It first queues a uniform start map. For biome Kind.Option8 it
 * then lays out a fixed station chunk and uses BuildTrackToGoal to lay track from the train to the
 * goal. For other biomes it builds chunks (start, animal leaders and herd, an end consist holding
 * goalTile) and queues a voronoi pass. Each frame, UpdateFrame advances the timer and
 * UpdateTrainSpeed sets the train's speed limit. The train, goal and start/end columns are shared
 * state, bound to Senders in Initialize and pushed in Serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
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

namespace Components
{
	public class QuickModeScreen : Effects.LevelBase
	{
		/// <summary>
		/// Both BuildStationChunk and BuildStartChunk assign this field, so whichever runs last
		/// owns it.
		/// </summary>
		private ControlBase stationChunk;
		private ControlBase endChunk;

		/// <summary>
		/// Upper bound on the speed limit while the train accelerates toward a connected goal in
		/// UpdateTrainSpeed.
		/// </summary>
		private const float BOOST_MAX = 2f;
		/// <summary>
		/// These five Senders are created in Initialize and stay null until it runs. Whenever one
		/// of their bound fields is reassigned, Remove(this) is called on the matching Sender right
		/// after.
		/// </summary>
		protected Sender scoreTracker;
		protected Sender pieceBindings;
		protected Sender rowCounter;
		protected Sender columnCounter;
		protected Sender tileBindings;
		/// <summary>
		/// Created in the constructor because Initialize reads its Sampler. Begin is called once
		/// the level is laid out, and its Elapsed value feeds the action counter and the time shown
		/// on the board.
		/// </summary>
		protected TimeTracker seedSource;
		/// <summary>
		/// World X of the first start track. Together with endX it bounds the value GetBaseValue
		/// returns.
		/// </summary>
		protected int startX;
		/// <summary>
		/// Right edge of the level: the last map part's edge on the station path, or the goal's X
		/// on the chunk path.
		/// </summary>
		protected int endX;
		protected global::Effects.Train activePiece;

		/// <summary>
		/// Passed as the length of the UniformGenerator queued at loadStep 1.
		/// </summary>
		private const int START_LENGTH = 20;
		/// <summary>
		/// Used as the Size of the ParallelMapBuilder in BuildMainLevel.
		/// </summary>
		public const int TargetScore = 35;

		/// <summary>
		/// Set at loadStep 1 and read by BuildChunks at loadStep 3 to pick herd row counts, so that
		/// order must hold.
		/// </summary>
		private Loader random;
		private bool stationReported;
		private bool spawnAnimals;
		/// <summary>
		/// Stage of StartGame, from 0 to 7. The stages at 2, 4 and 6 wait on TryAdvance for queued
		/// actions to finish.
		/// </summary>
		private int loadStep;
		private bool reverseReported;
		private TrackPiece goalTile;
		/// <summary>
		/// Filled in column order with eleven pieces per build call, so index 0 is the leftmost.
		/// CreateActivePiece reads indices 0 to 7, and SpawnUnit and SpawnInitialUnits position
		/// relative to index 0.
		/// </summary>
		private List<TrackPiece> startTracks = new List<TrackPiece>();

		public QuickModeScreen(TrackMap map, SaveCode saveCode) : base(map, saveCode)
		{
			AnalyticsId = WagonKind.Quick2;
			seedSource = new TimeTracker(Priority.High);
		}

		/// <summary>
		/// The Senders are pushed before the inherited stores, and Slot is pushed last as a Sender.
		/// </summary>
		public override void Serialize(ref LqBuffer s)
		{
			s.PushAll(scoreTracker, pieceBindings, rowCounter, columnCounter, tileBindings, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Sender)Slot);
		}

		public override int GetPlayerCount() => 1;

		/// <summary>
		/// Returns 0 once goalTile has a connected rail, and -1 until then.
		/// </summary>
		public override int GetTeamCount() => goalTile.ConnectedRail != null ? 0 : -1;

		public override GameEngine.GameMode GetGameMode() => GameEngine.GameMode.Quick;

		/// <summary>
		/// Binds each synced field through getter and setter lambdas that cast the owner to
		/// QuickModeScreen. scoreTracker reuses the timer's Sampler instead of getting a new
		/// Sender.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// The train and the goal track are object references, so FindById is passed for them,
			// unlike the int bindings for startX and endX.
			pieceBindings = NetSerializers.CreateSender<global::Effects.Train>(Priority.High, q => (q as QuickModeScreen).activePiece, (q, value) => (q as QuickModeScreen).activePiece = value, FindById);
			scoreTracker = seedSource.Sampler;
			rowCounter = LqFactory.Create<int>(Priority.High, q => (q as QuickModeScreen).startX, (q, value) => (q as QuickModeScreen).startX = value);
			columnCounter = LqFactory.Create<int>(Priority.High, q => (q as QuickModeScreen).endX, (q, value) => (q as QuickModeScreen).endX = value);
			tileBindings = NetSerializers.CreateSender<TrackPiece>(Priority.High, q => (q as QuickModeScreen).goalTile, (q, value) => (q as QuickModeScreen).goalTile = value, FindById);
		}

		/// <summary>
		/// Takes as the entrance the first tile child in map part 1 that casts to IMovable. The
		/// entrance stays null if none is found. The code indexes part 1, so at least two map parts
		/// must exist.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();

			WorldEntity entrance = null;
			foreach (WorldObject tile in Map.GetMapParts()[1].tiles)
			{
				WorldEntity found;
				if (ObjectLookup.TryCast<WorldEntity, IMovable>(tile.Child, out found))
				{
					entrance = found;
					break;
				}
			}

			Checkpoint = new QuickIntroduction(ActiveLayer, entrance);
			AddChild(Checkpoint);

			// The bot introduction is added only when some unit's Worker state machine is active.
			// It receives the first active unit and the first inactive one.
			if (Map.GetUnits().Any(w => ((ComponentSlot<Worker>)w.stateMachine).IsActive()))
			{
				Goal = new BotIntroduction(Checkpoint, Map.GetUnits().Find(w => ((ComponentSlot<Worker>)w.stateMachine).IsActive()), Map.GetUnits().Find(w => !((ComponentSlot<Worker>)w.stateMachine).IsActive()));
				AddChild(Goal);
			}
		}

		public override void Reset()
		{
			base.Reset();
		}

		/// <summary>
		/// Fills the board with the mode setting and the elapsed time in minutes. The shadow texts
		/// hold the matching labels in upper case. Called from Prepare.
		/// </summary>
		private void LogStatistics()
		{
			string[] values = new string[] { GetModeSetting().ToString(), TimeFormatter.FormatMinutes((int)seedSource.Elapsed) };
			Board.SetTexts(values);
			Board.SetShadowTexts(new string[] { Strings.GetText(Strings.Instance.Seed).ToUpperInvariant(), Strings.GetText(Strings.Instance.Time).ToUpper() });
		}

		/// <summary>
		/// Copies the whole part of the timer's Elapsed value into the action counter each frame.
		/// </summary>
		protected void RefreshSeed(UpdateContext q)
		{
			SetActionCounter((int)seedSource.Elapsed);
		}

		/// <summary>
		/// Returns false while loading and true once the level is ready; with replays enabled it
		/// returns false at once. Because the stage checks run one after another rather than as
		/// else-ifs, several stages can finish in a single call.
		/// </summary>
		public override bool StartGame(EntityManager q, int state, bool done)
		{
			if (GameContext.EnableReplays)
			{
				return false;
			}
			// The base start only runs while loadStep is 0. loadStep stays at 0 until the base
			// call returns true.
			if (loadStep == 0 && base.StartGame(q, state, done))
			{
				loadStep++;
			}
			if (loadStep == 1)
			{
				random = GameMode.ForObject(this, 0);
				Kind biome;
				List<ItemKind> items;
				// The biome and item list are rebuilt from GameMode at every stage that needs them
				// rather than stored between calls.
				GameMode.BuildItemList(out biome, out items);
				SetBiome(biome);
				SetDifficulty(GameMode.GetVariant());
				UniformGenerator generator = new UniformGenerator(Biome, START_LENGTH);
				generator.Kind = Biome;
				generator.Size = 5;
				QueueAction(generator);
				loadStep++;
			}
			if (loadStep == 2 && TryAdvance())
			{
				loadStep++;
			}
			if (loadStep == 3)
			{
				Kind biome;
				List<ItemKind> items;
				GameMode.BuildItemList(out biome, out items);

				// Station path: it finishes inside this stage and returns true without changing
				// loadStep.
				if (biome == Kind.Option8)
				{
					BuildStationChunk();
					PatchLayerGenerator patches = new PatchLayerGenerator();
					patches.PresetGrid = stationChunk;
					// Queues the patch generator and waits for map parts, over and over, until the
					// generator stops reporting IsOpenEnded.
					while (patches.IsOpenEnded)
					{
						QueueAction(patches);
						WaitForMapParts();
					}
					// Needs the eight start tracks that BuildStationChunk has just added.
					CreateActivePiece(GetDelayFor(state), items);
					Screens.TileMap lastPart = Map.GetMapParts().Last();
					goalTile = new TrackPiece();
					tileBindings.Remove(this);
					startX = (int)startTracks[0].WorldPosition.X;
					rowCounter.Remove(this);
					// Example: a last part at OffsetX 40 with width 12 gives endX 52, so the goal
					// goes in column 50.
					endX = lastPart.OffsetX + lastPart.GetWidth();
					columnCounter.Remove(this);
					SpawnInitialUnits();
					seedSource.Begin();
					// The goal and the train's next cell share a cell. The character goes one row
					// below it (Y+1) with its pit wall one column to the left, and a TrackEnd goes
					// one column to the right.
					Map.PlaceNodeAt(goalTile, new GridPoint2(endX - 2, lastPart.GetLayer()), false);
					Map.SetActiveLevel(10);
					activePiece.SetNextCell(new GridPoint2(endX - 2, lastPart.GetLayer()));
					Character character = new Character(Biome);
					Map.PlaceNode(character, activePiece.GetNextCell().X, activePiece.GetNextCell().Y + 1, false);
					Map.PlaceNode(new PitWallWrapper(character), activePiece.GetNextCell().X - 1, activePiece.GetNextCell().Y + 1, false);
					Map.PlaceNode(new TrackEnd(), activePiece.GetNextCell().X + 1, activePiece.GetNextCell().Y, false);
					Map.RecomputeOptimalPaths();
					GameContext.GetCurrent().GetRenderer().PendingFrames = 5;
					// Lays track from the train's head car to the goal cell placed above.
					BuildTrackToGoal();
					return true;
				}
				// Only queues the builder; goalTile and the start tracks are set inside
				// BuildChunks. loadStep 4 waits for the builder to finish.
				BuildMainLevel();
				loadStep++;
			}
			if (loadStep == 4 && TryAdvance())
			{
				loadStep++;
			}
			if (loadStep == 5)
			{
				Kind biome;
				List<ItemKind> items;
				GameMode.BuildItemList(out biome, out items);

				// Replaces the difficulty chosen at loadStep 1 with Mode.Option2 for the chunk
				// path.
				SetDifficulty(Contracts.Mode.Option2);
				CreateActivePiece(GetDelayFor(state), items);
				startX = (int)startTracks[0].WorldPosition.X;
				rowCounter.Remove(this);
				// On this path the right edge is the goal's X, taken from the end chunk.
				endX = (int)goalTile.WorldPosition.X;
				columnCounter.Remove(this);
				SpawnInitialUnits();
				seedSource.Begin();
				activePiece.SetNextCell(new GridPoint2(endX, (int)goalTile.WorldPosition.Y));
				Map.SetActiveLevel(10);
				Map.RecomputeOptimalPaths();
				// Queued after the train and units exist. loadStep 6 waits for it before the load
				// is reported as done.
				VoronoiGenerator voronoi = new VoronoiGenerator(10, false, false);
				voronoi.Rng = GameMode.CreateSink();
				SetStatsKey(CellRules.SetBlockedRules);
				QueueAction(voronoi);
				loadStep++;
			}
			if (loadStep == 6 && TryAdvance())
			{
				loadStep++;
			}
			if (loadStep == 7)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// While the goal is connected, it captures a screenshot every frame and mutes the crash
		/// warning. The reversed statistic is sent at most once per instance and never during a
		/// replay, but the screenshot is captured on every reversed frame.
		/// </summary>
		protected override void OnFrame(UpdateContext q)
		{
			base.OnFrame(q);

			if (goalTile.ConnectedRail != null)
			{
				CaptureScreenshot(true);
				activePiece.crashWarningMuted = true;
			}
			else
			{
				activePiece.crashWarningMuted = false;
			}

			if (activePiece.IsReversed())
			{
				if (!reverseReported && !IsReplayed)
				{
					reverseReported = true;
					GameContext.GetCurrent().GetMenuController().SetStatisticIfHigher(GameEngine.StatisticsType.TrainCrashed, 1f);
				}
				CaptureScreenshot(true);
			}
		}

		/// <summary>
		/// Refreshes the board texts after the base preparation.
		/// </summary>
		public override void Prepare(UpdateContext q)
		{
			base.Prepare(q);

			LogStatistics();
		}

		/// <summary>
		/// Places three obstacles two rows up (Y minus 2) and five to seven columns right of the
		/// first start track. Example: a first track at tile (3,3) gives (8,1), (9,1) and (10,1).
		/// </summary>
		protected override void SpawnInitialUnits()
		{
			GridPoint2 start = TrackMap.ToTile(startTracks[0].WorldPosition);
			PlaceEntity(new Gameplay.Rock(), start.X + 5, start.Y - 2);
			PlaceEntity(new Breakable(), start.X + 6, start.Y - 2);
			PlaceEntity(new Barrel(), start.X + 7, start.Y - 2);
		}

		/// <summary>
		/// Adds 0.01 to the base delay for every player index.
		/// </summary>
		protected override float GetDelayFor(int q)
		{
			return base.GetDelayFor(q) + 0.01f;
		}

		/// <summary>
		/// Registers the new train with the map's tracks, its Sender and this screen before
		/// configuring it. Cars are appended on startTracks 0 to 7, eight pieces, so at least eight
		/// start tracks must already exist.
		/// </summary>
		protected global::Effects.Train CreateActivePiece(float delay, List<ItemKind> items)
		{
			activePiece = new global::Effects.Train(0);
			Map.Tracks.Add(activePiece);
			pieceBindings.Remove(this);
			AddChild(activePiece);
			activePiece.SetTrainClass(Biome);
			activePiece.predictsAhead = false;
			activePiece.brakeAccumulates = false;
			activePiece.boostEnabled = true;
			activePiece.BuildConsist(items);
			for (int i = 0; i <= 7; i++)
			{
				activePiece.TryAppendCar(startTracks[i], true, false);
			}
			activePiece.ScheduleBrakeStop();
			activePiece.SetTrainClass(Biome);
			return activePiece;
		}

		/// <summary>
		/// Walks the train's optimal path and, for each cell without a fixed track and without a
		/// connected rail, tries to connect a new track to the previous one. It returns early when
		/// no optimal paths exist.
		/// </summary>
		public override void ShowHelp()
		{
			bool firstTrack = true;
			Map.RecomputeOptimalPaths();
			if (Map.OptimalPaths.Count == 0)
			{
				return;
			}
			TrackPiece previous = null;
			foreach (GridPoint2 cell in Map.OptimalPaths[activePiece])
			{
				TrackPiece track = Map.GetTrackAt(cell);
				if (track == null || !track.IsFixed)
				{
					if (track == null || track.ConnectedRail == null)
					{
						bool existed = track != null;
						track = new TrackPiece();
						// A cell that already held an unconnected track skips the connect attempt
						// and goes straight to clearing the tile. firstTrack turns false only in
						// that clearing branch.
						if (existed || !Map.TryConnectTrack(track, Map.GetTileCenter(cell), Map.GetUnits()[0], previous, !firstTrack))
						{
							firstTrack = false;
							WorldObject tile = Map.GetTileAt(cell);
							CraterTile crater;
							if (ObjectLookup.TryCast<CraterTile, WorldObject>(tile, out crater))
							{
								if (crater.FindChild<BridgeSupport>() == null)
								{
									tile.Children.ForEach(child => (child as Context)?.SetAwake(false));
									Map.CanPlaceOnPart(new MaterialBlock(BiomeExtensions.IsWalkable(crater.GetKind()) ? MaterialBlock.MaterialKind.Wood : MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark), crater.WorldPosition, false, false, null);
								}
								else
								{
									tile.Children.ForEach(child => (child as Context)?.SetAwake(false));
								}
							}
							else
							{
								Game.Terrain.Rock rock;
								// A rock has its property state applied and its material blocks
								// woken, and a plant is felled. In every clearing case the tile's
								// Context children are then put to sleep.
								if (ObjectLookup.TryCast<Game.Terrain.Rock, WorldObject>(tile, out rock))
								{
									rock.FindChild<ObjectProperty>()?.ApplyState(true);
									rock.FindChild<ObjectProperty>()?.FindChild<MaterialBlock>()?.SetAwake(true);
									rock.FindChild<MaterialBlock>()?.SetAwake(true);
								}
								else
								{
									Plant plant;
									if (ObjectLookup.TryCast<Plant, WorldObject>(tile, out plant))
									{
										plant.FindChild<PropertyState>()?.FellTree();
										plant.FindChild<MaterialBlock>()?.SetAwake(true);
									}
								}
								tile.Children.ForEach(child => (child as Context)?.SetAwake(false));
							}
						}
					}
					// Updated for every non-fixed cell, even when the new piece failed to connect,
					// so the next cell links to it.
					previous = track;
				}
			}
		}

		/// <summary>
		/// Builds a 12 by 5 chunk: the character and its pit wall in row 4, eleven start tracks in
		/// row 3 at columns 1 to 11, and six wood and six stone blocks on tiles (2,2) and (3,2).
		/// </summary>
		private void BuildStationChunk()
		{
			stationChunk = new ControlBase(12, 5, true, Kind.Option0);
			stationChunk.Overlay.X = (Scalar)10;

			int rowIndex = 4;
			stationChunk.ScrollX(3);
			stationChunk.TileAt(3, rowIndex).Locked = false;
			Character character = new Character(Biome);
			stationChunk.PlaceContentAt(2, rowIndex, character);
			stationChunk.PlaceContentAt(1, rowIndex, new PitWallWrapper(character));
			stationChunk.TileAt(2, rowIndex).Hidden = false;
			stationChunk.TileAt(1, rowIndex).Hidden = false;

			for (int column = 1; column <= 11; column++)
			{
				startTracks.Add(new TrackPiece());
				stationChunk.PlaceContentAt(column, rowIndex - 1, startTracks.Last());
			}

			WorldObject woodPile = stationChunk.TileAt(2, rowIndex - 2);
			WorldObject stonePile = stationChunk.TileAt(3, rowIndex - 2);
			for (int i = 0; i < 6; ++i)
			{
				new MaterialBlock(MaterialBlock.MaterialKind.Wood, MaterialBlock.WoodType.Dark) { Parent = woodPile };
				new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark) { Parent = stonePile };
			}
		}

		/// <summary>
		/// Same layout as BuildStationChunk, but without the overlay offset and with a TrackEnd at
		/// column 0 of the track row, rotated by pi.
		/// </summary>
		private void BuildStartChunk()
		{
			stationChunk = new ControlBase(12, 5, true, Kind.Option0);

			int rowIndex = 4;
			stationChunk.ScrollX(3);
			stationChunk.TileAt(3, rowIndex).Locked = false;
			Character character = new Character(Biome);
			stationChunk.PlaceContentAt(2, rowIndex, character);
			stationChunk.PlaceContentAt(1, rowIndex, new PitWallWrapper(character));
			stationChunk.TileAt(2, rowIndex).Hidden = false;
			stationChunk.TileAt(1, rowIndex).Hidden = false;

			TrackEnd trackEnd = new TrackEnd();
			trackEnd.SetVelocity(new Vector3(0f, 0f, MathHelper.Pi));
			stationChunk.PlaceContentAt(0, rowIndex - 1, trackEnd);

			for (int column = 1; column <= 11; column++)
			{
				startTracks.Add(new TrackPiece());
				stationChunk.PlaceContentAt(column, rowIndex - 1, startTracks.Last());
			}

			WorldObject woodPile = stationChunk.TileAt(2, rowIndex - 2);
			WorldObject stonePile = stationChunk.TileAt(3, rowIndex - 2);
			for (int i = 0; i < 6; ++i)
			{
				new MaterialBlock(MaterialBlock.MaterialKind.Wood, MaterialBlock.WoodType.Dark) { Parent = woodPile };
				new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark) { Parent = stonePile };
			}
		}

		/// <summary>
		/// Returns the summed chunk width and appends the chunks in order: start chunk, leaders,
		/// herd, end consist. Biomes without a case here leave leaders and herd null, so only the
		/// start and end chunks are added.
		/// </summary>
		private int BuildChunks(Kind biome, List<ControlBase> chunks)
		{
			int width = 0;

			ConsistBuilder consistBuilder = new ConsistBuilder(Biome, ConsistBuilder.WagonKind.Caboose);

			BuildStartChunk();

			stationChunk.IsDirty(true);
			stationChunk.Overlay.X = (Scalar)2;
			width += stationChunk.Width();

			chunks.Add(stationChunk);

			ControlBase leaders = null;
			ControlBase herd = null;

			switch (biome)
			{
				case Kind.Option1:
					leaders = new ControlBase(2, 1, true, Kind.Option0);
					Bandit bandit1 = new Bandit(Kind.Option1);
					Bandit bandit2 = new Bandit(Kind.Option1);
					bandit1.SetFlock(new List<PhysicsBody>() { bandit1, bandit2 });
					bandit2.SetFlock(new List<PhysicsBody>() { bandit1, bandit2 });

					leaders.AddContentAt(0, 0, bandit1);
					leaders.AddContentAt(1, 0, bandit2);

					// The row count is one more than random.NextIntBelow(3). Each row holds two
					// cows, and every cow gets the same full list as its herd.
					int cowRows = random.NextIntBelow(3) + 1;
					herd = new ControlBase(2, cowRows, true, Kind.Option0);
					List<PhysicsBody> cows = new List<PhysicsBody>();
					for (int i = 0; i < cowRows; i++)
					{
						cows.Add(new Cow());
						cows.Add(new Cow());
					}
					for (int row = 0; row < cowRows; row++)
					{
						(cows[2 * row] as Cow).AssignHerd(cows, null);
						(cows[2 * row + 1] as Cow).AssignHerd(cows, null);
						herd.AddContentAt(0, row, cows[2 * row]);
						herd.AddContentAt(1, row, cows[2 * row + 1]);
					}
					break;
				case Kind.Option3:
					leaders = new ControlBase(1, 1, true, Kind.Option0);

					leaders.AddContentAt(0, 0, new RockTile(Kind.Option3));

					int walrusRows = random.NextIntBelow(3) + 1;
					herd = new ControlBase(1, walrusRows, true, Kind.Option0);
					List<PhysicsBody> walruses = new List<PhysicsBody>();
					for (int i = 0; i < walrusRows; i++)
					{
						walruses.Add(new Walrus());
					}
					for (int row = 0; row < walrusRows; row++)
					{
						(walruses[row] as Walrus).AssignHerd(walruses, null);
						herd.AddContentAt(0, row, walruses[row]);
					}
					break;
				case Kind.Option2:
					leaders = new ControlBase(2, 1, true, Kind.Option0);
					Bandit rider1 = new Bandit(Kind.Option2);
					Bandit rider2 = new Bandit(Kind.Option2);
					leaders.AddContentAt(0, 0, rider1);
					leaders.AddContentAt(1, 0, rider2);

					rider1.SetFlock(new List<PhysicsBody>() { rider1, rider2 });
					rider2.SetFlock(new List<PhysicsBody>() { rider1, rider2 });

					int camelRows = random.NextIntBelow(3) + 1;
					herd = new ControlBase(2, camelRows, true, Kind.Option0);
					List<PhysicsBody> camels = new List<PhysicsBody>();
					for (int i = 0; i < camelRows; i++)
					{
						camels.Add(new CamelCreature(Kind.Option2));
						camels.Add(new CamelCreature(Kind.Option2));
					}
					for (int row = 0; row < camelRows; row++)
					{
						(camels[2 * row] as CamelCreature).SetFollowers(camels, null);
						(camels[2 * row + 1] as CamelCreature).SetFollowers(camels, null);
						herd.AddContentAt(0, row, camels[2 * row]);
						herd.AddContentAt(1, row, camels[2 * row + 1]);
					}
					break;
				case Kind.Option4:
					leaders = new ControlBase(1, 1, true, Kind.Option0);

					// The leader chunk's only tile is replaced by a crater holding a blob
					// creature.
					leaders.SetTile(0, 0, new CraterTile(Kind.Option4, (GridPoint2)PairFactory.Create<int, int>(0, 0), false, 0));
					leaders.AddContentAt(0, 0, new BlobCreature());

					int ghostRows = random.NextIntBelow(1) + 1;
					herd = new ControlBase(2, ghostRows, true, Kind.Option0);
					List<Creature> ghosts = new List<Creature>();
					for (int i = 0; i < ghostRows; i++)
					{
						ghosts.Add(new Ghost());
						ghosts.Add(new Ghost());
					}
					for (int row = 0; row < ghostRows; row++)
					{
						herd.AddContentAt(0, row, ghosts[2 * row]);
						herd.AddContentAt(1, row, ghosts[2 * row + 1]);
					}
					break;
			}

			// Both values are set just above, so the leader and herd chunks are added whenever the
			// biome case created them.
			int leaderCount = 1;
			bool withHerd = true;

			spawnAnimals = withHerd;
			if (leaderCount != 0 && leaders != null)
			{
				chunks.Add(leaders);
				width += leaders.Width();
			}
			if (withHerd && herd != null)
			{
				chunks.Add(herd);
				width += herd.Width();
			}

			// The goal is the track at content (1,1) of the end consist. It is made unselectable
			// so it cannot be picked up.
			endChunk = consistBuilder.BuildConsist(true);
			endChunk.Overlay.X = (Scalar)32;
			endChunk.ScrollY(1);
			endChunk.IsDirty(true);
			goalTile = (TrackPiece)endChunk.ContentAt(1, 1);
			((SceneObject)goalTile).Selectable = false;
			tileBindings.Remove(this);
			width += endChunk.Width();
			chunks.Add(endChunk);

			return width;
		}

		/// <summary>
		/// Sets up the builder with the chunks, size TargetScore and a sink from GameMode, then
		/// queues it. The width BuildChunks returns is not read here.
		/// </summary>
		private void BuildMainLevel()
		{
			SetStatsKey(CellRules.SetDefaults);
			ParallelMapBuilder builder = new ParallelMapBuilder();
			List<ControlBase> chunks = new List<ControlBase>();
			BuildChunks(Biome, chunks);
			builder.Size = TargetScore;
			builder.SetChunks(chunks.ToArray());
			builder.Rng = GameMode.CreateSink();
			builder.SetVerbose(true);
			builder.SetSymmetric(true);
			builder.SetMirrored(true);
			QueueAction(builder);
		}

		/// <summary>
		/// The timer state is applied before RefreshSeed copies it out. The wagon-count statistic
		/// is scheduled only at five or more cars.
		/// </summary>
		protected override void UpdateFrame(UpdateContext q)
		{
			base.UpdateFrame(q);
			seedSource.ApplyState(q);
			UpdateTrainSpeed(q);
			RefreshSeed(q);

			int wagons = activePiece.GetCarCount();
			if (wagons >= 5)
			{
				StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.QuickWagonCount, StatisticsCategory.Max, wagons, null, null);
			}
		}

		/// <summary>
		/// Walks greedily from the head car toward goalTile, trying three directions in priority
		/// order. It takes an unvisited existing track (claiming it for the train) or connects the
		/// spare piece there. The walk stops on reaching the goal or after 200 steps.
		/// </summary>
		private void BuildTrackToGoal()
		{
			HashSet<TrackPiece> visited = new HashSet<TrackPiece>(IdentityComparer<TrackPiece>.Instance);
			TrackPiece current = activePiece.GetHeadCar();
			Vector3 position = current.WorldPosition;
			position.Z = 0f;
			int goalRow = TrackMap.ToTile(goalTile.WorldPosition).Y;
			int steps = 0;
			TrackPiece spare = new TrackPiece();
			Vector3 previousPosition = Vector3.Zero;
			Vector3[] directions = new Vector3[3];
			Loader rng = new Loader(0ul, 0ul);
			bool turnNegative = true;
			while (current != goalTile)
			{
				steps++;
				// For the first three steps it prefers +X, and a random draw orders the two Y
				// turns. After that it steers Y toward the goal row. Example: at row 3 with
				// goalRow 5 the order is +Y, +X, -Y.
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
				else if ((int)position.Y < goalRow)
				{
					directions[0] = new Vector3(0f, 1f, 0f);
					directions[1] = new Vector3(1f, 0f, 0f);
					directions[2] = new Vector3(0f, -1f, 0f);
				}
				else if ((int)position.Y > goalRow)
				{
					directions[0] = new Vector3(0f, -1f, 0f);
					directions[1] = new Vector3(1f, 0f, 0f);
					directions[2] = new Vector3(0f, 1f, 0f);
				}
				else
				{
					directions[0] = new Vector3(1f, 0f, 0f);
					if (turnNegative)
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
				bool moved = false;
				for (int i = 0; i < 3; i++)
				{
					Vector3 next = position + directions[i];
					TrackPiece existing = Map.GetTrackAt(TrackMap.ToTile(next));
					// HashSet.Contains accepts null, and null is never added, so an empty cell
					// passes this check and falls through to the connect attempt.
					if (!visited.Contains(existing))
					{
						if (existing != null)
						{
							current = existing;
							previousPosition = position;
							position = next;
							current.TryPlaceRail(activePiece, false);
							moved = true;
							break;
						}
						if (Map.TryConnectTrack(spare, next, null, current, false))
						{
							current = spare;
							previousPosition = position;
							position = next;
							spare = new TrackPiece();
							moved = true;
							break;
						}
					}
				}
				if (!moved)
				{
					// Fallback: a crater cell without a track that accepts a stone block can take
					// a track. A move along X redraws turnNegative.
					for (int i = 0; i < 3; i++)
					{
						Vector3 next = position + directions[i];
						if (Map.GetTrackAt(TrackMap.ToTile(next)) == null && Map.GetTileAt(TrackMap.ToTile(next)) is CraterTile && Map.CanPlaceOnPart(new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark), next, true, false, null) && Map.TryConnectTrack(spare, next, null, current, false))
						{
							current = spare;
							if ((int)position.X != (int)next.X)
							{
								turnNegative = rng.NextBool();
							}
							previousPosition = position;
							position = next;
							spare = new TrackPiece();
							moved = true;
							break;
						}
					}
				}
				// Dead end: it steps back to the previous position, reuses the current piece as
				// the spare, and continues from the track's start neighbour without marking it
				// visited.
				if (!moved)
				{
					position = previousPosition;
					spare = current;
					current = current.NeighbourAtStart(Map);
				}
				else
				{
					visited.Add(current);
				}

				if (steps > 200)
				{
					break;
				}
			}
		}

		/// <summary>
		/// A Kind.Option8 train is held at 0.7. For other trains the limit depends on whether the
		/// goal is connected to this train.
		/// </summary>
		private void UpdateTrainSpeed(UpdateContext q)
		{
			if (activePiece.GetTrainClass() == Kind.Option8)
			{
				activePiece.SetSpeedLimit(0.7f);
				return;
			}

			if (goalTile.ConnectedRail == activePiece)
			{
				activePiece.autoReverse = true;
				if (HasFinished())
				{
					activePiece.ReleaseBrakes();
					return;
				}
				List<TrackPiece> chain = Map.GetTrackChain(activePiece, null);
				// Near the goal (a chain of five or fewer), the statistic is reported once and the
				// limit slows. Example: 1.0 with a 0.1 s frame drops to 0.95, and the next frame
				// resets it to 1, so it settles near 1.
				if (chain.Count <= 5)
				{
					if (!stationReported)
					{
						StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.StationReachedQuick, StatisticsCategory.Max, 1f, null, null);
						stationReported = true;
						GridPoint2 goal = TrackMap.ToTile(goalTile.WorldPosition);
						Map.GetNodeAtCell(goal.X, goal.Y + 1);
					}
					if (activePiece.GetSpeedLimit() >= 1d)
					{
						activePiece.SetSpeedLimit(activePiece.GetSpeedLimit() - 0.5f * (float)q.Time.ElapsedGameTime.TotalSeconds);
					}
					else
					{
						activePiece.SetSpeedLimit(1f);
					}
				}
				else
				{
					// Otherwise it gains 0.9 per second up to BOOST_MAX. Example: 1.95 after a 0.1
					// s frame would be 2.04 and is clipped to 2.
					activePiece.SetSpeedLimit(activePiece.GetSpeedLimit() + 0.9f * (float)q.Time.ElapsedGameTime.TotalSeconds);

					float maxSpeed = BOOST_MAX;
					if (activePiece.GetTrainClass() == Kind.Option8)
					{
						maxSpeed /= 2.5f;
					}
					if (activePiece.GetSpeedLimit() > maxSpeed)
					{
						activePiece.SetSpeedLimit(maxSpeed);
					}
				}
				// Every track in the train's chain is fixed and made unselectable once the goal is
				// connected.
				foreach (TrackPiece track in chain)
				{
					((SceneObject)track).Selectable = false;
					track.IsFixed = true;
				}
			}
			else
			{
				activePiece.autoReverse = false;
				float speed = 0.065f;
				// The speed follows the input unit count: 0.05, 0.065, 0.1 and 0.12 for one to
				// four units, with 0.065 for any other count. The power class is set to that
				// count.
				switch (q.Input.GetUnits().Count)
				{
					case 1:
						speed = 0.05f;
						break;
					case 2:
						speed = 0.065f;
						break;
					case 3:
						speed = 0.1f;
						break;
					case 4:
						speed = 0.12f;
						break;
				}
				activePiece.SetPowerClass(q.Input.GetUnits().Count);
				activePiece.SetSpeedLimit(speed);
			}
		}

		/// <summary>
		/// Places worker q at the first start track's X plus q, one row below it in Y. Example: a
		/// track at (3,3) and q of 2 gives cell (5,2).
		/// </summary>
		public override Worker SpawnUnit(int q, int r, Controller s)
		{
			Worker worker = new Worker(q, r, s, -1);
			Vector3 start = startTracks[0].WorldPosition;
			GridPoint2 cell = new GridPoint2((int)start.X + q, (int)start.Y - 1);
			PlaceUnit(worker, cell.X, cell.Y);
			return worker;
		}

		/// <summary>
		/// Ignores its arguments and returns the train built by CreateActivePiece.
		/// </summary>
		public override global::Effects.Train CreateEntity(Vector3 q, SceneObject r)
		{
			return activePiece;
		}

		/// <summary>
		/// Keeps the head X plus 4 between startX+10 and endX-9. Example with startX 3 and endX 52:
		/// a head at 20 gives 24, at 2 gives 13, and at 50 gives 43.
		/// </summary>
		protected override float GetBaseValue()
		{
			float minX = startX + 10;
			float maxX = endX - 9;
			return Math.Min(Math.Max(minX, activePiece.GetHeadPosition().X + 4f), maxX);
		}

		/// <summary>
		/// True when the base reports finished, all wagons are ready, or the head is within 0.7 of
		/// the goal. False while no train exists.
		/// </summary>
		public override bool HasFinished()
		{
			if (GetIsFinished())
			{
				return true;
			}
			if (activePiece == null)
			{
				return false;
			}
			if (activePiece.AllWagonsReady())
			{
				return true;
			}
			if (Vector3.Distance(activePiece.GetHeadPosition(), goalTile.WorldPosition) < 0.7f)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Scores are submitted only while the first wagon is not wrecked. The action count goes to
		/// the overall board and the board for the current variant. The car count goes to the
		/// longest-track board at ten or more cars. The return value is that same not-wrecked
		/// check.
		/// </summary>
		public override bool EndTurn()
		{
			if (!activePiece.GetWagonList()[0].IsWrecked())
			{
				IItemSource source = GameApp.Profiler.GetUserInfo(-1);
				GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.QuickRecord, new SpawnEntry(source, GetActionCount()));
				switch (GetModeSetting().GetVariant())
				{
					case Contracts.Mode.Option0:
						GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.QuickRecordEasy, new SpawnEntry(source, GetActionCount()));
						break;
					case Contracts.Mode.Option1:
						GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.QuickRecordMedium, new SpawnEntry(source, GetActionCount()));
						break;
					case Contracts.Mode.Option2:
						GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.QuickRecordHard, new SpawnEntry(source, GetActionCount()));
						break;
				}
				int wagons = activePiece.GetCarCount();
				if (wagons >= 10)
				{
					GameApp.Profiler.SubmitScore(GameEngine.LeaderboardID.LongestTrack, new SpawnEntry(source, wagons));
				}
			}
			return !activePiece.GetWagonList()[0].IsWrecked();
		}

		/// <summary>
		/// Chooses by the number of map parts and the biome: none gives the uniform map,
		/// Kind.Option8 gives PlayLevel, one part gives WeightedGrid, and more give the voronoi
		/// map.
		/// </summary>
		public override Type GetUnitType()
		{
			if (Map.GetMapParts().GetCount() == 0)
			{
				return typeof(UniformGenerator.UniformMap);
			}
			if (Biome == Kind.Option8)
			{
				return typeof(PlayLevel);
			}
			if (Map.GetMapParts().GetCount() == 1)
			{
				return typeof(WeightedGrid);
			}
			return typeof(VoronoiGenerator.VoronoiMap);
		}
	}
}
