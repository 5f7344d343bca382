namespace Rendering
{
	/// <summary>
	/// Straight piece of a chained water path. It runs east-west; the generator turns it a
	/// quarter round the Z axis for a north-south run.
	/// </summary>
	public class StraightSegment : Components.SceneObject
	{
		public StraightSegment()
			: base(false, Callbacks.Priority.High, Scripting.Switch.On)
		{
			this.renderState = this.GetPrimaryService().LoadModel("Segment_Straight");
		}
	}
}
