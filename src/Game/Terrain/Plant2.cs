/*
 * Hidden object with no model that owns a dust-cloud particle emitter. SetEnabled moves the
 * emitter to the world position, Add updates it and Remove draws it. Its bounds are a unit cell
 * box moved into world space.
 */
using App.Contracts;
using Support;
using GameEngine;
using Protocols;
using Callbacks;
using Components;
using Contracts;
using Statistics;
using Scripting;
using Interop2;
using Layout;
using Effects;
using Microsoft.Xna.Framework;
using Gameplay;
using System.Runtime.CompilerServices;

namespace Game.Terrain
{
	public class Plant2 : SceneObject
	{
		public override void Serialize(ref LqBuffer q) {
			q.PushAll(this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, Slot);
		}

		public Plant2()
			: base(false, Priority.High, Scripting.Switch.On) {
			this.emitter = new ParticleEmitter(null, 0.2f);
			this.emitter.SetMode(ParticleEmitter.EmitterMode.DustCloud);
			this.emitter.Restart();
			this.Hidden = true;
		}

		public override void SetEnabled(bool q) {
			base.SetEnabled(q);
			// The position is copied after the base call.
			this.emitter.Position = this.WorldPosition;
		}

		[SpecialName]
		public override BoundingBox GetBounds() {
			BoundingBox boundingBox = new BoundingBox(new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 1f));
			// Only the two corners are transformed. For example, a pure translation by (2, 3, 0)
			// gives bounds from (1.5, 2.5, 0) to (2.5, 3.5, 1).
			return new BoundingBox(Vector3.Transform(boundingBox.Min, this.TransformMatrix), Vector3.Transform(boundingBox.Max, this.TransformMatrix));
		}

		public override void Add(FrameContext q) {
			// Add does not call the base, so only the emitter advances each frame.
			this.emitter.Update(q, true);
		}

		public override void Remove(FrameContext q) {
			this.emitter.Draw(q.Input2);
		}

		private ParticleEmitter emitter;
	}
}
