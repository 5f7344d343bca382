/*
 * Presents the online play menu. A left column offers random matching, creating a private lobby
 * and joining one. A right column holds the region button plus optional session browsing and time
 * attack buttons. The preferred region lives in the PreferredOnlineRegion setting: BuildItems and
 * Apply both read it, drop values that RegionCode.TryParseRegion rejects, and treat an empty value
 * as "cn" on the first run. A region change flows from OnRegion to ShowRegionChoice and its
 * Connecting popup, then to RegionChoiceState.OnConnectingClosed and OpenRegionMenu, whose
 * RegionEntry rows call SaveRegion. Apply runs each update to relabel the region button, cancel
 * the popup on MenuBack, act on pendingJoinTarget and manage the time attack hint.
 */
namespace Screens {
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Callbacks;
	using Contracts;
	using Discord;
	using Effects;
	using Entities;
	using Gameplay;
	using Layout;
	using Presentation;
	using Profiles;
	using Protocols;
	using Scripting;
	using Statistics;
	public class OnlineLobbyScreen : GameModeBase, IMovement, IUpdatable {
		BackActionButton regionButton;
		BackActionButton timeAttackButton;
		string currentRegion;
		/// <summary>
		/// Non-null while the Connecting popup is showing. It stops ShowRegionChoice from opening a
		/// second popup, and OnConnectingClosed checks it before opening the region menu.
		/// </summary>
		IScreen connectingPopup;
		BackActionButton randomMatchButton;
		/// <summary>
		/// Public and static, so code outside this screen can queue a lobby to join. Apply joins it
		/// on the next update and clears it, so each value is used once.
		/// </summary>
		public static string pendingJoinTarget;
		/// <summary>
		/// Static, so it stays set across new instances of this screen.
		/// </summary>
		static bool banNoticeShown;
		/// <summary>
		/// True while the region menu is open and cleared by OnRegionMenuClosed, so OpenRegionMenu
		/// does not stack two menus.
		/// </summary>
		bool regionMenuOpen;
		[System.Runtime.CompilerServices.SpecialName]
		public Layer Layer() {
			return Scripting.Layer.Back;
		}
		public override void BuildItems() {
			SetModName("Network");
			MenuBuilder lJ = new MenuBuilder();
			randomMatchButton = new BackActionButton(Strings.Instance.RandomMatching, null, new Action<UpdateContext, Worker>(OnRandomMatch), Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false);
			lJ.Add((IPositioned)randomMatchButton);
			lJ.Add(new BackActionButton(Strings.Instance.CreatePrivate, null, new Action<UpdateContext, Worker>(OnCreatePrivate), Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));
			lJ.Add(new BackActionButton(Strings.Instance.JoinPrivate, null, new Action<UpdateContext, Worker>(OnJoinPrivate), Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));
			MenuBuilder lJ2 = new MenuBuilder();
			// The second builder is anchored 9.5 units along x, which places its buttons to the
			// right of the first column.
			lJ2.Attach(new Vector3(9.5f, 0f, 0f));
			// When Analytics.BannedFromLobbies is set, the ban dialog appears on the first build only. The
			// buttons are still created below.
			if (Analytics.BannedFromLobbies && !banNoticeShown) {
				if (LobbyCallbacks.NoOpNotice == null) {
					LobbyCallbacks.NoOpNotice = new Action(LobbyCallbacks.Instance.OnNoticeClosed);
				}
				MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.BannedFromLobby), Strings.GetText(Strings.Instance.BannedFromLobbyDesc), LobbyCallbacks.NoOpNotice, false);
				banNoticeShown = true;
			}
			// Trace: a stored "xyz" fails TryParseRegion and becomes empty. On a first run that
			// empty value then becomes "cn"; otherwise it stays empty and is applied as empty.
			currentRegion = GameContext.GetCurrent().GetSettings().GetSetting("PreferredOnlineRegion", string.Empty);
			if (!RegionCode.TryParseRegion(currentRegion)) {
				currentRegion = string.Empty;
			}
			if (currentRegion == string.Empty && GameApp.IsFirstRun) {
				currentRegion = "cn";
			}
			ApplyRegion(currentRegion);
			// io is built only to turn the region name into its display text for the button.
			RegionCode io = new RegionCode(currentRegion, -1f);
			// The leading newline puts the region name on the line below the Region caption,
			// matching the "Region\nname" text that Apply writes later.
			regionButton = new BackActionButton(Strings.Instance.Region, "\n" + Strings.GetText(io.Region), null, Hint.Alignment.BrT, Axis.Option0, Switch.Off, null, true, false);
			((SceneNode)regionButton).SetPosition(new Vector3(7f, 2.5f, 1f));
			regionButton.OnSelected(new Action<UpdateContext, Worker>(OnRegion));
			lJ2.Add((IPositioned)regionButton);
			if (GameContext.GetCurrent().GetShowBadges()) {
				BackActionButton pf = new BackActionButton(Strings.Instance.BrowseSessions, null, null, Hint.Alignment.BrT, Axis.Option0, Switch.Off, null, true, false);
				((SceneNode)pf).SetPosition(new Vector3(7f, 2.5f, 1f));
				pf.OnSelected(new Action<UpdateContext, Worker>(OnBrowseSessions));
				lJ2.Add(pf);
			}
			if (GameContext.GetCurrent().GetShowNotifications() && !GameContext.AllowTelemetry) {
				timeAttackButton = new BackActionButton(Strings.Instance.None, "", null, Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false);
				timeAttackButton.OnSelected(new Action<UpdateContext, Worker>(OnCreateTimeAttack));
				string text = Strings.GetText(Strings.Instance.CreateTimeModeLobby);
				// Trace: with CreateTimeModeLobby text "A\nB" and HalloweenMode text "H", the
				// label becomes "A/H\nB". Text with no newline is left unchanged.
				if (GameContext.GetCurrent().GetIsNewVersion()) {
					string text2 = Strings.GetText(Strings.Instance.HalloweenMode);
					int num = text.IndexOf('\n');
					if (num >= 0) {
						text = text.Substring(0, num) + "/" + text2 + text.Substring(num);
					}
				}
				timeAttackButton.SetText(Strings.Instance.None, text, Axis.Option0, null);
				((SceneNode)timeAttackButton).SetPosition(new Vector3(7f, 2.5f, 1f));
				((SceneNode)timeAttackButton).Position2 = new Vector3(0f, 5f, 0f);
				lJ2.Add(timeAttackButton);
			}
			lJ.Attach(this);
			lJ2.Attach(this);
			SetStartHandler(new Action<UpdateContext, Worker>(OnBack), false);
			SetNetworked(false);
		}
		/// <summary>
		/// "cn" configures the active screen with true, and any other name, including empty, with
		/// false. The result is set back as the active screen before Exists is called with the
		/// name, and its return value is ignored.
		/// </summary>
		void ApplyRegion(string name) {
			if (name == "cn") {
				GameApp.SetActiveScreen(GameApp.GetActiveScreen().Configure(true));
			} else {
				GameApp.SetActiveScreen(GameApp.GetActiveScreen().Configure(false));
			}
			GameApp.GetActiveScreen().Exists(name);
		}
		public override void Apply(UpdateContext context) {
			base.Apply(context);
			// Read every update so that a region saved by SaveRegion or
			// RegionSaveState.SaveAndContinue reaches the button without rebuilding the screen.
			string @string = GameContext.GetCurrent().GetSettings().GetSetting("PreferredOnlineRegion", string.Empty);
			// On the first run an empty stored region stands for the unsaved "cn" default that
			// BuildItems applied.
			if (@string == string.Empty && GameApp.IsFirstRun) {
				@string = "cn";
			}
			if (@string != currentRegion) {
				// An unparseable stored value is shown as the empty region and recorded as
				// currentRegion.
				if (!RegionCode.TryParseRegion(@string)) {
					@string = string.Empty;
				}
				RegionCode io = new RegionCode(@string, -1f);
				regionButton.SetText(Strings.Instance.None, Strings.GetText(Strings.Instance.Region) + "\n" + Strings.GetText(io.Region), Axis.Option0, null);
				currentRegion = @string;
			}
			// Backing out while Connecting is shown closes the popup and clears the active screen.
			// Because connectingPopup becomes null, a later OnConnectingClosed call does not open
			// the region menu.
			if (connectingPopup != null && GameContext.GetCurrent().GetWorldState().IsTriggered(ControllerState.Button.MenuBack, false, null)) {
				connectingPopup.ExitScreen();
				connectingPopup = null;
				GameApp.GetActiveScreen().Clear();
			}
			if (!string.IsNullOrEmpty(pendingJoinTarget)) {
				LobbyJoiner.Join(this, pendingJoinTarget, context);
				pendingJoinTarget = null;
			}
			if (timeAttackButton != null) {
				// When the time attack button is hovered, its description goes to hintLabel. Otherwise
				// the default hint is restored from input.
				if (timeAttackButton.GetTextBox().FindInside(context.Input.GetUnits(), null) != null) {
					hintLabel?.SetText(Strings.GetText(Strings.Instance.TimeAttackModeDescription3));
					hintLabel?.SetVisible(true);
				} else {
					ResetHint(context.Input);
				}
			}
			randomMatchButton.GetTextBox().FindInside(context.Input.GetUnits(), null);
		}
		void ShowRegionChoice(Action<RegionCode> onChosen, bool includeAuto, Controller controller) {
			// The state object carries the arguments over to the subscription callback. It is
			// built before the guard below, so a call made while the popup is already open has no
			// effect.
			RegionChoiceState state = new RegionChoiceState();
			state.owner = this;
			state.onRegionChosen = onChosen;
			state.joinAfterChoice = includeAuto;
			state.options = controller;
			if (connectingPopup != null) {
				return;
			}
			StackPanel ms = MenuFactory2.CreateStaticLabel(Strings.GetText(Strings.Instance.Connecting), Strings.GetText(Strings.Instance.PleaseWait), false);
			connectingPopup = new OptInPanel(ms);
			connectingPopup.IsPopup = true;
			GameContext.GetCurrent().GetRenderer().AddScreen(connectingPopup);
			// When the subscribed action fires, OnConnectingClosed closes this popup and opens the
			// region menu with the arguments saved above. The bool it receives is not used.
			GameApp.GetActiveScreen().Subscribe(new Action<bool>(state.OnConnectingClosed));
		}
		void OpenRegionMenu(Action<RegionCode> onChosen, bool closable, bool includeAuto, Controller controller) {
			if (!regionMenuOpen) {
				regionMenuOpen = true;
				StackPanel ms = new StackPanel();
				List<RegionCode> list = new List<RegionCode>(GameApp.GetActiveScreen().GetItems());
				if (LobbyCallbacks.RegionComparer == null) {
					LobbyCallbacks.RegionComparer = new Comparison<RegionCode>(LobbyCallbacks.Instance.CompareRegions);
				}
				// CompareRegions puts "cn" first on a first run and otherwise orders by ascending
				// Weight. For example, weights 120, 30 and 80 are listed as 30, 80, 120.
				list.Sort(LobbyCallbacks.RegionComparer);
				// The auto entry goes above the sorted regions, only outside the first run and
				// only when includeAuto is true.
				if (!GameApp.IsFirstRun & includeAuto) {
					ms.AddChild(new RegionEntry(RegionCode.AutoRegion, onChosen));
				}
				foreach (RegionCode region in list) {
					ms.AddChild(new RegionEntry(region, onChosen));
				}
				OptInPanel lJ = MenuFactory2.CreateMenuPopup(Strings.GetText(Strings.Instance.ChooseRegion), ms, closable);
				// OnClosed clears regionMenuOpen, so the menu can be opened again once it closes.
				lJ.OnClosed = new Action(OnRegionMenuClosed);
				// The popup takes input from the controller passed in, which the callers take from
				// the selecting worker.
				lJ.ActiveInput = controller;
			}
		}
		/// <summary>
		/// Private lobbies skip the ban check. Public and time attack lobbies show the ban dialog
		/// and stop when Analytics.BannedFromLobbies is set.
		/// </summary>
		void StartLobby(UpdateContext context, bool privateLobby, bool timeAttack = false) {
			LobbyScreen oH = null;
			if (privateLobby) {
				oH = new LobbyScreen(GameApp.GetActiveScreen().GetLabel(), true);
			} else {
				if (Analytics.BannedFromLobbies) {
					if (LobbyCallbacks.NoOpBanNotice == null) {
						LobbyCallbacks.NoOpBanNotice = new Action(LobbyCallbacks.Instance.OnBanNoticeClosed);
					}
					MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.BannedFromLobby), Strings.GetText(Strings.Instance.BannedFromLobbyDesc), LobbyCallbacks.NoOpBanNotice, false);
					return;
				}
				oH = new LobbyScreen(true, true, false, true);
			}
			// Set before the connecting check, so it reflects this request even when no navigation
			// follows.
			GameApp.CrossEnabled = timeAttack;
			// A lobby that reports it is already connecting ends the call without leaving this
			// screen.
			if (oH.IsConnecting()) {
				return;
			}
			NavigateTo(context, oH);
		}
		public override void NavigateTo(UpdateContext context, GameModeBase next) {
			base.NavigateTo(context, next);
		}
		public OnlineLobbyScreen()
			: base(Switch.Off) {
		}
		void OnRandomMatch(UpdateContext context, Worker worker) {
			this.StartLobby(context, false, false);
		}
		void OnCreatePrivate(UpdateContext context, Worker worker) {
			this.StartLobby(context, true, false);
		}
		void OnJoinPrivate(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new LobbyJoiner(""));
		}
		void OnRegion(UpdateContext context, Worker worker) {
			// The auto region option is offered here. SaveRegion both applies and stores the
			// choice.
			this.ShowRegionChoice(new Action<RegionCode>(SaveRegion), true, worker.GetAssignedController());
		}
		void SaveRegion(RegionCode region) {
			this.ApplyRegion(region.RegionName);
			// Apply reads this stored value on the next update to relabel the region button.
			GameContext.GetCurrent().GetSettings().SetSetting("PreferredOnlineRegion", region.RegionName);
		}
		void OnBrowseSessions(UpdateContext context, Worker worker) {
			RegionSaveState state = new RegionSaveState();
			state.owner = this;
			state.selection = worker;
			if (Analytics.BannedFromLobbies) {
				if (LobbyCallbacks.NoOpRestartNotice == null) {
					LobbyCallbacks.NoOpRestartNotice = new Action(LobbyCallbacks.Instance.OnRestartNoticeClosed);
				}
				MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.BannedFromLobby), Strings.GetText(Strings.Instance.BannedFromLobbyDesc), LobbyCallbacks.NoOpRestartNotice, false);
				return;
			}
			// With no stored region, the player must first pick one, without the auto option.
			// SaveAndContinue then stores it and opens the replay menu. Otherwise the replay menu
			// opens directly.
			if (string.IsNullOrEmpty(GameContext.GetCurrent().GetSettings().GetSetting("PreferredOnlineRegion", string.Empty))) {
				this.ShowRegionChoice(new Action<RegionCode>(state.SaveAndContinue), false, state.selection.GetAssignedController());
				return;
			}
			MenuFactory.OpenReplayMenu(null, state.selection.GetAssignedController());
		}
		void OnCreateTimeAttack(UpdateContext context, Worker worker) {
			this.StartLobby(context, false, true);
		}
		void OnBack(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new NetworkScreen());
		}
		void OnRegionMenuClosed() {
			regionMenuOpen = false;
		}
		[Serializable]
		sealed class LobbyCallbacks {
			/// <summary>
			/// The notice actions do nothing when their dialogs close. Each field keeps its
			/// delegate after first creation, so later uses reuse it.
			/// </summary>
			public static Action NoOpNotice;
			public static Action NoOpRestartNotice;
			public static Comparison<RegionCode> RegionComparer;
			public static Action NoOpBanNotice;
			public static readonly LobbyCallbacks Instance = new LobbyCallbacks();
			public LobbyCallbacks() {
			}
			internal void OnNoticeClosed() {
			}
			internal void OnRestartNoticeClosed() {
			}
			/// <summary>
			/// On a first run, a "cn" first argument returns -1 before the second is checked, and a
			/// "cn" second argument returns 1. All other pairs order by float Weight ascending.
			/// </summary>
			internal int CompareRegions(RegionCode first, RegionCode second) {
				if (GameApp.IsFirstRun) {
					if (first.RegionName == "cn") {
						return -1;
					}
					if (second.RegionName == "cn") {
						return 1;
					}
				}
				return first.Weight.CompareTo(second.Weight);
			}
			internal void OnBanNoticeClosed() {
			}
		}
		/// <summary>
		/// Holds the arguments of one ShowRegionChoice call until the Connecting popup's
		/// subscription fires.
		/// </summary>
		sealed class RegionChoiceState {
			public OnlineLobbyScreen owner;
			public Action<RegionCode> onRegionChosen;
			/// <summary>
			/// Carries ShowRegionChoice's includeAuto flag, which is passed on as OpenRegionMenu's
			/// includeAuto.
			/// </summary>
			public bool joinAfterChoice;
			public Controller options;
			public RegionChoiceState() {
			}
			internal void OnConnectingClosed(bool result) {
				if (owner.connectingPopup != null) {
					owner.connectingPopup.ExitScreen();
					owner.connectingPopup = null;
					owner.OpenRegionMenu(onRegionChosen, true, joinAfterChoice, options);
				}
			}
		}
		/// <summary>
		/// Holds the worker whose controller opens the replay menu after a region is picked in
		/// OnBrowseSessions.
		/// </summary>
		sealed class RegionSaveState {
			public Worker selection;
			public OnlineLobbyScreen owner;
			public RegionSaveState() {
			}
			internal void SaveAndContinue(RegionCode region) {
				this.owner.ApplyRegion(region.RegionName);
				GameContext.GetCurrent().GetSettings().SetSetting("PreferredOnlineRegion", region.RegionName);
				MenuFactory.OpenReplayMenu(null, selection.GetAssignedController());
			}
		}
	}
}
