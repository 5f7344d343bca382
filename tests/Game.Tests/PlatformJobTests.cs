using System;
using System.IO;
using System.Linq;
using GameEngine;
using Protocols;
using Statistics;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The platform jobs in the running game's menu world (StartTests' window): its rich
	/// presence, an achievement rule unlocking through the platform service, a debug console line applied to the session,
	/// and a chat-service join request answered through the game's dialog.
	/// </summary>
	internal static class PlatformJobTests
	{
		internal static void PlatformJobsRunInTheMenuWorld(GameApp game)
		{
			// The menu world's rich presence has reached both platforms.
			Assert.Equal(Strings.GetText(Strings.Instance.MainMenu), c.SteamFriends.GetRichPresence("status"));
			Assert.Equal("MainMenu", ChatService.Core.Current.Activity.State);
			AchievementRuleUnlocksThroughThePlatform(game);
			CarriedPufferfishBlastsItsWorkerForTheAchievement();
			ConsoleLineIsAppliedToTheSession(game);
			JoinRequestIsAnsweredThroughTheDialog(game);
			NameLabelShowsThePlayersName();
		}

		/// <summary>
		/// A worker a local controller joins with carries the platform user's name and id; its
		/// name label resolves the id to that name and renders it.
		/// </summary>
		private static void NameLabelShowsThePlayersName()
		{
			System.Collections.Generic.IEnumerable<Callbacks.Controller> controllers = (System.Collections.Generic.IEnumerable<Callbacks.Controller>)typeof(Callbacks.ControllerManager).GetField("controllers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, controllers.First(c => c is Layout.KeyboardController), -1);
			string name = GameApp.Profiler.GetUserName(-1);
			Assert.False(string.IsNullOrEmpty(name));
			Assert.Equal(name, worker.GetDisplayName());
			Effects.TextureLabel label = new Effects.TextureLabel(worker.leaderboardNameProperty.GetOrDefault((string)null, worker), worker.GetDisplayName(), 0.055f, false);
			Assert.True(label.Measure(new LayoutElement.LayoutContext(new Microsoft.Xna.Framework.Vector2(1f, 1f))).X > 0f);
			Assert.Equal(name, typeof(Interop2.ImageElement).GetField("TexturePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(label));
			worker.Destroy(false);
		}

		/// <summary>
		/// The underwater stage's rule entity unlocks its achievement on its update: stored here,
		/// taken by the store platform and announced by a popup.
		/// </summary>
		private static void AchievementRuleUnlocksThroughThePlatform(GameApp game)
		{
			GameContext.GetCurrent().GetSaveManager().ClearAllStats();
			// As in a new process: no popup of an earlier test's context waits at the queue's tail.
			System.Type popup = typeof(GameContext).Assembly.GetType("Profiles.NotificationPopup");
			popup.GetField("queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, System.Activator.CreateInstance(popup.GetField("queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).FieldType, true));
			Scripting.GameSession session = GameContext.GetCurrent().GetEntities().Last();
			Presentation.AchievementTrigger rule = new Presentation.AchievementTrigger();
			session.Add(rule);
			// The store takes the unlock once it has its stats; until then the game offers it again
			// each frame.
			bool achieved = false;
			for (int frame = 0; frame < 120 && !achieved; frame++)
			{
				game.RunOneFrame();
				F.SteamUserStats.A("_03_05_DIVE_MASTER", out achieved);
			}
			rule.Destroy(false);
			Assert.Contains(AchievementID._03_05_DIVE_MASTER, GameContext.GetCurrent().GetSaveManager().N());
			Assert.True(achieved);
			// A first start's opt-in panel may stand over the popup.
			System.Collections.IEnumerable screens = (System.Collections.IEnumerable)typeof(IRenderer).GetField("screens", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetRenderer());
			Assert.Contains(screens.Cast<object>(), s => s.GetType().Name == "NotificationPopup");
		}

		/// <summary>
		/// A worker carries a pufferfish until it blows up (full in five seconds): its blast kills
		/// the worker (BlastMine through Worker.CanAcceptItem) and unlocks blast fishing; the
		/// worker stands again after its respawn time.
		/// </summary>
		private static void CarriedPufferfishBlastsItsWorkerForTheAchievement()
		{
			Entities.TrackMap map = P5GameplayTests.PlainMap(new Effects.Train(0), out Scripting.GameSession session);
			map.PlaceNode(new Wagons2.Pufferfish(), 5, 3, false);
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, -1);
			session.Add(worker);
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 3.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.IsType<Wagons2.Pufferfish>(worker.GetCarriedItem());
			double clock = 0;
			for (int frame = 0; frame < 60 && !worker.IsDead(); frame++)
			{
				clock += 0.1;
				session.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.FromSeconds(clock), TimeSpan.FromSeconds(0.1)));
			}
			Assert.True(worker.IsDead());
			Assert.Contains(AchievementID._13_00_BLAST_FISHING, GameContext.GetCurrent().GetSaveManager().N());
			for (int frame = 0; frame < 40; frame++)
			{
				clock += 0.1;
				session.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.FromSeconds(clock), TimeSpan.FromSeconds(0.1)));
			}
			Assert.False(worker.IsDead());
			session.Dispose();
		}

		/// <summary>
		/// With the "Cheats" switch on, the console thread reads "players" and "teleport a b" from
		/// standard input: it lists the workers by name and moves entity a onto b's X/Y.
		/// </summary>
		private static void ConsoleLineIsAppliedToTheSession(GameApp game)
		{
			Scripting.GameSession session = GameContext.GetCurrent().GetEntities().Last();
			Gameplay.BackActionButton[] buttons = session.EnumerateOfType<Gameplay.BackActionButton>().ToArray();
			Gameplay.BackActionButton moved = buttons[0];
			Gameplay.BackActionButton target = buttons.First(b => b.WorldPosition.X != moved.WorldPosition.X || b.WorldPosition.Y != moved.WorldPosition.Y);
			System.Collections.Generic.IEnumerable<Callbacks.Controller> controllers = (System.Collections.Generic.IEnumerable<Callbacks.Controller>)typeof(Callbacks.ControllerManager).GetField("controllers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, controllers.First(c => c is Layout.KeyboardController), -1);
			session.Add(worker);
			TextReader input = Console.In;
			System.Reflection.FieldInfo output = typeof(GameContext).GetField("consoleOut", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			object stdout = output.GetValue(null);
			MemoryStream printed = new MemoryStream();
			output.SetValue(null, new StreamWriter(printed));
			Console.SetIn(new StringReader("frobnicate 1\nplayers\nteleport " + moved.EntityId + " " + target.EntityId + "\n"));
			GameContext.GetCurrent().SetEnableChat(true);
			DateTime end = DateTime.Now.AddSeconds(4);
			while (DateTime.Now < end && moved.WorldPosition.X != target.WorldPosition.X)
			{
				game.RunOneFrame();
			}
			GameContext.GetCurrent().SetEnableChat(false);
			Console.SetIn(input);
			output.SetValue(null, stdout);
			worker.Destroy(false);
			// The player list's Name column holds the local player's name.
			Assert.Contains("\n" + GameApp.Profiler.GetUserName(-1) + "\t" + worker.EntityId + "\t", System.Text.Encoding.UTF8.GetString(printed.ToArray()));
			Assert.Equal(target.WorldPosition.X, moved.WorldPosition.X, 3);
			Assert.Equal(target.WorldPosition.Y, moved.WorldPosition.Y, 3);
		}

		/// <summary>
		/// A user asking through the chat service to join gets the allow-to-join dialog; accepting
		/// it sends "yes" for that user back to the service.
		/// </summary>
		private static void JoinRequestIsAnsweredThroughTheDialog(GameApp game)
		{
			ChatService.Core chat = ChatService.Core.Current;
			Profiles.OptInPanel before = GameContext.GetCurrent().GetRenderer().Find<Profiles.OptInPanel>();
			chat.RaiseJoinRequest(4242, "Friend");
			for (int frame = 0; frame < 10 && GameContext.GetCurrent().GetRenderer().Find<Profiles.OptInPanel>() == before; frame++)
			{
				game.RunOneFrame();
			}
			Profiles.OptInPanel dialog = GameContext.GetCurrent().GetRenderer().Find<Profiles.OptInPanel>();
			Assert.NotSame(before, dialog);
			// The dialog's first update lays it out, which hands its prompt its owner.
			game.RunOneFrame();
			Profiles.MenuPrompt prompt = FindPrompt((LayoutElement)typeof(Profiles.OptInPanel).GetField("Root", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog));
			prompt.Confirmed(prompt);
			for (int frame = 0; frame < 3; frame++)
			{
				game.RunOneFrame();
			}
			Assert.Contains(new System.Collections.Generic.KeyValuePair<long, int>(4242, 1), chat.Replies);
		}

		private static Profiles.MenuPrompt FindPrompt(LayoutElement element)
		{
			if (element is Profiles.MenuPrompt prompt)
			{
				return prompt;
			}
			return (element as Profiles.ContainerBase)?.elements.Select(FindPrompt).FirstOrDefault(p => p != null);
		}
	}
}
