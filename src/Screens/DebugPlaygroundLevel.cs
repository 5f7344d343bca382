/*
 * Defines a single-player debug level on a fixed map. It lays one train at start and returns that
 * train for every entity request. It never finishes, reports -1 teams, and its base value is a
 * constant 15.
 */
using System;
using Microsoft.Xna.Framework;

namespace Screens
{
	/// <summary>Отладочный полигон</summary>
	public class DebugPlaygroundLevel : Effects.LevelBase
	{
		private Effects.Train c_lastraillayer;

		public override void Serialize(ref Callbacks.LqBuffer q)
		{
			q.PushAll(MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Profiles.Sender)Slot);
		}

		/// <inheritdoc />
		public DebugPlaygroundLevel(Entities.TrackMap q, Layout.SaveCode r) : base(q, r)
		{
			// Created in the constructor, so CreateEntity can return it even before StartGame adds
			// it to the scene and to the map's tracks.
			c_lastraillayer = new Effects.Train(0);
		}

		/// <inheritdoc />
		public override bool StartGame(Components.EntityManager q, int r, bool s)
		{
			base.StartGame(q, r, s);
			AddChild(c_lastraillayer);
			Map.Tracks.Add(c_lastraillayer);
			// Добаим статик берег
			this.QueueAction(new Layout.FixedMapGenerator(Map));
			WaitForMapParts();
			return true;
		}
		/// <inheritdoc />
		public override int GetPlayerCount()
		{
			return 1; // Кол-во игроков
		}

		/// <inheritdoc />
		public override int GetTeamCount()
		{
			return -1; // Не импользуется в полигоне
		}
		public override Gameplay.Worker SpawnUnit(int x, int y, Callbacks.Controller controller)
		{
			Gameplay.Worker pk = new Gameplay.Worker(x, y, controller, -1);
			// Units are placed at column x + 0.5 in row 9.5 whatever y is. For example, x = 3
			// gives (3.5, 9.5, 0).
			pk.Position2 = new Vector3(0.5f + x, 9.5f, 0f);
			// While the level is inactive, the caller gets a worker that is not attached to the
			// scene.
			if (IsActive) { this.AddChild(pk); }
			return pk;
		}
		/// <inheritdoc />
		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.DebugPlayground;
		}
		/// <inheritdoc />
		public override Effects.Train CreateEntity(Vector3 vector, Components.SceneObject nn_)
		{
			return c_lastraillayer;
		}

		public override Type GetUnitType()
		{
			return typeof(Layout.FixedMapGenerator.FixedMap);
		}

		/// <inheritdoc />
		public override bool HasFinished()
		{
			return false;
		}

		/// <inheritdoc />
		protected override float GetBaseValue()
		{
			return 15;
		}
	}
}
