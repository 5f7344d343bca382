namespace Screens {
	using System;
	using Callbacks;
	using Entities;
	using Gameplay;
	using Profiles;
	using Scripting;
	using Statistics;
	/// <summary>
	/// Language screen holding a single LanguagePicker.
	/// </summary>
	public class LanguageScreen : GameModeBase {
		public override void ac() {
			A("Language");
			MenuBuilder lJ = new MenuBuilder();
			lJ.A(new LanguagePicker());
			lJ.A(this);
			A(new Action<UpdateContext, Worker>(OnBack), false);
			b(false);
		}
		/// <summary>
		/// Called by LanguagePicker after a change, so the screen is rebuilt with the new strings.
		/// </summary>
		public void ReopenLanguage(UpdateContext context) {
			this.A(context, new LanguageScreen());
			F(false);
		}
		public LanguageScreen()
			: base(Switch.Off) {
		}
		void OnBack(UpdateContext context, Worker worker) {
			this.A(context, new SettingsScreen());
		}
	}
}
