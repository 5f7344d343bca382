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
	/// Base of every wagon: a model on the train with a level, cargo and coupling.
	/// </summary>
	public abstract class WagonBase : PhysicsBody
	{
		protected WagonBase(string model, float length, float height, Switch state) : base(false, 1f, 1f, 0.9f, new Shape(0.4f), Priority.High, state)
		{
		}
	}
}
