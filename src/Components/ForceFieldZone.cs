/*
 * Rain-style particle field that falls across the view and grows the terrain objects it lands on.
 * Update sets particle capacity from effect progress, and PreUpdate shrinks it while zoomed or
 * ending and keeps the emitter on the camera. HandleParticle is the emitter's ground-contact
 * callback: it pins particles to the ground and raises the stage of the tile's object. The random
 * source is replicated through stateChannel.
 */
using Microsoft.Xna.Framework;
using Contracts;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Interop2;
using Layout;
using Profiles;
using Entities;
using Discord;
namespace Components
{
    public class ForceFieldZone : ActorBase, IEntityResizer, IAnimatable, IUpdatable
    {
        protected Sender stateChannel;
        /// <summary>
        /// Capacity at full progress; a progress of 0.25 gives 25 particles.
        /// </summary>
        private int maxParticles = 100;
        private Contracts.ParticleEmitter emitter;
        private Loader random;
        /// <summary>
        /// True unless the renderer uses reduced effects; in that mode only tiles already past
        /// stage 0 grow.
        /// </summary>
        private bool alwaysGrow;
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(stateChannel, (Sender)Slot);
        }
        public Layer GetKind()
        {
            return Layer.Front;
        }
        public override Choice GetLayer()
        {
            return Choice.Option2;
        }
        public override void Initialize()
        {
            base.Initialize();
            // The channel carries the zone's random source; a received value replaces it and is
            // also handed to the emitter.
            stateChannel = LqFactory.Create<Loader>(Priority.High, (ValueFactory<Loader>)(context => ((ForceFieldZone)context).random), (ItemHandler<Loader>)((context, value) =>
            {
                ((ForceFieldZone)context).random = value;
                ((ForceFieldZone)context).emitter.SetRandom(random);
            }));
        }
        public ForceFieldZone()
        {
            random = new Loader();
            alwaysGrow = !GameContext.GetCurrent().GetRenderer().IsReducedEffects();
            emitter = new Contracts.ParticleEmitter((Loader)null, 0.2f);
            emitter.Scale = new Vector3(40f, 0, 1);
            emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Rain);
            // Capacity starts at 0, so nothing falls until Update raises it.
            emitter.capacity = 0;
            emitter.fadeAction = HandleParticle;
            emitter.Restart();
            maxIntensity *= 0.8f;
        }
        public override void Update(float progress)
        {
            // Capacity is set only while not zoomed and not ending, so it does not undo the decay
            // in PreUpdate.
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel <= 0f && !isEnding)
            {
                emitter.capacity = (int)(maxParticles * progress);
            }
            base.Update(progress);
        }
        public void PreUpdate(FrameContext frame)
        {
            if (frame.Input2.ZoomLevel > 0f || isEnding)
            {
                // Decays 20 percent per frame with truncation (100, 80, 64, ...); from 1 the cast
                // gives 0, so it reaches zero.
                emitter.capacity = (int)(emitter.capacity * 0.8f);
            }
            // A Scale.Y of 0 means the height is unset; it is filled once from the terrain height
            // at the camera's X offset.
            if (emitter.Scale.Y == 0)
            {
                emitter.Scale = new Vector3(40f, frame.Input.GetHeightAtX(frame.Input2.Camera.GetOffsetX()), 1);
            }
            CameraBase camera = GameContext.GetCurrent().GetViewManager().Camera;
            emitter.Position = new Vector3(camera.GetPosition().X + 4f, emitter.Scale.Y / 2f, 10);
            emitter.Update(frame, false);
        }
        public void Process(FrameContext frame)
        {
            emitter.Draw(frame.Input2);
        }
        private void HandleParticle(UpdateContext context, Loader rng, Contracts.Particle particle)
        {
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            WorldObject worldObject = context.Input.GetTileAt(tile);
            float height = worldObject.GetTotalHeight();
            // Particles still above the tile's height are left alone.
            if ((double)particle.position.Z >= (double)height)
                return;
            // Almost stops the particle and pins it to the ground.
            particle.velocity *= -0.001f;
            particle.position.Z = height;
            if (alwaysGrow || worldObject.GetStage() > 0)
            {
                // isFixed makes each particle grow a tile at most once, and only the local
                // authority outside a replay changes the tile.
                if (!particle.isFixed && !IsReplayed && IsLocalAuthority)
                {
                    worldObject.IncrementStage();
                }
            }
            particle.isFixed = true;
        }
    }
}
