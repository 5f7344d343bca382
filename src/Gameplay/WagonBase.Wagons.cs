using Microsoft.Xna.Framework;

namespace Gameplay
{
	/// <summary>
	/// What the wagons of the Wagons and Wagons2 folders take from their base: the smoke the
	/// wagon gives off and the sounds it plays where it stands.
	/// </summary>
	public abstract partial class WagonBase
	{
		/// <summary>
		/// The smoke (steam, sparks, bubbles by layer) the wagon gives off. It is made on first
		/// use and follows the wagon: its position and scale are relative to the wagon.
		/// </summary>
		protected Contracts.ParticleEmitter smokeEmitter
		{
			get
			{
				if (smoke == null)
				{
					smoke = new Contracts.ParticleEmitter(null, 0.2f);
					smoke.ParentNode = this;
					smoke.surfaceType = GetLayer();
				}
				return smoke;
			}
		}

		/// <summary>
		/// Plays the named sound at the wagon, on its layer.
		/// </summary>
		protected void PlaySound(string sound, string tag)
		{
			GetTertiaryService().PlaySoundByName(sound, new Vector3?(WorldPosition), GetLayer(), tag);
		}

		private Contracts.ParticleEmitter smoke;
	}
}
