/*
 * Defines a two-player versus level on two mirrored lanes, the second offset SecondLaneRows rows
 * down and ErosionGenerator.Scale columns right. StartGame queues a uniform layer, a start chunk
 * and a finish chunk. It then builds two trains, each with a cannon wagon given the other train,
 * and lays both lanes' start rails, walls and finish barriers before queuing the next erosion
 * section. Each frame, a train that reaches its barrier has its speed limit ramped up, and each
 * train's rail is extended along its optimal path. The level finishes when either train has all
 * wagons ready or either barrier is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Screens
{
	/// <summary>Игра с противником на двух зеркальных полосах</summary>
	public class QuickVersusLevel : Effects.LevelBase
	{
		/// <summary>
		/// These are created in Initialize and exist only after it runs. Each one reads and writes
		/// a single field by casting the context back to QuickVersusLevel.
		/// </summary>
		private Profiles.Sender c_rail_blocker_sync;
		private Profiles.Sender c_player_blocker_sync;
		private Profiles.Sender c_team_count_sync;
		private Profiles.Sender c_player_path_sync;
		private Profiles.Sender c_ai_path_sync;

		/// <summary>Путь игрока</summary>
		private Effects.Train c_player_path;

		/// <summary>Путь второго игрока</summary>
		private Effects.Train c_ai_path;

		/// <summary>
		/// The finish barriers: rail_blocker sits on the player lane and the other on the second
		/// lane, paired with the trains in UpdateFrame.
		/// </summary>
		private Game.Terrain.TrackPiece rail_blocker;
		private Game.Terrain.TrackPiece player_vert_empty_rail_blocker;

		/// <summary>
		/// Set by StackTrain and BuildFinishSection; the position of tile (0,0) in each anchors
		/// every start and finish placement.
		/// </summary>
		private Rendering.ControlBase c_start_chunk;
		private Rendering.ControlBase c_finish_chunk;

		/// <summary>
		/// Cap for the speed limit, which UpdateBlockedTrack raises by one per second of game time.
		/// </summary>
		private const float MaxBlockedSpeed = 2f;
		private const int LayerSize = 20;
		/// <summary>
		/// The second lane lies SecondLaneRows rows down and ErosionGenerator.Scale columns right of the
		/// first, where MergedMap clones the second half's start and finish chunks.
		/// </summary>
		private const int SecondLaneRows = 11;

		/// <inheritdoc />
		public override void Serialize(ref Callbacks.LqBuffer q)
		{
			// The five level-specific senders are pushed ahead of the shared stores and slot.
			q.PushAll(c_rail_blocker_sync, c_player_blocker_sync, c_team_count_sync, c_player_path_sync, c_ai_path_sync,
				MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Profiles.Sender)Slot);
		}

		/// <inheritdoc />
		public override int GetPlayerCount()
		{
			return 2; // 2 игрока
		}

		/// <inheritdoc />
		public override int GetTeamCount()
		{
			return c_team_count;
		}

		/// <inheritdoc />
		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.QuickVSMerged;
		}

		/// <inheritdoc />
		public override void Initialize()
		{
			base.Initialize();
			// The train and barrier senders also receive FindById, which they use to resolve
			// references.
			this.c_team_count_sync = Callbacks.LqFactory.Create<int>(Callbacks.Priority.High, c => (c as QuickVersusLevel).c_team_count, (c, x) => (c as QuickVersusLevel).c_team_count = x);
			this.c_player_path_sync = Statistics.NetSerializers.CreateSender<Effects.Train>(Callbacks.Priority.High, c => (c as QuickVersusLevel).c_player_path, (c, x) => (c as QuickVersusLevel).c_player_path = x, this.FindById);
			this.c_ai_path_sync = Statistics.NetSerializers.CreateSender<Effects.Train>(Callbacks.Priority.High, c => (c as QuickVersusLevel).c_ai_path, (c, x) => (c as QuickVersusLevel).c_ai_path = x, this.FindById);
			this.c_rail_blocker_sync = Statistics.NetSerializers.CreateSender<Game.Terrain.TrackPiece>(Callbacks.Priority.High, c => (c as QuickVersusLevel).rail_blocker, (c, x) => (c as QuickVersusLevel).rail_blocker = x, this.FindById);
			this.c_player_blocker_sync = Statistics.NetSerializers.CreateSender<Game.Terrain.TrackPiece>(Callbacks.Priority.High, c => (c as QuickVersusLevel).player_vert_empty_rail_blocker, (c, x) => (c as QuickVersusLevel).player_vert_empty_rail_blocker = x, this.FindById);
		}
		public QuickVersusLevel(Entities.TrackMap nv, Layout.SaveCode ld) : base(nv, ld)
		{
		}

		/// <summary>
		/// Stays -1 unless the team-count sender writes it.
		/// </summary>
		private int c_team_count = -1;
		/// <summary>Путь, к которому относится каждый юнит</summary>
		private Dictionary<Components.SceneObject, Effects.Train> c_unit_trains = new Dictionary<Components.SceneObject, Effects.Train>(Scripting.IdentityComparer<Components.SceneObject>.Instance);

		/// <summary>Веса типов следующих секций</summary>
		private Profiles.WeightedTable<Contracts.Kind> DelayActPreField = new Profiles.WeightedTable<Contracts.Kind>();

		/// <summary>Начало полосы</summary>
		private Discord.GridPoint2 GetStartCell(int id)
		{
			// Only the chunk origin matters; ids 0 and 2 share the first lane, 1 and 3 the
			// second lane a column further on.
			Vector3 BBH = c_start_chunk.TileAt(0, 0).Position2;
			int xr = (int)BBH.X;
			int yr = (int)BBH.Y;
			Discord.GridPoint2 ret = new Discord.GridPoint2(xr, 0);

			// Example with a chunk origin of (3, 0): id 0 or 2 gives (13, 0), id 1 or 3 gives (14
			// + Scale, 12), and any other id returns (3, 0) with the chunk's y dropped.
			switch(id)
			{
				case 0: return ret + new Discord.GridPoint2(10, yr);
				// For yr = 0 this gives row 12, one row inside the second lane's track row 11.
				case 1: return ret + new Discord.GridPoint2(11 + Layout.ErosionGenerator.Scale, SecondLaneRows + yr + 1);
				case 2: return ret + new Discord.GridPoint2(10, yr);
				case 3: return ret + new Discord.GridPoint2(11 + Layout.ErosionGenerator.Scale, SecondLaneRows + yr + 1);
			}
			return ret;
		}

		/// <inheritdoc />
		public override Gameplay.Worker SpawnUnit(int x, int y, Callbacks.Controller controller)
		{
			Gameplay.Worker pk = new Gameplay.Worker(x, y, controller, -1);
			// The x argument serves as the start-cell id and y is not used, so units 0 and 2 start
			// on the first lane and 1 and 3 on the second.
			Discord.GridPoint2 OH = this.GetStartCell(x);
			this.PlaceUnit(pk, OH.X, OH.Y);
			return pk;
		}

		/// <inheritdoc />
		public override bool StartGame(Components.EntityManager q, int r, bool s)
		{
			base.StartGame(q, r, s);
			// Until OnActionChanged adds more, this is the only kind that can be picked.
			DelayActPreField.Add(Contracts.Kind.Option1, 1f);
			Layout.UniformGenerator rail_layer = new Layout.UniformGenerator(Biome, LayerSize);
			// The start row must lie in the 10-row halves the erosion generator builds after it.
			rail_layer.Level = 7;
			Map.SetActiveLevel(25);
			rail_layer.Size = LayerSize;
			// The uniform layer, start chunk and finish chunk are queued and waited on in turn,
			// before their tile positions are read below.
			this.QueueAction(rail_layer);
			WaitForMapParts();
			this.StackTrain();
			WaitForMapParts();
			BuildFinishSection();
			WaitForMapParts();

			// World position of the start chunk's tile (0,0); the second lane reuses it, shifted
			// by Scale columns and SecondLaneRows rows.
			Vector3 position = c_start_chunk.TileAt(0, 0).WorldPosition;
			int xr = (int)position.X;
			int yr = (int)position.Y;

			c_player_path = this.CreateTrack();
			c_ai_path = this.CreateTrack();
			// Each cannon wagon is handed the opposing train.
			c_player_path.AppendWagon(new Wagons.CannonWagon(c_ai_path));
			c_ai_path.AppendWagon(new Wagons.CannonWagon(c_player_path));

			// A fixed cell that does not depend on the chunk origin.
			c_ai_path.SetCurrentCell(new Discord.GridPoint2(0, 10));

			c_player_path_sync.Remove(this);
			c_ai_path_sync.Remove(this);
			int wideBlocks = 8;
			// Rails run from xr to xr + Width() - 1 on the first lane's row yr and on the second
			// lane's row.
			for (int wx = xr; wx < c_start_chunk.Width() + xr; wx++)
			{
				// Заполним с одной и с другой стороны
				Map.PlaceNode(new Game.Terrain.TrackPiece(), wx, yr, false);
				// Both lanes get a track row across the start chunk width, the second on the
				// second half's copy of the chunk.
				Map.PlaceNode(new Game.Terrain.TrackPiece(), wx + Layout.ErosionGenerator.Scale, SecondLaneRows + yr, false);
			}
			// One character per lane, two columns in and one row below the rail row.
			Map.PlaceNode(new Gameplay.Character(Biome), 2 + xr, 1 + yr, false);
			Map.PlaceNode(new Gameplay.Character(Biome), 2 + xr + Layout.ErosionGenerator.Scale, SecondLaneRows + yr + 1, false);
			// Only the first eight cells, xr to xr + 7, are appended to the trains. A cell that
			// holds no TrackPiece is passed as null.
			for (int wx = xr; wx < wideBlocks + xr; wx++)
			{
				// Заполним с одной и с другой стороны
				c_player_path.TryAppendCar(Map.GetNodeAtCell(wx, yr) as Game.Terrain.TrackPiece, true, false);
				c_ai_path.TryAppendCar(Map.GetNodeAtCell(wx + Layout.ErosionGenerator.Scale, SecondLaneRows + yr) as Game.Terrain.TrackPiece, true, false);
			}
			c_player_path.ScheduleRefresh(0f);
			c_ai_path.ScheduleRefresh(0f);
			// Each lane's wall set lies one row below its rail.
			this.SpawnWallSet(yr + 1, xr);
			this.SpawnWallSet(SecondLaneRows + yr + 1, xr + Layout.ErosionGenerator.Scale);
			Vector3 BBH = c_finish_chunk.TileAt(0, 0).WorldPosition;
			xr = (int)BBH.X;
			yr = (int)BBH.Y;

			// Column xr + 1 is where each lane's barrier is placed below.
			c_player_path.SetNextCell(new Discord.GridPoint2(xr + 1, yr));
			c_ai_path.SetNextCell(new Discord.GridPoint2(xr + 1 + Layout.ErosionGenerator.Scale, SecondLaneRows + yr));

			this.rail_blocker = new Game.Terrain.TrackPiece(true, false);
			this.player_vert_empty_rail_blocker = new Game.Terrain.TrackPiece(true, false);

			c_rail_blocker_sync.Remove(this);
			c_player_blocker_sync.Remove(this);

			// Each finish row holds rail, barrier, rail at xr, xr + 1 and xr + 2; the second
			// lane's copy is shifted as before.
			Map.PlaceNode(new Game.Terrain.TrackPiece(true, false), xr, yr, false);
			// Потом барьер
			Map.PlaceNode(this.rail_blocker, xr + 1, yr, false);
			Map.PlaceNode(new Game.Terrain.TrackPiece(true, false), xr + 2, yr, false);
			Map.PlaceNode(new Game.Terrain.TrackPiece(true, false), xr + Layout.ErosionGenerator.Scale, SecondLaneRows + yr, false);
			// Потом барьер
			Map.PlaceNode(this.player_vert_empty_rail_blocker, xr + 1 + Layout.ErosionGenerator.Scale, SecondLaneRows + yr, false);
			Map.PlaceNode(new Game.Terrain.TrackPiece(true, false), xr + 2 + Layout.ErosionGenerator.Scale, SecondLaneRows + yr, false);
			// Characters stand one row below the barrier columns.
			Map.PlaceNode(new Gameplay.Character(Biome), 1 + xr, 1 + yr, false);
			Map.PlaceNode(new Gameplay.Character(Biome), 1 + xr + Layout.ErosionGenerator.Scale, SecondLaneRows + yr + 1, false);
			// Turns the second lane's character by pi so it faces its own lane.
			Map.GetNodeAtCell(1 + xr + Layout.ErosionGenerator.Scale, SecondLaneRows + yr + 1).SetVelocity(new Vector3(0, 0, (float)Math.PI));

			// Runs after every rail and barrier is placed, and PlaceNextRail skips any train
			// missing from OptimalPaths.
			Map.RecomputeOptimalPaths();

			// The next erosion section is queued inactive, after the difficulty has been set.
			Layout.ErosionGenerator NextLayer = new Layout.ErosionGenerator();
			NextLayer.Active = false;
			NextLayer.Rng = GameMode.CreateSink();
			this.SetDifficulty(Contracts.Mode.Option2);
			this.QueueAction(NextLayer);
			// The blocked rules hold for the sections after this one: the route search finds no
			// wood or iron under them, so this section could never be generated.
			this.SetStatsKey(Rendering.CellRules.SetBlockedRules);
			WaitForMapParts();

			return true;
		}

		/// <summary>Ставит набор препятствий в ряду</summary>
		protected void SpawnWallSet(int row, int column)
		{
			// Obstacles fill columns column + 5 to column + 7 of the row; column 3 gives 8, 9 and
			// 10.
			this.PlaceEntity(new Gameplay.Rock(), column + 5, row);
			this.PlaceEntity(new Gameplay.Breakable(), column + 6, row);
			this.PlaceEntity(new Gameplay.Barrel(), column + 7, row);
		}

		/// <summary>Добавляем новый поезд</summary>
		/// <returns></returns>
		protected Effects.Train CreateTrack()
		{
			// The index is the track count taken before the train is added, so on an empty map the
			// two calls give 0 and then 1.
			Effects.Train newSlope = new Effects.Train(Map.Tracks.Count());
			this.AddChild(newSlope);

			newSlope.AddDefaultWagons();

			newSlope.StartRunning();
			(newSlope.GetWagonList()[0] as Wagons2.Train).IsCounting = true;

			Map.Tracks.Add(newSlope);
			return newSlope;
		}

		/// <inheritdoc />
		protected override void OnActionChanged(int aid)
		{
			// Ids 1, 2, 4 and 5 each add one kind with weight 1; every other id adds nothing.
			if (aid == 1) { DelayActPreField.Add(Contracts.Kind.Option3, 1f); }
			else if (aid == 2) { DelayActPreField.Add(Contracts.Kind.Option2, 1f); }
			if (aid == 4) { DelayActPreField.Add(Contracts.Kind.Option4, 1f); }
			if (aid == 5) { DelayActPreField.Add(Contracts.Kind.Option5, 1f); }
		}

		/// <summary>Обработка каждого кадра</summary>
		protected override void UpdateFrame(Statistics.UpdateContext BCx)
		{
			// Barrier checks run first, then rail placement, then the base update. Unit 0 drives
			// the player train and unit 1 the second train, so at least two units must exist.
			this.UpdateBlockedTrack(BCx, c_player_path, rail_blocker);
			this.UpdateBlockedTrack(BCx, c_ai_path, player_vert_empty_rail_blocker);
			this.PlaceNextRail(c_player_path, BCx.Input.GetUnits()[0], BCx.Input);
			this.PlaceNextRail(c_ai_path, BCx.Input.GetUnits()[1], BCx.Input);

			base.UpdateFrame(BCx);
		}

		private void UpdateBlockedTrack(Statistics.UpdateContext context, Effects.Train train, Game.Terrain.TrackPiece blocker)
		{
			// Nothing happens until the barrier's ConnectedRail is this train.
			if (blocker.ConnectedRail == train)
			{
				List<Game.Terrain.TrackPiece> chain = Map.GetTrackChain(train, null);
				// For example, a limit of 0.5 after a 0.25 s frame becomes 0.75, and it never
				// rises above MaxBlockedSpeed.
				train.SetSpeedLimit(train.GetSpeedLimit() + 1f * (float)context.Time.ElapsedGameTime.TotalSeconds);
				if (train.GetSpeedLimit() > MaxBlockedSpeed)
				{
					train.SetSpeedLimit(MaxBlockedSpeed);
				}
				// Each frame, every piece in the chain is made unselectable and fixed.
				foreach (Game.Terrain.TrackPiece piece in chain)
				{
					piece.Selectable = false;
					piece.IsFixed = true;
				}
			}
		}

		private void PlaceNextRail(Effects.Train BCE, Gameplay.Worker BBM, Entities.TrackMap bZO)
		{
			// Walks the optimal path to the first cell with no track and tries to connect the
			// crafting wagon's next slot there, anchored on the previous piece.
			if (!(bZO.OptimalPaths.ContainsKey(BCE))) { return; }
			Wagons2.CraftingWagon pn = BCE.FindFirstWagon<Wagons2.CraftingWagon>();
			Game.Terrain.TrackPiece last = null;
			// No rail is placed when there is no next slot or when every path cell already has
			// track.
			if (pn.NextSlot() != null)
			{
				foreach (Discord.GridPoint2 pos in bZO.OptimalPaths[BCE])
				{
					Game.Terrain.TrackPiece cur = bZO.GetTrackAt(pos);
					if (cur == null)
					{
						// If the first path cell is empty, last is still null here and nothing is
						// placed.
						if (last == null || (last.IsDisabled && !last.IsPreview))
						{
							return;
						}
						// At most one piece is attempted per call, and hence per frame for each
						// train.
						bZO.TryConnectTrack(pn.NextSlot() as Game.Terrain.TrackPiece, bZO.GetTileCenter(pos), BBM, last, false);
						return;
					}
					last = cur;
				}
			}
		}

		/// <summary>
		/// Старт новой секции
		/// </summary>
		public void SetIsGameOver(bool ForceAction = false)
		{
			// Picks the next kind by weight using the loader for the current action index. It then
			// calls AddOrSet with 0.5 on that kind, sets the biome and queues another section.
			Profiles.Loader ObjDoNext = GameMode.ForObject(this, ActionIndex);
			Contracts.Kind NextI = DelayActPreField.PickFrom(ObjDoNext);
			DelayActPreField.AddOrSet(NextI, 0.5f);
			this.SetBiome(NextI);
			this.QueueNextDelay();
		}

		/// <summary>Начало полосы</summary>
		private void StackTrain()
		{
			// Tile (0,0) of this chunk is the origin read by StartGame and GetStartCell, so the
			// chunk must exist before either of them uses it.
			this.c_start_chunk = new Rendering.ControlBase(15, 2, true, Contracts.Kind.Option0);
			this.c_start_chunk.IsDirty(true);
			this.c_start_chunk.Overlay.X = (Protocols.Scalar)3;
			this.c_start_chunk.ScrollY(0);
			this.c_start_chunk.ScrollX(0);
			this.c_start_chunk.TileAt(1, 1).Hidden = false;
			this.c_start_chunk.TileAt(2, 1).Hidden = false;

			Layout.ErosionGenerator zsound_track = new Layout.ErosionGenerator();
			zsound_track.Size = 30;
			zsound_track.Layers = new Rendering.ControlBase[] { this.c_start_chunk };
			zsound_track.Rng = GameMode.CreateSink();
			zsound_track.Repeats = true;
			// The route starts 10 columns in, off the blocked edge of the uniform start section.
			zsound_track.Spread = 10;
			zsound_track.Wide = true;

			this.QueueAction(zsound_track);
		}

		/// <summary>Финишная секция</summary>
		private void BuildFinishSection()
		{
			// Tile (0,0) is the finish anchor; StartGame fills columns xr to xr + 2 with rail,
			// barrier, rail.
			this.c_finish_chunk = new Rendering.ControlBase(3, 2, true, Contracts.Kind.Option0);
			this.c_finish_chunk.IsDirty(true);
			this.c_finish_chunk.Overlay.X = (Protocols.Scalar)15;
			this.c_finish_chunk.ScrollY(0);
			this.c_finish_chunk.ScrollX(0);
			this.c_finish_chunk.TileAt(0, 1).Hidden = false;
			this.c_finish_chunk.TileAt(1, 1).Hidden = false;

			Layout.ErosionGenerator finish_track = new Layout.ErosionGenerator();
			finish_track.Layers = new Rendering.ControlBase[] { this.c_finish_chunk };
			finish_track.Rng = GameMode.CreateSink();
			finish_track.Converged = true;
			finish_track.Wide = true;

			this.QueueAction(finish_track);
		}
		private void QueueNextDelay()
		{
			// A wide erosion section with a fresh sink, queued each time SetIsGameOver starts a
			// new section.
			Layout.ErosionGenerator zsound_request = new Layout.ErosionGenerator();
			zsound_request.Wide = true;
			zsound_request.Rng = GameMode.CreateSink();
			this.QueueAction(zsound_request);
		}

		/// <inheritdoc />
		public override Effects.Train CreateEntity(Vector3 vector, Components.SceneObject nn_)
		{
			// Even-indexed map units map to the player train and odd ones to the second train, so
			// units 0 to 3 give player, second, player, second. If the map has no units yet, the
			// dictionary stays empty and the fill is retried on the next call.
			if (c_unit_trains.Count == 0)
			{
				// Наполняем словарь
				for (int p = 0; p < Map.GetUnits().Count; p++)
				{
					var GWS = Map.GetUnits()[p];
					if (p % 2 == 0)
					{
						c_unit_trains[GWS] = c_player_path;
					}
					else
					{
						c_unit_trains[GWS] = c_ai_path;
					}
				}
			}

			if (nn_ != null && c_unit_trains.ContainsKey(nn_))
			{
				// Такой объект есть 
				return c_unit_trains[nn_];
			}
			// Fallback for a null or unknown object: a Y above 10 selects the second train, as on
			// row 12, while a Y of exactly 10 still goes to the player train.
			if (vector.Y > 10) { return c_ai_path; }
			return c_player_path;
		}

		/// <inheritdoc />
		public override bool HasFinished()
		{
			// False until both trains exist; after that, any one of the four conditions ends the
			// level.
			return c_player_path != null && c_ai_path != null &&
				   (c_player_path.AllWagonsReady() || c_ai_path.AllWagonsReady() || rail_blocker.IsDisabled || player_vert_empty_rail_blocker.IsDisabled);
		}

		/// <inheritdoc />
		protected override float GetBaseValue()
		{
			if (c_player_path != null && c_ai_path != null)
			{
				// The further head X of the two trains, so heads at 14 and 17 give 17; the value
				// is 0 until both trains exist.
				return Math.Max(c_player_path.GetHeadPosition().X, c_ai_path.GetHeadPosition().X);
			}
			return 0;
		}

		public override Type GetUnitType()
		{
			// A uniform map while the map has no parts, and a merged map once parts exist.
			if (Map.GetMapParts().GetCount() == 0)
			{
				return typeof(Layout.UniformGenerator.UniformMap);
			}
			return typeof(Entities.MergedMap);
		}
	}
}
