/*
 * The locomotive. It picks its model and emitter placement from its layer, plays engine and stop
 * sounds, and can blow up nearby objects when attached on special terrain. It also draws countdown
 * digits at the smoke emitter and keeps a label with the train's wagon count. StartEngine starts
 * two looping sounds and mutes one according to speed, UpdateLoopSounds swaps them when speed
 * crosses 2, and StopEngine stops both and clears the handles. Flags set elsewhere, for pushing
 * workers after a cargo release and for the armed explosion, are consumed once by the next Attach,
 * which also decays the counter level.
 */
namespace Wagons2
{
    using System;
    using System.Collections.Generic;
    using c;
    using Support;
    using Protocols;
    using Callbacks;
    using Scripting;
    using Interop2;
    using Profiles;
    using Effects;
    using Presentation;
    using Entities;
    using Components;
    using Wagons;
    using Contracts;
    using Gameplay;
    using Statistics;
    using Discord;
    using Game.Terrain;
    using Microsoft.Xna.Framework;
    public class Train : WagonBase
    {
        public const float UnitScale = 1f;

        /// <summary>
        /// PulseFactor (0.3) serves as the per-second decay of counterLevel, the worker push
        /// amount, the scale step for the countdown digits and a factor in OverheatingWagon's
        /// underwater tint.
        /// </summary>
        public const float PulseFactor = 0.3F;

        /// <summary>
        /// Converts counterLevel into a grade offset: a counter of 1 gives 0.45.
        /// </summary>
        public const float CounterScale = 0.45F;

        /// <summary>
        /// While true, Attach decays counterLevel and TryRegisterCount can accept blocks.
        /// </summary>
        public bool IsCounting = false;

        /// <summary>
        /// Raised by 1 per accepted block, and only while below 1, so it stays under 2. Attach
        /// lowers it toward 0.
        /// </summary>
        private float counterLevel = 0f;

        private ModelAsset numbersModel;

        protected Contracts.ParticleEmitter SteamEmitter;

        protected Vector3 TypeTwoOffset = new Vector3(0.6f, 0f, 1.4f);

        protected Vector3 TypeThreeSideOffset = new Vector3(-0.5f, 0f, 1.35f);

        protected Vector3 TypeFourSideOffset = new Vector3(0.09f, 0f, 1.25f);

        protected Vector3 TypeFiveSideOffset = new Vector3(0.09f, 0f, 1.25f);

        protected Vector3 WarningOffset = new Vector3(0f, 0f, 2f);

        protected Vector3 TypeOneOffset = new Vector3(0.55f, 0f, 1.35f);

        protected Vector3 TypeThreeOffset = new Vector3(0.3f, 0f, 1.35f);

        protected Vector3 TypeFourOffset = new Vector3(0.6f, 0f, 1.25f);

        protected Vector3 TypeFiveOffset = new Vector3(0.6f, 0f, 1.25f);

        protected Vector3 TypeSixOffset = new Vector3(0.5f, 0f, 1.6f);

        /// <summary>
        /// Armed in OnAttached and consumed by the next Attach.
        /// </summary>
        private bool explosionPending = false;

        /// <summary>
        /// True only while the last UpdateCountdown value was strictly between 0 and 1. Remove
        /// draws the digits only then.
        /// </summary>
        private bool countdownVisible = false;

        private SoundCue countdownSound;

        private float blastRadius = 3f;

        private Matrix countdownMatrix;

        /// <summary>
        /// Both handles are null while the engine is stopped. UpdateLoopSounds does nothing unless
        /// both have a value.
        /// </summary>
        private SoundCue? loopSound = null;

        private SoundCue? quickLoopSound = null;

        private Vector3 countdownOffset = Vector3.Zero;

        /// <summary>
        /// Recorded only when speed crosses 2, not every frame. It starts at 0, so the first update
        /// at speed 2 or more makes the swap to the quicker loop.
        /// </summary>
        private float lastSpeed;

        /// <summary>
        /// Set by ReleaseCargo and cleared after Attach has pushed the workers once.
        /// </summary>
        private bool pushWorkers;

        /// <summary>
        /// Forces the wagon count text to be rebuilt on the next zoomed-in Add, whatever the wagon
        /// count.
        /// </summary>
        private bool labelDirty = true;

        private MessageLabel wagonLabel;

        private FadeTransition warningIcon;

