/*
 * Wraps a particle emitter as a scene context. Process draws it, and PreUpdate updates it and
 * destroys this wrapper once the emitter reports enabled. When allowed, it also lights the scene
 * in proportion to how full the emitter is. Serialize pushes only the slot sender.
 */
using Callbacks;
using Contracts;
using Effects;
using Entities;
using Interop2;
using Layout;
using Profiles;
using Scripting;

namespace Screens
{
    public class Emitter : Context, IEntityResizer, IAnimatable, IUpdatable, IRenderable
    {
        private bool drawEnabled;

        private Contracts.ParticleEmitter emitter;

        public override void Serialize(ref LqBuffer q)
        {
            q.Append((Sender)Slot);
        }

        public Emitter(Contracts.ParticleEmitter q, bool r = false) : base(Switch.Off)
        {
            this.emitter = q;
            this.drawEnabled = r;
            // An inactive emitter is restarted; a null emitter is passed over here.
            if (q != null && !q.IsActive)
            {
                q.Restart();
            }
        }

        public void Process(FrameContext q)
        {
            this.emitter.Draw(q.Input2);
        }

        public void PreUpdate(FrameContext q)
        {
            this.emitter.Update(q, true);
            // The Destroy(false) call happens once the emitter reports that it is enabled.
            if (this.emitter.IsEnabled)
            {
                this.Destroy(false);
            }
        }

        public void Draw(Blueprint q, float r)
        {
            if (this.drawEnabled)
            {
                // Light strength scales with how full the emitter is: r 1 with 50 particles and
                // capacity 200 gives 0.25. r times the count is a float before the division, so no
                // integer truncation occurs.
                q.AddLight(this.emitter.Position, 0f, 2.5f, r * this.emitter.ParticleCount / this.emitter.capacity);
            }
        }
    }
}
