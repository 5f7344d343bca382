/*
 * A medium-priority physics body with a 0.7 by 0.7 shape that loads the "Crate_1" model when
 * constructed.
 */
using Callbacks;
using Game.Terrain;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
namespace Gameplay
{
	public class Crate : PhysicsBody, IDrawable
	{
		public Crate()
			: base(false, 0f, 0.5f, 0.5f, new Shape(0.7f, 0.7f, 0f, 0f), Priority.Medium, Switch.On)
		{
			renderState = GameContext.GetCurrent().GetScreenManager().LoadModel("Crate_1");
		}
	}
}
