/*
 * A generic selector control cycles through a list of labelled values and shows the current label
 * in a panel beside its caption. Owner-controlled units step backward or forward by standing on
 * the left or right half of that panel and pressing the main action. A pause popup builds its menu
 * in the constructor: resume, quit and restart entries, audio sliders, and biome and music groups
 * when a context flag is set. Debug entries are appended in Initialize when the lobby is enabled
 * or the cheat button fires. Offline, sounds are paused on construction and resumed by Resume.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Gameplay
{
	/// <summary>
	/// Subclasses react through the Attach(int) hook, which runs on every index change, and
	/// OnItemSelected, which runs only after a unit steps the selection.
	/// </summary>
	public class SelectorControl <TValue> : Components.TextEntity, Layout.IMovement, Scripting.IUpdatable
	{
		/// <summary>
		/// Created in Initialize. SelectIndex calls Remove on it, so Initialize must run before any
		/// SelectIndex or SelectValue call.
		/// </summary>
		protected Profiles.Sender selectionBinding;
		protected Contracts.Hint selectorPanel;
		/// <summary>
		/// Index into items. SelectIndex wraps it, and SelectedValue reads it unguarded, so an
		/// empty list throws there.
		/// </summary>
		protected int selectedIndex;
		/// <summary>
		/// Only X is used, as the offset from this control's world position to the panel in
		/// SetEnabled.
		/// </summary>
		protected Microsoft.Xna.Framework.Vector2 panelSize;
		/// <summary>
		/// Each slot pairs a Value, which SelectedValue and SelectValue use, with a Label, which
		/// the panel shows.
		/// </summary>
		protected List<Callbacks.ItemSlot<TValue>> items = new List<Callbacks.ItemSlot<TValue>>();

		/// <summary>
		/// a is the caption text id, b goes to the base constructor, and c picks the compact
		/// layout.
		/// </summary>
		public SelectorControl(global::Protocols.Strings.Instance a, Scripting.Switch b, bool c = false) : base(b)
		{
			textBox.SetVisible(textBox.IsVisible());
			if (c)
			{
				// Compact layout: the panel is built 5 by 1.5 but placed 4 units right of the
				// caption. The wide layout builds it 6 by 1.5 at an offset of 6.
				this.selectorPanel = new Contracts.Hint(new Microsoft.Xna.Framework.Vector2(5f, 1.5f), !Profiles.GameplayScreen.IsSettingEnabled());
				this.panelSize = new Microsoft.Xna.Framework.Vector2(4f, 1.5f);
				// This calls the base class's alignment overload, not the virtual Attach(int) hook
				// below.
				base.Attach(Contracts.Hint.Alignment.Brv);
			}
			else
			{
				this.selectorPanel = new Contracts.Hint(new Microsoft.Xna.Framework.Vector2(6f, 1.5f), !Profiles.GameplayScreen.IsSettingEnabled());
				this.panelSize = new Microsoft.Xna.Framework.Vector2(6f, 1.5f);
				base.Attach(Contracts.Hint.Alignment.Brr);
			}
			this.selectorPanel.SetAxis(Contracts.Axis.Option1);
			this.selectorPanel.SetAlignment(Contracts.Hint.Alignment.BrW);
			this.SetText(a, null, Contracts.Axis.Option0, null);
		}
		
		[global::System.Runtime.CompilerServices.SpecialName]
		public TValue SelectedValue()
		{
			// Throws if items is empty, because the List indexer rejects index 0 on an empty list.
			return this.items[this.selectedIndex].Value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public void SelectValue(TValue c)
		{
			// This is a linear search with Equals, and the first match wins among duplicates. With
			// no match the selection is left unchanged. A null Value for a reference TValue throws
			// on Equals.
			for (int i = 0; i < this.items.Count; i++)
			{
				if (this.items[i].Value.Equals(c))
				{
					// This goes through SelectIndex, so the hook and the panel refresh run, but
					// OnItemSelected does not.
					this.SelectIndex(i);
					return;
				}
			}
		}
		/// <summary>
		/// Receives the index held before the change, so an override can compare it with
		/// selectedIndex.
		/// </summary>
		protected virtual void Attach(int a)
		{
		}
		public override void Initialize()
		{
			base.Initialize();
			// The position setters write only when the value changes. They then invalidate the
			// matrix and call SetEnabled(false), whose override here moves the panel to follow the
			// new position.
			this.xNotifier = Callbacks.LqFactory.Create<float>(Callbacks.Priority.Medium, q => ((SelectorControl<TValue>)q).position.X, (q, z) =>
			{
				SelectorControl<TValue> control = (SelectorControl<TValue>)q;
				if (control.position.X != z)
				{
					control.position.X = z;
					control.InvalidateMatrix();
					control.SetEnabled(false);
				}
			});
			this.yNotifier = Callbacks.LqFactory.Create<float>(Callbacks.Priority.Medium, q => ((SelectorControl<TValue>)q).position.Y, (q, z) =>
			{
				SelectorControl<TValue> control = (SelectorControl<TValue>)q;
				if (control.position.Y != z)
				{
					control.position.Y = z;
					control.InvalidateMatrix();
					control.SetEnabled(false);
				}
			});
			// The binding reads and writes through SelectedIndex and SelectIndex, so writes get
			// the same wrapping.
			this.selectionBinding = Callbacks.LqFactory.Create<int>(Callbacks.Priority.Medium, q => ((SelectorControl<TValue>)q).SelectedIndex(), (q, z) => ((SelectorControl<TValue>)q).SelectIndex(z));
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public int SelectedIndex()
		{
			return this.selectedIndex;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public void SelectIndex(int a)
		{
			// Wrapping is one-sided rather than modulo. With 3 items, 3 or 5 becomes 0, and -1 or
			// -4 becomes 2.
			int before = this.selectedIndex;
			this.selectedIndex = a;
			if (this.selectedIndex >= this.items.Count)
			{
				this.selectedIndex = 0;
			}
			if (this.selectedIndex < 0)
			{
				this.selectedIndex = this.items.Count - 1;
			}
			// Order: the binding is told first, then the hook gets the old index, then the panel
			// shows the new label.
			this.selectionBinding.Remove(this);
			this.Attach(before);
			this.RefreshSelectedItem();
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public Scripting.Layer Layer()
		{
			// Always Back for this control.
			return Scripting.Layer.Back;
		}
		public void SetVisibility(Contracts.Kind a)
		{
			// Caption and panel get the same kind, which lets GetViewState read the caption alone.
			this.textBox.SetKind(a, false);
			this.selectorPanel.SetKind(a, false);
		}
		public Contracts.Kind GetViewState()
		{
			return this.textBox.GetKind();
		}
		protected void RefreshSelectedItem()
		{
			// The guard keeps an empty list from indexing out of range. The panel then keeps its
			// previous text.
			if (this.items.Count > 0)
			{
				this.selectorPanel.SetText(this.items[this.selectedIndex].Label, null);
			}
		}
		public bool IsPointerOverControl(Statistics.UpdateContext a)
		{
			// Only units whose IsOwner flag is set count as pointers; the hit test matches the two
			// halves that Attach(UpdateContext) reacts to.
			for (int i = 0; i < a.Input.GetUnits().Count; i++)
			{
				if (a.Input.GetUnits()[i].IsOwner)
				{
					Microsoft.Xna.Framework.Vector3 worldPosition = a.Input.GetUnits()[i].WorldPosition;
					if (this.IsOverNext(worldPosition) || this.IsOverPrevious(worldPosition))
					{
						return true;
					}
				}
			}
			return false;
		}
		private bool IsOverPrevious(Microsoft.Xna.Framework.Vector3 a)
		{
			// Left half of the panel: X from the panel's position to its midpoint, Y from the
			// position down by the panel height. For a panel at (10, 5) sized 6 by 1.5, that is X
			// 10 to 13 and Y 3.5 to 5.
			Microsoft.Xna.Framework.Vector3 vector = this.selectorPanel.GetPosition();
			float num = this.selectorPanel.GetSize().X / 2f;
			return a.X >= vector.X && a.X <= vector.X + num && a.Y <= vector.Y && a.Y >= vector.Y - this.selectorPanel.GetSize().Y;
		}
		private bool IsOverNext(Microsoft.Xna.Framework.Vector3 a)
		{
			Microsoft.Xna.Framework.Vector3 vector = this.selectorPanel.GetPosition();
			// Right half: for the same panel, X 13 to 16. X = 13 lies on both halves; Apply tests
			// the previous half first, so the shared edge steps backward.
			float num = this.selectorPanel.GetSize().X / 2f;
			return a.X >= vector.X + num && a.X <= vector.X + this.selectorPanel.GetSize().X && a.Y <= vector.Y && a.Y >= vector.Y - this.selectorPanel.GetSize().Y;
		}
		public override void Draw(Interop2.FrameContext a)
		{
			// The panel is drawn after the caption, so it appears on top.
			base.Draw(a);
			this.selectorPanel.Draw(a);
		}
		public override void SetEnabled(bool a)
		{
			base.SetEnabled(a);
			// Keeps the panel at a fixed X offset. For a world position of (2, 0, 1) in the
			// compact layout, the panel goes to (6, 0, 1).
			this.selectorPanel.SetPosition(this.WorldPosition + new Microsoft.Xna.Framework.Vector3(this.panelSize.X, 0f, 0f));
		}
		public virtual void Apply(Statistics.UpdateContext a)
		{
			// Both flags are cleared each call and set again only while some unit is over a half.
			// SetVisible marks the previous half here, and SetHighlighted marks the next half.
			textBox.SetVisible(false);
			textBox.SetHighlighted(false);
			foreach (Worker current in a.Input.GetUnits())
			{
				// Units whose state machine is active are ignored entirely, including their
				// presses.
				if (current.IsOwner && !((Scripting.ComponentSlot<Worker>)current.stateMachine).IsActive())
				{
					if (this.IsOverPrevious(current.WorldPosition))
					{
						textBox.SetVisible(true);
					}
					else if (this.IsOverNext(current.WorldPosition))
					{
						textBox.SetHighlighted(true);
					}
					// ConsumePress takes the press, so each press steps the selection once.
					// Several units pressing in the same call each step it.
					if (current.GetAssignedController() != null && current.GetAssignedController().ConsumePress(Callbacks.ControllerState.Button.MainAction, false))
					{
						if (this.IsOverPrevious(current.WorldPosition))
						{
							int num = this.SelectedIndex();
							// Stepping below 0 wraps to the last item through SelectIndex.
							this.SelectIndex(num - 1);
							this.OnItemSelected();
						}
						else if (this.IsOverNext(current.WorldPosition))
						{
							int num = this.SelectedIndex();
							this.SelectIndex(num + 1);
							this.OnItemSelected();
						}
					}
					// Runs after any step, so a press that is also held clicks the caption in the
					// same call.
					if (current.GetAssignedController() != null && current.GetAssignedController().IsHeld(Callbacks.ControllerState.Button.MainAction) && (this.IsOverPrevious(current.WorldPosition) || this.IsOverNext(current.WorldPosition)))
					{
						textBox.Click();
					}
				}
			}
		}
		/// <summary>
		/// Called only after a unit's press changes the selection, not after SelectIndex or
		/// SelectValue from code or the binding.
		/// </summary>
		protected virtual void OnItemSelected()
		{
		}
	}
}
namespace Entities
{
	/// <summary>
	/// matchStartTime is passed through to every match report. isOnline chooses the quit entry and
	/// whether sounds are paused.
	/// </summary>
	public class PauseMenuScreen : Profiles.RenderPass
	{
		private Contracts.Menu menu;
		private Effects.Train train;
		private Scripting.GameSession session;
		private bool isOnline;
		private long matchStartTime;

		public PauseMenuScreen(Scripting.GameSession a, bool b, long c)
		{
			this.matchStartTime = c;
			this.session = a;
			this.isOnline = b;
			IsPopup = true;
			this.TransitionOnTime = 1f;
			this.TransitionOffTime = 1f;
			// BuildMenu runs before train is assigned. Only AddDebugEntries reads train, and it
			// runs later, in Initialize.
			this.BuildMenu();
			this.train = a.FindEntity<Effects.Train>();
			// Sounds are paused only offline; Resume mirrors this check.
			if (!b)
			{
				global::Protocols.GameContext.GetCurrent().GetUserSession().PauseAllSounds();
			}
		}
		public override void Initialize()
		{
			base.Initialize();
			// Debug entries are appended after those from BuildMenu, so they appear below them.
			if (global::Protocols.GameContext.GetCurrent().GetLobby().Enabled() || global::Protocols.GameContext.GetCurrent().GetWorldState().IsTriggered(Callbacks.ControllerState.Button.Cheat, false, (Callbacks.Controller)null))
			{
				this.AddDebugEntries();
			}
		}
		private void BuildMenu()
		{
			// Resume is given to the menu itself as well as to its first entry.
			this.menu = new Contracts.Menu(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Pause), new System.Action(this.Resume), null);
			this.menu.AddMenuItem(null, new Effects.MenuEntry(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Resume), new System.Action(this.Resume)));
			global::Protocols.GameContext.GetCurrent().GetShowCursor();
			// Online offers one quit entry through QuitToLobbyOnline. Offline adds quit and
			// restart, each with a confirmation text as the second string.
			if (this.isOnline)
			{
				this.menu.AddMenuItem(null, new Effects.MenuEntry(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.QuitToLobby), global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DisconnectGameQuestion), new System.Action(this.QuitToLobbyOnline)));
			}
			else
			{
				this.menu.AddMenuItem(null, new Effects.MenuEntry(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.QuitToLobby), global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DisconnectGameQuestion), new System.Action(this.QuitToLobby)));
				this.menu.AddMenuItem(null, new Effects.MenuEntry(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Restart), global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DoYouReallyWantToRestart), new System.Action(this.RestartGame)));
			}
			Profiles.MenuGroup audioGroup = this.menu.AddMenuItem(null, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Audio));
			// The slider runs from 0 to 1 in steps of 0.05, starting at the current music volume.
			// The setter is passed in the constructor and again through A.
			Effects.SliderEntry musicSlider = (Effects.SliderEntry)this.menu.AddMenuItem(audioGroup, new Effects.SliderEntry(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.MusicVolume), global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.MusicVolumeDescription), global::Protocols.GameContext.GetCurrent().GetUserSession().GetMusicVolume(), 0f, 1f, 0.05f, 2, delegate(float q)
			{
				global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicVolume(q);
			}));
			musicSlider.A(delegate(float q)
			{
				global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicVolume(q);
			});
			Effects.SliderEntry soundSlider = (Effects.SliderEntry)this.menu.AddMenuItem(audioGroup, new Effects.SliderEntry(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.SoundVolume), global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.SoundVolumeDescription), global::Protocols.GameContext.GetCurrent().GetUserSession().GetEffectsVolume(), 0f, 1f, 0.05f, 2, delegate(float q)
			{
				global::Protocols.GameContext.GetCurrent().GetUserSession().SetEffectsVolume(q);
			}));
			soundSlider.A(delegate(float q)
			{
				global::Protocols.GameContext.GetCurrent().GetUserSession().SetEffectsVolume(q);
			});
			// The biome and music groups exist only while the context's vsync flag is on.
			if (global::Protocols.GameContext.GetCurrent().GetUseVsync())
			{
				Profiles.MenuGroup lc = this.menu.AddMenuItem(null, "Biome Setting");
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("clear force setting", delegate
				{
					// Option0 clears the forced biome. Each other entry writes one value to the
					// same static field, and the last one chosen stays in effect.
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option0;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force grass", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option1;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force desert", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option2;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force winter", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option3;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force lave", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option4;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force space", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option5;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force underwater", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option6;
				}));
				this.menu.AddMenuItem(lc, new Effects.MenuEntry("force mars", delegate
				{
					global::Contracts.DifficultyExtensions.ForcedBiome = global::Contracts.Kind.Option7;
				}));
				Profiles.MenuGroup lc2 = this.menu.AddMenuItem(null, "Music Debug");
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Next Song", delegate
				{
					global::Protocols.GameContext.GetCurrent().GetUserSession().PlayIngameMusic();
				}));
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Sound: Rain Layer", delegate
				{
					// Each layer entry passes 5f with its music state.
					global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicState(global::Contracts.Binding.Option3, 5f);
				}));
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Sound: Fog Layer", delegate
				{
					global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicState(global::Contracts.Binding.Option2, 5f);
				}));
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Sound: Night Layer", delegate
				{
					global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicState(global::Contracts.Binding.Option4, 5f);
				}));
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Sound: Snow Layer", delegate
				{
					global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicState(global::Contracts.Binding.Option3, 5f);
				}));
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Sound: Earthquake Layer", delegate
				{
					global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicState(global::Contracts.Binding.Option3, 5f);
				}));
				this.menu.AddMenuItem(lc2, new Effects.MenuEntry("Sound: Normal Layer", delegate
				{
					global::Protocols.GameContext.GetCurrent().GetUserSession().SetMusicState(global::Contracts.Binding.Option1, 5f);
				}));
			}
		}
		private void AddDebugEntries()
		{
			// Once confirmed, this entry throws from the menu action, and the exception leaves the
			// menu's update.
			this.menu.AddMenuItem(null, new Effects.MenuEntry("Force Crash with Dump", "Really?", delegate
			{
				throw new Exception("Here we gp!");
			}));
			Profiles.MenuGroup lc = this.menu.AddMenuItem(null, "Debug");
			// Each toggle reads its starting value from one static or context flag and writes the
			// new value back to that same flag.
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("Enable Local State Corruption (dont set timelines dirty)", "", global::Presentation.SceneNode.IsSuspended(), delegate(bool q)
			{
				global::Presentation.SceneNode.SetSuspended(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("Enable Local State Corruption (write wrong stuff in the timeline)", "", global::Presentation.SceneNode.IsRecursing(), delegate(bool q)
			{
				global::Presentation.SceneNode.SetRecursing(q);
			}));
			// Speed goes from 0 to 1 in steps of 0.01, starting at the train's current limit.
			this.menu.AddMenuItem(lc, new Effects.SliderEntry("Train base speed", "", this.train.GetSpeedLimit(), 0f, 1f, 0.01f, 2, new System.Action<float>(this.SetTrainSpeed)));
			// Daytime moves in whole steps from 0 to 24.
			this.menu.AddMenuItem(lc, new Effects.SliderEntry("Daytime", "", global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.GetDaytime(), 0f, 24f, 1f, 2, delegate(float q)
			{
				global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.SetDaytime(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.OptionItem("Weather", "Choose the next weather.", new string[]
			{
				"Sun",
				"Rain",
				"Snow",
				"Fog",
				"Earthquake"
			}, new string[]
			{
				"The weather, so hot right now!",
				"Splish splash",
				"The cold never bothered me anyway!",
				"If you can read this, there's not enough fog...",
				"Let's get rrrrready to rrrrrumble!"
			}, 0, true, delegate(int q)
			{
				// Indexes 0 to 4 follow the name array's order, and each adds one effect with -1f.
				// Any other index does nothing.
				switch (q)
				{
				case 0:
					global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.AddEffect(new Effects.FlashTintEffect(), -1f);
					break;
				case 1:
					global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.AddEffect(new Components.ShockwaveZone(), -1f);
					break;
				case 2:
					global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.AddEffect(new Components.ForceFieldZone(), -1f);
					break;
				case 3:
					global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.AddEffect(new Effects.ScreenFlash(), -1f);
					break;
				case 4:
					global::Protocols.GameContext.GetCurrent().GetViewManager().ObjectRenderer.AddEffect(new Components.EarthquakeEffect(null, 0, false), -1f);
					break;
				}
			}));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Toggle SSAO", delegate
			{
				global::Protocols.GameContext.GetCurrent().GetViewManager().SsaoEnabled = !global::Protocols.GameContext.GetCurrent().GetViewManager().SsaoEnabled;
			}));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Kill players", "Really?", new System.Action(this.KillPlayers)));
			// Top-level entry showing the level's mode setting as text. Its action is empty.
			this.menu.AddMenuItem((Profiles.MenuGroup)null, new Effects.MenuEntry("Seed", this.session.FindEntity<Effects.LevelBase>().GetModeSetting().ToString(), delegate
			{
			}));
			// EndGame sits at the top level, not in the Debug group.
			this.menu.AddMenuItem(null, new Effects.MenuEntry("EndGame", new System.Action(this.EndGame)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Special Action", new System.Action(this.RunSpecialAction)));
			// This and the next three toggles use the same four context flags that ActivateIdkfa
			// turns on.
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("Prevent game-over", "deactivate transition to game-over state at train crash", global::Protocols.GameContext.GetCurrent().GetShowMinimap(), delegate(bool q)
			{
				global::Protocols.GameContext.GetCurrent().SetShowMinimap(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("Disable train speed increase", "disables the addition speed increase, rubberbanding, etc.", global::Protocols.GameContext.GetCurrent().GetEnableSound(), delegate(bool q)
			{
				global::Protocols.GameContext.GetCurrent().SetEnableSound(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("Enable cheats", "enable cheats", global::Protocols.GameContext.GetCurrent().GetEnableChat(), delegate(bool q)
			{
				global::Protocols.GameContext.GetCurrent().SetEnableChat(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("InstaGib", "Because time is precious and bandits are annoying!", global::Protocols.GameContext.GetCurrent().GetShowTutorial(), delegate(bool q)
			{
				global::Protocols.GameContext.GetCurrent().SetShowTutorial(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.ToggleItem("GodMode", "I'm too young to die!", global::Protocols.GameContext.GetCurrent().GetAllowPause(), delegate(bool q)
			{
				global::Protocols.GameContext.GetCurrent().SetAllowPause(q);
			}));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Idkfa", "Stop train + cheats + InstaGib + ...", new System.Action(this.ActivateIdkfa)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Mesh Shot", "Export Map mesh as .obj?", new System.Action(this.ExportMeshShot)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Upgrade all Wagons", new System.Action(this.UpgradeAllWagons)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Milk wagon", new System.Action(this.AddMilkWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Supercharger wagon", new System.Action(this.AddSuperchargerWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Dynamite wagon", new System.Action(this.AddDynamiteWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Seed wagon", new System.Action(this.AddSeedWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Tank wagon", new System.Action(this.AddTankWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Compass wagon", new System.Action(this.AddCompassWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Light wagon", new System.Action(this.AddLightWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Ghost wagon", new System.Action(this.AddGhostWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Seed wagon", new System.Action(this.AddSecondSeedWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Transformer wagon", new System.Action(this.AddTransformerWagon)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Downgrade all Wagons", new System.Action(this.DowngradeAllWagons)));
			this.menu.AddMenuItem(lc, new Effects.MenuEntry("Add Money", new System.Action(this.AddMoney)));
		}
		public void Resume()
		{
			// Sounds are resumed only offline, matching the pause in the constructor.
			this.ExitScreen();
			if (!this.isOnline)
			{
				global::Protocols.GameContext.GetCurrent().GetUserSession().ResumeAllSounds();
			}
		}
		public override void LateUpdate(Microsoft.Xna.Framework.GameTime a)
		{
			base.LateUpdate(a);
			// The menu's input and state advance once per late update.
			this.menu.Update(a);
		}
		private void AddWagonToTrains(Func<Gameplay.WagonBase> func)
		{
			// The factory runs once per train, so each train gets its own wagon instance. With no
			// tracks, nothing is created.
			foreach (Effects.Train current in this.session.FindEntity<TrackMap>().Tracks)
			{
				current.AppendWagon(func.Invoke());
			}
		}
		public override void DrawContent(Microsoft.Xna.Framework.Graphics.RenderTarget2D a, Support.BlueprintRenderer b, Microsoft.Xna.Framework.GameTime c)
		{
			_ = b.Batcher;
			// Menu drawing must stay between Begin and End. FadeAlpha fades it during the
			// one-second transitions.
			b.Batcher.BeginWorldSpace(this.MenuOffset, this.FadeAlpha);
			this.menu.Draw(b.Batcher, c, this.FadeAlpha);
			b.Batcher.EndWorldSpace();
		}
		private void QuitToLobbyOnline()
		{
			// The match is reported before the screen stack is changed, while the session is still
			// live. ToolKind Quit marks a quit and Restart marks a restart.
			global::Protocols.MatchStatsReporter.ReportMatchResult(this.session, this.matchStartTime, true, global::Protocols.ToolKind.Quit);
			// The stack is cleared before the new screen is pushed onto it.
			this.ScreenManager.ClearScreens();
			// The lobby sets the shared room Idle, which takes every player back with the room's
			// master; a joined player instead leaves the room to the online lobby, as the round's
			// disconnect does, and the master's round goes on without it.
			if (!Statistics.GameApp.GetActiveHost().GetIsConnected())
			{
				Entities.SaveManager.ResetLastSaveSize();
				Statistics.GameApp.GetActiveScreen().Restart();
				this.ScreenManager.AddScreen(new Profiles.GameplayScreen(new Screens.OnlineLobbyScreen(), true));
				return;
			}
			this.ScreenManager.AddScreen(new Profiles.GameplayScreen(new Screens.LobbyScreen(), false));
		}
		private void QuitToLobby()
		{
			// The third argument is false here and true in the online quit. As there, the report
			// comes before the stack is cleared.
			global::Protocols.MatchStatsReporter.ReportMatchResult(this.session, this.matchStartTime, false, global::Protocols.ToolKind.Quit);
			this.ScreenManager.ClearScreens();
			this.ScreenManager.AddScreen(new Profiles.GameplayScreen(new Screens.LobbyScreen(), false));
		}
		private void RestartGame()
		{
			// The result is reported as a restart, then a fresh world generation screen replaces
			// the whole stack.
			global::Protocols.MatchStatsReporter.ReportMatchResult(this.session, this.matchStartTime, false, global::Protocols.ToolKind.Restart);
			this.ScreenManager.ClearScreens();
			this.ScreenManager.AddScreen(new WorldGenerationScreen(false, false, null));
		}
		private void SetTrainSpeed(float q)
		{
			// Only the train found at construction is changed, not every train in the track map.
			this.train.SetSpeedLimit(q);
		}
		private void KillPlayers()
		{
			TrackMap trackMap = this.session.FindEntity<TrackMap>();
			foreach (Gameplay.Worker current in trackMap.GetUnits())
			{
				// Every unit in the track map gets TryTakeItem with that map and false.
				current.TryTakeItem(trackMap, false);
			}
		}
		private void EndGame()
		{
			this.session.FindEntity<Effects.LevelBase>().SetIsFinished(true);
		}
		private void RunSpecialAction()
		{
			this.session.FindEntity<Effects.LevelBase>().ShowHelp();
		}
		private void ActivateIdkfa()
		{
			// Sets the same four flags as the four toggles in the Debug group.
			global::Protocols.GameContext.GetCurrent().SetShowMinimap(true);
			global::Protocols.GameContext.GetCurrent().SetEnableSound(true);
			global::Protocols.GameContext.GetCurrent().SetShowTutorial(true);
			global::Protocols.GameContext.GetCurrent().SetEnableChat(true);
			// A speed limit of 0 stops the stored train.
			this.train.SetSpeedLimit(0f);
			this.train.FindFirstWagon<Wagons.OverheatingWagon>().SetWarningVisible(false);
			Screens.StandScreen stand = this.session.FindEntity<Screens.StandScreen>();
			// Without a stand screen entity, the method stops here after the earlier steps have
			// already taken effect.
			if (stand == null)
			{
				return;
			}
			// Adds 1000, against 10 in AddMoney.
			stand.AddLevel(1000);
		}
		private void ExportMeshShot()
		{
			Statistics.GameApp.SaveMeshSnapshot(this.session);
		}
		private void UpgradeAllWagons()
		{
			foreach (Effects.Train currentTrain in this.session.FindEntity<TrackMap>().Tracks)
			{
				using (IEnumerator<Gameplay.WagonBase> enumerator = currentTrain.GetWagonList().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Gameplay.WagonBase wagon = enumerator.Current;
						int level = wagon.GetLevel();
						// No bound is applied here; any limit is left to SetLevel.
						wagon.SetLevel(level + 1);
					}
				}
			}
		}
		private void AddMilkWagon()
		{
			// Each of these entries only chooses the factory; AddWagonToTrains gives every train a
			// new wagon of that type.
			this.AddWagonToTrains(() => new Wagons.MilkWagon());
		}
		private void AddSuperchargerWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.SuperchargerWagon());
		}
		private void AddDynamiteWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.DynamiteWagon2());
		}
		private void AddSeedWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.SeedWagon());
		}
		private void AddTankWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.TankWagon());
		}
		private void AddCompassWagon()
		{
			this.AddWagonToTrains(() => new Wagons.CompassWagon());
		}
		private void AddLightWagon()
		{
			this.AddWagonToTrains(() => new Wagons.LightWagon());
		}
		private void AddGhostWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.GhostWagon());
		}
		private void AddSecondSeedWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.SeedWagon());
		}
		private void AddTransformerWagon()
		{
			this.AddWagonToTrains(() => new Wagons2.TransformerWagon());
		}
		private void DowngradeAllWagons()
		{
			foreach (Effects.Train currentTrain in this.session.FindEntity<TrackMap>().Tracks)
			{
				using (IEnumerator<Gameplay.WagonBase> enumerator = currentTrain.GetWagonList().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Gameplay.WagonBase wagon = enumerator.Current;
						int level = wagon.GetLevel();
						// Subtracts one per wagon with no lower bound applied here.
						wagon.SetLevel(level - 1);
					}
				}
			}
		}
		private void AddMoney()
		{
			// Nothing happens when the session has no stand screen entity.
			Screens.StandScreen stand = this.session.FindEntity<Screens.StandScreen>();
			if (stand == null)
			{
				return;
			}
			stand.AddLevel(10);
		}
	}
}
