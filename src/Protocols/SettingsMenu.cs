/*
 * Builds the settings screen and applies what the player changes in it. Each Setup method puts
 * data arrays, images and element factories on one shared UiParser, and only then does Build load
 * the layout and wrap it in a panel. Each factory reads its starting value from the settings store
 * or a live subsystem, and its callback writes the live value and the stored setting together. The
 * language and theme controls only raise flags, and HandleClosed acts on those flags after saving.
 * ShowSection rebuilds the whole UI while keeping the menu and section selection, and isClosing
 * keeps HandleClosed from acting during that rebuild.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using GameEngine;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Layout;
using Presentation;
using Profiles;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Protocols {
	internal class SettingsMenu {
		/// <summary>
		/// A single parser instance gathers registrations from every Setup method before LoadUi
		/// reads them, and each rebuild goes through this same instance.
		/// </summary>
		private UiParser parser = new UiParser();
		private Controller controller;
		/// <summary>
		/// These flags are raised by the language callback and the theme checkbox. They are read
		/// only when the panel closes.
		/// </summary>
		private Boolean themeChanged, languageChanged;
		/// <summary>
		/// Guards HandleClosed. It is set for good on the first real close, and only for the length
		/// of a rebuild around ShowSection calls.
		/// </summary>
		private Boolean isClosing;
		/// <summary>
		/// Captured when the ResolutionSelector factory runs, so the window-mode callback can move
		/// its selection. It is null until that factory has run.
		/// </summary>
		private OptionSelector resolutionSelector;
		private OptInPanel panel;
		/// <summary>
		/// Distinct display sizes in adapter order. Indexes here match the "Resolutions" rows and
		/// the selector positions.
		/// </summary>
		private List<GridPoint2> resolutions;

		public SettingsMenu(Controller controller) {
			this.controller = controller;
			// The constructor builds at once, so the panel exists (unless Build failed) before
			// RefreshScreen or ShowSection is called.
			this.Build();
		}

		private void Build() {
			// On a rebuild the old panel is hidden first, so two copies are never left on screen.
			if (this.panel != null) {
				this.panel.ScreenManager?.HideScreen(this.panel);
			}
			// Every array and factory must be registered before LoadUi, because the layout looks
			// them up by name. If anything throws, this.panel keeps its earlier value, or stays
			// null on the first build.
			try {
				this.SetupAudio();
				this.SetupGraphics();
				this.SetupLanguages();
				this.SetupSupporterPack();
				this.SetupAccessibility();
				this.SetupControls();
				this.SetupPlayStation();
				this.parser.SetJsonArray("Menus", SettingsMenu.GetMenus());
				this.panel = new OptInPanel(this.parser.LoadUi("content:Settings.ui"), this.controller);
				this.panel.KeepOpen = true;
				// Each new panel gets its own subscription, so only the current panel's close
				// reaches HandleClosed.
				this.panel.OnClosed += new Action(this.HandleClosed);
			}
			catch (Exception) {}
		}

		private void HandleClosed() {
			// A close that happens during a ShowSection rebuild, or a second close, returns here
			// without saving or restarting anything.
			if (this.isClosing) {
				return;
			}
			this.isClosing = true;
			// Settings are saved before either restart path below, so the rebuilt screens read the
			// new values.
			GameContext.GetCurrent().GetSettings().Save();
			if (this.languageChanged) {
				// Uses the last entity as the active session. It moves its game mode to a fresh
				// main menu, with the session's TrackMap as context input, and then destroys the
				// old mode.
				Scripting.GameSession session = GameContext.GetCurrent().GetEntities().Last<Scripting.GameSession>();
				GameModeBase mode = session.FindEntity<GameModeBase>();
				UpdateContext context = new UpdateContext();
				context.Input = session.FindEntity<TrackMap>();
				mode.NavigateTo(context, new MainMenuScreen());
				mode.Destroy(false);
			}
			// This check is separate from the language one, so both can run on a single close,
			// language first.
			if (this.themeChanged) {
				GameModeBase mode = GameContext.GetCurrent().GetEntities().Last<Scripting.GameSession>().FindEntity<GameModeBase>();
				Type modeType = mode.GetType();
				mode = null;
				try {
					// Recreates the current mode's type through its parameterless constructor. If
					// that throws, for example because the type has no such constructor, it falls
					// back to the main menu.
					mode = (GameModeBase) Activator.CreateInstance(modeType);
				}
				catch (Exception) {
					mode = new MainMenuScreen();
				}
				// All screens are cleared before the new GameplayScreen is added, so only the
				// recreated mode stays on screen.
				GameContext.GetCurrent().GetRenderer().ClearScreens();
				GameplayScreen.ResolveSetting();
				GameContext.GetCurrent().GetRenderer().AddScreen(new GameplayScreen(mode, true));
			}
		}

		/// <summary>
		/// Keyboard buttons the player can rebind. Directions appear as separate Game and Ping
		/// entries, where the gamepad list uses Move and PingMove.
		/// </summary>
		private static ControllerState.Button[] KeyboardControlButtons = new ControllerState.Button[] {ControllerState.Button.MainAction, ControllerState.Button.Dash, ControllerState.Button.Help, ControllerState.Button.GameLeft, ControllerState.Button.GameRight, ControllerState.Button.GameUp, ControllerState.Button.GameDown, ControllerState.Button.ChangeCharacter1, ControllerState.Button.ChangeCharacter2, ControllerState.Button.EmojiModifier, ControllerState.Button.EmojiTrigger, ControllerState.Button.EmojiTrigger2, ControllerState.Button.EmojiTrigger3, ControllerState.Button.PingStart, ControllerState.Button.PingAccept, ControllerState.Button.PingCancel, ControllerState.Button.PingLeft, ControllerState.Button.PingRight, ControllerState.Button.PingUp, ControllerState.Button.PingDown, ControllerState.Button.ReplayFaster, ControllerState.Button.ReplaySlower, ControllerState.Button.ReplayHalt, ControllerState.Button.ReplayResume, ControllerState.Button.Respawn, ControllerState.Button.RespawnBot, ControllerState.Button.Zoom};
		/// <summary>
		/// Candidate buttons for the read-only legend. SetupControls drops any that are in the
		/// active rebind list or are bound to the DEBUG node.
		/// </summary>
		private static ControllerState.Button[] ViewableButtons = new ControllerState.Button[] {ControllerState.Button.MainAction, ControllerState.Button.Dash, ControllerState.Button.Help, ControllerState.Button.Move, ControllerState.Button.ChangeCharacter1, ControllerState.Button.ChangeCharacter2, ControllerState.Button.EmojiModifier, ControllerState.Button.EmojiTrigger, ControllerState.Button.EmojiTrigger2, ControllerState.Button.EmojiTrigger3, ControllerState.Button.PingStart, ControllerState.Button.PingAccept, ControllerState.Button.PingCancel, ControllerState.Button.PingMove, ControllerState.Button.ReplayFaster, ControllerState.Button.ReplaySlower, ControllerState.Button.ReplayHalt, ControllerState.Button.ReplayResume, ControllerState.Button.Respawn, ControllerState.Button.RespawnBot, ControllerState.Button.Join, ControllerState.Button.MenuAccept, ControllerState.Button.MenuLeft, ControllerState.Button.MenuUp, ControllerState.Button.MenuRight, ControllerState.Button.MenuDown, ControllerState.Button.MenuBack, ControllerState.Button.PingLeft, ControllerState.Button.PingRight, ControllerState.Button.PingUp, ControllerState.Button.PingDown, ControllerState.Button.PingMove, ControllerState.Button.EmojiModifier2, ControllerState.Button.EmojiBotModifier};
		private static ControllerState.Button[] GamepadControlButtons = new ControllerState.Button[] {ControllerState.Button.MainAction, ControllerState.Button.Dash, ControllerState.Button.Help, ControllerState.Button.Move, ControllerState.Button.ChangeCharacter1, ControllerState.Button.ChangeCharacter2, ControllerState.Button.EmojiModifier, ControllerState.Button.EmojiTrigger, ControllerState.Button.EmojiTrigger2, ControllerState.Button.EmojiTrigger3, ControllerState.Button.PingStart, ControllerState.Button.PingAccept, ControllerState.Button.PingCancel, ControllerState.Button.PingMove, ControllerState.Button.ReplayFaster, ControllerState.Button.ReplaySlower, ControllerState.Button.ReplayHalt, ControllerState.Button.ReplayResume, ControllerState.Button.Respawn, ControllerState.Button.RespawnBot, ControllerState.Button.Zoom};
		/// <summary>
		/// The eight base emoji buttons. SetupControls combines each with nothing, EmojiModifier or
		/// EmojiModifier2, which gives 24 rows.
		/// </summary>
		private static ControllerState.Button[] EmojiButtons = new ControllerState.Button[] {ControllerState.Button.Emoji1, ControllerState.Button.Emoji2, ControllerState.Button.Emoji3, ControllerState.Button.Emoji4, ControllerState.Button.Emoji5, ControllerState.Button.Emoji6, ControllerState.Button.Emoji7, ControllerState.Button.Emoji8};

		/// <summary>
		/// Each row pairs a text key with a section id, and the list order is the menu order. The
		/// supporter-pack entry is added only when GetUseDebugCamera returns true.
		/// </summary>
		private static List<String[]> GetMenus() {
			List<String[]> menus = new List<String[]>();
			menus.Add(new String[] {"ManageGamepads", "gamepads"});
			menus.Add(new String[] {"Graphics", "graphics"});
			menus.Add(new String[] {"Audio", "audio"});
			menus.Add(new String[] {"Language", "language"});
			if (GameContext.GetUseDebugCamera()) {
				menus.Add(new String[] {"SupporterPack", "supporterpack"});
			}
			menus.Add(new String[] {"Accessibility", "accessibility"});
			return menus;
		}

		private void SetupControls() {
			ControllerState.Button[] controlButtons = null;
			// In debug mode nothing can be rebound, so every viewable button that is not bound to
			// the debug node becomes a legend.
			if (GameContext.GetCurrent().GetDebugModeFlag()) {
				controlButtons = new ControllerState.Button[]{};
			}
			else if (this.controller is KeyboardController) {
				controlButtons = SettingsMenu.KeyboardControlButtons;
			}
			else {
				controlButtons = SettingsMenu.GamepadControlButtons;
			}
			List<ControllerState.Button> viewButtons = new List<ControllerState.Button>();
			SpriteAnimation debugBinding = GameContext.GetCurrent().GetScreenManager().FindNode("DEBUG");
			foreach (ControllerState.Button button in SettingsMenu.ViewableButtons) {
				// A button is skipped when it is rebindable or its binding is the same object as
				// the DEBUG node. For example, Move is absent from the keyboard list, so on a
				// keyboard it is shown as a legend.
				if (!controlButtons.Contains(button) && !Object.ReferenceEquals(this.controller.GetButtonBinding(button), debugBinding)) {
					viewButtons.Add(button);
				}
			}
			// Defaults to "DefaultChar". If this controller drives the unit at position i of the
			// last session's TrackMap, the key becomes "DefaultChar_i", and the last match wins.
			// For example, a controller assigned to unit 2 reads and writes "DefaultChar_2". The
			// null-conditional chain covers the case with no sessions or no map.
			String settingKey = "DefaultChar";
			List<Worker> workers = GameContext.GetCurrent().GetEntities().LastOrDefault()?.FindEntity<TrackMap>()?.GetUnits();
			if (workers != null) {
				for (Int32 index = 0; index < workers.Count; index++) {
					if (workers[index].GetAssignedController() == this.controller) {
						settingKey = "DefaultChar_" + index.ToString();
					}
				}
			}
			// A single row with no fields. Further down, SetVibration switches between this form
			// and an empty list depending on the controller type.
			this.parser.SetJsonArray("DefaultCharacter", new List<String[]>() {new String[]{}});
			this.parser.RegisterElementFactory("DefaultCharacter", args => {
				Int32 selectedCharacter = GameContext.GetCurrent().GetSettings().GetInt(settingKey, -1);
				IGameHost host = GameContext.GetCurrent().GetScreenManager();
				OptionSelector selector = new OptionSelector(0);
				this.controller.GetId();
				((ContainerBase) selector).AddChild(new TextLabel("  ", false));
				Int32 position = 0;
				foreach (Int32 character in AssetLibrary.GetFilteredIds()) {
					position++;
					((ContainerBase) selector).AddChild(new ScalableNode(host.LoadSettings("Characters/Worker_" + character.ToString()), 0.03f));
					// The stored id's 1-based position is passed to SetLabel. If no id matches,
					// including the -1 default, the selector stays at 0 as constructed.
					if (character == selectedCharacter) {
						((LayoutElement) selector).SetLabel(position.ToString());
					}
				}
				selector.Trigger += sender => {
					// Subtracts the blank's offset. Position 3 gives GetFilteredIds()[2], and
					// position 0 stores -1. This works only if GetFilteredIds returns the same
					// order here as when the selector was filled.
					Int32 index = selector.GetHorizontalSpace() - 1;
					Int32 chosen = -1;
					if (index >= 0) {
						chosen = AssetLibrary.GetFilteredIds()[index];
					}
					GameContext.GetCurrent().GetSettings().SetInt(settingKey, chosen);
				};
				return (StackPanel) NodeBuilder.CreateToggle().WithStyle(new TextLabel(Strings.GetText(Strings.Instance.DefaultCharacter), false), null, null, null, null, null, null, null, null, null, null, false).WithStyle((StackPanel) selector, null, null, null, null, null, null, null, null, null, null, null, null);
			});
			this.parser.RegisterElementFactory("DeadZone", args => {
				// The pressure fraction is shown as a whole percentage and divided back on change.
				// For example, 0.25 shows as 25, and a value of 40 stores 0.4. The cast truncates,
				// so 0.259 shows as 25.
				return new NumberSlider((Int32)(this.controller.GetPressure() * 100f), 50){ValueChanged = value => {
					this.controller.SetPressure(value / 100f);
				}};
			});
			this.parser.RegisterElementFactory("ResetGamepad", args => {
				return new StackPanel.ContainerCallback(sender => {
					// Polls the controller and resets the element tree of the node that owns the
					// sender.
					this.controller.Poll();
					((LayoutElement) sender.OwnerNode).ResetTree();
					GameContext.GetCurrent().GetRenderer().PendingFrames = 2;
				});
			});
			this.parser.RegisterElementFactory("UiButtonLegend", args => {
				// args[0] must name a ControllerState.Button, or Enum.Parse throws. The legend is
				// enabled unless a second argument is exactly "false", and a missing second
				// argument also means enabled.
				ControllerState.Button button = (ControllerState.Button) Enum.Parse(typeof(ControllerState.Button), args[0]);
				Boolean enabled = args.Count <= 1 || args[1] != "false";
				return new Interop2.ButtonPrompt(button, enabled);
			});
			// Each button becomes a one-field row holding its enum name, the same form that
			// UiButtonLegend parses.
			this.parser.SetJsonArray("ControlButtons", Enumerable.ToList(Enumerable.Select(controlButtons, button => {
				return new String[] {button.ToString()};
			})));
			this.parser.SetJsonArray("ViewButtons", Enumerable.ToList(Enumerable.Select(viewButtons, button => {
				return new String[] {button.ToString()};
			})));
			var emojiEntries = new List<String[]>();
			var imageIndex = 0;
			if (!GameContext.GetCurrent().GetDebugModeFlag()) {
				// Page 0 uses the bare button, page 1 ORs in EmojiModifier and page 2 ORs in
				// EmojiModifier2. Because page stays below 3, page % 3 equals page.
				for (var page = 0; page < 3; page++) {
					foreach (var emojiButton in SettingsMenu.EmojiButtons) {
						var entry = new String[] {"", "", ""};
						var combined = emojiButton;
						if ((page % 3) == 1) {
							combined = emojiButton | ControllerState.Button.EmojiModifier;
						}
						else if ((page % 3) == 2) {
							combined = emojiButton | ControllerState.Button.EmojiModifier2;
						}
						var emoji = MenuFactory2.GetEmojiForButton(combined, this.controller, false);
						var altEmoji = MenuFactory2.GetEmojiForButton(combined, this.controller, true);
						this.parser.SetImage(imageIndex, GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/" + emoji));
						// Each row holds the normal image index, then the alternate image index or
						// "-1" when both emojis are the same, then the combined button name.
						// imageIndex keeps counting across all pages. For example, a first emoji
						// with a distinct alternate gets images 0 and 1, and the next emoji starts
						// at 2.
						entry[1] = "-1";
						entry[0] = (imageIndex++).ToString();
						if (emoji != altEmoji) {
							this.parser.SetImage(imageIndex, GameContext.GetCurrent().GetScreenManager().LoadSettings("Emoji/" + altEmoji));
							entry[1] = (imageIndex++).ToString();
						}
						entry[2] = combined.ToString();
						emojiEntries.Add(entry);
					}
				}
			}
			// In debug mode this list is empty.
			this.parser.SetJsonArray("EmojiButtons", emojiEntries);
			if (this.controller is GamePadController) {
				// This factory is registered only for gamepads. Toggling it stores "rumble" and
				// applies the change through the static GamePadController switch.
				this.parser.RegisterElementFactory("ToggleVibration", args => {
					return new Checkbox(Strings.GetText(Strings.Instance.EnableVibration), GamePadController.IsEnabled(), "✓", "×"){Toggled = enabled => {
						GameContext.GetCurrent().GetSettings().SetBool("rumble", enabled);
						GamePadController.SetEnabled(enabled);
					}};
				});
				this.parser.SetJsonArray("SetVibration", new List<String[]>() {new String[]{}});
			}
			else {
				this.parser.SetJsonArray("SetVibration", new List<String[]>());
			}
		}

		private void SetupAudio() {
			this.parser.SetJsonArray("Atmosphere", new List<String[]>() {new String[]{}});
			this.parser.RegisterElementFactory("AudioVolume", args => {
				if (args[0] == "Music") {
					// Each slider shows a 0..1 volume as 0..100. The session receives the fraction
					// and the settings store the integer. For example, 0.8 shows as 80, and moving
					// to 55 sets 0.55 and stores 55.
					return new NumberSlider((Int32)(GameContext.GetCurrent().GetUserSession().GetMusicVolume() * 100), 100){ValueChanged = value => {
						GameContext.GetCurrent().GetUserSession().SetMusicVolume(value / 100f);
						GameContext.GetCurrent().GetSettings().SetInt("musicvolume", value);
					}};
				}
				else if (args[0] == "Sound") {
					return new NumberSlider((Int32)(GameContext.GetCurrent().GetUserSession().GetEffectsVolume() * 100), 100){ValueChanged = value => {
						GameContext.GetCurrent().GetUserSession().SetEffectsVolume(value / 100f);
						GameContext.GetCurrent().GetSettings().SetInt("soundvolume", value);
					}};
				}
				else if (args[0] == "Atmosphere") {
					return new NumberSlider((Int32)(GameContext.GetCurrent().GetUserSession().GetAtmosphereVolume() * 100), 100){ValueChanged = value => {
						GameContext.GetCurrent().GetUserSession().SetAtmosphereVolume(value / 100f);
						GameContext.GetCurrent().GetSettings().SetInt("atmospherevolume", value);
					}};
				}
				// Any other argument produces no element.
				return null;
			});
		}

		private void SetupGraphics() {
			this.parser.SetJsonArray("Graphics", new List<String[]>() {new String[]{}});
			this.parser.RegisterElementFactory("QualitySelector", args => {
				Int32 index = 0;
				// Quality levels map to positions 0..5 in order. A mode outside this switch leaves
				// the selector at 0.
				switch (GameContext.GetCurrent().GetViewManager().GetMode()) {
					case BlueprintRenderer.RenderQuality.Disabled:
						index = 0;
						break;
					case BlueprintRenderer.RenderQuality.Minimal:
						index = 1;
						break;
					case BlueprintRenderer.RenderQuality.Low:
						index = 2;
						break;
					case BlueprintRenderer.RenderQuality.Medium:
						index = 3;
						break;
					case BlueprintRenderer.RenderQuality.High:
						index = 4;
						break;
					case BlueprintRenderer.RenderQuality.Ultra:
						index = 5;
						break;
				}
				var selector = new OptionSelector(index);
				selector.Trigger += sender => {
					var quality = BlueprintRenderer.RenderQuality.Disabled;
					// This is the reverse of the mapping above, and an unexpected position falls
					// back to Disabled. The setting stores the enum's numeric value rather than
					// the position.
					switch (selector.GetHorizontalSpace()) {
						case 0:
							quality = BlueprintRenderer.RenderQuality.Disabled;
							break;
						case 1:
							quality = BlueprintRenderer.RenderQuality.Minimal;
							break;
						case 2:
							quality = BlueprintRenderer.RenderQuality.Low;
							break;
						case 3:
							quality = BlueprintRenderer.RenderQuality.Medium;
							break;
						case 4:
							quality = BlueprintRenderer.RenderQuality.High;
							break;
						case 5:
							quality = BlueprintRenderer.RenderQuality.Ultra;
							break;
					}
					GameContext.GetCurrent().GetViewManager().SetMode(quality, false);
					GameContext.GetCurrent().GetSettings().SetInt("quality", (Int32) quality);
				};
				return selector;
			});
			this.parser.RegisterElementFactory("WindowSelector", args => {
				// The window mode's numeric value is used directly as the selector position, and
				// the position is cast back on change.
				var selector = new OptionSelector((Int32) GameApp.GetWindowMode());
				selector.Trigger += sender => {
					var windowMode = (StatisticsScope) selector.GetHorizontalSpace();
					GameApp.SetWindowMode(windowMode);
					GameContext.GetCurrent().GetSettings().SetInt("windowmode", (Int32) windowMode);
					// Changing the window mode can change FullscreenResolution, so the resolution
					// selector is moved to its index and the size is stored again. IndexOf gives
					// -1 when the size is not listed. resolutionSelector must already be set by
					// its factory.
					var resolutionIndex = this.resolutions.IndexOf(GameApp.FullscreenResolution);
					((LayoutElement) this.resolutionSelector).SetLabel(resolutionIndex.ToString());
					GameContext.GetCurrent().GetSettings().SetInt("resolutionwidth", GameApp.FullscreenResolution.X);
					GameContext.GetCurrent().GetSettings().SetInt("resolutionheight", GameApp.FullscreenResolution.Y);
				};
				return selector;
			});
			this.resolutions = new List<GridPoint2>();
			// Several display modes can share one width and height, so duplicates are skipped to
			// keep one row per size.
			foreach (var displayMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes) {
				var size = PairFactory.Create<Int32, Int32>(displayMode.Width, displayMode.Height);
				if (!this.resolutions.Contains((GridPoint2) size)) {
					this.resolutions.Add((GridPoint2) size);
				}
			}
			// Captured once during setup. It is -1 if the current size is not among the adapter's
			// modes.
			var currentIndex = this.resolutions.IndexOf(GameApp.FullscreenResolution);
			var resolutionNames = this.resolutions.Select(resolution => {
				return new String[] {$"{resolution.X}x{resolution.Y}"};
			}).ToList();
			this.parser.SetJsonArray("Resolutions", resolutionNames);
			this.parser.RegisterElementFactory("ResolutionSelector", args => {
				var selector = new OptionSelector(currentIndex);
				this.resolutionSelector = selector;
				selector.Trigger += sender => {
					// The frame is reset before the new size is applied. The selector position
					// indexes this.resolutions directly, matching the rows built above.
					this.panel.ResetFrame();
					var resolution = this.resolutions[selector.GetHorizontalSpace()];
					GameApp.ApplyResolution(resolution.X, resolution.Y);
					GameContext.GetCurrent().GetSettings().SetInt("resolutionwidth", resolution.X);
					GameContext.GetCurrent().GetSettings().SetInt("resolutionheight", resolution.Y);
				};
				return selector;
			});
		}

		private void SetupLanguages() {
			// Languages are ordered by their numeric value before filtering.
			var languages = Enumerable.ToList(Enumerable.OrderBy(Enum.GetValues(typeof(Strings.LanguageID)).Cast<Strings.LanguageID>(), language => {
				return (UInt16) language;
			}));
			// Iterating backwards lets RemoveAt drop unsupported entries without shifting items
			// that have not been visited yet.
			for (var index = languages.Count - 1; index >= 0; index--) {
				if (!Strings.IsLanguageSupported(languages[index])) {
					languages.RemoveAt(index);
				}
			}
			languages.Remove((Strings.LanguageID) 18);
			var languageEntries = languages.Select(language => {
				// Each row holds the display name, the enum name (which CreateLanguageCallback
				// parses back), whether it is the current language, and whether its numeric value
				// is 15 or more.
				return new String[]{Strings.GetLanguageDisplayName(language), language.ToString(), (language == Strings.GetCurrentLanguage()).ToString(), ((UInt16)language >= 15).ToString()};
			}).ToList();
			this.parser.SetJsonArray("languages", languageEntries);
			this.parser.RegisterElementFactory("setLanguage", this.CreateLanguageCallback);
		}

		private void SetupAccessibility() {
			// Passes a literal one-element JSON array built from GameContext.AllowTelemetry.
			this.parser.ParseData("EnableCompass", GameContext.AllowTelemetry ? "[true]" : "[false]");
			this.parser.RegisterElementFactory("ToggleThemedMainMenu", this.CreateThemedMenuToggle);
			this.parser.RegisterElementFactory("ToggleColorBlindness", args => {
				return new Checkbox(Strings.GetText(Strings.Instance.ColorBlindnessMode), GameContext.GetCurrent().GetSettings().GetBool("EnableColorBlindnessMode", false), "✓", "×"){Toggled = enabled => {
					GameContext.GetCurrent().GetSettings().SetBool("EnableColorBlindnessMode", enabled);
				}};
			});
			this.parser.RegisterElementFactory("ToggleMotionSickness", args => {
				return new Checkbox(Strings.GetText(Strings.Instance.MotionSicknessMode), GameContext.GetCurrent().GetSettings().GetBool("EnableMotionSicknessMode", false), "✓", "×"){Toggled = enabled => {
					GameContext.GetCurrent().GetSettings().SetBool("EnableMotionSicknessMode", enabled);
				}};
			});
			this.parser.RegisterElementFactory("ToggleUnderwaterVision", args => {
				return new Checkbox(Strings.GetText(Strings.Instance.UnderWaterVision), GameContext.GetCurrent().GetSettings().GetBool("UnderwaterVision", true), "✓", "×"){Toggled = enabled => {
					GameContext.GetCurrent().GetSettings().SetBool("UnderwaterVision", enabled);
				}};
			});
			this.parser.RegisterElementFactory("ToggleCompasWagonSize", args => {
				var index = 0;
				// "Big" maps to 2, "Medium" to 1, and anything else, including the "Small"
				// default, to 0.
				switch (GameContext.GetCurrent().GetSettings().GetSetting("MinimapSize", "Small")) {
					case "Big":
						index = 2;
						break;
					case "Medium":
						index = 1;
						break;
				}
				var selector = new OptionSelector(index);
				// Plain assignment replaces any existing Trigger handler. The enum name is stored
				// and read back by the switch above, so the stored text round-trips only while it
				// is "Medium" or "Big".
				selector.Trigger = sender => {
					var size = MinimapOverlay.Size.Small;
					switch (selector.GetHorizontalSpace()) {
						case 1:
							size = MinimapOverlay.Size.Medium;
							break;
						case 2:
							size = MinimapOverlay.Size.Big;
							break;
					}
					GameContext.GetCurrent().GetSettings().SetSetting("MinimapSize", size.ToString());
				};
				return selector;
			});
			this.parser.RegisterElementFactory("ToggleCompasWagonOrientation", args => {
				// Enum.TryParse accepts comma-separated flag names such as the "Right,Up" default.
				// Text that cannot be parsed falls back to Right|Up.
				if (!Enum.TryParse(GameContext.GetCurrent().GetSettings().GetSetting("MinimapOrientation", "Right,Up"), out Align orientation)) {
					orientation = Align.Right | Align.Up;
				}
				var index = 0;
				// Positions run around the screen edge from the top-left: 0 Left|Up, 1 CenterH|Up,
				// 2 Right|Up, 3 Right|CenterV, 4 Right|Down, 5 CenterH|Down, 6 Left|Down, 7
				// Left|CenterV. A stored combination not in this list leaves the selector at 0.
				switch (orientation) {
					case Align.Right | Align.Up: 
						index = 2;
						break;
					case Align.Right | Align.Down: 
						index = 4;
						break;
					case Align.Left | Align.Down: 
						index = 6;
						break;
					case Align.Left | Align.CenterV: 
						index = 7;
						break;
					case Align.CenterH | Align.Up: 
						index = 1;
						break;
					case Align.Right | Align.CenterV: 
						index = 3;
						break;
					case Align.CenterH | Align.Down: 
						index = 5;
						break;
				}
				var selector = new OptionSelector(index);
				selector.WrapAround2 = true;
				selector.Trigger = sender => {
					// Position 0, or any unlisted position, stores Left|Up. The value is written
					// with ToString, which the TryParse above reads back.
					var chosen = Align.Left | Align.Up;
					switch (selector.GetHorizontalSpace()) {
						case 2: 
							chosen = Align.Right | Align.Up;
							break;
						case 4: 
							chosen = Align.Right | Align.Down;
							break;
						case 6: 
							chosen = Align.Left | Align.Down;
							break;
						case 7: 
							chosen = Align.Left | Align.CenterV;
							break;
						case 1: 
							chosen = Align.CenterH | Align.Up;
							break;
						case 3: 
							chosen = Align.Right | Align.CenterV;
							break;
						case 5: 
							chosen = Align.CenterH | Align.Down;
							break;
					}
					GameContext.GetCurrent().GetSettings().SetSetting("MinimapOrientation", chosen.ToString());
				};
				return selector;
			});
		}

		private void SetupSupporterPack() {
			this.parser.SetJsonArray("SupporterPack", new List<String[]>() {new String[]{}});
			this.parser.RegisterElementFactory("ToggleSupporterWagon", args => {
				// The wagon and sombrero options both default to true when nothing is stored.
				return new Checkbox(Strings.GetText(Strings.Instance.SupporterPackEnableWagon), GameContext.GetCurrent().GetSettings().GetBool("SupporterWagon", true), "✓", "×"){Toggled = enabled => {
					GameContext.GetCurrent().GetSettings().SetBool("SupporterWagon", enabled);
				}};
			});
			this.parser.RegisterElementFactory("ToggleSombrero", args => {
				return new Checkbox(Strings.GetText(Strings.Instance.SombreroEnable), GameContext.GetCurrent().GetSettings().GetBool("SombreroEnable", true), "✓", "×"){Toggled = enabled => {
					GameContext.GetCurrent().GetSettings().SetBool("SombreroEnable", enabled);
					// Every worker of every session refreshes its hat sprite at once. Null workers
					// are skipped.
					GameContext.GetCurrent().GetEntities().ForEach(session => {
						session.FindEntity<TrackMap>().GetUnits().ForEach(worker => {
							worker?.RefreshHatSprite();
						});
					});
				}};
			});
		}

		public void ShowSection(String name) {
			// The menu selection, the section selection and the scroll position are read from the
			// current elements before Build replaces them. name must refer to a StackPanel in the
			// layout.
			var menuIndex = (this.parser.GetNamedElement("menuDiv") as StackPanel).SelectedIndex;
			var sectionIndex = (this.parser.GetNamedElement(name) as StackPanel).SelectedIndex;
			var firstVisible = (this.parser.GetNamedElement(name) as StackPanel).FirstVisibleIndex;
			this.Build();
			this.panel.ResetFrame();
			(this.parser.GetNamedElement("menuDiv") as StackPanel).SelectedIndex = menuIndex;
			this.parser.GetNamedElement("menuDiv").IsDirty = false;
			(this.parser.GetNamedElement(name) as StackPanel).SelectedIndex = sectionIndex;
			(this.parser.GetNamedElement(name) as StackPanel).FirstVisibleIndex = firstVisible;
			this.parser.GetNamedElement(name).IsDirty = true;
			(this.parser.GetNamedElement("switch") as SwitchGroup).SelectIndex(menuIndex);
			this.RefreshScreen();
			this.panel.UpdateFrame();
			GameContext.GetCurrent().GetRenderer().PendingFrames = 0;
		}

		private void SetupPlayStation() {
			this.parser.SetJsonArray("PS4", new List<String[]>() {new String[]{}});
			// The cross-play section: when "PlayStationOnly" is on, the Cross checkbox is created
			// read-only.
			this.parser.RegisterElementFactory("PS4Only", this.CreatePlayStationOnlyToggle);
			this.parser.RegisterElementFactory("Cross", args => {
				var checkbox = new Checkbox(Strings.GetText(Strings.Instance.CrossPlay), GameContext.GetCurrent().GetSettings().GetBool("enable_cross", true), "✓", "×");
				checkbox.Toggled = enabled => {
					GameContext.GetCurrent().GetSettings().SetBool("enable_cross", enabled);
				};
				// Because the toggle below rebuilds this section, this check runs again with the
				// new value each time it changes.
				if (GameContext.GetCurrent().GetSettings().GetBool("PlayStationOnly", false)) {
					checkbox.IsReadOnly = true;
					((LayoutElement) checkbox).SetLabel("false");
				}
				return checkbox;
			});
			this.parser.RegisterElementFactory("test", args => {
				var preferredRegion = GameContext.GetCurrent().GetSettings().GetSetting("PreferredOnlineRegion", "");
				var regions = new List<RegionCode>(GameApp.GetActiveScreen().GetItems());
				// Regions are sorted by ascending Weight. When GameApp.IsFirstRun is true, the
				// "cn" region is moved to the front.
				regions.Sort((first, second) => {
					if (GameApp.IsFirstRun) {
						if (first.RegionName == "cn") {
							return -1;
						}
						if (second.RegionName == "cn") {
							return 1;
						}
					}
					return first.Weight.CompareTo(second.Weight);
				});
				// A blank region is inserted at position 0. It matches the empty default of
				// PreferredOnlineRegion, and an unknown stored name also falls back to it.
				regions.Insert(0, new RegionCode("", -1f));
				var selectedIndex = regions.FindIndex(region => region.RegionName == preferredRegion);
				if (selectedIndex == -1) {
					selectedIndex = 0;
				}
				var selector = new OptionSelector(selectedIndex);
				foreach (var region in regions) {
					var label = new TextLabel(Strings.GetText(region.Region), false);
					label.Alignment = Align.CenterH;
					label.Orientation = AxisMatch.None;
					((ContainerBase) selector).AddChild(label);
				}
				selector.Trigger += sender => {
					// The selector position indexes the same list, blank entry included, so
					// choosing position 0 stores an empty region name.
					var regionName = regions[selector.GetHorizontalSpace()].RegionName;
					GameContext.GetCurrent().GetSettings().SetSetting("PreferredOnlineRegion", regionName);
				};
				return new ConfirmDialog((StackPanel) NodeBuilder.CreateToggle().WithStyle(new TextLabel(Strings.GetText(Strings.Instance.Region), false), null, null, null, null, null, null, null, null, null, null, false).WithStyle((StackPanel) selector, null, null, null, null, null, null, null, null, null, null, null, null), (Action) null, (String) null, (String) null, false);
			});
		}

		private StackPanel.ContainerCallback CreateLanguageCallback(String[] args) {
			return new StackPanel.ContainerCallback((sender) => {
				Strings.LanguageID language;
				// The TryParse result is ignored. If args[0] is not a LanguageID name, language
				// holds the enum's zero value.
				Enum.TryParse<Strings.LanguageID>(args[0], out language);
				Strings.SetLanguage(language);
				// Rebuilding the section with the new language makes the menu texts update right
				// away. Setting isClosing around the rebuild keeps HandleClosed from saving and
				// restarting in the middle of it.
				this.isClosing = true;
				this.ShowSection("Language");
				this.isClosing = false;
				// The flag makes the next close send the session back to the main menu.
				this.languageChanged = true;
			});
		}

		private LayoutElement CreateThemedMenuToggle(List<String> args) {
			var checkbox = new Checkbox(Strings.GetText(Strings.Instance.ThemedMainMenu), GameContext.GetCurrent().GetSettings().GetBool("ThemedMenuEnabled", true), "✓", "×");
			// Any toggle, including one that turns the option back, marks the theme as changed, so
			// closing recreates the current mode.
			checkbox.Toggled = enabled => {
				GameContext.GetCurrent().GetSettings().SetBool("ThemedMenuEnabled", enabled);
				this.themeChanged = true;
			};
			return checkbox;
		}
		private LayoutElement CreatePlayStationOnlyToggle(List<String> args) {
			var checkbox = new Checkbox(Strings.GetText(Strings.Instance.PlayStationNetworkOnly), GameContext.GetCurrent().GetSettings().GetBool("PlayStationOnly", false), "✓", "×");
			// Rebuilding the section re-creates the Cross checkbox, so its read-only state follows
			// the new value. isClosing is held for the same reason as in the language callback.
			checkbox.Toggled = enabled => {
				GameContext.GetCurrent().GetSettings().SetBool("PlayStationOnly", enabled);
				this.isClosing = true;
				this.ShowSection("PS4");
				this.isClosing = false;
			};
			return checkbox;
		}

		public void RefreshScreen() {
			// This does nothing if no Build has ever succeeded.
			if (this.panel != null) {
				GameContext.GetCurrent().GetRenderer().AddScreen(this.panel);
			}
		}
	}
}
