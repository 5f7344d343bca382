using Callbacks;
using Components;
using Microsoft.Xna.Framework;
using Scripting;

namespace Game.Terrain
{
	/// <summary>
	/// The dome a switched-on tank wagon or a filled shield generator (the bucket) puts around
	/// itself as a child. Its strength is its radius: the model is drawn scaled to it, and vortex
	/// and swarm particles (Contracts.ParticleEmitter.SharedParticles) slide around that sphere.
	/// </summary>
	public class EnergyShield : SceneObject
	{
		/// <summary>
		/// Starts at a tier-0 tank wagon's strength (3); the tank sets its own on each upgrade.
		/// </summary>
		private float strength = 3f;

		public EnergyShield(string model) : base(false, Priority.Medium, Switch.On)
		{
			renderState = GetPrimaryService().LoadModel(model);
			scale = new Vector3(strength);
			// Every shield is listed for the particles; the emitters drop it once it is disposed.
			Contracts.ParticleEmitter.SharedParticles.Add(this);
		}

		/// <summary>The shield's strength, which is its radius.</summary>
		public float Mass()
		{
			return strength;
		}

		public void SetStrength(float value)
		{
			strength = value;
			scale = new Vector3(value);
			InvalidateMatrix();
		}

		/// <summary>The centre of the shield's sphere.</summary>
		public Vector3 at()
		{
			return WorldPosition;
		}

		/// <summary>The radius of the shield's sphere.</summary>
		public float aT()
		{
			return strength;
		}
	}
}
