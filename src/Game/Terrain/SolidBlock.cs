/*
 * Hidden block built like the dust-cloud object beside it: it owns a dust emitter that it
 * positions in SetEnabled, updates in Add and draws in Remove. Its bounds are a unit box moved to
 * world space. It also holds a Profiles.Loader that Initialize exposes through a Sender. The
 * Sender's getter and setter read and write storedItem on the context, cast to SolidBlock.
 */
using System.Runtime.CompilerServices;
using GameEngine;
using Support;
using Effects;
using Callbacks;
using Statistics;
using Scripting;
using Interop2;
using Screens;
using Layout;
using Protocols;
using App.Contracts;
using Gameplay;
using Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Terrain
{
	public class SolidBlock : Components.SceneObject
	{
		private Profiles.Loader storedItem;

		private Profiles.Sender storedItemSender;

		private Contracts.ParticleEmitter emitter;

		public override void Initialize() {
			base.Initialize();
			// Both delegates cast the context to SolidBlock, so this Sender only works with this
			// block type.
			this.storedItemSender = Callbacks.LqFactory.Create<Profiles.Loader>(Callbacks.Priority.High, (Context q) => (q as SolidBlock).storedItem, delegate(Context q, Profiles.Loader r) {
				(q as SolidBlock).storedItem = r;
			});
		}

		public SolidBlock()
			: base(false, Callbacks.Priority.High, Scripting.Switch.On) {
			// storedItem starts as a new Loader, so the getter has a value before any setter call.
			this.storedItem = new Profiles.Loader();
			this.emitter = new Contracts.ParticleEmitter(null, 0.2f);
			this.emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.DustCloud);
			this.emitter.Restart();
			this.Hidden = true;
		}

		public override void SetEnabled(bool q) {
			base.SetEnabled(q);
			this.emitter.Position = this.WorldPosition;
		}

		[SpecialName]
		public override BoundingBox GetBounds() {
			// Local box is one unit wide, centred on the block, and spans height 0 to 1, then is
			// moved to world space by the transform.
			BoundingBox boundingBox = new BoundingBox(new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 1f));
			return new BoundingBox(Vector3.Transform(boundingBox.Min, this.TransformMatrix), Vector3.Transform(boundingBox.Max, this.TransformMatrix));
		}

		public override void Add(FrameContext q) {
			// Neither Add nor Remove calls the base; only the emitter is updated and drawn.
			this.emitter.Update(q, true);
		}

		public override void Remove(FrameContext q) {
			this.emitter.Draw(q.Input2);
		}
	}
}
