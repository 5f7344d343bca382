using System.Collections.Generic;

namespace Scripting
{
	/// <summary>
	/// A sequence of entities run one after another. An entity kind the registry builds (id 200)
	/// for the network and replay protocol; nothing in this commit spawns one.
	/// </summary>
	public class ScriptedSequence : Context
	{
		private readonly List<Context> steps;

		public ScriptedSequence(List<Context> steps) : base(Switch.On)
		{
			this.steps = steps;
		}
	}
}
