/*
 * Hard rock physics body whose model depends on its terrain layer, with a ParticleEmitter2 of
 * puffs shaped by neighbour edge flags. RefreshModel runs from the constructor and from
 * ApplyTerrain. It loads the model, turns on shadows, creates or re-anchors the emitter on the
 * mesh, then respawns puffs from neighborFlags. The flags change locally through UpdateNeighbors
 * or remotely through the neighborSender setter, and each path respawns only on a real change.
 * Remove and DrawHidden draw only the puffs.
 */
using App.Contracts;
using Callbacks;
using Statistics;
using Scripting;
using Interop2;
using Profiles;
using Effects;
using Microsoft.Xna.Framework;
using Components;
using Contracts;
using Game.Terrain;
using System;
using System.Runtime.CompilerServices;

namespace Gameplay
{
	public class HardRock : PhysicsBody, IStatisticsSink
	{
		public override void Serialize(ref LqBuffer q) {
			// The neighbour flags channel comes first, ahead of the motion channels and the
			// notifiers.
			q.PushAll(this.neighborSender, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
		}

		public HardRock()
			: this(Kind.Option1) {
		}

		public override void SetEnabled(bool q) {
			base.SetEnabled(q);
			// The emitter takes the transform after the base call.
			this.emitter.Transform(this.TransformMatrix);
		}

		private void RefreshModel() {
			if (this.GetLayer() == Kind.Option3) {
				this.renderState = this.GetPrimaryService().LoadModel("RockHardSnow");
			}
			else if (this.GetLayer() == Kind.Option5) {
				this.renderState = this.GetPrimaryService().LoadModel("RockHardSpace");
			}
			else if (this.GetLayer() == Kind.Option6) {
				this.renderState = this.GetPrimaryService().LoadModel("RockHardUnderwater");
			}
			else if (this.GetLayer() == Kind.Option7 || this.GetLayer() == Kind.Option8) {
				this.renderState = this.GetPrimaryService().LoadModel("RockHardMars");
			}
			else {
				this.renderState = this.GetPrimaryService().LoadModel("RockHard");
			}
			// A model may lack a mesh; shadows are turned on only when it has one.
			if (this.renderState.GetMesh() != null) {
				this.renderState.GetMesh().CastsShadow = true;
			}
			// The first call creates the emitter; later calls keep it and re-anchor it to the new
			// mesh.
			if (this.emitter == null) {
				this.emitter = new ParticleEmitter2(this.renderState.GetMesh());
			}
			else {
				this.emitter.Anchor(this.renderState.GetMesh());
			}
			this.emitter.Transform(this.TransformMatrix);
			this.emitter.SpawnForInput(this.neighborFlags);
		}

		protected override void ApplyTerrain() {
			base.ApplyTerrain();
			this.RefreshModel();
		}

		public override void Initialize() {
			base.Initialize();
			// The getter returns the current flags. The setter ignores a value equal to what is
			// stored, so a repeated sync does not respawn puffs.
			this.neighborSender = LqFactory.Create<FlagSet>(Priority.High, (Context q) => (q as HardRock).neighborFlags, delegate(Context q, FlagSet r) {
				HardRock hardRock = q as HardRock;
				if (!hardRock.neighborFlags.Equals(r)) {
					hardRock.neighborFlags = r;
					hardRock.emitter.Transform(hardRock.TransformMatrix);
					hardRock.emitter.SpawnForInput(hardRock.neighborFlags);
				}
			});
		}

		/// <summary>
		/// As a field initializer this runs before the constructor's RefreshModel, so the first
		/// spawn has a flag set.
		/// </summary>
		private FlagSet neighborFlags = new FlagSet();

		public HardRock(Kind q)
			: base(false, 0f, 0.5f, 0f, new Shape(1f, 1f, 0f, 0f), Priority.High, Scripting.Switch.On) {
			this.SetLayer(q);
			// Option0 is the layer it already has, where SetLayer loads no model and no puffs.
			this.RefreshModel();
		}

		public void UpdateNeighbors(TileNeighbors q, int r) {
			// The flags for this rock are read from the neighbourhood at index r.
			FlagSet flags = q.GetEdgeFlags(r);
			if (!this.neighborFlags.Equals(flags)) {
				this.neighborFlags = flags;
				this.emitter.Transform(this.TransformMatrix);
				this.emitter.SpawnForInput(this.neighborFlags);
			}
		}

		public override void Remove(FrameContext q) {
			// Remove never calls the base: only the puffs are drawn, and HasPendingOverride is
			// passed through.
			this.emitter.DrawPuffs(q, this.HasPendingOverride);
		}

		/// <summary>
		/// The reflection and shadow passes draw nothing for this rock.
		/// </summary>
		public void DrawReflection(FrameContext q) {
		}

		public void DrawShadow(FrameContext q) {
		}

		public void DrawHidden(FrameContext q) {
			this.emitter.DrawPuffs(q, this.HasPendingOverride);
		}

		private ParticleEmitter2 emitter;

		private Sender neighborSender;
	}
}
