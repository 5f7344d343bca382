using System;
using System.Collections.Generic;
using Components;
using Contracts;
using Effects;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Scripting;
using Statistics;
using Support;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class P1CoreTests
	{
		private sealed class Panel : IScreen
		{
			public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
			{
			}
		}

		private sealed class DoneStep : TutorialStep
		{
			protected override bool CanStart() => true;

			protected override TutorialHint CreateHint(int index) => null;

			protected override bool IsComplete(Statistics.UpdateContext context) => true;
		}

		[Fact]
		public void TutorialStepAlreadyDoneBeforeItsFirstHintEndsWithoutOne()
		{
			// A window's context, which is not the ready server's one that shows no tutorial.
			GameHost.UseTempStorage();
			GameContext previous = GameContext.GetCurrent();
			GameContext.CreateWithGame(null, null, new Microsoft.Xna.Framework.Content.ContentManager(new GameServiceContainer(), "Content"));
			try
			{
				DoneStep step = new DoneStep();
				step.Apply(new Statistics.UpdateContext());
				Assert.False(step.IsActive);
			}
			finally
			{
				GameContext.SetCurrent(previous);
			}
		}

		[Fact]
		public void ScreenStackGivesInputToTheTopAndCoversOnlyBeneathAFullScreen()
		{
			if (GameContext.GetCurrent() == null)
			{
				GameContext.CreateGame(false).MakeCurrent();
			}
			IRenderer stack = new IRenderer(null);
			Panel world = new Panel();
			Panel menu = new Panel { IsPopup = true };
			stack.AddScreen(world);
			stack.AddScreen(menu);
			stack.Update(new GameTime());
			Assert.Same(menu, stack.GetScreen());
			Assert.True(stack.IsOverlayActive());
			Assert.True(menu.IsActive());
			Assert.False(world.IsActive());
			Assert.Equal(IScreen.ActionState.Active, world.GetState());

			Panel full = new Panel();
			stack.AddScreen(full);
			stack.Update(new GameTime());
			Assert.False(stack.IsOverlayActive());
			Assert.Equal(IScreen.ActionState.Closed, world.GetState());
			Assert.Equal(IScreen.ActionState.Closed, menu.GetState());

			// Closing the menus pops the popup and keeps the screens beneath; removals wait for the frame's end.
			stack.CloseMenus();
			stack.RemoveScreen(full);
			Assert.Same(world, stack.GetScreen());
			Assert.False(stack.IsOverlayActive());
			stack.EndFrame();
			stack.Update(new GameTime());
			Assert.True(world.IsActive());
			Assert.Equal(IScreen.ActionState.Active, world.GetState());
		}

		[Fact]
		public void PaddingOnTheStepGridKeepsItsValueOverLayoutPasses()
		{
			if (GameContext.GetCurrent() == null)
			{
				GameContext.CreateGame(false).MakeCurrent();
			}
			// A hundredth is forty steps; every layout pass snaps the padding again.
			Effects.StackPanel panel = new Effects.StackPanel { Padding = new Vector4(0.01f) };
			for (int pass = 0; pass < 3; pass++)
			{
				panel.Reset();
				((LayoutElement)panel).MeasureSize(new LayoutElement.LayoutContext(Vector2.One));
			}
			Assert.Equal(0.01f, panel.Padding.X, 5);
		}

		[Fact]
		public void GameSessionFindsItsSystemsAndEntitiesAndAPausedSystemWaits()
		{
			Scripting.GameSession session = new Scripting.GameSession();
			Assert.Same(session.GetEntityManager(), session.GetSystem<EntityManager>());
			ValueStore store = new ValueStore();
			session.Add(store);
			Assert.Same(store, session.FindEntity<ValueStore>());
			Assert.Same(store, session.GetEntity(store.EntityId));
			session.MarkForRemoval(store.EntityId, false);
			session.SetSystemPaused<EntityManager>(true);
			session.Update(new GameTime());
			Assert.Same(store, session.FindEntity(store.EntityId));
			session.SetSystemPaused<EntityManager>(false);
			session.Update(new GameTime());
			Assert.Null(session.FindEntity(store.EntityId));
			session.Dispose();
		}

		[Fact]
		public void CallbackThatSchedulesAnotherWhileFiringLetsTheUpdateGoOn()
		{
			int fired = 0;
			ScheduledCallback.Schedule(0f, () => ScheduledCallback.Schedule(0f, () => fired++));
			GameTime frame = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.1));
			ScheduledCallback.UpdateAll(frame);
			ScheduledCallback.UpdateAll(frame);
			Assert.Equal(1, fired);
		}

		[Fact]
		public void ReplaySavedWithOptionsItCannotPlayReportsTheFailure()
		{
			GameHost.UseTempStorage();
			if (GameContext.GetCurrent() == null)
			{
				GameContext.CreateGame(false).MakeCurrent();
			}
			// The first save game, written by a newer build, gives the replay options its player refuses.
			Profiles.LoadOptions options = new Profiles.LoadOptions { Build = "2.99-newer", Progress = new SaveCode(7u, GameEngine.GameMode.Quick, Contracts.Mode.Option0), PlayersById = new Dictionary<string, Effects.Pair<string, List<int>>>() };
			System.IO.MemoryStream save = new System.IO.MemoryStream();
			using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(new System.IO.Compression.DeflateStream(save, System.IO.Compression.CompressionLevel.Optimal, true)))
			{
				writer.Write(0);
				options.WriteFields(writer);
			}
			string savePath = GameVersion.SaveGamesFolder() + "/newer.sav";
			Assert.True(Entities.SaveManager.WriteSaveFile(save.ToArray(), (int)save.Length, savePath));
			string raw = System.IO.Path.GetTempFileName();
			byte[] empty = new byte[8];
			new ReplayStream(empty);
			System.IO.File.WriteAllBytes(raw, empty);
			try
			{
				Assert.Equal("Replay incompatible", Assert.ThrowsAny<Exception>(() => ReplayStream.Save(raw, 8)).Message);
			}
			finally
			{
				GameApp.FileStorage.Delete(savePath);
				System.IO.File.Delete(raw);
			}
		}

		[Fact]
		public void ScalarArithmeticRatiosAndOrdering()
		{
			Scalar fifteenPercent = Scalar.Ratio(3, 20);
			Assert.Equal((Scalar)3f, fifteenPercent * (Scalar)20f);
			Assert.Equal(Scalar.Half, Scalar.One() - Scalar.Half);
			Assert.True(-Scalar.One() < Scalar.Zero());
			Assert.True((Scalar.Zero() - Scalar.Ratio(1, 4)).IsNegative());
			Assert.Equal((Scalar)2.5f, Scalar.Abs((Scalar)(-2.5f)));
			Assert.Equal((Scalar)(-1f), Scalar.Min((Scalar)3f, (Scalar)(-1f), (Scalar)2f));
			Assert.Equal((Scalar)3f, Scalar.Max((Scalar)3f, (Scalar)(-1f), (Scalar)2f));
			Assert.True((Scalar.Zero() / Scalar.Zero()).IsNaN());
		}

		[Fact]
		public void ScalarBuiltFromBitsKeepsTheExponentWhateverTheMantissa()
		{
			Assert.Equal(Scalar.One(), Scalar.A(false, 127u, 0u));
			Assert.Equal(Scalar.A(false, 127u, 8388607u), Scalar.A(false, 127u, uint.MaxValue));
			Assert.True(Scalar.A(false, 127u, uint.MaxValue) < (Scalar)2f);
			Assert.Equal((Scalar)(-1f), Scalar.A(true, 127u, 0u));
		}

		[Fact]
		public void ScalarSineAndCosineStayCloseOverSeveralTurns()
		{
			for (int i = -200; i <= 200; i++)
			{
				float angle = i * 0.1f;
				Assert.InRange((float)Scalar.Sin((Scalar)angle) - MathF.Sin(angle), -2e-6f, 2e-6f);
				Assert.InRange((float)Scalar.Cos((Scalar)angle) - MathF.Cos(angle), -2e-6f, 2e-6f);
			}
		}

		[Fact]
		public void CombineGivesTheLargestAndIdentityForNone()
		{
			List<Scalar> values = new List<Scalar> { (Scalar)1f, (Scalar)7f, (Scalar)(-3f) };
			Assert.Equal((Scalar)7f, values.Combine());
			Assert.Equal(Scalar.Identity(), new List<Scalar>().Combine());
			Assert.Equal((Scalar)5f, values.Total());
		}
	
		[Fact]
		public void SearchStepsLeaveThePriorityQueueShortestFirstThenByCell()
		{
			PriorityQueue<CountdownSnapshot<int, int, int>> queue = new PriorityQueue<CountdownSnapshot<int, int, int>>();
			queue.Enqueue(PairFactory.Create(3, 0, 0));
			queue.Enqueue(PairFactory.Create(1, 5, 2));
			queue.Enqueue(PairFactory.Create(2, 1, 1));
			queue.Enqueue(PairFactory.Create(1, 4, 9));
			Assert.Equal(PairFactory.Create(1, 4, 9), queue.Dequeue());
			Assert.Equal(PairFactory.Create(1, 5, 2), queue.Dequeue());
			Assert.Equal(2, queue.Dequeue().First);
			Assert.Equal(3, queue.Dequeue().First);
			Assert.Equal(0, queue.GetCount());
		}

		[Fact]
		public void ChunkClaimingAHugeMessageIsDroppedWithoutReservingIt()
		{
			LoadBalancingClient client = new LoadBalancingClient(false, "test");
			byte[] chunk = new byte[10];
			BitConverter.GetBytes(1 << 30).CopyTo(chunk, 5);
			long before = GC.GetAllocatedBytesForCurrentThread();
			client.HandleIncomingMessage(2, 126, chunk, chunk.Length);
			Assert.True(GC.GetAllocatedBytesForCurrentThread() - before < 1 << 20);
		}

		[Fact]
		public void PendingConnectIsToldOfADisconnectOnce()
		{
			IGameClient before = GameApp.Profiler;
			GameApp.Profiler = new Presentation.SteamPlatform();
			string rooms = Environment.GetEnvironmentVariable("GAME_ROOMS_SERVER");
			System.Net.Sockets.TcpListener server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			server.Start();
			try
			{
				// A transport of its own that reaches a listener, which answers nothing.
				Environment.SetEnvironmentVariable("GAME_ROOMS_SERVER", server.LocalEndpoint.ToString());
				LoadBalancingClient client = new LoadBalancingClient(false, "test");
				Core.PhotonPeerTransport transport = new Core.PhotonPeerTransport();
				transport.Setup("test-app", "test");
				typeof(LoadBalancingClient).GetField("client", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(client, transport);
				int failures = 0;
				client.Subscribe(ok => failures += ok ? 0 : 1);
				client.Restart();
				client.Flush();
				client.Flush();
				Assert.Equal(1, failures);
			}
			finally
			{
				server.Stop();
				Environment.SetEnvironmentVariable("GAME_ROOMS_SERVER", rooms);
				GameApp.Profiler = before;
			}
		}

		[Fact]
		public void ConnectWithoutAnAuthTicketIsRefusedAtOnce()
		{
			IGameClient before = GameApp.Profiler;
			GameApp.Profiler = new DemoPlatformService();
			try
			{
				LoadBalancingClient client = new LoadBalancingClient(false, "test");
				bool? connected = null;
				client.Subscribe(ok => connected = ok);
				Assert.False(connected);
			}
			finally
			{
				GameApp.Profiler = before;
			}
		}

		[Fact]
		public void FaceResizedAfterAddingRendersAsOneAddedAtThatSize()
		{
			GameHost.UseFreeType();
			byte[] font = System.IO.File.ReadAllBytes("Content/fonts/m6x11ed.ttf");
			FontRenderer resized = new FontRenderer();
			int face = resized.AddFace(font, "m6x11ed");
			resized.PixelSize = 20;
			FontRenderer fresh = new FontRenderer();
			fresh.PixelSize = 20;
			int freshFace = fresh.AddFace(font, "m6x11ed");
			byte[] expected = fresh.RenderString("Ab", out Discord.GridPoint2 expectedBounds, freshFace);
			Assert.Equal(expected, resized.RenderString("Ab", out Discord.GridPoint2 bounds, face));
			Assert.Equal(expectedBounds, bounds);
		}

		[Fact]
		public void RenderedTextSpansEveryInkedRowOfTheFace()
		{
			GameHost.UseFreeType();
			FontRenderer renderer = new FontRenderer();
			int face = renderer.AddFace(System.IO.File.ReadAllBytes("Content/fonts/m6x11ed.ttf"), "m6x11ed");
			// Both are cropped to the rows all the face's letters span, "g" reaching below "A", and
			// the face's top and bottom inked rows are both kept.
			renderer.RenderString("A", out Discord.GridPoint2 capital, face);
			renderer.RenderString("g", out Discord.GridPoint2 descender, face);
			Assert.Equal(capital.Y, descender.Y);
			Assert.Equal((int)(renderer.maxOffsets[face] - renderer.minOffsets[face]) + 1, capital.Y);
		}

		[Fact]
		public void TextWiderThanItsCellsIsCroppedToItsBuffer()
		{
			GameHost.UseFreeType();
			FontRenderer renderer = new FontRenderer();
			byte[] font = System.IO.File.ReadAllBytes("Content/fonts/m6x11ed.ttf");
			int face = renderer.AddFace(font, "m6x11ed");
			// A "W" of this face advances 50 pixels, more than its 45-pixel cell.
			renderer.RenderString("WWWW", out Discord.GridPoint2 bounds, face);
			Assert.Equal(4 * 45, bounds.X);

			// A surrogate pair is one code point: one glyph, here as wide as any other missing one.
			renderer.RenderString("\U000F0000", out Discord.GridPoint2 supplementary, face);
			renderer.RenderString("\u4E00", out Discord.GridPoint2 missing, face);
			Assert.Equal(missing.X, supplementary.X);
		}
	}
}
