/*
 * An OverheatingWagon that also accepts Passenger objects, up to a level cap of 10. Any other
 * object falls through to the base interaction check.
 */
namespace Wagons
{
    using Protocols;
    using Statistics;
    using Scripting;
    using Effects;
    using Entities;
    using Components;
    using Gameplay;
    using Wagons2;
    internal class LimitedWagon : OverheatingWagon
    {
        public LimitedWagon() { }

        public override void Reset() {
            base.Reset();
            // This must come after base.Reset, because Train.Reset, further up the chain, sets
            // MaxLevel to 0.
            this.MaxLevel = 10;
        }

        public override bool CanInteractWith(Worker q, SceneObject r) {
            if (r is Passenger && this.GetLevel() < this.MaxLevel) {
                return true;
            }

            return base.CanInteractWith(q, r);
        }

        public override bool TryLink(SceneObject q, bool r) {
            if (q is Passenger && this.GetLevel() < this.MaxLevel) {
                // When r is true the call only tests. When r is false it also adds an
                // ActionController child and clears the passenger's parent.
                if (!r) {
                    this.AddChild((Context)new ActionController(q as Passenger, this));
                    q.Parent = (IMovable)null;
                }

                return true;
            }

            return false;
        }
    }
}
