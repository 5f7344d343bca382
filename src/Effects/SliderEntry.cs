using System;

namespace Effects
{
	/// <summary>
	/// A menu entry holding a number between a minimum and a maximum that the player moves in
	/// steps, e.g. a volume from 0 to 1 in steps of 0.05, shown with two decimals.
	/// </summary>
	public class SliderEntry : MenuEntry
	{
		public float Value;

		private readonly float min;

		private readonly float max;

		private readonly float step;

		private readonly int decimals;

		private Action<float> changed;

		public SliderEntry(string text, string description, float value, float min, float max, float step, int decimals, Action<float> changed)
			: base(text, description, null)
		{
			this.min = min;
			this.max = max;
			this.step = step;
			this.decimals = decimals;
			this.changed = changed;
			Value = Math.Clamp(value, min, max);
		}

		/// <summary>
		/// Adds a handler that is also told each new value.
		/// </summary>
		public void A(Action<float> handler)
		{
			changed += handler;
		}

		/// <summary>
		/// Moves the value one step down (direction -1) or up (+1), kept between min and max, and
		/// tells the handlers when it changed.
		/// </summary>
		public void Step(int direction)
		{
			float next = Math.Clamp(Value + step * direction, min, max);
			if (next != Value)
			{
				Value = next;
				changed?.Invoke(Value);
			}
		}

		public string GetValueText()
		{
			return Value.ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
