using Callbacks;
using Components;
using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// The buffer stop that closes a line: levels put it on the cell before the first track piece
	/// of the start row, and swap it for a track piece when the line is to run on past it.
	/// </summary>
	public class TrackEnd : SceneObject
	{
		public TrackEnd() : base(false, Priority.High, Switch.On)
		{
			this.renderState = this.GetPrimaryService().LoadModel("TrackEnd_1");
		}
	}
}
