/*
 * Full-screen flash whose phases drive intensity and tint: white at full intensity at the start, a
 * pulse that shifts toward red, a weaker fading pulse, then a ramp and hold at half intensity.
 */
using System;
using Microsoft.Xna.Framework;
using Support;
using Contracts;
using Callbacks;
using Profiles;
namespace Effects
{
    public class FlashTintEffect : ActorBase
    {
        public FlashTintEffect()
        {
        }

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.Append((Sender)Slot);
        }

        public override Choice GetLayer()
        {
            return Choice.Option3;
        }

        public override void StartFlash(BlueprintRenderer renderer, float progress)
        {
            SetIntensity(maxIntensity);
            SetTint(Color.White.ToVector3());
        }

        public override void Pulse(BlueprintRenderer renderer, float progress)
        {
            ApplyPulse(0.5f, progress);
        }

        public override void Fade(BlueprintRenderer renderer, float progress)
        {
            // Runs the pulse in reverse at 0.2 strength.
            ApplyPulse(0.2f, 1 - progress);
        }

        /// <summary>
        /// The base intensity (1 - progress^30) * max stays near max until progress nears 1, since
        /// 0.9^30 is about 0.04. The bump (1 - (2(progress-0.5))^n)^2 is 0 at both ends and 1 at
        /// 0.5, with n=2 before the middle and the flatter n=12 after; at 0.25 it is 0.5625. The
        /// bump adds to intensity and drains green and blue, so in Pulse at 0.5 the tint is (1,
        /// 0.5, 0.5).
        /// </summary>
        private void ApplyPulse(float strength, float progress)
        {
            SetIntensity((1 - (float)Math.Pow(progress, 30.0)) * maxIntensity);
            SetTint(Color.White.ToVector3());
            int num = 2;
            if (progress > 0.5f)
                num = 12;
            float num2 = (float)Math.Pow(1.0 - Math.Pow((double)(2f * (progress - 0.5f)), (double)num), 2.0);
            SetIntensity(GetIntensity() + num2 * strength);
            float num3 = num2 * strength;
            SetTint(new Vector3(1f, 1 - num3, 1 - num3));
        }

        public override void Hold(BlueprintRenderer renderer, float progress)
        {
            SetIntensity(0.5f * progress);
            SetTint(Color.White.ToVector3());
        }

        public override void Release(BlueprintRenderer renderer, float progress)
        {
            SetIntensity(0.5f);
            SetTint(Color.White.ToVector3());
        }
    }
}
