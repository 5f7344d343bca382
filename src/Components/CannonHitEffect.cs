/*
 * Plays the cannon-hit sound at a synced location whenever Resize runs. Unlike the fire effect, it
 * spawns no particles and does not put itself to sleep. The location comes from the constructor
 * and is synced through the high-priority sender built in Initialize.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Components
{
    public class CannonHitEffect : Context, IScalable, IUpdatable
    {
        private Sender locationSender;
        private Sender effectSender;
        private Vector3 location;

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(locationSender, effectSender, Slot);
        }

        public override void Initialize()
        {
            base.Initialize();

            locationSender = LqFactory.Create<Vector3>(Priority.High,
                o => ((CannonHitEffect)o).location,
                (o, value) => ((CannonHitEffect)o).location = value);
        }

        public CannonHitEffect(Vector3 location) : base(Switch.On)
        {
            this.location = location;
        }

        public int Scale() => 0;

        /// <summary>
        /// CannonShot adds this effect at the target's position when the Train target registers a
        /// material block as a hit.
        /// </summary>
        public void Resize(UpdateContext context)
        {
            GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_wagon_cannon_hit", location, context.Input.GetSelectionInfo(location), null);
        }
    }
}
