/*
 * A locomotive variant whose heat rises with game time and is reset by using a filled Breakable on
 * it. Each Attach runs only while the wagon is active and its flag is set. It rechecks every 180
 * updates whether a station is near its X position, and while one is, it adds the elapsed seconds
 * to heat. Between 75% and 100% of maxHeat it plays a named warning sound, which it stops at full
 * heat. The refill zeroes heat and adds a CarBinding child. Drawing eases the renderer's blur,
 * distortion and tint toward values taken from the heat fraction, or toward a fixed look on the
 * Option6 layer.
 */
namespace Wagons
{
    using System;
    using System.Collections.Generic;
    using Support;
    using Protocols;
    using Statistics;
    using Callbacks;
    using Scripting;
    using Interop2;
    using Profiles;
    using Effects;
    using Components;
    using Contracts;
    using Gameplay;
    using Rendering;
    using Wagons2;
    using Microsoft.Xna.Framework;
    internal class OverheatingWagon : Wagons2.Train, IUpdateListener
    {
        /// <summary>
        /// Passed to overheatTimer.Restart when the timer has expired while heat is at least 75% of
        /// maxHeat but still below it.
        /// </summary>
        private readonly float overheatDuration = 10f;

        private Vector3 markerOffset = new Vector3(-0.65f, 0f, 0.65f);

        private int markerAlpha = 255;

        /// <summary>
        /// Counts updates, not seconds. It starts at CheckInterval, and hasStationNearby starts
        /// true, so heat can build during the first 180 updates before any station query runs.
        /// </summary>
        private int checkCountdown = 180;

        private bool hasStationNearby = true;

        private Countdown overheatTimer;

        private const int CheckInterval = 180;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(this.upgradeSync, this.slotSync, this.indexSync, this.burnSync, this.damageSync, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
        }
        /// <summary>
        /// Static, so SetCooldownRate changes the value for every instance at once.
        /// </summary>
        private static float cooldownRate = 15f;

        /// <summary>
        /// Static like cooldownRate. It is read through GetWarmupLimit and written through
        /// UpdateCountdown.
        /// </summary>
        private static float warmupLimit = 30f;

        public override ItemKind GetKind() {
            return ItemKind.Locomotive;
        }

        public bool GetOverheatActive() {
            return this.overheatActive;
        }

        public void SetWarningVisible(bool q) {
            this.overheatActive = q;
        }

        /// <summary>
        /// Starts true, so a new wagon heats up in Attach before StartEngine or ApplyTerrain have
        /// set the flag from the layer.
        /// </summary>
        private bool overheatActive = true;

        public OverheatingWagon()
            : base()
        {
            // With maxHeat 60 and one unit of heat per second of game time near a station, the
            // warning sound starts at heat 45 and is stopped from heat 60 on.
            this.maxHeat = 60f;
            base.SetHeat(0f);
            // Attach advances this timer through ApplyState on every active update. It restarts
            // the timer with overheatDuration once IsExpired is true.
            this.overheatTimer = new Countdown(0f, Priority.Low, null, false);
            this.overheatTimer.Start();
        }

        public override void StartEngine() {
            base.StartEngine();
            // The flag gates all heating in Attach. It is set only when BiomeExtensions.IsNatural
            // accepts the current layer.
            this.SetWarningVisible(BiomeExtensions.IsNatural(this.GetLayer()));
        }

        public override void StopEngine() {
            base.StopEngine();
            this.SetWarningVisible(false);
        }

        /// <summary>
        /// A refill is possible only with a filled Breakable, and only once heat reaches
        /// refillThreshold or the wagon is on fire.
        /// </summary>
        public override bool CanInteractWith(Worker q, SceneObject r) {
            if (r is Breakable && (r as Breakable).IsFilled()) {
                if (base.GetHeat() >= refillThreshold || this.IsBlocked()) {
                    return canRefill;
                }
            }

            return false;
        }

        public static float GetWarmupLimit() {
            return warmupLimit;
        }

        /// <summary>
        /// This only overwrites the shared warmupLimit, whatever the method name suggests.
        /// </summary>
        internal static void UpdateCountdown(float q) {
            warmupLimit = q;
        }

        public static float GetCooldownRate() {
            return cooldownRate;
        }

        internal static void SetCooldownRate(float q) {
            cooldownRate = q;
        }

        private void UpdateStationCheck(UpdateContext q) {
            // Decremented only on Attach calls that pass the active-and-flag check, so inactive
            // periods do not advance the countdown.
            checkCountdown--;
            if (checkCountdown <= 0) {
                checkCountdown = OverheatingWagon.CheckInterval;
                // The query takes the world X position cast to int. The result stays cached in
                // hasStationNearby for the next 180 updates.
                hasStationNearby = q.Input.HasNearbyStation((int)this.WorldPosition.X);
            }
        }

