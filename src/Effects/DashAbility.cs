/*
 * Plays a dash effect for one worker. Resize plays the dash sound at the worker, attaches a
 * particle emitter whose name is stored per worker on the screen, and starts a countdown. Apply
 * advances that countdown each update and destroys the ability once it has expired. The worker
 * reference is synchronised through a sender built in Initialize, which resolves the worker by id,
 * and Serialize pushes that sender together with the slot.
 */
using System;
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
	public class DashAbility : Scripting.Context, Layout.IScalable, Scripting.IUpdatable, Layout.IMovement
	{
		private Profiles.Sender targetSync;
		/// <summary>
		/// Holds the dash's 0.6-second duration; Resize starts it and Apply checks it for expiry.
		/// </summary>
		private Protocols.Countdown durationTimer = new Protocols.Countdown(0.6f, Callbacks.Priority.Low, (System.Action)null, false);
		private Gameplay.Worker target;
		[System.Runtime.CompilerServices.SpecialName]
		public int Scale () {
			return 0;
		}
		public void Resize ( Statistics.UpdateContext context ) {
			// Without a worker there is nothing to attach the sound or emitter to, so the ability
			// removes itself at once.
			if ((Scripting.Context)target == (Scripting.Context)null) {
				this.Destroy(false);
				return;
			}
			Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_player_dash", new System.Nullable<Microsoft.Xna.Framework.Vector3>(target.WorldPosition), context.Input.GetSelectionInfo(target.WorldPosition), (string)null);
			// The name is read before the rewrite below, so a worker on the hearth emitter still
			// gets it for this dash and only later dashes see the plain key.
			string emitterName = context.Screen.GetString(Rendering.HandleExtensions.WithKey(Rendering.RenderFlags.DashEmitter, target), (string)null);
			// A worker using the hearth dash emitter that has IsOwner set is moved over to the plain
			// dash emitter key.
			if ((emitterName == "EmitterDashHearth") && ((Scripting.Context)target).IsOwner) {
				context.Screen.SetString(Rendering.HandleExtensions.WithKey(Rendering.RenderFlags.DashEmitter, target), "EmitterDash");
			}
			// EmitterDash is passed to LoadOrDefault as the default name, which covers a null name
			// read above.
			Profiles.EmitterSettings settings = (object)Protocols.GameContext.GetCurrent().GetScreenManager().LoadOrDefault(emitterName, "EmitterDash") as Profiles.EmitterSettings;
			this.AddChild((Scripting.Context)settings.CreateEmitter((Components.SceneObject)target));
			durationTimer.Start();
		}
		public override void Serialize ( ref Callbacks.LqBuffer buffer ) {
			buffer.PushAll(targetSync, (Profiles.Sender)Slot);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public Scripting.Layer Layer () {
			return Scripting.Layer.Front;
		}
		public override void Initialize () {
			base.Initialize();
			// The getter and setter read and write target on the DashAbility they are given, and
			// the id lookup passed last turns a received id back into a worker.
			targetSync = Statistics.NetSerializers.CreateSender<Gameplay.Worker>(Callbacks.Priority.Medium, delegate(Scripting.Context entity) {
				return ((object)entity as DashAbility).target;
			}, delegate(Scripting.Context entity, Gameplay.Worker value) {
				((object)entity as DashAbility).target = value;
			}, new System.Func<int, Scripting.Context>(((Scripting.Context)this).FindById));
		}
		public DashAbility ( Gameplay.Worker worker ) : base(Scripting.Switch.On) {
			target = worker;
		}
		public void Apply ( Statistics.UpdateContext context ) {
			durationTimer.ApplyState(context);
			if (durationTimer.IsExpired) {
				this.Destroy(false);
			}
		}
	}
}
