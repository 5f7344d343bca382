/*
 * Builds the settings menu in two columns. The left column holds Language, Graphics, an optional
 * Gamepad Controls entry, Audio and Credits. A column 8 units to the right holds the supporter
 * pack and an optional Accessibility entry. Most entries navigate to another screen. Credits adds
 * CreditsScreen on top, and the supporter pack opens SupporterPackScreen when the debug camera is
 * on and a store web page otherwise. Language opens a popup of supported languages; picking one
 * sets the language, and ReopenSettings replaces this screen with a new SettingsScreen. Back
 * returns to MainMenuScreen.
 */
namespace Screens {
	using System;
	using Microsoft.Xna.Framework;
	using Protocols;
	using Callbacks;
	using Components;
	using Contracts;
	using Effects;
	using Entities;
	using Gameplay;
	using Profiles;
	using Scripting;
	using Statistics;
	public class SettingsScreen : GameModeBase {
		public override void BuildItems() {
			SetModName("Settings");
			MenuBuilder lJ = new MenuBuilder();
			lJ.spacing = 0.5f;
			lJ.Add(new BackActionButton(Strings.Instance.Language, null, new Action<UpdateContext, Worker>(OpenLanguageMenu), Hint.Alignment.BrN, Axis.Option0, Switch.Off, null, true, false));
			lJ.Add(new BackActionButton(Strings.Instance.Graphics, null, new Action<UpdateContext, Worker>(OpenGraphics), Hint.Alignment.BrN, Axis.Option0, Switch.Off, null, true, false));
			// Gamepad Controls appears only when EnableVibration has a translation and replays are
			// off.
			if (Strings.HasTranslation(Strings.Instance.EnableVibration) && !GameContext.EnableReplays) {
				// Turkish only changes the alignment from BrN to BrM; both handlers open
				// ControllerScreen.
				if (Strings.GetCurrentLanguage() == Strings.LanguageID.Turkish) {
					lJ.Add(new BackActionButton(Strings.Instance.GamepadControls, null, new Action<UpdateContext, Worker>(OpenControllersWrapped), Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));
				} else {
					lJ.Add(new BackActionButton(Strings.Instance.GamepadControls, null, new Action<UpdateContext, Worker>(OpenControllers), Hint.Alignment.BrN, Axis.Option0, Switch.Off, null, true, false));
				}
			}
			lJ.Add(new BackActionButton(Strings.Instance.Audio, null, new Action<UpdateContext, Worker>(OpenAudio), Hint.Alignment.BrN, Axis.Option0, Switch.Off, null, true, false));
			if (SettingsCallbacks.OpenCreditsAction == null) {
				SettingsCallbacks.OpenCreditsAction = new Action<UpdateContext, Worker>(SettingsCallbacks.Instance.OpenCredits);
			}
			lJ.Add(new BackActionButton(Strings.Instance.Credits, null, SettingsCallbacks.OpenCreditsAction, Hint.Alignment.BrN, Axis.Option0, Switch.Off, null, true, false));
			MenuBuilder lJ2 = new MenuBuilder();
			lJ2.spacing = 0.5f;
			lJ2.Attach(lJ2.Origin() + new Vector3(8f, 0f, 0f));
			string text = Strings.GetText(Strings.Instance.SupporterPack);
			Hint.Alignment dir = Hint.Alignment.BrN;
			// Trace: a translated label such as "Supporter\nPack" spans two lines and takes BrM,
			// while a one-line label keeps BrN.
			if (text.Contains("\n")) {
				dir = Hint.Alignment.BrM;
			}
			if (GameContext.GetUseDebugCamera()) {
				lJ2.Add(new BackActionButton(Strings.Instance.SupporterPack, null, new Action<UpdateContext, Worker>(OpenSupporterPack), dir, Axis.Option0, Switch.Off, null, true, false));
			} else {
				if (SettingsCallbacks.OpenStoreAction == null) {
					SettingsCallbacks.OpenStoreAction = new Action<UpdateContext, Worker>(SettingsCallbacks.Instance.OpenStorePage);
				}
				lJ2.Add(new BackActionButton(Strings.Instance.SupporterPack, null, SettingsCallbacks.OpenStoreAction, dir, Axis.Option0, Switch.Off, null, true, false));
			}
			if (!GameContext.EnableReplays) {
				// As with Gamepad Controls, Russian only changes the alignment; both handlers open
				// AccessibilityScreen.
				if (Strings.GetCurrentLanguage() == Strings.LanguageID.Russian) {
					lJ2.Add(new BackActionButton(Strings.Instance.Accessibility, null, new Action<UpdateContext, Worker>(OpenAccessibilityWrapped), Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));
				} else {
					lJ2.Add(new BackActionButton(Strings.Instance.Accessibility, null, new Action<UpdateContext, Worker>(OpenAccessibility), Hint.Alignment.BrN, Axis.Option0, Switch.Off, null, true, false));
				}
			}
			lJ.Attach(this);
			lJ2.Attach(this);
			SetStartHandler(new Action<UpdateContext, Worker>(OnBack), false);
			SetNetworked(false);
		}
		void OpenLanguageMenu(UpdateContext context, Worker worker) {
			// menu keeps the owner and this update's context for
			// LanguageChoiceState.ApplyLanguage, which runs later when a language is picked.
			LanguageMenuState menu = new LanguageMenuState();
			menu.owner = this;
			menu.state = context;
			// No popup opens while the renderer is transitioning between screens.
			if (GameContext.GetCurrent().GetRenderer().IsTransitioning()) {
				return;
			}
			menu.languageMenu = new StackPanel();
			menu.languageMenu.EnableUnevenScroll = true;
			int num0 = 0;
			// Ids 0 through 17 are tried as ushort casts. Each id that IsLanguageSupported rejects
			// is skipped, so the popup lists only supported languages.
			while (num0 < 18) {
				// A new state object per id gives each dialog its own languageId to apply, rather
				// than a value shared across the loop.
				LanguageChoiceState ins = new LanguageChoiceState();
				ins.menuState = menu;
				ins.languageId = (Strings.LanguageID)((ushort)num0);
				if (Strings.IsLanguageSupported(ins.languageId)) {
					// The last argument is LanguageExtensions.IsAsianScript's result for this id.
					ins.menuState.languageMenu.AddChild(new ConfirmDialog(Strings.GetLanguageDisplayName(ins.languageId), new Action(ins.ApplyLanguage), null, null, LanguageExtensions.IsAsianScript(ins.languageId)));
				}
				num0++;
			}
			MenuFactory2.CreateMenuPopup(Strings.GetText(Strings.Instance.Language), menu.languageMenu, true).ActiveInput = null;
		}
		void ReopenSettings(UpdateContext context) {
			// The new SettingsScreen is created after the language switch and replaces this one.
			// Navigation happens before Destroy.
			this.NavigateTo(context, new SettingsScreen());
			Destroy(false);
		}
		public SettingsScreen()
			: base(Switch.Off) {
		}
		void OpenGraphics(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new VideoSettingsScreen());
		}
		void OpenControllersWrapped(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new ControllerScreen());
		}
		void OpenControllers(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new ControllerScreen());
		}
		void OpenAudio(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new AudioScreen());
		}
		void OpenSupporterPack(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new SupporterPackScreen());
		}
		void OpenAccessibilityWrapped(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new AccessibilityScreen());
		}
		void OpenAccessibility(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new AccessibilityScreen());
		}
		void OnBack(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new MainMenuScreen());
		}
		[Serializable]
		sealed class SettingsCallbacks {
			public static Action<UpdateContext, Worker> OpenCreditsAction;
			public static Action<UpdateContext, Worker> OpenStoreAction;
			public static readonly SettingsCallbacks Instance = new SettingsCallbacks();
			public SettingsCallbacks() {
			}
			internal void OpenCredits(UpdateContext context, Worker worker) {
				// Checking the current screen stops repeated presses from stacking a second
				// CreditsScreen on one already shown.
				if (!(GameContext.GetCurrent().GetRenderer().GetScreen() is CreditsScreen)) {
					GameContext.GetCurrent().GetRenderer().AddScreen(new CreditsScreen());
				}
			}
			internal void OpenStorePage(UpdateContext context, Worker worker) {
				GameApp.FileStorage.OpenUrl("https://store.steampowered.com/app/1150940/");
			}
		}
		sealed class LanguageMenuState {
			public StackPanel languageMenu;
			public SettingsScreen owner;
			/// <summary>
			/// The context captured when the popup opened. ApplyLanguage reuses it later for
			/// ReopenSettings.
			/// </summary>
			public UpdateContext state;
			public LanguageMenuState() {
			}
		}
		sealed class LanguageChoiceState {
			public Strings.LanguageID languageId;
			public LanguageMenuState menuState;
			public LanguageChoiceState() {
			}
			/// <summary>
			/// The order is: set the language, mark the popup's root dirty, then rebuild the
			/// settings screen with the stored context.
			/// </summary>
			internal void ApplyLanguage() {
				Strings.SetLanguage(this.languageId);
				this.menuState.languageMenu.MarkRootDirty();
				this.menuState.owner.ReopenSettings(this.menuState.state);
			}
		}
	}
}
