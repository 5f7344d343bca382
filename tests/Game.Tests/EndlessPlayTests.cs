using System.Linq;
using System.Reflection;
using Effects;
using Entities;
using Microsoft.Xna.Framework.Input;
using Protocols;
using Statistics;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// An endless round on the local game screen, as the lobby starts it. The game opens one
	/// window per test run, so this goes on from StartTests.
	/// </summary>
	internal static class EndlessPlayTests
	{
		/// <summary>
		/// The endless round ModeTests left on the local game screen: the screen has run the
		/// level's update once the keyboard player's worker stood on the map, which put up the
		/// introduction. Once the player has accepted its hints (if any are left), the level's
		/// start timer runs, and when it has run out the train sets off on its start track.
		/// </summary>
		internal static void EndlessTrainStartsAfterItsStartTimer(GameApp game)
		{
			GameplayScreen2 play = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>();
			Scripting.GameSession session = (Scripting.GameSession)typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(play);
			Components.Mode level = session.FindEntity<Components.Mode>();
			Train train = session.FindEntity<TrackMap>().Tracks.Single();
			Countdown startTimer = (Countdown)typeof(LevelBase).GetField("DayTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
			for (int frame = 0; frame < 60 && !startTimer.IsRunning; frame++)
			{
				if (GameContext.GetCurrent().GetRenderer().GetScreen() is TutorialHint)
				{
					P5GameplayTests.HoldKeys(game, 2, Keys.Enter);
				}
				game.RunOneFrame();
			}
			Assert.True(startTimer.IsRunning);
			Assert.False(train.IsRunning());
			// The timer's 15 s pass.
			startTimer.Decrement(startTimer.Remaining);
			float start = train.GetHeadPosition().X;
			for (int frame = 0; frame < 120 && train.GetHeadPosition().X <= start; frame++)
			{
				game.RunOneFrame();
			}
			Assert.True(train.IsRunning());
			Assert.True(train.GetHeadPosition().X > start);
		}

		/// <summary>
		/// With the console on, the level's camera stands at its distance plus the debug overlay's
		/// offset (V/B), not off the map by the clock's milliseconds, where the view's left edge
		/// would put every creature to sleep.
		/// </summary>
		internal static void ConsoleCameraStandsAtTheLevelPlusTheOverlayOffset(GameApp game)
		{
			GameplayScreen2 play = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>();
			Scripting.GameSession session = (Scripting.GameSession)typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(play);
			LevelBase level = session.FindEntity<LevelBase>();
			bool console = GameContext.GetCurrent().GetEnableChat();
			GameContext.GetCurrent().SetEnableChat(false);
			level.UpdateTimers();
			float plain = GameContext.GetCurrent().GetViewManager().Camera.GetOffsetX();
			GameContext.GetCurrent().SetEnableChat(true);
			GameContext.GetCurrent().GetLobby().ZoomLevel(2f);
			level.UpdateTimers();
			Assert.Equal(plain + 2f, GameContext.GetCurrent().GetViewManager().Camera.GetOffsetX(), 3);
			GameContext.GetCurrent().GetLobby().ZoomLevel(0f);
			GameContext.GetCurrent().SetEnableChat(console);
			level.UpdateTimers();
		}
	}
}
