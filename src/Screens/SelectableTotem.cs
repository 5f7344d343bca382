/*
 * A selectable totem effect built from a scene part's mesh, position and motion, which plays a
 * selection sound at its origin each time it resizes; five synced values are serialized.
 */
using Microsoft.Xna.Framework;
using Screens;

namespace Screens
{
    public class SelectableTotem : Effects.ModelExplosion
    {
        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(OriginSync, SizeSync, VelocitySync, ModelSync, Slot);
        }

        public SelectableTotem() : base(null, Vector3.Zero, Vector3.Zero, Vector3.One, Profiles.ParticleEmitter.EmitterPreset.Default)
        {
        }

        public SelectableTotem(Game.Terrain.ScrewPart part) : base(part.RenderState.GetMesh(), part.WorldPosition, part.Velocity(), part.Position(), Profiles.ParticleEmitter.EmitterPreset.Default)
        {
        }

        /// <summary>
        /// The sound is played after the base resize, at Origin, using the selection info the input
        /// context reports for that point.
        /// </summary>
        public override void Resize(Statistics.UpdateContext context)
        {
            base.Resize(context);
            Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_totem_select", Origin, context.Input.GetSelectionInfo(Origin));
        }
    }
}
