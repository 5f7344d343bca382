/*
 * Flash actor on layer Option1 that lasts the default duration and serializes only its slot.
 */
using Contracts;
using Callbacks;
using Profiles;
namespace Effects
{
    public class ScreenFlash : ActorBase
    {
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.Append((Sender)this.Slot);
        }
        public override Choice GetLayer()
        {
            return Choice.Option1;
        }
        public ScreenFlash()
        {
            this.SetDuration(this.defaultDuration);
        }
    }
}