        public override void Attach(UpdateContext q) {
            // An inactive wagon, or one with its flag cleared, skips heating entirely and has the
            // overheating sound stopped.
            if (!this.IsInactive() && this.GetOverheatActive()) {
                this.overheatTimer.ApplyState(q);
                this.UpdateStationCheck(q);
                if (hasStationNearby) {
                    // One second of game time adds one unit of heat. Nothing in this method limits
                    // heat to maxHeat.
                    float r = (float)q.Time.ElapsedGameTime.TotalSeconds;
                    base.SetHeat(base.GetHeat() + r);
                    // From 0.75 up to just below 1 the named sound is requested on every update.
                    // At 1 or more it is stopped, and below 0.75 the else branch stops it as well.
                    if ((double)this.GetHeatFraction() >= 0.75) {
                        if (this.GetHeatFraction() < 1f) {
                            this.GetTertiaryService().PlaySoundByName("sfx_train_overheating", new Vector3?(this.WorldPosition), this.GetLayer(), "TrainOverheatSound");
                        } else
                        if (this.GetHeatFraction() >= 1f) {
                            this.GetTertiaryService().StopSoundByName("TrainOverheatSound");
                        }

                        // Restarting only after expiry, and only below maxHeat, means the timer is
                        // never restarted at full heat.
                        if (this.overheatTimer.IsExpired && base.GetHeat() < this.GetMaxHeat()) {
                            this.overheatTimer.Restart(overheatDuration);
                        }
                    } else {
                        this.GetTertiaryService().StopSoundByName("TrainOverheatSound");
                    }
                }
            } else {
                this.GetTertiaryService().StopSoundByName("TrainOverheatSound");
            }

            // The base update runs last in every branch, after any heat change.
            base.Attach(q);
        }

        protected override void ApplyTerrain() {
            base.ApplyTerrain();
            // After a layer change the flag is re-derived from the new layer, but only if it was
            // already on or the train is running. Otherwise it stays off.
            if (this.GetOverheatActive() || this.GetTrain() != null && this.GetTrain().IsRunning()) {
                this.SetWarningVisible(BiomeExtensions.IsNatural(this.GetLayer()));
            }
        }

        protected override void OnActionStarted(UpdateContext q, Worker r, SceneObject s) {
            // A blocked wagon skips the refill here and goes to the base handler.
            if (!this.IsBlocked() && s is Breakable) {
                base.SetHeat(0f);
                (s as Breakable).ApplyState(false);
                (s as Breakable).PlayUseSound();
                // Returning here keeps the base handler from also acting on this refill.
                this.AddChild((Context)new CarBinding(this));
                return;
            }

            base.OnActionStarted(q, r, s);
        }

        protected override void OnActionUpdated(UpdateContext q, Worker r, SceneObject s) {
            // An empty override, so the base per-update action handling never runs for this wagon.
            return;
        }

        private float GetHeatFraction() {
            // For example, heat 30 with maxHeat 60 gives 0.5.
            return base.GetHeat() / this.maxHeat;
        }

        public override void Remove(FrameContext q) {
            BlueprintRenderer r = q.Input2;
            float s = this.GetHeatFraction();
            Vector4.Lerp(this.GetPrimaryService().ColorAt(15).ToVector4(), this.GetPrimaryService().ColorAt(16).ToVector4(), s);
            // The smoke emitter is always drawn. An inactive wagon then draws only its steam
            // emitter and skips the base drawing and all post-processing changes.
            this.smokeEmitter.Draw(r);
            if (this.IsInactive()) {
                this.SteamEmitter.Draw(r);
            } else {
                base.Remove(q);
            }

            if (!this.IsInactive()) {
                if (this.GetLayer() == Kind.Option6) {
                    if (GameContext.GetCurrent().GetSettings().GetBool("UnderwaterVision", true)) {
                        // x*0.99+0.005 moves x 1% per frame toward 0.5, its fixed point. Blur and
                        // distortion therefore ease in over many frames instead of jumping.
                        r.BlurScale = r.BlurScale * 0.99f + 0.005f;
                        r.DistortionScale = r.DistortionScale * 0.99f + 0.005f;
                        r.BlurStart = 16f;
                        r.BlurEnd = 10f;
                    }

                    // The tint blends 5% per frame toward (0, PulseFactor, 1) scaled by
                    // PulseFactor, which is (0, 0.09, 0.3).
                    r.PostProcessTint = 0.95f * r.PostProcessTint + 0.05f * (new Vector3(0f, PulseFactor, 1f) * PulseFactor);
                    r.PostProcessEnabled = true;
                } else {
                    // A cube of the heat fraction minus 0.2, floored at 0. Effects appear only
                    // above a fraction of about 0.585: at 0.75 ab is about 0.22, and at 1.0 it is
                    // 0.8.
                    float ab = Math.Max(s * s * s - 0.2f, 0f);
                    r.BlurScale = r.BlurScale * 0.95f + 0.05f * ab;
                    r.DistortionScale = r.DistortionScale * 0.95f + 0.05f * ab;
                    r.BlurStart = 20f * ab;
                    r.BlurEnd = 33f;
                    // The tint eases 5% per frame toward palette color 16 scaled by ab*0.28. At ab
                    // 0.8 that is 22.4% of the color.
                    r.PostProcessTint = r.PostProcessTint * 0.95f + 0.05f * Vector3.Lerp(Vector3.Zero, this.GetPrimaryService().ColorAt(16).ToVector3(), ab * 0.28f);
                    r.PostProcessEnabled = false;
                }
            }
        }

        public void Update(FrameContext q) {
            if (!this.IsInactive() && GameContext.GetCurrent().GetSettings().GetBool("EnableColorBlindnessMode", false)) {
                // Draws a bar filled by the heat fraction at markerOffset from the wagon, but only
                // for an active wagon with the color-blindness setting on.
                q.Input2.Batcher.DrawModelScaled(this.GetHeatFraction(), this.WorldPosition + this.markerOffset, StatusBar.BarStyle.DrainRight, this.markerAlpha);
            }
        }
    }
}
