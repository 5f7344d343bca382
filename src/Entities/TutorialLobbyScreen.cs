using System.Collections.Generic;
using Callbacks;
using Contracts;
using Effects;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Screens;
using Statistics;

namespace Entities
{
	/// <summary>
	/// Where players who have not played the tutorial gather: standing on the start button long
	/// enough generates the tutorial world for every local player; back returns to the main menu.
	/// </summary>
	public class TutorialLobbyScreen : GameModeBase
	{
		public TutorialLobbyScreen() : base(Switch.Off)
		{
		}

		public override void BuildItems()
		{
			SetModName("Tutorial");
			MenuBuilder menu = new MenuBuilder();
			menu.Add(new TutorialStartButton(Strings.Instance.PlayTutorialStandHere, null, StartTutorial, Axis.Option0, Switch.Off));
			menu.Attach(this);
			SetStartHandler(BackToMainMenu, false);
			SetNetworked(false);
		}

		private void BackToMainMenu(UpdateContext context, Worker worker)
		{
			NavigateTo(context, new MainMenuScreen());
		}

		/// <summary>
		/// One entry per local player (character, no peer, local id, controller), then the
		/// tutorial world is generated in place of the screens shown; the code of no mode it keeps
		/// for after the tutorial marks it played and opens the network screen.
		/// </summary>
		private void StartTutorial(UpdateContext context)
		{
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>>();
			foreach (Protocols.GameSession session in Protocols.GameSession.GetAll())
			{
				players.Add(PairFactory.Create<int, int, int, Controller>(session.GetPlayerIndex(), -1, session.GetLocalId(), session.Controller));
			}
			SaveCode saveCode = new SaveCode(0u, GameEngine.GameMode.None, Contracts.Mode.Option0);
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			GameContext.GetCurrent().GetRenderer().AddScreen(new WorldGenerationScreen(true, saveCode, players, null, false));
		}
	}
}
