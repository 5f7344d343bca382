namespace Gameplay
{
	public abstract partial class WagonBase
	{
		/// <summary>
		/// The coupling of two wagons. An entity kind the registry builds (id 238) for the
		/// network and replay protocol; nothing in this commit spawns one.
		/// </summary>
		public class Coupling : Scripting.Context
		{
			private readonly WagonBase front;

			private readonly WagonBase back;

			private readonly bool coupled;

			public Coupling(WagonBase front, WagonBase back, bool coupled) : base(Scripting.Switch.On)
			{
				this.front = front;
				this.back = back;
				this.coupled = coupled;
			}
		}
	}
}
