/*
 * Per-update data bag: track map, current and previous game time, a Handled flag and a ValueStore.
 */
using Microsoft.Xna.Framework;
using Entities;
using Layout;

namespace Statistics
{
	public class UpdateContext
	{
		public TrackMap Input;

		public GameTime Time;

		public GameTime PreviousTime;

		public bool Handled;

		internal ValueStore Screen;
	}
}