        /// <summary>
        /// The wagon count shown in the label. A change in the count triggers a rebuild.
        /// </summary>
        private int lastWagonCount;

        /// <summary>
        /// Makes the stop sound play only for a StopEngine that follows a StartEngine.
        /// </summary>
        private bool stopSoundPending;

        /// <summary>
        /// The layer the loop sounds were last set up for. Until the first setup it holds the
        /// default Kind value.
        /// </summary>
        private Kind soundLayer;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(this.upgradeSync, this.slotSync, this.indexSync, this.burnSync, this.damageSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
        }

        public Train()
            : base("Train_1", 2f, 0.75f, Switch.On)
        {
            this.numbersModel = GameContext.GetCurrent().GetScreenManager().LoadModel("Numbers_1");
            this.SteamEmitter = new Contracts.ParticleEmitter(null, 0.2f);
            this.SteamEmitter.ParentNode = this;
            this.SteamEmitter.surfaceType = this.GetLayer();
            // Steam is created idle. ApplyTypeEffects turns it on when the engine starts.
            this.SteamEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.None);
            this.SteamEmitter.Scale = new Microsoft.Xna.Framework.Vector3(0.15f, 0.15f, 0.15f);
            this.smokeEmitter.Scale = new Vector3(0.1f, 0.1f, 0.1f);
            // Calling ApplyTerrain here, after SteamEmitter exists, loads the layer's model and
            // places both emitters. ApplyTerrain returns before the placement switch while
            // SteamEmitter is still null.
            this.SetLayer(Kind.Option1);
            this.ApplyTerrain();
        }

        public override ItemKind GetKind() {
            return ItemKind.Locomotive;
        }

        public override void Reset() {
            base.Reset();
            this.ApplyTerrain();
            // The locomotive's level cap is 0. Subclasses such as LimitedWagon set their own cap
            // after calling this.
            this.MaxLevel = 0;
        }

        public void SetWarningVisible(bool q) {
            // On show, the icon is created on first use and faded back in after that. On hide, an
            // icon that has been removed is dropped so the next show builds a new one; otherwise
            // only a close is requested and the reference kept.
            if (q) {
                if (this.warningIcon == null) {
                    this.warningIcon = LabelFactory.CreateMessageLines(new List<SpriteAnimation>() {
                        this.GetPrimaryService().FindNode("WarningAni")
                    });
                    this.warningIcon.BaseOffset = this.WarningOffset;
                    this.Attach(this.warningIcon);
                } else if (!this.warningIcon.IsNotHidden()) {
                    this.warningIcon.BeginFadeIn();
                }
            } else if (this.warningIcon != null) {
                if (this.warningIcon.Removed) {
                    this.warningIcon = null;
                } else {
                    this.warningIcon.RequestClose();
                }
            }
        }

