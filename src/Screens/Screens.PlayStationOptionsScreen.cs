/*
 * Shows one toggle bound to the PlayStationOnly boolean setting. Its start state is read with a
 * default of false, and flipping it writes the new value to the same key through
 * PlayStationCallbacks.SavePlayStationOnly. Backing out goes to SettingsScreen. The save delegate
 * is created on the first build and kept in a static field for later builds.
 */
namespace Screens {
	using System;
	using Protocols;
	using Entities;
	using Gameplay;
	using Profiles;
	using Scripting;
	using Statistics;
	public class PlayStationOptionsScreen : GameModeBase {
		public override void BuildItems() {
			SetModName("Settings");
			MenuBuilder lJ = new MenuBuilder();
			lJ.Add(new ToggleButton(Strings.Instance.PlayStationNetworkOnly, GameContext.GetCurrent().GetSettings().GetBool("PlayStationOnly", false), PlayStationCallbacks.SaveAction ?? (PlayStationCallbacks.SaveAction = new Action<bool, UpdateContext, Worker>(PlayStationCallbacks.Instance.SavePlayStationOnly)), Switch.On, true));
			lJ.Attach(this);
			SetStartHandler(new Action<UpdateContext, Worker>(OnBack), false);
			SetNetworked(false);
		}
		public PlayStationOptionsScreen()
			: base(Switch.Off) {
		}
		void OnBack(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new SettingsScreen());
		}
		[Serializable]
		sealed class PlayStationCallbacks {
			public static Action<bool, UpdateContext, Worker> SaveAction;
			public static readonly PlayStationCallbacks Instance = new PlayStationCallbacks();
			public PlayStationCallbacks() {
			}
			internal void SavePlayStationOnly(bool enabled, UpdateContext context, Worker worker) {
				GameContext.GetCurrent().GetSettings().SetBool("PlayStationOnly", enabled);
			}
		}
	}
}
