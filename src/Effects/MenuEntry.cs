using System;

namespace Effects
{
	/// <summary>
	/// One line of a Contracts.Menu: a label, a description shown while it is highlighted, and
	/// the action run when it is chosen. SliderEntry, ToggleItem and OptionItem are entries that
	/// hold a value the player changes.
	/// </summary>
	public class MenuEntry
	{
		public readonly string Text;

		public readonly string Description;

		private readonly Action onSelected;

		public MenuEntry(string text, Action onSelected)
			: this(text, string.Empty, onSelected)
		{
		}

		public MenuEntry(string text, string description, Action onSelected)
		{
			Text = text;
			Description = description ?? string.Empty;
			this.onSelected = onSelected;
		}

		/// <summary>
		/// Runs the entry's action; the menu calls it when the entry is chosen.
		/// </summary>
		public virtual void Select()
		{
			onSelected?.Invoke();
		}
	}
}
