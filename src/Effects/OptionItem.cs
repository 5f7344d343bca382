using System;

namespace Effects
{
	/// <summary>
	/// A menu entry choosing one of several named options, each with its own description. With
	/// wrap on, stepping past the last option comes back to the first; choosing the entry steps
	/// forward.
	/// </summary>
	public class OptionItem : MenuEntry
	{
		public int Index;

		private readonly string[] options;

		private readonly string[] optionDescriptions;

		private readonly bool wrap;

		private readonly Action<int> changed;

		public OptionItem(string text, string description, string[] options, string[] optionDescriptions, int index, bool wrap, Action<int> changed)
			: base(text, description, null)
		{
			this.options = options;
			this.optionDescriptions = optionDescriptions;
			this.wrap = wrap;
			this.changed = changed;
			Index = index;
		}

		public void Step(int direction)
		{
			int next = Index + direction;
			if (wrap)
			{
				next = (next % options.Length + options.Length) % options.Length;
			}
			else
			{
				next = Math.Clamp(next, 0, options.Length - 1);
			}
			if (next != Index)
			{
				Index = next;
				changed?.Invoke(Index);
			}
		}

		public override void Select()
		{
			Step(1);
		}

		public string GetValueText()
		{
			return options[Index];
		}

		/// <summary>
		/// The description of the option chosen, or the entry's own when it has none.
		/// </summary>
		public string GetOptionDescription()
		{
			if (optionDescriptions != null && Index < optionDescriptions.Length)
			{
				return optionDescriptions[Index];
			}
			return Description;
		}
	}
}
