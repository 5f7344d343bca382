/*
 * Timed trigger: Resize starts a 3-second countdown. Each Apply sets the object renderer's daytime
 * to the gameplay base zoom and adds flash tint effects. Once the countdown runs out, the local
 * authority puts the trigger to sleep.
 */
using System;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Layout;
using Profiles;

namespace Effects
{
    public class DamageFlashTrigger : Context, IScalable, IUpdatable, IMovement
    {
        private Countdown flashTimer;

        public int Scale()
        {
            return 0;
        }

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.Append((Sender) this.Slot);
        }

        public Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public DamageFlashTrigger()
          : base(Switch.On)
        {
            this.flashTimer = new Countdown(3f, Priority.Low, (Action) null, false);
        }

        /// <summary>
        /// Starts or restarts the 3-second countdown.
        /// </summary>
        public void Resize(UpdateContext context)
        {
            this.flashTimer.Start();
        }

        public void Apply(UpdateContext context)
        {
            Blueprint blueprint = GameContext.GetCurrent().GetViewManager().ObjectRenderer;
            if (blueprint != null)
            {
                blueprint.SetDaytime(GameplayScreen.BaseZoom);
                // While the trigger is awake, each call adds a new FlashTintEffect, but only on
                // the local authority.
                if (IsLocalAuthority)
                    blueprint.AddEffect(new FlashTintEffect(), -1f);
            }
            this.flashTimer.ApplyState(context);
            // Only the local authority puts the trigger to sleep here; other peers keep it awake.
            if (!this.flashTimer.IsExpired || !IsLocalAuthority)
                return;
            this.SetAwake(false);
        }
    }
}
