/*
 * Snow-style particle burst that sweeps the view and, through its particle callback, breaks
 * breakable objects and stalls trains on blocked path tiles. Update sets capacity from effect
 * progress and PreUpdate decays it while zoomed or ending. The emitter follows the camera each
 * frame, and Process draws it.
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
using Gameplay;
using Effects;
namespace Components
{
    public class ShockwaveZone : ActorBase, IEntityResizer, IAnimatable, IUpdatable
    {
        private int maxParticles = 100;
        private Contracts.ParticleEmitter emitter;
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.Append((Sender)Slot);
        }
        public override Choice GetLayer()
        {
            return Choice.Option0;
        }
        public ShockwaveZone()
        {
            emitter = new Contracts.ParticleEmitter((Loader)null, 0.2f);
            emitter.Scale = new Vector3(40f, 0, 1);
            emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Snow);
            emitter.capacity = 0;
            emitter.fadeAction = HandleParticle;
            emitter.Restart();
            // Lasts a tenth of the default duration, at half the maximum intensity.
            SetDuration(0.1f * defaultDuration);
            maxIntensity *= 0.5f;
        }
        public override void Update(float progress)
        {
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
                // Decays 20 percent per frame with truncation, down to 0 once capacity reaches 1.
                emitter.capacity = (int)(emitter.capacity * 0.80f);
            }
            // A Scale.Y of 0 means the height is unset; it is filled once from the terrain height
            // under the camera.
            if (emitter.Scale.Y == 0)
            {
                emitter.Scale = new Vector3(40f, frame.Input.GetHeightAtX(frame.Input2.Camera.GetOffsetX()), 1);
            }
            CameraBase camera = GameContext.GetCurrent().GetViewManager().Camera;
            emitter.Position = new Vector3(camera.GetPosition().X + 4f, emitter.Scale.Y / 2f, 10);
            emitter.Update(frame, true);
        }
        public void Process(FrameContext frame)
        {
            emitter.Draw(frame.Input2);
        }
        private void HandleParticle(UpdateContext context, Loader rng, Contracts.Particle particle)
        {
            GridPoint2 tile = TrackMap.ToTile(particle.position);
            float height = context.Input.GetTileAt(tile).GetTotalHeight();
            SceneObject node = context.Input.GetNodeOnTile(tile);
            // The world changes below come before the height check, so they do not wait for the
            // particle to reach the ground; only the local authority outside a replay makes them.
            if (IsLocalAuthority && !IsReplayed)
            {
                // A Breakable on the tile comes first; the path check runs only when there is
                // none.
                if (node is Breakable)
                {
                    (node as Breakable).ApplyState(true);
                }
                else if (context.Input.IsBlockedByPath(tile))
                {
                    // Looks up a train at the tile's world position and stalls it for 3 seconds if
                    // one is found; the particle dies on a blocked tile either way.
                    Train train = context.Input.TrackLocator(TrackMap.TileToWorld(tile), (SceneObject)null);
                    if (train != null)
                    {
                        train.Stall(3f);
                    }
                    particle.isAlive = false;
                }
            }
            if (particle.position.Z >= height)
                return;
            // Ground contact: a particle below the tile height bounces back at 5 percent of its
            // speed and is clamped to the surface.
            particle.velocity *= -0.05f;
            particle.position.Z = height;
        }
    }
}
