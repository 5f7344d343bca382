/*
 * Performs a one-shot wagon upgrade on behalf of a passenger item. It holds the passenger and the
 * target wagon and mirrors both as network-synced references. On Resize it raises the wagon's
 * level, records the statistic, plays a particle burst and reports the event. Initialize must run
 * before Serialize, because Serialize pushes the senders that Initialize creates. Resize puts the
 * controller to sleep on every path, so the work happens once while it is awake.
 */
using System;

namespace Entities
{
    public sealed class ActionController : Scripting.Context, Layout.IScalable, Scripting.IUpdatable
    {
        /// <summary>
        /// Sync for the passenger field; received integer ids are turned back into contexts through
        /// FindById.
        /// </summary>
        private Profiles.Sender passengerSync;
        private Profiles.Sender wagonSync;
        private Statistics.Passenger passenger;
        private Gameplay.WagonBase wagon;

        public override void Serialize(
          ref Callbacks.LqBuffer q)
        {
            q.PushAll(this.passengerSync, this.wagonSync, (Profiles.Sender)this.Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Both senders get and set the fields through the instance passed in, not through
            // this. The passenger travels as a Context and is cast back to Passenger on receipt.
            this.passengerSync = Statistics.NetSerializers.CreateSender<Scripting.Context>(Callbacks.Priority.Medium, (Callbacks.ValueFactory<Scripting.Context>)(q => (Scripting.Context)(q as Entities.ActionController).passenger), (Callbacks.ItemHandler<Scripting.Context>)((q, r) => (q as Entities.ActionController).passenger = (Statistics.Passenger)r), (Func<int, Scripting.Context>)(r => this.FindById(r)));
            this.wagonSync = Statistics.NetSerializers.CreateSender<Gameplay.WagonBase>(Callbacks.Priority.Medium, (Callbacks.ValueFactory<Gameplay.WagonBase>)(q => (q as Entities.ActionController).wagon), (Callbacks.ItemHandler<Gameplay.WagonBase>)((q, r) => (q as Entities.ActionController).wagon = r), (Func<int, Scripting.Context>)(r => this.FindById(r)));
        }

        public ActionController(Statistics.Passenger q, Gameplay.WagonBase r)
          : base(Scripting.Switch.On)
        {
            this.passenger = q;
            this.wagon = r;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Scale()
        {
            return 0;
        }

        public void Resize(Statistics.UpdateContext q)
        {
            // r is null when the passenger is not a ShopItem. That skips the level change and
            // detach steps below, but not the particle burst.
            Gameplay.ShopItem r = this.passenger as Gameplay.ShopItem;
            if (this.passenger != null && (Scripting.Context)this.wagon != (Scripting.Context)null)
            {
                // s is the number of levels to add. Worked case: a wagon at level 0 with MaxLevel
                // 7, of a kind other than Locomotive, Box, Tank or the default kind, passes 0 + 2
                // <= 7 and jumps to level 2. Every other wagon gets one level.
                int s = 1;
                if (this.wagon.GetLevel() + 2 <= this.wagon.MaxLevel && this.wagon.GetKind() != Protocols.ItemKind.Locomotive && this.wagon.GetKind() != default(Protocols.ItemKind) && this.wagon.GetKind() != Protocols.ItemKind.Box && this.wagon.GetKind() != Protocols.ItemKind.Tank && this.wagon.MaxLevel == 7 && this.wagon.GetLevel() == 0)
                  s = 2;
                // The statistic and the autosave reset happen only when the new level stays within
                // MaxLevel. For example, level 6 of 7 with s = 1 gives 7 and is recorded, while
                // level 7 is not.
                if (this.wagon.GetLevel() + s <= this.wagon.MaxLevel)
                {
                    Protocols.GameContext.GetCurrent().GetMenuController().UpdateStatistic(this.wagon.GetKind(), this.wagon.GetLevel() + s);
                    Protocols.GameContext.GetCurrent().GetMenuController().ResetAutoSaveTimer();
                }
                // The burst uses the wagon's mesh and copies its world position and velocity. It
                // plays whether or not the level could be raised.
                Profiles.ParticleEmitter t = new Profiles.ParticleEmitter(this.wagon.RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Default);
                t.Position = this.wagon.WorldPosition;
                t.Velocity = this.wagon.Velocity();
                t.Restart();
                this.AddChild((Scripting.Context)new Screens.Emitter(t, false));
                // The real upgrade needs three things: the controller still awake, a ShopItem
                // passenger, and a false GetLayer() on that passenger.
                if (this.IsAwake && (Scripting.Context)r != (Scripting.Context)null && !r.GetLayer())
                {
                    if (this.wagon.GetLevel() + s <= this.wagon.MaxLevel)
                    {
                        Gameplay.WagonBase pl = this.wagon;
                        // The wagon's level is raised before the network event, so the report
                        // carries the new level. The passenger is then activated and detached from
                        // its parent.
                        pl.SetLevel(pl.GetLevel() + s);
                        r.ApplyState(true);
                        ((Presentation.SceneNode)r).Parent = (Scripting.IMovable)null;
                        // A replayed controller changes local state only and skips the network
                        // report and the slot upgrade. The report reads the X head position of the
                        // first input track, so Tracks must not be empty.
                        if (!this.IsReplayed)
                        {
                            Statistics.GameApp.Network?.OnItemEvent(((Components.SceneObject)this.wagon).GetLayer(), this.wagon.GetKind(), this.wagon.GetLevel(), q.Input.Tracks[0].GetHeadPosition().X, false);
                            r.GetSlot()?.UpgradePiece(q, r, this.wagon);
                        }
                    }
                    else
                      r.GetSecondaryService();
                }
            }
            // A passenger with no slot is put to sleep along with the controller. The controller
            // also sleeps when the passenger or wagon is null.
            if (this.IsAwake && (Scripting.Context)r != (Scripting.Context)null && (Scripting.Context)r.GetSlot() == (Scripting.Context)null)
              r.SetAwake(false);
            this.SetAwake(false);
        }
    }
}
