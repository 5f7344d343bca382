/*
 * Offers every Strings.LanguageID value as a selector item and switches the game language when one
 * is chosen. Attach applies the selection at once and raises languageChanged. The next Apply then
 * asks the parent LanguageScreen to replace itself, so a freshly built screen shows the new
 * language.
 */
namespace Callbacks {
	using System;
	using Protocols;
	using Scripting;
	using Statistics;
	using Gameplay;
	using Screens;
	public class LanguagePicker : SelectorControl<Strings.LanguageID> {
		bool languageChanged;
		public LanguagePicker()
			: base(Strings.Instance.Language, Switch.Off, false) {
			// Items are ordered by SortKeyOf, which is the enum value's ushort number, so they
			// appear in ascending numeric order. The key delegate is created once and cached in a
			// static field.
			Strings.LanguageID[] array = System.Linq.Enumerable.ToArray<Strings.LanguageID>(System.Linq.Enumerable.OrderBy<Strings.LanguageID, int>(System.Linq.Enumerable.Cast<Strings.LanguageID>(Enum.GetValues(typeof(Strings.LanguageID))), LanguageSortKeys.sortKey ?? (LanguageSortKeys.sortKey = new Func<Strings.LanguageID, int>(LanguageSortKeys.Instance.SortKeyOf))));
			foreach (Strings.LanguageID iD in array) {
				items.Add(new ItemSlot<Strings.LanguageID>(iD, Strings.GetLanguageDisplayName(iD)));
			}
			this.SelectValue(Strings.GetCurrentLanguage());
			// Cleared after the initial selection so that the first Apply does not reopen the
			// screen.
			languageChanged = false;
		}
		public override void Apply(UpdateContext context) {
			base.Apply(context);
			// The rebuild waits for the next Apply, so the parent screen is not replaced in the
			// middle of a selection callback.
			if (languageChanged) {
				(Parent as LanguageScreen)?.ReopenLanguage(context);
				// If Parent is not a LanguageScreen, the flag is still cleared and nothing is
				// rebuilt.
				languageChanged = false;
			}
		}
		protected override void Attach(int index) {
			base.Attach(index);
			// SetLanguage runs immediately. Only the screen rebuild waits, through
			// languageChanged.
			Strings.SetLanguage(SelectedValue());
			textBox.SetPosition(textBox.GetPosition());
			selectorPanel.SetPosition(selectorPanel.GetPosition());
			languageChanged = true;
		}
		[Serializable]
		sealed class LanguageSortKeys {
			public static Func<Strings.LanguageID, int> sortKey;
			public static readonly LanguageSortKeys Instance = new LanguageSortKeys();
			public LanguageSortKeys() {
			}
			internal int SortKeyOf(Strings.LanguageID language) {
				return (ushort)language;
			}
		}
	}
}
