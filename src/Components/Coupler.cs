/*
 * Carries a material block through the network and, when resized, converts it into a rising
 * particle effect. Setting the block, locally or through the sender built in Initialize, creates
 * an Ascend emitter from the block's mesh. Resize hands that emitter to a new child emitter node
 * and then destroys the coupler, so each instance produces one effect. WagonRepeller is the
 * particle emitter that CollectorWagon uses to steer particles toward two points near its wagon.
 */
using Callbacks;
using Game.Terrain;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Scripting;
using Statistics;

namespace Components
{
    public class Coupler : Context, IScalable, IUpdatable
    {
        public override void Initialize()
        {
            // The sender reads and writes the block through GetBlock and SetBlock. A received
            // block therefore rebuilds the emitter as well, and FindById resolves the referenced
            // context.
            this.blockSync = NetSerializers.CreateSender<MaterialBlock>(Priority.Medium, (Context q) => (q as Coupler).GetBlock(), (Context q, MaterialBlock r) => (q as Coupler).SetBlock(r), new System.Func<int, Context>(this.FindById));
            base.Initialize();
        }

        public Coupler(MaterialBlock q, float r)
            : base(Switch.On)
        {
            this.size = r;
            // Going through SetBlock means a null block leaves the emitter null, and Resize then
            // adds no effect.
            this.SetBlock(q);
        }

        private MaterialBlock GetBlock()
        {
            return this.block;
        }

        private void SetBlock(MaterialBlock q)
        {
            this.block = q;
            if (q != null)
            {
                this.emitter = new Profiles.ParticleEmitter(this.block.RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Ascend);
            }
        }

        public int Scale()
        {
            return 0;
        }

        public void Resize(UpdateContext q)
        {
            if (this.emitter != null)
            {
                // The child emitter is attached before Destroy runs, so the effect is created
                // before the coupler goes away.
                this.AddChild(new Screens.Emitter(this.emitter, false));
            }
            this.Destroy(false);
        }

        private Profiles.Sender blockSync;

        private MaterialBlock block;

        private float size;

        private Contracts.ParticleEmitter emitter;
    }

    /// <summary>
    /// Steers each particle through its fade action toward offsets from the wagon's world position,
    /// pulling with a force that grows as the particle gets closer.
    /// </summary>
    public class WagonRepeller : Profiles.ParticleEmitter
    {
        public WagonRepeller(WagonBase q)
        {
            fadeAction = new System.Action<UpdateContext, Profiles.Loader, Contracts.Particle>(delegate (UpdateContext r, Profiles.Loader s, Contracts.Particle u)
            {
                // The particle first aims at farPoint. Once it is within about 1.34 units of that
                // point (squared distance under 1.8), it switches to nearPoint, and that squared
                // distance is weighted by 0.2.
                Vector3 vector = q.WorldPosition + farPoint - u.position;
                float lengthSquared = vector.LengthSquared();
                if (lengthSquared < 1.8f)
                {
                    vector = q.WorldPosition + nearPoint - u.position;
                    lengthSquared = 0.2f * vector.LengthSquared();
                }
                // A particle whose weighted squared distance falls to 0.08 or below is killed. For
                // the near target, that happens once it is within roughly 0.63 units of nearPoint.
                if (lengthSquared > 0.08f)
                {
                    vector.Normalize();
                    float num = u.velocity.Length();
                    if (num > MaxSpeed)
                    {
                        u.velocity /= MaxSpeed * num;
                    }
                    // The acceleration follows an inverse square. For example, a squared distance
                    // of 4 gives a pull of 15 / 4 = 3.75 toward the target.
                    u.acceleration = vector * 15f / lengthSquared;
                    return;
                }
                u.isAlive = false;
            });
        }

        private Vector3 nearPoint = new Vector3(0.25f, 0f, 1.2f);

        private Vector3 farPoint = new Vector3(0.25f, 0f, 2.2f);

        private const float MaxSpeed = 10f;
    }
}
