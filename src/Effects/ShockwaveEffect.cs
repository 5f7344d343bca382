/*
 * Spawns a one-shot dust burst at a ground point. The constructor stores the origin with its
 * height set to zero, and a sender built in Initialize synchronises that point. Resize creates a
 * dust-mode particle emitter there, attaches it as a child, and destroys the effect in the same
 * call.
 */
using GameEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Callbacks;
using Layout;
using Effects;
using Scripting;
using Components;
using Game.Terrain;
using Wagons2;
using Gameplay;
using Statistics;
using Profiles;
using Discord;
using Entities;
using Support;
using Contracts;
using Protocols;

namespace Effects
{
	public class ShockwaveEffect : Scripting.Context, Layout.IScalable, Scripting.IUpdatable
	{
		private Microsoft.Xna.Framework.Vector3 center;
		private Profiles.Sender centerSync;
		public override void Serialize ( ref Callbacks.LqBuffer buffer ) {
			buffer.PushAll(centerSync, (Profiles.Sender)Slot);
		}
		public override void Initialize () {
			base.Initialize();
			centerSync = Callbacks.LqFactory.Create<Microsoft.Xna.Framework.Vector3>(Callbacks.Priority.Medium, delegate(Scripting.Context entity) {
				return ((object)entity as ShockwaveEffect).center;
			}, delegate(Scripting.Context entity, Microsoft.Xna.Framework.Vector3 value) {
				((object)entity as ShockwaveEffect).center = value;
			});
		}
		public ShockwaveEffect ( Microsoft.Xna.Framework.Vector3 origin ) : base(Scripting.Switch.On) {
			center = origin;
			// Zeroing Z puts the burst at height 0, whatever height the origin had.
			center.Z = 0f;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public int Scale () {
			return 0;
		}
		public void Resize ( Statistics.UpdateContext context ) {
			Contracts.ParticleEmitter emitter = new Contracts.ParticleEmitter(null, 0.2f);
			emitter.Position = center;
			emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Dust);
			emitter.Restart();
			this.AddChild((Scripting.Context)new Screens.Emitter(emitter, false));
			// Destroy runs straight after the child is added, so each Resize call yields one burst
			// and then removes the effect.
			this.Destroy(false);
		}
	}
}
