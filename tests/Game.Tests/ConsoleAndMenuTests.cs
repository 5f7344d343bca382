using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Entities;
using Microsoft.Xna.Framework.Input;
using Profiles;
using Protocols;
using Screens;
using Statistics;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The menus' Back in the menu world (StartTests' window), and the console output the crash
	/// dumper buffers.
	/// </summary>
	public class ConsoleAndMenuTests
	{
		/// <summary>
		/// In the progress hub (whose Back leaves it for the main menu) a list dialog with no
		/// entries, as an empty high score table gives, closes on Back, and that Back does not
		/// also leave the hub. Every character its carousel shows has a model.
		/// </summary>
		internal static void BackClosesAnEmptyListDialogOnly(GameApp game)
		{
			IRenderer renderer = GameContext.GetCurrent().GetRenderer();
			renderer.ClearScreens();
			renderer.AddScreen(new GameplayScreen(new ProgressHubScreen(), true));
			ProgressHubScreen hub = null;
			for (int frame = 0; frame < 120 && hub == null; frame++)
			{
				game.RunOneFrame();
				hub = renderer.Find<GameplayScreen>()?.World()?.FindEntity<ProgressHubScreen>();
			}
			Assert.NotNull(hub);
			// The hub's character carousel shows every character id: each has its model.
			Assert.All(AssetLibrary.GetGroupedIds().SelectMany(ids => ids), id => Assert.NotNull(new Gameplay.WorkerActor(id).RenderState));
			Gameplay.Worker worker = renderer.Find<GameplayScreen>().World().FindEntity<TrackMap>().GetUnits().First();
			OptInPanel dialog = MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Highscore), new List<LayoutElement>(), null, true, worker.GetAssignedController());
			for (int frame = 0; frame < 20; frame++)
			{
				game.RunOneFrame();
			}
			List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			down.Add(Keys.Back);
			game.RunOneFrame();
			down.Remove(Keys.Back);
			for (int frame = 0; frame < 10; frame++)
			{
				game.RunOneFrame();
			}
			Assert.NotSame(dialog, renderer.GetScreen());
			Assert.Same(hub, renderer.Find<GameplayScreen>().World().FindEntity<GameModeBase>());
		}

		/// <summary>
		/// A menu stack lays the progress hub's panels out by their scale: a 12 by 3 panel is 12 by
		/// 4 with its progress row, so the next panel stands 5 below it.
		/// </summary>
		[Fact]
		public void MenuStacksScaledPanelsByTheirSize()
		{
			if (GameContext.GetCurrent() == null)
			{
				GameContext.CreateGame(false).MakeCurrent();
			}
			ScaledWidget first = new ScaledWidget(false, 12f, 3f, "", Scripting.Switch.Off);
			ScaledWidget second = new ScaledWidget(false, 12f, 3f, "", Scripting.Switch.Off);
			MenuBuilder menu = new MenuBuilder();
			menu.Add(first);
			menu.Add(second);
			Assert.Equal(new Microsoft.Xna.Framework.Vector3(12f, 4f, 1f), first.Position());
			Assert.Equal(-5f, second.Position2.Y);
		}

		/// <summary>
		/// A worker on the main menu's Settings button (near its top-left, beside the corner info
		/// button) presses Space: the settings panel opens over the menu world, not the info page.
		/// </summary>
		internal static void SettingsButtonOpensTheSettingsPanel(GameApp game)
		{
			IRenderer renderer = GameContext.GetCurrent().GetRenderer();
			GameplayScreen world = renderer.Find<GameplayScreen>();
			Gameplay.BackActionButton settings = world.World().FindEntity<MainMenuScreen>().GetChildren<Gameplay.BackActionButton>().First(b => b.GetTextBox().GetText() == Strings.GetText(Strings.Instance.Settings));
			world.World().FindEntity<TrackMap>().GetUnits().First().Position2 = settings.WorldPosition + new Microsoft.Xna.Framework.Vector3(0.5f, -0.2f, 0f);
			// The first start's dialogs over the menu (privacy question, news) are closed first.
			for (int frame = 0; frame < 30 || renderer.GetScreen() is OptInPanel; frame++)
			{
				(renderer.GetScreen() as OptInPanel)?.IsDone = true;
				game.RunOneFrame();
			}
			List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			down.Add(Keys.Space);
			game.RunOneFrame();
			down.Remove(Keys.Space);
			for (int frame = 0; frame < 10; frame++)
			{
				game.RunOneFrame();
			}
			Assert.IsType<OptInPanel>(renderer.GetScreen());
			Assert.Same(world, renderer.Find<GameplayScreen>());
			for (int frame = 0; frame < 30 && renderer.GetScreen() is OptInPanel; frame++)
			{
				down.Add(Keys.Back);
				game.RunOneFrame();
				down.Remove(Keys.Back);
				game.RunOneFrame();
			}
		}

		/// <summary>
		/// The crash dumper writes the frame of a generic method that takes an array of its type
		/// parameter with that parameter's type.
		/// </summary>
		[Fact]
		public void CrashTraceWritesAGenericArrayParameter()
		{
			Exception thrown = Record.Exception(() => Array.IndexOf<int>(null, 1));
			System.Text.StringBuilder trace = new System.Text.StringBuilder();
			Discord.StackTraceWriter.AppendStackTrace(trace, false, new System.Diagnostics.StackTrace(thrown));
			Assert.Contains("System.Array.IndexOf[T] (T[] array, ", trace.ToString());
		}

		/// <summary>
		/// Console lines written in a burst from two threads, one of them a pool thread as the
		/// debug console's, all reach the console through the crash dumper's buffer, each thread's
		/// in its order.
		/// </summary>
		/// <summary>
		/// Two sections of a panel reparsed in one frame (UiParser.Reparse) both take their new
		/// element at the panel's next Update.
		/// </summary>
		[Fact]
		public void TwoChildrenReplacedInOneFrameAreBothSwapped()
		{
			if (GameContext.GetCurrent() == null)
			{
				GameContext.CreateGame(false).MakeCurrent();
			}
			Effects.StackPanel panel = new Effects.StackPanel();
			Effects.StackPanel first = new Effects.StackPanel();
			Effects.StackPanel second = new Effects.StackPanel();
			panel.AddChild(first);
			panel.AddChild(second);
			Effects.StackPanel newFirst = new Effects.StackPanel();
			Effects.StackPanel newSecond = new Effects.StackPanel();
			Assert.True(panel.ReplaceChild(first, newFirst));
			Assert.True(panel.ReplaceChild(second, newSecond));
			panel.Update(new Microsoft.Xna.Framework.GameTime(), new Layout.KeyboardController());
			Assert.Equal(new LayoutElement[] { newFirst, newSecond }, panel.elements);
		}

		[Fact]
		public void ConsoleBurstReachesTheConsoleInOrder()
		{
			StringWriter console = new StringWriter();
			TextWriter buffered = TextWriter.Synchronized((TextWriter)Activator.CreateInstance(typeof(Discord.CrashDumper).GetNestedType("BufferedConsoleWriter", BindingFlags.NonPublic), console));
			Task pool = Task.Run(() =>
			{
				for (int i = 0; i < 20000; i++)
				{
					buffered.WriteLine("p" + i);
				}
			});
			for (int i = 0; i < 2000; i++)
			{
				buffered.WriteLine("m" + i);
			}
			pool.Wait();
			string[] lines = null;
			for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; System.Threading.Thread.Sleep(50))
			{
				lock (console)
				{
					lines = console.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
				}
				if (lines.Length == 22000)
				{
					break;
				}
			}
			Assert.Equal(Enumerable.Range(0, 20000).Select(i => "p" + i), lines.Where(l => l[0] == 'p'));
			Assert.Equal(Enumerable.Range(0, 2000).Select(i => "m" + i), lines.Where(l => l[0] == 'm'));
		}
	}
}
