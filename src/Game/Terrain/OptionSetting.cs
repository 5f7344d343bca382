/*
 * Geyser object with the Geysir_1 model and a steam particle emitter it owns, updated in Add and
 * drawn in Remove. OnParentChanged hides it when the new parent resolves to layer Option6 and
 * shows it otherwise. Apply does its work only under such a parent. It scans a one-unit square
 * centred on the object for local workers and resets their breath timer. For those whose breath
 * fuel is at or below 0.9 and who are not stunned, it first plays a breathing sound.
 */
using App.Contracts;
using Support;
using GameEngine;
using Protocols;
using Callbacks;
using Statistics;
using Scripting;
using Interop2;
using Layout;
using Effects;
using Microsoft.Xna.Framework;
using Components;
using Contracts;
using Gameplay;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Game.Terrain
{
	public class OptionSetting : SceneObject, Statistics.IDrawable, IMovement, Scripting.IUpdatable
	{
		public override void Serialize(ref LqBuffer q) {
			q.PushAll(this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, this.Slot);
		}

		[SpecialName]
		public Scripting.Layer Layer() {
			return Scripting.Layer.Back;
		}

		public OptionSetting()
			: base(false, Priority.High, Scripting.Switch.On) {
			this.renderState = this.GetPrimaryService().LoadModel("Geysir_1");
			this.emitter = new ParticleEmitter(null, 0.2f);

			this.emitter.SetMode(ParticleEmitter.EmitterMode.Steam);
			this.emitter.ParentNode = this;
			// The random Z rotation must be set before the next line, which uses its negation.
			this.rotation.Z = GameContext.GetCurrent().GetScreenManager().NextAngle();
			this.emitter.Position = Vector3.Transform(new Vector3(0f, 0f, 0f), Matrix.CreateRotationZ(-this.rotation.Z));
			this.emitter.Restart();
		}

		public override bool CanInteractWith(Worker q, SceneObject r) {
			// Only an unfilled Breakable qualifies; a null r fails the type test and gives false.
			return r is Breakable && !(r as Breakable).IsFilled();
		}

		public override void Remove(FrameContext q) {
			base.Remove(q);
			// Base drawing always runs; the steam is skipped inside the zoom area.
			if (!this.IsInZoomArea) {
				this.emitter.Draw(q.Input2);
			}
		}

		public override void Add(FrameContext q) {
			base.Add(q);
			this.emitter.Update(q, true);
		}

		protected override void OnParentChanged(IMovable q) {
			base.OnParentChanged(q);
			this.Hidden = (SceneQueries.ResolveKind(q, Kind.Option0) == Kind.Option6);
		}

		public void Apply(UpdateContext q) {
			if (this.Parent != null && SceneQueries.ResolveKind(this.Parent, Kind.Option0) == Kind.Option6) {
				// The box spans 0.5 either side of the world X and Y. For example, an object at
				// (3, 4) scans (2.5, 3.5) to (3.5, 4.5).
				AreaQuery boundingBox = new AreaQuery(new Vector2(this.WorldPosition.X - 0.5f, this.WorldPosition.Y - 0.5f), new Vector2(this.WorldPosition.X + 0.5f, this.WorldPosition.Y + 0.5f));
				this.Query((IEntity q2) => {
					Worker worker;
					if (ObjectLookup.TryCast<Worker, IEntity>(q2, out worker) && worker.IsLocal) {
						if (worker.GetBreathFuel() <= 0.9f && !worker.IsStunned()) {
							GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_player_breathe", new Vector3?(worker.WorldPosition), worker.GetLayer(), null);
						}
						// The timer is reset for every local worker in the box, whether or not the
						// sound played.
						worker.ResetBreathTimer(null);
					}
					return true;
				}, ref boundingBox);
			}
		}

		private ParticleEmitter emitter;
	}
}
