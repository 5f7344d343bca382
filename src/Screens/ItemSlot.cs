/*
 * A ModelExplosion that is built either empty or from a ScrewPart's mesh, world position,
 * Velocity() and Position(). On Resize it runs the base explosion and then plays the coin sound at
 * Origin.
 */
using Microsoft.Xna.Framework;

namespace Screens
{
    public class ItemSlot : Effects.ModelExplosion
    {
        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(OriginSync, SizeSync, VelocitySync, ModelSync, Slot);
        }

        public ItemSlot()
            : base(null, Vector3.Zero, Vector3.Zero, Vector3.One, Profiles.ParticleEmitter.EmitterPreset.Default)
        {
        }

        /// <summary>
        /// The screw's Velocity() and Position() are passed in the base constructor's third and
        /// fourth argument slots, after its world position.
        /// </summary>
        public ItemSlot(Game.Terrain.ScrewPart screw)
            : base(screw.RenderState.GetMesh(), screw.WorldPosition, screw.Velocity(), screw.Position(), Profiles.ParticleEmitter.EmitterPreset.Default)
        {
        }

        public override void Resize(Statistics.UpdateContext context)
        {
            base.Resize(context);
            // The sound is played after the base Resize, at Origin, using the selection info for
            // that point.
            Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_coins_select", Origin, context.Input.GetSelectionInfo(Origin));
        }
    }
}
