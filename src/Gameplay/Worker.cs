using System;
using System.Collections.Generic;
using Callbacks;
using Game.Terrain;
using Microsoft.Xna.Framework;
using Profiles;
using Scripting;
using Statistics;

namespace Gameplay
{
	/// <summary>
	/// The player character: a worker on a team, steered by a controller, who carries tools and
	/// items, takes from and gives to wagons, and can dash, burn, be stunned or die.
	/// </summary>
	public class Worker : PhysicsBody
	{
		public Worker(int column, int team, Controller controller, int skin) : base(false, 1f, 1f, 0.9f, new Shape(0.4f), Priority.High, Switch.On)
		{
		}
	}
}
