using System.IO;
using Profiles;
using Xunit;

namespace Game.Tests
{
	public class P3ProfilesTests
	{
		[Fact]
		public void RandomStateWrittenAndReadBackContinuesTheSameSequence()
		{
			var source = new Loader(42, 7);
			source.NextUInt32();
			var stream = new MemoryStream();
			source.Write(new BinaryWriter(stream));
			stream.Position = 0;
			var copy = new Loader(1, 1);
			copy.Read(new BinaryReader(stream));
			for (int i = 0; i < 5; i++)
				Assert.Equal(source.NextUInt32(), copy.NextUInt32());
		}

		[Fact]
		public void AdvancingJumpsAheadAsManyStepsAsDrawing()
		{
			var stepped = new Loader(1234, 3);
			var jumped = new Loader(1234, 3);
			for (int i = 0; i < 37; i++)
				stepped.NextUInt32();
			jumped.Advance(37);
			Assert.Equal(stepped.NextUInt32(), jumped.NextUInt32());
		}

		[Fact]
		public void RangeDrawsStayInsideAndAnEmptyRangeGivesItsMinimum()
		{
			var random = new Loader(9, 9);
			for (int i = 0; i < 200; i++)
			{
				int value = random.NextIntInRange(-3, 4);
				Assert.InRange(value, -3, 3);
			}
			Assert.Equal(5, random.NextIntInRange(5, 5));
			Assert.Equal(5, random.NextIntInRange(5, 2));
		}

		/// <summary>
		/// A game screen built over a session that already holds its world runs its frames in the
		/// debug-mode build as well, where its idle timer counts down to the demo video.
		/// </summary>
		[Fact]
		public void ScreenOverAnExistingSessionRunsAFrameInTheDebugBuild()
		{
			GameHost.UseTempStorage();
			Protocols.GameContext.CreateGame(true);
			Statistics.GameApp.Profiler = new Interop2.DemoPlatformService();
			Scripting.GameSession session = new Scripting.BatchBuilder().Add(new Entities.NetworkReplicator(new Scripting.EntityCreator(), Callbacks.ChannelKind.Option6, Callbacks.ChannelKind.Option7, Callbacks.ChannelKind.Option8)).Add(new Entities.EmptyGameSystem()).ToBatch();
			session.Add(new Entities.TrackMap());
			Statistics.IRenderer stack = new Statistics.IRenderer(null);
			stack.AddScreen(new GameplayScreen(session, new Game.Terrain.SaveTaskScene()));
			Protocols.GameContext.SetIsEditorMode(true);
			try
			{
				stack.Update(new Microsoft.Xna.Framework.GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.1)));
			}
			finally
			{
				Protocols.GameContext.SetIsEditorMode(false);
			}
			session.Dispose();
		}
	}
}
