using Callbacks;
using Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Screens;
using Statistics;
using Support;

namespace Profiles
{
	/// <summary>
	/// The end-of-round overlay. It keeps drawing the round's frozen session, with the
	/// end-of-round banner and the stats panel put into it, until the player confirms; then it
	/// hands over to the next screen, or in an online room leads every peer back to the lobby.
	/// The session is disposed either way.
	/// </summary>
	public class ResultScreen : IScreen
	{
		/// <summary>
		/// Put into the session by the host of a room when it leaves the result screen, so that
		/// every peer returns to the lobby with it.
		/// </summary>
		public class ReturnToLobbyAction : Scripting.Context
		{
			public ReturnToLobbyAction() : base(Scripting.Switch.On)
			{
			}
		}

		private readonly Scripting.GameSession session;

		private readonly HighScoreTable table;

		private readonly IScreen next;

		private readonly IController lobby;

		private bool left;

		/// <param name="session">The round's session, its updates frozen.</param>
		/// <param name="table">The table the stats panel shows; null shows the shared one.</param>
		/// <param name="next">The screen a local round hands over to.</param>
		/// <param name="lobby">The room of an online round; null for a local one.</param>
		public ResultScreen(Scripting.GameSession session, HighScoreTable table, IScreen next, IController lobby)
		{
			this.session = session;
			this.table = table;
			this.next = next;
			this.lobby = lobby;
		}

		public override void Initialize()
		{
			base.Initialize();
			session.Add(new EndScene());
			session.Add(new StatsPanel(table));
		}

		/// <summary>
		/// A peer of a room goes back to the lobby once the host has sent the action or put the
		/// room back to Idle.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (left)
			{
				return;
			}
			session.Update(gameTime);
			if (lobby == null || GameApp.GetActiveHost().GetIsConnected())
			{
				return;
			}
			ServerEntry room = GameApp.GetActiveHost().GetServerInfo();
			if (session.FindEntity<ReturnToLobbyAction>() != null || (room != null && room.Connection == RunState.Idle))
			{
				Leave();
			}
		}

		/// <summary>
		/// Confirm leaves the screen; in a room only the host decides, and it takes the room
		/// back to Idle and sends the action.
		/// </summary>
		public override void LateUpdate(GameTime gameTime)
		{
			base.LateUpdate(gameTime);
			if (left || !Input.IsPressed(ControllerState.Button.MenuAccept, false, true, null))
			{
				return;
			}
			if (lobby != null)
			{
				if (!GameApp.GetActiveHost().GetIsConnected())
				{
					return;
				}
				ServerEntry room = GameApp.GetActiveHost().GetServerInfo();
				if (room != null)
				{
					room.Connection = RunState.Idle;
					lobby.UpdateRoom(room);
				}
				session.Add(new ReturnToLobbyAction());
			}
			Leave();
		}

		private void Leave()
		{
			left = true;
			ScreenManager.ClearScreens();
			ScreenManager.AddScreen(lobby != null ? new GameplayScreen(new LobbyScreen(), false) : next);
			session.Dispose();
		}

		public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
		{
			if (!left)
			{
				session.Draw(target, renderer, gameTime);
			}
		}
	}
}
