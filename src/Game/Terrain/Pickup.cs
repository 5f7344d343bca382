using Callbacks;
using Components;
using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// A piece lying on the map for a worker to pick up; map generation puts one at both ends of
	/// a water path and now and then along it.
	/// </summary>
	public class Pickup : SceneObject
	{
		public Pickup() : base(false, Priority.High, Switch.On)
		{
			this.renderState = this.GetPrimaryService().LoadModel("Pickup_1");
			this.Selectable = true;
		}
	}
}
