using System.IO;
using Callbacks;
using Effects;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Game.Tests
{
	/// <summary>
	/// Online play in the start test's window: a joiner takes the host's world in full world updates
	/// (NetworkReplicator.ApplyFullUpdate: the old records reset, then every entity read), and the
	/// camera in them is the view's shared camera, handed out again by the entity factory.
	/// </summary>
	internal static class OnlineTests
	{
		internal static void JoinersSecondFullWorldUpdateTakesTheViewsCameraAgain(GameApp game)
		{
			EntityCreator creator = new EntityCreator();
			CameraBase camera = GameContext.GetCurrent().GetViewManager().Camera;
			// The host's full world update with its camera, in the layout ReadAllEntities reads.
			SyncRecord hostRecord = SyncFactory.Create(camera, false);
			MemoryStream world = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(world);
			writer.Write(1.0);
			writer.Write(1);
			writer.Write(true);
			writer.Write(camera.EntityId);
			writer.Write(creator.GetId(typeof(OrthographicCamera)));
			hostRecord.Write(writer, 1.0, false);
			hostRecord.Flush();

			TimelineManager joiner = new TimelineManager(creator, true);
			for (int update = 0; update < 2; update++)
			{
				joiner.ResetTimelines();
				joiner.ReadAllEntities(new BinaryReader(new MemoryStream(world.ToArray())));
			}
			Xunit.Assert.Same(GameContext.GetCurrent().GetViewManager().Camera, camera);
			Xunit.Assert.True(camera.IsInitialized);
		}

		/// <summary>
		/// A host's worker reaches a joiner with its character id, local index and owner's peer id,
		/// so the joiner's lobby (LobbyScreen.UpdateNetwork) finds its player in the room and keeps
		/// it instead of destroying it every frame.
		/// </summary>
		internal static void HostsWorkerReachesAJoinerWithItsPlayersIds(GameApp game)
		{
			Gameplay.Worker host = new Gameplay.Worker(0, 3, null, 1);
			host.Initialize();
			host.Slots.Set(7, host);
			SyncRecord hostRecord = SyncFactory.Create(host, false);
			MemoryStream update = new MemoryStream();
			hostRecord.Write(new BinaryWriter(update), 1.0, false);
			hostRecord.Flush();

			// The joiner's copy, as its entity factory makes it.
			Gameplay.Worker copy = new Gameplay.Worker(1, 1, null, -1);
			copy.Initialize();
			SyncRecord copyRecord = SyncFactory.Create(copy, false);
			copyRecord.Read(new BinaryReader(new MemoryStream(update.ToArray())), 1.0, false);
			copyRecord.Tick(1.0);
			PlayerInfo hostsPlayer = new PlayerInfo { PlayerId = 1, PersistentId = 7 };
			Xunit.Assert.Same(hostsPlayer, copy.GetWorkerIds(new[] { new PlayerInfo { PlayerId = 0, PersistentId = 7 }, hostsPlayer }));
			Xunit.Assert.Equal(3, copy.GetWorkerId());
			copyRecord.Flush();
		}

		/// <summary>
		/// The host's lobby reaches a joiner at the host's place, so the joiner's stands (its
		/// children) stand where the host's do and the joiner's worker can take a versus team.
		/// </summary>
		internal static void HostsLobbyReachesAJoinerAtItsPlace(GameApp game)
		{
			Screens.LobbyScreen host = new Screens.LobbyScreen(false, false, false, false);
			host.Position2 = new Microsoft.Xna.Framework.Vector3(12f, 17f, 0f);
			host.Initialize();
			SyncRecord hostRecord = SyncFactory.Create(host, false);
			MemoryStream update = new MemoryStream();
			hostRecord.Write(new BinaryWriter(update), 1.0, false);
			hostRecord.Flush();

			Screens.LobbyScreen copy = new Screens.LobbyScreen(false, false, false, false);
			copy.Initialize();
			SyncRecord copyRecord = SyncFactory.Create(copy, false);
			copyRecord.Read(new BinaryReader(new MemoryStream(update.ToArray())), 1.0, false);
			copyRecord.Tick(1.0);
			Xunit.Assert.Equal(host.Position2, copy.Position2);
			copyRecord.Flush();
		}

		/// <summary>
		/// The level GameApp.CreateScene makes for an online endless run (BotLevel under the
		/// telemetry flag) reaches a joiner in the host's full world update: its type has a
		/// registry id, so ReadAllEntities does not stop at an unknown type.
		/// </summary>
		internal static void OnlineEndlessLevelReadsBackFromAFullUpdate(GameApp game)
		{
			EntityCreator creator = new EntityCreator();
			Scripting.GameSession session = GameApp.CreateScene(new Scripting.GameSession(), GameEngine.GameMode.EndlessRouge, new Quad<int, int, int, Controller>[0]);
			TimelineManager host = new TimelineManager(creator, true);
			host.RegisterEntity(session.FindEntity<LevelBase>(), 1.0);
			MemoryStream world = new MemoryStream();
			host.WriteAll(session.GetEntityManager(), new BinaryWriter(world), 1.0);
			new TimelineManager(creator, true).ReadAllEntities(new BinaryReader(new MemoryStream(world.ToArray())));
		}
	}
}
