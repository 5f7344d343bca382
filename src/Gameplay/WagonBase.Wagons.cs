using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Gameplay
{
	/// <summary>
	/// What the wagons of the Wagons and Wagons2 folders take from their base: the smoke the
	/// wagon gives off and the sounds it plays where it stands.
	/// </summary>
	public abstract partial class WagonBase : Layout.IRenderable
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

		/// <summary>
		/// The light pass: wagons that glow (a lamp, a charged bucket) add their lights here; a
		/// plain wagon adds none.
		/// </summary>
		public virtual void Draw(Effects.Blueprint target, float delta)
		{
		}

		/// <summary>
		/// Runs after the level has changed (and its model was loaded): wagons set what their
		/// level gives, such as a shield's strength or a dynamite's fuse count.
		/// </summary>
		protected virtual void OnUpgraded()
		{
		}

		/// <summary>
		/// The meshes Draw puts down, each with its tint (none for the plain colours): here the
		/// wagon's model alone; a tank adds its tank tinted by heat.
		/// </summary>
		protected virtual List<Effects.Pair<Contracts.MeshNode, Vector4?>> GetMeshParts()
		{
			return new List<Effects.Pair<Contracts.MeshNode, Vector4?>> { Effects.PairFactory.Create(renderState.GetMesh(), default(Vector4?)) };
		}

		/// <summary>
		/// A supercharger next to it lifts the wagon above its own level; a boosted wagon works
		/// faster.
		/// </summary>
		public bool IsBoosted()
		{
			return GetBoostedLevel() > GetLevel();
		}

		/// <summary>
		/// The pieces that ride on this wagon's place on the track (a shop wagon being coupled on,
		/// a wagon carried along): each keeps itself listed in exactly one wagon's list.
		/// </summary>
		public List<Protocols.ITrackPiece> AttachedParts = new List<Protocols.ITrackPiece>();

		/// <summary>
		/// The heat from which a filled bucket may cool the wagon; the tutorial raises it step by
		/// step.
		/// </summary>
		public float refillThreshold;

		/// <summary>
		/// Whether a filled bucket may cool the wagon at all (the tutorial holds it off until its
		/// step).
		/// </summary>
		public bool canRefill = true;

		private Contracts.ParticleEmitter smoke;
	}
}
