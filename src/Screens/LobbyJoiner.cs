using System;
using Contracts;
using Entities;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Screens
{
	/// <summary>
	/// Joins a private room by its session id, the room's key followed by its region character
	/// as the host's lobby shows it: the code is typed into the box and Join opens the lobby for
	/// that room. Back returns to the online menu.
	/// </summary>
	public class LobbyJoiner : GameModeBase
	{
		private readonly string sessionId;

		private SeedInputPanel codeBox;

		/// <summary>
		/// sessionId is joined when Join is pressed with the box left empty.
		/// </summary>
		public LobbyJoiner(string sessionId) : base(Switch.Off)
		{
			this.sessionId = sessionId;
		}

		public override void BuildItems()
		{
			SetModName("Network");
			MenuBuilder menu = new MenuBuilder();
			this.codeBox = new SeedInputPanel(Strings.GetText(Strings.Instance.SessionId));
			menu.Add(this.codeBox);
			menu.Add(new BackActionButton(Strings.Instance.Join, null, new Action<UpdateContext, Worker>(OnJoin), Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));
			menu.Attach(this);
			SetStartHandler(new Action<UpdateContext, Worker>(OnBack), false);
			SetNetworked(false);
		}

		private void OnJoin(UpdateContext context, Worker worker)
		{
			string typed = this.codeBox.GetTypedText();
			Join(this, typed.Length > 0 ? typed : this.sessionId, context);
		}

		private void OnBack(UpdateContext context, Worker worker)
		{
			NavigateTo(context, new OnlineLobbyScreen());
		}

		/// <summary>
		/// Leaves the given screen for the lobby of the room with this session id.
		/// </summary>
		public static void Join(GameModeBase from, string sessionId, UpdateContext context)
		{
			from.NavigateTo(context, new LobbyScreen(sessionId, false));
		}
	}
}
