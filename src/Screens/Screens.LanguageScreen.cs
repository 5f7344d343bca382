/*
 * Hosts a single LanguagePicker and returns to SettingsScreen on back. ReopenLanguage, called by
 * the picker after a language change, navigates to a new LanguageScreen before destroying this
 * one, so the menu is rebuilt after the switch.
 */
namespace Screens {
	using System;
	using Callbacks;
	using Entities;
	using Gameplay;
	using Profiles;
	using Scripting;
	using Statistics;
	public class LanguageScreen : GameModeBase {
		public override void BuildItems() {
			SetModName("Language");
			MenuBuilder lJ = new MenuBuilder();
			lJ.Add(new LanguagePicker());
			lJ.Attach(this);
			SetStartHandler(new Action<UpdateContext, Worker>(OnBack), false);
			SetNetworked(false);
		}
		public void ReopenLanguage(UpdateContext context) {
			this.NavigateTo(context, new LanguageScreen());
			Destroy(false);
		}
		public LanguageScreen()
			: base(Switch.Off) {
		}
		void OnBack(UpdateContext context, Worker worker) {
			this.NavigateTo(context, new SettingsScreen());
		}
	}
}
