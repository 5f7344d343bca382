/*
 * Serializes only its slot, reports a scale of -1 and, on Resize, resets the current game's events
 * and then destroys itself.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace Entities
{
	public class MenuScreen : Scripting.Context, Layout.IScalable, Scripting.IUpdatable
	{
		/// <inheritdoc />
		public override void Serialize(ref Callbacks.LqBuffer q)
		{
			q.Append((Profiles.Sender)Slot);
		}

		/// <inheritdoc />
		public int Scale()
		{
			return -1;
		}

		/// <inheritdoc />
		public MenuScreen() : base(Scripting.Switch.On)
		{
		}

		public void Resize(Statistics.UpdateContext BCx)
		{
			Protocols.GameContext.GetCurrent().GetGameEvents().ResetAndGet(Statistics.SortOrder.None);
			// Runs after the event reset, so the events are cleared before the screen goes away.
			this.Destroy(false);
		}
	}
}
