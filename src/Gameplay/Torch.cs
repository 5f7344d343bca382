using Callbacks;
using Components;
using Entities;
using Scripting;

namespace Gameplay
{
	/// <summary>
	/// A torch that can stand on a tile as its decoration; it burns while it stands on a tile and
	/// not while it is carried.
	/// </summary>
	public class Torch : SceneObject
	{
		public Torch() : base(false, Priority.Medium, Switch.On)
		{
			this.renderState = GetPrimaryService().LoadModel("Torch_1");
		}

		public bool IsLit()
		{
			return Parent is WorldObject;
		}
	}
}
