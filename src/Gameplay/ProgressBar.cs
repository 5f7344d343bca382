using Components;
using Contracts;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;

namespace Gameplay
{
	/// <summary>
	/// An in-world progress readout of the progress hub: its title followed by how far along it
	/// is, for example "Overall progress 67/100".
	/// </summary>
	public class ProgressBar : TextEntity
	{
		private readonly string title;

		/// <summary>
		/// Room the title takes before the count.
		/// </summary>
		public float TitleWidth = 6f;

		public ProgressBar(bool darkText, float width, float height, string title, Switch state) : base(state)
		{
			this.title = title;
			SetPosition(new Vector3(width, height, 1f));
		}

		/// <summary>
		/// Shows value out of max after the title.
		/// </summary>
		public void SetProgress(int value, int max)
		{
			string count = value + "/" + max;
			SetText(Strings.Instance.None, string.IsNullOrEmpty(title) ? count : title + " " + count, Axis.Option0, null);
		}
	}
}
