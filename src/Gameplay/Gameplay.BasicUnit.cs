/*
 * Plain scene object built with high priority and switched on.
 */
using Callbacks;
using Components;
using Scripting;

namespace Gameplay
{
	public class BasicUnit : SceneObject
	{
		public BasicUnit()
			: base(false, Priority.High, Switch.On)
		{ }
	}
}
