/*
 * A selectable Cow subtype that loads the Walrus_1 model and uses walrus sounds. It looks at a
 * point 0.55 above itself and picks a walk or idle animation from its velocity.
 */
namespace Wagons
{
    using Support;
    using Protocols;
    using Statistics;
    using Callbacks;
    using Profiles;
    using Effects;
    using Components;
    using Contracts;
    using Interop2;
    using Wagons2;
    using Microsoft.Xna.Framework;
    public class Walrus : Cow, Statistics.IDrawable, IInteractive
    {
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(this.Behavior, this.healthChannel, this.stateChannel, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
        }

        public Walrus() {
            this.renderState = this.GetPrimaryService().LoadModel("Walrus_1");
            this.soundName = "sfx_walrus";
            this.Selectable = true;
        }

        public override Vector3 GetLookOffset() {
            return new Vector3(0f, 0f, 0.55f);
        }

        protected override void UpdateAnimation(FrameContext q) {
            // Playback speed is inverse to velocity: a speed of 0.5 gives 0.2, and a speed of 0.1
            // gives 1.
            this.renderState.SetSpeed(0.1f / this.Velocity2().Length());
            // A squared length of 0.01 is a speed of 0.1. At or below that, the idle animation
            // plays.
            if (this.Velocity2().LengthSquared() > 0.01f) {
                this.RenderState.Play(AnimationData.Type.WalkWalrus);
            } else {
                this.RenderState.Play(AnimationData.Type.Idle);
            }
        }

        protected override void OnSpawn() {
            // The pickup sound plays once on spawn. CurrentTile is passed in the argument slot
            // where other calls pass a layer.
            this.GetTertiaryService().PlaySoundByName("sfx_animal_pickup_walrus", new Vector3?(this.WorldPosition), this.CurrentTile, null);
        }
    }
}
