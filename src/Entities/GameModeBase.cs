using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Scripting;
using Statistics;

namespace Entities
{
	/// <summary>
	/// Base of the in-world menu screens: buttons are text entities workers stand on.
	/// </summary>
	public abstract class GameModeBase : SceneNode
	{
		protected GameModeBase(Switch state) : base(state)
		{
		}
	}
}