        /// <summary>
        /// A locomotive on no train (a preview) keeps its emitters and never arms the explosion.
        /// </summary>
        protected override void OnAttached() {
            base.OnAttached();
            if (this.IsInactive()) {
                return;
            }
            // Both emitters go idle on attach. ApplyTypeEffects turns them on when the engine
            // starts.
            this.smokeEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.None);
            this.SteamEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.None);
            // Only arms the explosion. Attach runs it after its next base update.
            this.explosionPending = BiomeExtensions.IsSpecialTerrain(this.GetLayer());
        }

        private void Explode(TrackMap q) {
            // Targets are collected before the blast child is added, with their positions captured
            // now. Workers are never included.
            List<SceneObject> am = this.FindNearby(this.WorldPosition, this.blastRadius);
            List<Pair<SceneObject, Vector3>> r = new List<Pair<SceneObject, Vector3>>();
            foreach (SceneObject u in am) {
                Vector3 ab = u.WorldPosition;
                if (!(u is Worker) && u.CanAcceptItem(q)) {
                    r.Add(new Pair<SceneObject, Vector3>(u, ab));
                }
            }
            this.AddChild((Context)new DynamiteBlast(this.WorldPosition, this.blastRadius));
            // Scans a square of cell offsets around the locomotive's tile. With radius 3, the
            // offsets run from -3 to 2 on each axis, and only cells with dx²+dy² below 9 are kept.
            for (int ac = 0; (float)ac < 2f * this.blastRadius; ac++) {
                for (int ad = 0; (float)ad < 2f * this.blastRadius; ad++) {
                    GridPoint2 ae = TrackMap.ToTile(this.WorldPosition);
                    int af = ac - (int)this.blastRadius;
                    int ag = ad - (int)this.blastRadius;
                    if (af * af + ag * ag < this.blastRadius * this.blastRadius) {
                        int ah = ae.X + af;
                        int ai = ae.Y + ag;
                        // Only cells with positive height get an effect sprite.
                        if (q.GetTileAtCell(ah, ai).Height > 0f) {
                            this.AddChild((Context)new EffectSprite((GridPoint2)PairFactory.Create(ah, ai), false));
                        }
                    }
                }
            }

            // Each collected object gets a model explosion built from its current mesh at its
            // captured position.
            foreach (Pair<SceneObject, Vector3> an in r) {
                SceneObject ak = an.First;
                Vector3 al = an.Second;
                this.AddChild((Context)new ModelExplosion(ak.RenderState.GetMesh(), al, rotation, scale, Profiles.ParticleEmitter.EmitterPreset.Default));
            }
        }

        public override void Destroy() {
            base.Destroy();
            // Loops are stopped only if present. After StopEngine both handles are already null.
            if (this.loopSound.HasValue) {
                this.GetTertiaryService().StopSound(this.loopSound);
            }

            if (this.quickLoopSound.HasValue) {
                this.GetTertiaryService().StopSound(this.quickLoopSound);
            }
        }

        protected override void ApplyTerrain() {
            base.ApplyTerrain();
            // The model follows the layer: Option3 loads Train_3, for example.
            this.renderState = this.GetPrimaryService().LoadModel(Train.GetTrainName(this.GetLayer()));
            this.labelDirty = true;
            this.smokeEmitter.surfaceType = this.GetLayer();
            // Emitter placement is skipped while SteamEmitter is still null.
            if (this.SteamEmitter == null) {
                return;
            }

            // Option1, 2, 6, 7 and 8 move only the smoke emitter, so the steam emitter keeps its
            // earlier position. Option7 and 8 reuse the Option5 offset.
            switch (this.GetLayer()) {
                case Kind.Option1: {
                    this.smokeEmitter.Position = this.TypeOneOffset;
                    return;
                }

                case Kind.Option2: {
                    this.smokeEmitter.Position = this.TypeTwoOffset;
                    return;
                }

                case Kind.Option3: {
                    this.smokeEmitter.Position = this.TypeThreeOffset;
                    this.SteamEmitter.Position = this.TypeThreeSideOffset;
                    return;
                }

                case Kind.Option4: {
                    this.smokeEmitter.Position = this.TypeFourOffset;
                    this.SteamEmitter.Position = this.TypeFourSideOffset;
                    return;
                }

                case Kind.Option5: {
                    this.smokeEmitter.Position = this.TypeFiveOffset;
                    this.SteamEmitter.Position = this.TypeFiveSideOffset;
                    return;
                }

                case Kind.Option6: {
                    this.smokeEmitter.Position = this.TypeSixOffset;
                    return;
                }

                case Kind.Option7: {
                    this.smokeEmitter.Position = this.TypeFiveOffset;
                    return;
                }

                case Kind.Option8: {
                    this.smokeEmitter.Position = this.TypeFiveOffset;
                    return;
                }

                default: {
                    // Any layer without a case throws here, including on the constructor's call,
                    // so every Kind value used as a layer needs a case.
                    throw new ArgumentException("Add Setting to train");
                }
            }
        }

        public static String GetTrainName(Kind q) {
            // Unlisted layers fall back to 1, so this never throws, unlike ApplyTerrain.
            int r = 1;
            switch (q) {
                case Kind.Option1: {
                    r = 1;
                    break;
                }

                case Kind.Option2: {
                    r = 2;
                    break;
                }

                case Kind.Option3: {
                    r = 3;
                    break;
                }

                case Kind.Option4: {
                    r = 4;
                    break;
                }

                case Kind.Option5: {
                    r = 5;
                    break;
                }

                case Kind.Option6: {
                    r = 6;
                    break;
                }

                case Kind.Option7: {
                    r = 7;
                    break;
                }

                case Kind.Option8: {
                    r = 8;
                    break;
                }
            }

            return "Train_" + r.ToString();
        }

        public void UpdateCountdown(float q) {
            // Visible only strictly inside the range from 0 to 1. Exactly 0 or 1 hides the digits.
            this.countdownVisible = q > 0f && q < 1f;
            if (this.countdownVisible) {
                // The sound's layer comes from the train's tender, not from this locomotive. The
                // cue is kept only when the call returns one.
                SoundCue? r = this.GetTertiaryService().PlaySoundByName("sfx_train_counter", new Vector3?(this.WorldPosition), this.GetTrain().GetTender().GetLayer(), "TrainCountdownSound");
                if (r.HasValue) {
                    this.countdownSound = r.Value;
                }

                // s is the fractional part of q times the frame count. With 10 frames and q =
                // 0.47, s is 0.7, so the digits rise by 0.35 and scale to 1.51.
                float s = q * AnimationData.FrameCounts[AnimationData.Type.Countdown];
                s -= (int)s;
                this.countdownOffset.Z = 0.5f * s;
                Vector3 u = new Vector3(1.3f + Train.PulseFactor * s);
                // Progress runs opposite to q: q = 0.47 sets 0.53.
                this.numbersModel.SetProgress(1f - q, true);
                // Scales first, then translates to the smoke emitter's world position plus the
                // bobbing offset.
                this.countdownMatrix = Matrix.CreateScale(u) * Matrix.CreateTranslation(this.smokeEmitter.WorldMatrix.Translation + this.countdownOffset);
            }
        }

        public override void Attach(UpdateContext q) {
            base.Attach(q);
            // Every unit on the map gets nudged once, then the flag clears so the push does not
            // repeat.
            if (this.pushWorkers) {
                foreach (Worker ad in q.Input.GetUnits()) {
                    ad.MoveTowardTarget(0.5f, Train.PulseFactor);
                }

                this.pushWorkers = false;
            }

            // Runs once per arming, after the base update.
            if (this.explosionPending) {
                this.Explode(q.Input);
                this.explosionPending = false;
            }

            if (this.IsCounting) {
                // Decays by 0.3 per second of game time, for example from 1 to 0.7 over one
                // second, with a floor of 0. The grade offset at the locomotive's track position
                // is 0.45 times that.
                this.counterLevel = Math.Max(this.counterLevel - Train.PulseFactor * (float)q.Time.ElapsedGameTime.TotalSeconds, 0f);
                q.Input.TrackLocator(this.Position2, this).SetGradeOffset(this.counterLevel * Train.CounterScale);
            }
        }

        public bool TryRegisterCount(MaterialBlock q, bool r) {
            // Accepts only blocks whose kind casts to 0, while counting is on and the counter is
            // below 1. When r is true the call only tests; when r is false it also raises the
            // counter and puts the block to sleep.
            if (this.IsCounting && this.counterLevel < 1f && (int)q.GetKind() == 0) {
                if (!r) {
                    this.counterLevel++;
                    q.SetAwake(false);
                }

                return true;
            } else {
                return false;
            }
        }

        private void SetLabelVisible(bool q) {
            if (q) {
                if (this.wagonLabel == null) {
                    this.labelDirty = true;
                    this.wagonLabel = LabelFactory.CreateEmptyMessage("");
                    this.wagonLabel.BaseOffset = this.WarningOffset;
                    this.Attach((FadeTransition)this.wagonLabel);
                } else if (!this.wagonLabel.IsNotHidden()) {
                    this.wagonLabel.BeginFadeIn();
                }
            } else if (this.wagonLabel != null) {
                // Unlike the warning icon, the label reference is cleared right after the close
                // request, so the next show creates a new label.
                this.labelDirty = true;
                this.wagonLabel.RequestClose();
                this.wagonLabel = null;
            }
        }

        public override void Add(FrameContext q) {
            base.Add(q);
            // Steam is updated every frame, before the label logic.
            this.SteamEmitter.Update(q, true);
            if (this.IsInZoomArea) {
                this.SetLabelVisible(true);
                // The text is rebuilt only when marked dirty or when the wagon count has changed.
                // Both counts are reduced by one, so 4 wagons with a maximum of 6 show as 3 and 5.
                if (this.GetTrain() != null && (this.labelDirty || this.lastWagonCount != this.GetTrain().GetWagons().Count)) {
                    this.lastWagonCount = this.GetTrain().GetWagons().Count;
                    this.labelDirty = false;
                    int r = this.GetTrain().GetWagons().Count - 1;
                    int s = this.GetTrain().GetMaxCars() - 1;
                    String u = string.Format(Strings.GetText(Strings.Instance.XOfYWagons), r, s);
                    this.wagonLabel.AppendText(u);
                }
            } else {
                this.SetLabelVisible(false);
            }

            if (this.IsInactive()) {
                this.SetWarningVisible(false);
            }

            // Runs every frame but returns early unless StartEngine has created both loops.
            this.UpdateLoopSounds();
        }

        private void UpdateLoopSounds() {
            if (!this.loopSound.HasValue || !this.quickLoopSound.HasValue) {
                return;
            }

            // Swaps only when speed crosses 2. Rising mutes the normal loop and unmutes the
            // quicker one, and falling does the reverse. lastSpeed changes only at a crossing.
            if (this.lastSpeed < 2f && this.GetTrain().GetCurrentSpeed() >= 2f) {
                SoundCue? r = this.quickLoopSound;
                if (!r.HasValue) {
                } else {
                    r.GetValueOrDefault().SetMuted(false);
                }

                SoundCue? s = this.loopSound;
                if (!s.HasValue) {
                } else {
                    s.GetValueOrDefault().SetMuted(true);
                }

                this.lastSpeed = this.GetTrain().GetCurrentSpeed();
            } else if (this.lastSpeed >= 2f && this.GetTrain().GetCurrentSpeed() < 2f) {
                SoundCue? u = this.quickLoopSound;
                if (!u.HasValue) {
                } else {
                    u.GetValueOrDefault().SetMuted(true);
                }

                SoundCue? ab = this.loopSound;
                if (!ab.HasValue) {
                } else {
                    ab.GetValueOrDefault().SetMuted(false);
                }

                this.lastSpeed = this.GetTrain().GetCurrentSpeed();
            }

            // When the layer differs from the one last set up, both loops are passed to
            // PlayAmbientSound for the new layer and the layer is remembered.
            if (this.GetLayer() != this.soundLayer) {
                BiomeExtensions.PlayAmbientSound(this.GetLayer(), this.loopSound.Value);
                BiomeExtensions.PlayAmbientSound(this.GetLayer(), this.quickLoopSound.Value);
                this.soundLayer = this.GetLayer();
            }
        }

        public override void Remove(FrameContext q) {
            base.Remove(q);
            // Steam is drawn after the base drawing. The digits are drawn only while
            // countdownVisible is set.
            this.SteamEmitter.Draw(q.Input2);
            if (this.countdownVisible) {
                this.numbersModel.Draw(this.countdownMatrix, q.Input2, Permissions.Combo12);
            }
        }

        /// <summary>
        /// The locomotive never links any object, whether testing or not.
        /// </summary>
        public override bool TryLink(SceneObject q, bool r) {
            return false;
        }

        protected override void ReleaseCargo() {
            base.ReleaseCargo();
            // Workers are pushed in the next Attach, not here.
            this.pushWorkers = true;
        }

        public override void StartEngine() {
            base.StartEngine();
            this.GetTertiaryService().PlaySoundByName("sfx_train_station", new Vector3?(this.WorldPosition), this.GetLayer(), null);
            // Emitter effects are applied for the layer before the loop sounds are replaced.
            this.ApplyTypeEffects();
            // Existing loops are stopped first, so a repeated StartEngine does not keep the
            // earlier cues running next to the new ones.
            if (this.loopSound.HasValue) {
                this.GetTertiaryService().StopSound(this.loopSound);
            }

            if (this.quickLoopSound.HasValue) {
                this.GetTertiaryService().StopSound(this.quickLoopSound);
            }

            // Uses a null-conditional chain: with no current game context or session the handles
            // stay null, and UpdateLoopSounds stays idle.
            this.loopSound = GameContext.GetCurrent()?.GetUserSession()?.PlaySoundByName("sfx_train_loop", new Vector3?(this.WorldPosition), this.GetLayer(), null);
            this.quickLoopSound = GameContext.GetCurrent()?.GetUserSession()?.PlaySoundByName("sfx_train_loop_quicker", new Vector3?(this.WorldPosition), this.GetLayer(), null);
            // The starting mute state uses the same threshold of 2 as UpdateLoopSounds, with
            // exactly 2 counting as fast.
            if (this.GetTrain().GetCurrentSpeed() < 2f) {
                SoundCue? ah = this.loopSound;
                if (!ah.HasValue) {
                } else {
                    ah.GetValueOrDefault().SetMuted(false);
                }

                SoundCue? ai = this.quickLoopSound;
                if (!ai.HasValue) {
                } else {
                    ai.GetValueOrDefault().SetMuted(true);
                }
            } else {
                SoundCue? aj = this.loopSound;
                if (!aj.HasValue) {
                } else {
                    aj.GetValueOrDefault().SetMuted(true);
                }

                SoundCue? ak = this.quickLoopSound;
                if (!ak.HasValue) {
                } else {
                    ak.GetValueOrDefault().SetMuted(false);
                }
            }

            // Arms the stop sound for the next StopEngine.
            this.stopSoundPending = true;
        }

        public override void StopEngine() {
            base.StopEngine();
            this.StopEffects();
            if (this.stopSoundPending) {
                this.GetTertiaryService().PlaySoundByName("sfx_train_stop", new Vector3?(this.WorldPosition), this.GetLayer(), null);
                this.stopSoundPending = false;
            }

            // Both loops are stopped and cleared, which keeps UpdateLoopSounds idle until the next
            // StartEngine.
            this.GetTertiaryService().StopSound(this.loopSound);
            this.GetTertiaryService().StopSound(this.quickLoopSound);
            this.loopSound = null;
            this.quickLoopSound = null;
        }

        protected override void RefreshLevelVisuals() {
            // Replaces the base level-visual refresh completely; only emitter effects are
            // reapplied.
            this.ApplyTypeEffects();
        }

        public void StopEffects() {
            this.smokeEmitter.Stop();
            this.SteamEmitter.Stop();
        }

        /// <summary>
        /// Sets the emitter behaviour for each layer. A locomotive on no train emits nothing.
        /// </summary>
        public void ApplyTypeEffects() {
            if (this.IsInactive()) {
                return;
            }

            // Both emitters default to Puff before the layer switch. Option6 and Option8 switch
            // smoke to Bubbles and Embers, and Option5 and Option7 stop both emitters.
            this.smokeEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Puff);
            this.SteamEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Puff);
            switch (this.GetLayer()) {
                case Kind.Option1: {
                    this.smokeEmitter.Restart();
                    this.SteamEmitter.Stop();
                    return;
                }

                case Kind.Option2: {
                    this.smokeEmitter.Restart();
                    this.SteamEmitter.Stop();
                    return;
                }

                case Kind.Option3: {
                    this.smokeEmitter.Restart();
                    this.SteamEmitter.Restart();
                    // Only Option3 tints the emitters, both with palette color 14.
                    this.smokeEmitter.tint = this.GetPrimaryService().ColorAt(14).ToVector4();
                    this.SteamEmitter.tint = this.GetPrimaryService().ColorAt(14).ToVector4();
                    return;
                }

                case Kind.Option4: {
                    this.smokeEmitter.Restart();
                    this.SteamEmitter.Restart();
                    return;
                }

                case Kind.Option6: {
                    this.smokeEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Bubbles);
                    this.smokeEmitter.Restart();
                    this.SteamEmitter.Stop();
                    return;
                }

                case Kind.Option7: {
                    this.smokeEmitter.Stop();
                    this.SteamEmitter.Stop();
                    return;
                }

                case Kind.Option5: {
                    this.smokeEmitter.Stop();
                    this.SteamEmitter.Stop();
                    return;
                }

                case Kind.Option8: {
                    this.smokeEmitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Embers);
                    this.smokeEmitter.Restart();
                    this.SteamEmitter.Stop();
                    return;
                }
            }
        }

        public void SetTrainType(Kind q) {
            // Pins the locomotive and shows the model for the given layer, whatever the current
            // layer is. ResetTrainType undoes this.
            this.Pinned = true;
            this.renderState = this.GetPrimaryService().LoadModel(Train.GetTrainName(q));
            this.wagonLabel.BeginFadeOut();
        }

        public void ResetTrainType() {
            this.Pinned = false;
            this.renderState = this.GetPrimaryService().LoadModel(Train.GetTrainName(this.GetLayer()));
            // Restores the current layer's model and resets state before fading the label back in.
            this.ResetState();
            this.wagonLabel.BeginFadeIn();
        }
    }
}
