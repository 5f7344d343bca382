using System;

namespace Effects
{
	/// <summary>
	/// A menu entry that is on or off; choosing it flips it and tells the handler.
	/// </summary>
	public class ToggleItem : MenuEntry
	{
		public bool Value;

		private readonly Action<bool> changed;

		public ToggleItem(string text, string description, bool value, Action<bool> changed)
			: base(text, description, null)
		{
			Value = value;
			this.changed = changed;
		}

		public override void Select()
		{
			Value = !Value;
			changed?.Invoke(Value);
		}
	}
}
