/*
 * Sets up a two-player level on a 20 by 20 generated board, with one train base per team.
 * Initialize must run before StartGame, because it creates the senders that synchronise both bases
 * and zoneIndex, and StartGame uses them. StartGame builds the bases and lays track, characters
 * and barricades before passing control to the base level. CreateEntity assigns units to a base,
 * and the match ends when either base has all its wagons ready.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Profiles;
using Effects;
using Screens;
using Gameplay;
using Components;
using Callbacks;
using Game.Terrain;
using Discord;
using Scripting;
using Rendering;
using Layout;
using Entities;
using Contracts;
using Statistics;

namespace Screens {
	public class KingOfTheHillMatch : Effects.LevelBase {
		private Sender leftBaseSender;
		private Sender rightBaseSender;
		private Sender zoneIndexSender;
		private Vector3 leftBasePosition;
		private Vector3 rightBasePosition;
		private Vector3 thirdPosition;
		private List<TargetBlock> targetBlocks;
		private Train leftBase;
		private Train rightBase;
		private ControlBase boardTemplate = new ControlBase(20, 20, true, Kind.Option0);
		private int zoneIndex = -1;
		private Dictionary<SceneObject, Train> baseByUnit = new(IdentityComparer<SceneObject>.Instance);
		private WeightedTable<Kind> kindWeights = new();
		private int boardSize = 20;

		/// <summary>
		/// Pushes the three mode senders ahead of the base level's stores and slot.
		/// </summary>
		public override void Serialize(ref LqBuffer state) {
			state.PushAll(leftBaseSender, rightBaseSender, zoneIndexSender, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Sender)Slot);
		}

		public override GameEngine.GameMode GetGameMode() {
			return GameEngine.GameMode.KingOfTheHill;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override int GetPlayerCount() {
			return 2;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override int GetTeamCount() {
			// Reports zoneIndex, which starts at -1 and is synchronised through zoneIndexSender.
			return zoneIndex;
		}

		public override void Initialize() {
			base.Initialize();
			// Each sender reads and writes the field on the context cast to this class; the Train
			// senders resolve references with FindById.
			leftBaseSender = NetSerializers.CreateSender<Train>(Priority.High, (Context context) => (context as KingOfTheHillMatch).leftBase, (Context context, Train train) => (context as KingOfTheHillMatch).leftBase = train, FindById);
			rightBaseSender = NetSerializers.CreateSender<Train>(Priority.High, (Context context) => (context as KingOfTheHillMatch).rightBase, (Context context, Train train) => (context as KingOfTheHillMatch).rightBase = train, FindById);
			zoneIndexSender = LqFactory.Create<int>(Priority.High, (Context context) => (context as KingOfTheHillMatch).zoneIndex, (Context context, int value) => (context as KingOfTheHillMatch).zoneIndex = value);
		}

		public KingOfTheHillMatch(TrackMap map, SaveCode saveCode) : base(map, saveCode) {
		}

		private GridPoint2 GetSpawnCell(int index) {
			// Indices 0 and 2 spawn at and to the right of the left base, and 1 and 3 at and to
			// the left of the right base. All of them spawn one row below the left base's Y; other
			// indices get the default point.
			return index switch {
				0 => new GridPoint2((int)leftBasePosition.X, (int)leftBasePosition.Y - 1),
				1 => new GridPoint2((int)rightBasePosition.X, (int)leftBasePosition.Y - 1),
				2 => new GridPoint2((int)leftBasePosition.X + 1, (int)leftBasePosition.Y - 1),
				3 => new GridPoint2((int)rightBasePosition.X - 1, (int)leftBasePosition.Y - 1),
				_ => default,
			};
		}

		public override Worker SpawnUnit(int index, int team, Controller controller) {
			Worker worker = new(index, team, controller, -1);
			GridPoint2 cell = GetSpawnCell(index);
			PlaceUnit(worker, cell.X, cell.Y);
			return worker;
		}

		public override bool StartGame(EntityManager entities, int level, bool resume) {
			kindWeights.Add(Kind.Option1, 1f);
			QueueAction(new WrappedGenerator(boardTemplate));
			WaitForMapParts();
			leftBase = CreateTeamBase();
			rightBase = CreateTeamBase();
			leftBaseSender.Remove(this);
			rightBaseSender.Remove(this);
			// Seven track pieces run inward from each base, rightward from the left base and
			// leftward from the right. Only the first five, with i from 0 to 4, become cars.
			for (int i = 0; i < 7; i++) {
				TrackPiece leftTrack = new();
				TrackPiece rightTrack = new();
				Map.PlaceNode(leftTrack, (int)leftBasePosition.X + i, (int)leftBasePosition.Y, false);
				Map.PlaceNode(rightTrack, (int)rightBasePosition.X - i, (int)rightBasePosition.Y, false);
				if (i <= 4) {
					leftBase.TryAppendCar(leftTrack, true, false);
					rightBase.TryAppendCar(rightTrack, false, false);
				}
			}
			// Characters go one row above each base; barricades go one row below.
			Map.PlaceNode(new Character(Biome), (int)leftBasePosition.X, (int)leftBasePosition.Y + 1, false);
			Map.PlaceNode(new Character(Biome), (int)rightBasePosition.X, (int)rightBasePosition.Y + 1, false);
			leftBase.ScheduleRefresh(0f);
			rightBase.ScheduleRefresh(0f);
			PlaceBarricades(new GridPoint2((int)leftBasePosition.X, (int)leftBasePosition.Y));
			// The right-hand barricade row starts three columns left of its base, so it covers X-3
			// to X-1.
			PlaceBarricades(new GridPoint2((int)rightBasePosition.X - 3, (int)rightBasePosition.Y));
			base.StartGame(entities, level, resume);
			return true;
		}

		protected void PlaceBarricades(GridPoint2 cell) {
			PlaceEntity(new Gameplay.Rock(), cell.X, cell.Y - 1);
			PlaceEntity(new Breakable(), cell.X + 1, cell.Y - 1);
			PlaceEntity(new Barrel(), cell.X + 2, cell.Y - 1);
		}

		protected Train CreateTeamBase() {
			// The id is the track count before this train is added, so the first base gets 0 and
			// the second gets 1.
			Train train = new(System.Linq.Enumerable.Count(Map.Tracks));
			((Context)this).AddChild(train);
			train.AddDefaultWagons();
			train.StartRunning();
			Map.Tracks.Add(train);
			return train;
		}

		public override Train CreateEntity(Vector3 position, SceneObject unit) {
			// On the first call, units are split alternately: even indices go to the left base and
			// odd indices to the right. The map is keyed by reference.
			if (baseByUnit.Count == 0) {
				for (int i = 0; i < Map.GetUnits().Count; i++) {
					if (i % 2 == 0) {
						baseByUnit[(SceneObject)Map.GetUnits()[i]] = leftBase;
					} else {
						baseByUnit[(SceneObject)Map.GetUnits()[i]] = rightBase;
					}
				}
			}
			if (unit != null && baseByUnit.ContainsKey(unit)) {
				return baseByUnit[unit];
			} else if (position.X > 12f) {
				return rightBase;
			} else {
				return leftBase;
			}
		}

		public override bool HasFinished() {
			// The match ends as soon as either base has all its wagons ready, and never before
			// both bases exist.
			return leftBase != null && rightBase != null && (leftBase.AllWagonsReady() || rightBase.AllWagonsReady());
		}

		protected override float GetBaseValue() {
			return 10f;
		}

		public override System.Type GetUnitType() {
			return typeof(PlayLevel);
		}
	}
}
