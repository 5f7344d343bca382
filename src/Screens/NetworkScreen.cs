using System.Collections.Generic;

using Effects;

using Protocols;

using Contracts;

using Callbacks;

using Statistics;

using Scripting;

using Profiles;

using Layout;

using Entities;

using Gameplay;

namespace Screens
{
	public class NetworkScreen : GameModeBase
	{
		public NetworkScreen() : base(Switch.Off)
		{

		}

		/// <summary>
		/// While replays are enabled and the online button does not accept the current input, the
		/// full-version message is shown. onlineBlocked keeps it from being shown again on every
		/// update. When the condition ends, ResetHint(context.Input) runs once and the flag is cleared.
		/// </summary>
		public override void Apply(UpdateContext context)
		{
			if (GameContext.EnableReplays && onlineButton != null && !onlineButton.GetTextBox().IsUnselected(context.Input.GetUnits()))
			{
				if (!onlineBlocked)
				{
					onlineBlocked = true;
					hintLabel.SetText(Strings.GetText(Strings.Instance.OnlineFullVersionOnly));
					hintLabel.SetVisible(true);
				}
			}
			else if (onlineBlocked)
			{
				ResetHint(context.Input);
				onlineBlocked = false;
			}
			base.Apply(context);
		}

		private void OpenOnlineLobby(UpdateContext context, Worker worker)
		{
			// Navigation goes through GameApp.Profiler.ScheduleCallback instead of happening directly.
			GameApp.Profiler.ScheduleCallback(-1, delegate
			{
				NavigateTo(context, new OnlineLobbyScreen());
			});
		}

		public override void BuildItems()
		{
			SetModName("Network");
			var menu = new MenuBuilder();
			menu.Add(new BackActionButton(Strings.Instance.Local, null, StartLocal, Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));

			onlineButton = new BackActionButton(Strings.Instance.Online, null, OpenOnlineLobby, Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, false, false);
			menu.Add(onlineButton);

			var tutorialButton = new TutorialStartButton(Strings.Instance.PlayTutorialStandHere, null, (context) =>
			{
				// Adds one entry per session, with -1 in the second slot. It then calls f() on the
				// renderer before pushing the tutorial's world generation; its SaveCode of no mode, kept
				// for after the tutorial, marks it played and comes back here.
				var list = new List<Quad<int, int, int, Controller>>();
				var loader = new Loader();
				foreach (var session in Protocols.GameSession.GetAll())
				{
					list.Add(PairFactory.Create(session.GetPlayerIndex(), -1, session.GetLocalId(), session.Controller));
				}
				var saveCode = new SaveCode(0u, GameEngine.GameMode.None, Contracts.Mode.Option0);
				GameContext.GetCurrent().GetRenderer().ClearScreens();
				GameContext.GetCurrent().GetRenderer().AddScreen(new WorldGenerationScreen(true, saveCode, list, null, false));
			}, Axis.Option0, Switch.Off);
			menu.Add(tutorialButton);

			menu.Attach(this);
			SetStartHandler((q, r) =>
			{
				NavigateTo(q, new MainMenuScreen());
			}, false);
			SetNetworked(false);
		}

		private void StartLocal(UpdateContext context, Worker worker)
		{
			OpenLobby(context, false, false);
		}

		/// <summary>
		/// first and second are passed to LobbyScreen; local play passes false for both.
		/// </summary>
		private void OpenLobby(UpdateContext context, bool first, bool second)
		{
			NavigateTo(context, new LobbyScreen(first, second, false, true));
		}

		public override void NavigateTo(UpdateContext context, GameModeBase next)
		{
			base.NavigateTo(context, next);
		}

		private bool onlineBlocked;
		private BackActionButton onlineButton;
	}
}
