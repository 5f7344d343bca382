/*
 * A selectable crate with no stand that carries a continuously emitting particle anchor. The
 * anchor is parented to the entity 0.5 up on z. It is updated in Add after the base and drawn in
 * Remove, unless the entity is in the zoom area.
 */
using Microsoft.Xna.Framework;

namespace Wagons
{
    public class WorldEntity : CrateEntity, Statistics.Passenger
    {
        protected Contracts.ParticleEmitter Anchor;

        public override void Serialize(
          ref Callbacks.LqBuffer q)
        {
            q.PushAll(this.OwnerSync, this.SlotSync, this.QuantitySync, this.PlacedSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Profiles.Sender)Slots);
        }

        public WorldEntity()
          : base((Screens.StandScreen)null)
        {
            this.Selectable = true;
            // The anchor is created with a null first argument and restarted in continuous mode
            // during construction, so it is already running on its first update.
            this.Anchor = new Contracts.ParticleEmitter(null, 0.2f);
            this.Anchor.SetMode(Contracts.ParticleEmitter.EmitterMode.Continuous);
            this.Anchor.Restart();
            this.Anchor.ParentNode = (Components.SceneObject)this;
            this.Anchor.Position = new Vector3(0.0f, 0.0f, 0.5f);
        }

        protected override void OnParentChanged(Scripting.IMovable q)
        {
            base.OnParentChanged(q);
        }

        public override void Add(Interop2.FrameContext q)
        {
            base.Add(q);
            this.Anchor.Update((Statistics.UpdateContext)q, true);
        }

        public override void Remove(Interop2.FrameContext q)
        {
            base.Remove(q);
            // Inside the zoom area the base still runs its Remove, but the anchor is not drawn.
            if (this.IsInZoomArea)
              return;
            this.Anchor.Draw(q.Input2);
        }
    }
}
