namespace Rendering
{
	/// <summary>
	/// Corner piece of a chained water path. Unturned it joins east and north; the generator
	/// turns it round the Z axis for the other three corners.
	/// </summary>
	public class CornerSegment : Components.SceneObject
	{
		public CornerSegment()
			: base(false, Callbacks.Priority.High, Scripting.Switch.On)
		{
			this.renderState = this.GetPrimaryService().LoadModel("Segment_Corner");
		}
	}
}
