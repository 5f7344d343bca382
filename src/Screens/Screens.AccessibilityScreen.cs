/*
 * Shows two toggles, one for motion sickness mode and one for color blindness mode. Each reads its
 * start state from a boolean setting with a default of false and writes the new value back to the
 * same key when flipped. On every Apply, UpdateHint works out which explanation string belongs in
 * hintLabel for the matched toggle. It writes the label only when that choice changes, and tracks
 * the choice in shownHint. Backing out returns to SettingsScreen, and ReopenAccessibility swaps
 * this screen for a new instance.
 */
namespace Screens {
	using System;
	using Protocols;
	using Callbacks;
	using Entities;
	using Gameplay;
	using Profiles;
	using Scripting;
	using Statistics;
	public class AccessibilityScreen : GameModeBase {
		ToggleButton motionSicknessToggle;
		ToggleButton colorBlindnessToggle;
		Strings.Instance shownHint;
		public override void BuildItems() {
			SetModName("Accessibility");
			MenuBuilder lJ = new MenuBuilder();
			// The callback delegate is created on the first build and kept in a static field, so
			// every later build of this screen reuses it.
			motionSicknessToggle = new ToggleButton(Strings.Instance.MotionSicknessMode, GameContext.GetCurrent().GetSettings().GetBool("EnableMotionSicknessMode", false), AccessibilityCallbacks.motionSicknessChanged ?? (AccessibilityCallbacks.motionSicknessChanged = new Action<bool, UpdateContext, Worker>(AccessibilityCallbacks.Instance.SaveMotionSickness)), Switch.On, true);
			lJ.Add(motionSicknessToggle);
			colorBlindnessToggle = new ToggleButton(Strings.Instance.ColorBlindnessMode, GameContext.GetCurrent().GetSettings().GetBool("EnableColorBlindnessMode", false), AccessibilityCallbacks.colorBlindnessChanged ?? (AccessibilityCallbacks.colorBlindnessChanged = new Action<bool, UpdateContext, Worker>(AccessibilityCallbacks.Instance.SaveColorBlindness)), Switch.On, true);
			lJ.Add(colorBlindnessToggle);
			lJ.Attach(this);
			SetStartHandler(new Action<UpdateContext, Worker>(OnBack), false);
			SetNetworked(false);
		}
		public override void Apply(UpdateContext context) {
			base.Apply(context);
			UpdateHint(context);
		}
		/// <summary>
		/// Does nothing without hintLabel. The hint text is rewritten only when the hovered toggle
		/// changes, not on every update.
		/// </summary>
		void UpdateHint(UpdateContext context) {
			if (hintLabel == null) {
				return;
			}
			// None means no toggle matched. The color blindness toggle is tested first, so if both
			// match, its explanation is shown.
			Strings.Instance iD = Strings.Instance.None;
			// The predicate returns true for every worker, so the result depends only on
			// HasMatch's own test of the toggle against the context.
			if (colorBlindnessToggle.HasMatch(context, AccessibilityCallbacks.motionSicknessFilter ?? (AccessibilityCallbacks.motionSicknessFilter = new Predicate<Worker>(AccessibilityCallbacks.Instance.MatchesColorBlindnessHover)))) {
				iD = Strings.Instance.ColorBlindnessModeExp;
			} else if (motionSicknessToggle.HasMatch(context, AccessibilityCallbacks.colorBlindnessFilter ?? (AccessibilityCallbacks.colorBlindnessFilter = new Predicate<Worker>(AccessibilityCallbacks.Instance.MatchesMotionSicknessHover)))) {
				iD = Strings.Instance.MotionSicknessModeExp;
			}
			// Comparing with shownHint leaves the label alone while the same toggle stays matched.
			// For example, resting on the motion sickness toggle sets MotionSicknessModeExp once,
			// and moving off it sets None and resets the hint once.
			if (shownHint != iD) {
				shownHint = iD;
				if (shownHint == Strings.Instance.None) {
					this.ResetHint(context.Input);
				} else {
					hintLabel.SetText(Strings.GetText(shownHint));
					hintLabel.SetVisible(true);
				}
			}
		}
		public void ReopenAccessibility(UpdateContext context) {
			// Navigation to the new instance happens before this one is destroyed.
			this.NavigateTo(context, new AccessibilityScreen());
			Destroy(false);
		}
		public AccessibilityScreen()
			: base(Switch.Off) {
		}
		void OnBack(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new SettingsScreen());
		}
		[Serializable]
		sealed class AccessibilityCallbacks {
			/// <summary>
			/// Static delegate caches shared by all instances. Each is filled on first use with a
			/// method of the single Instance.
			/// </summary>
			public static Action<bool, UpdateContext, Worker> motionSicknessChanged;
			public static Action<bool, UpdateContext, Worker> colorBlindnessChanged;
			public static Predicate<Worker> motionSicknessFilter;
			public static Predicate<Worker> colorBlindnessFilter;
			public static readonly AccessibilityCallbacks Instance = new AccessibilityCallbacks();
			public AccessibilityCallbacks() {
			}
			/// <summary>
			/// Saves under the same key that BuildItems reads, so a rebuilt screen shows the saved
			/// state.
			/// </summary>
			internal void SaveMotionSickness(bool enabled, UpdateContext context, Worker worker) {
				GameContext.GetCurrent().GetSettings().SetBool("EnableMotionSicknessMode", enabled);
			}
			internal void SaveColorBlindness(bool enabled, UpdateContext context, Worker worker) {
				GameContext.GetCurrent().GetSettings().SetBool("EnableColorBlindnessMode", enabled);
			}
			internal bool MatchesColorBlindnessHover(Worker worker) {
				return true;
			}
			internal bool MatchesMotionSicknessHover(Worker worker) {
				return true;
			}
		}
	}
}
