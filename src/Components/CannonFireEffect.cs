/*
 * Plays the cannon-shot sound at a stored location and spawns a particle burst there. Resize adds
 * the burst emitter as a child and then calls SetAwake(false). The location comes from the
 * constructor and is synced by the sender that Initialize builds and Serialize pushes.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Layout;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;

namespace Components
{
    public class CannonFireEffect : Context, IScalable, IUpdatable
    {
        private Sender locationSender;
        private Vector3 location;

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(locationSender, Slot);
        }

        public override void Initialize()
        {
            base.Initialize();

            locationSender = LqFactory.Create<Vector3>(Priority.Medium,
                o => ((CannonFireEffect)o).location,
                (o, value) => ((CannonFireEffect)o).location = value);
        }

        public CannonFireEffect(Vector3 location) : base(Switch.On)
        {
            this.location = location;
        }

        public int Scale() => 0;

        public void Resize(UpdateContext context)
        {
            GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_wagon_cannon_shoot", location, context.Input.GetSelectionInfo(location), null);

            // The emitter is set up for a single burst at the effect's location before it is
            // wrapped in an Emitter child.
            Contracts.ParticleEmitter emitter = new Contracts.ParticleEmitter(null, 0.2f);
            emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Burst);
            emitter.Position = location;
            emitter.Restart();

            AddChild(new Emitter(emitter, true));

            // Putting the effect to sleep after this pass is meant to stop the sound and burst
            // from starting again on later updates.
            SetAwake(false);
        }
    }
}
