/*
 * A screw that rises after Resize starts a 3-second countdown. Each Add lifts it along an eased
 * curve of up to 1.5 above the Z it held at Resize. When the countdown expires, Add spawns a
 * particle emitter from its mesh, plays a coin sound and destroys it.
 */
using System;
using Microsoft.Xna.Framework;

namespace Gameplay
{
    public class CoinDropper : Game.Terrain.ScrewPart, Layout.IScalable, Scripting.IUpdatable
    {
        private Vector3 startPosition;

        private const float RiseHeight = 1.5f;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Scale()
        {
            return 0;
        }

        private Protocols.Countdown timer = new Protocols.Countdown(3f, Callbacks.Priority.Low);

        /// <summary>
        /// Only the position is set here. The start of the rise is captured in Resize, which has to
        /// run before Add for the rise to begin from this spot.
        /// </summary>
        public CoinDropper(Vector3 location)
        {
            Position2 = location;
        }

        public void Resize(Statistics.UpdateContext context)
        {
            timer.Start();
            startPosition = Position2;
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            // Replaces the fixed Z of 0.25 that the base Add just set. At half the countdown the
            // ease gives 0.5, so Z is the start plus 0.75.
            position.Z = startPosition.Z + 1.5f * EaseInOut(timer.GetElapsedFraction());
            // Keeps the glow 0.25 above the rising screw, since the base Add placed it relative to
            // the fixed height.
            ScrewBody.Position = position + new Vector3(0f, 0f, 0.25f);
            InvalidateMatrix();
            timer.ApplyState(frame);
            // From here the screw is replaced by a particle burst at its world position and
            // removed.
            if (timer.IsExpired)
            {
                Vector3 worldPosition = WorldPosition;
                Profiles.ParticleEmitter emitter = new Profiles.ParticleEmitter(renderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Default);
                emitter.Position = worldPosition;
                emitter.Velocity = rotation;
                emitter.Scale = scale;
                emitter.Restart();
                AddChild(new Screens.Emitter(emitter, false));
                Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_coins_select", worldPosition, frame.Input.GetSelectionInfo(worldPosition));
                Destroy(false);
            }
        }

        private float EaseInOut(float value)
        {
            // The ease is ((6v−3)/√((6v−3)²+1)+1)/2. It gives about 0.026 at v=0, 0.5 at 0.5 and
            // 0.974 at 1, so the rise ends near 1.46 rather than exactly 1.5.
            double shifted = (6.0 * (double)value - 3.0);
            shifted *= shifted;
            return (float)((6.0 * (double)value - 3.0) / Math.Sqrt(shifted + 1.0) + 1.0) * 0.5f;
        }
    }
}
