/*
 * A wagon that mirrors the heat of the train's tender, tints its tank mesh by that fill level and
 * carries an energy shield. Each frame, Add copies maxHeat and heat from GetTrain(), which
 * resolves to the tender of the base train. Refilling from a filled Breakable zeroes both this
 * wagon and the tender and binds a CarBinding to the tender. Speed and shield strength grow
 * linearly with level, and the models switch among three tiers. The shield is created when the
 * wagon becomes active and follows its layer and level.
 */
namespace Wagons2
{
    using System.Collections.Generic;
    using Support;
    using Protocols;
    using Callbacks;
    using Scripting;
    using Interop2;
    using Profiles;
    using Effects;
    using Game.Terrain;
    using Wagons;
    using Contracts;
    using Gameplay;
    using Components;
    using Statistics;
    using Microsoft.Xna.Framework;
    internal class TankWagon : WagonBase
    {
        private ModelAsset tankModel;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(this.upgradeSync, this.slotSync, this.indexSync, this.burnSync, this.damageSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
        }

        public override ItemKind GetKind() {
            return ItemKind.Tank;
        }

        /// <summary>
        /// Speed rises by 30 per level: level 0 gives 30, and level 2 gives 90.
        /// </summary>
        public float GetMaxSpeed() {
            return (1 + this.GetLevel()) * 30f;
        }

        public float GetSpeedForLevel(int q) {
            return (1 + q) * 30f;
        }

        public float GetShieldStrength() {
            // Level 0 gives 3, and level 5 gives 11.
            return 3f + 1.6f * (float)this.GetLevel();
        }

        /// <summary>
        /// Shows the percentage gain over a speed lower by 30. For example, at tier 1 the speed is
        /// 60, giving 100*(60/30 - 1) = 100. At tier 0 the gain is shown as 0.
        /// </summary>
        public override string FormatDescription(string q) {
            float r = this.GetMaxSpeed();
            r = r > 30f ? 100f * (r / (r - 30f) - 1f) : 0f;
            return string.Format(q, r.ToString());
        }

        public override List<Pair<string, string>> GetStats() {
            // One row: the level-0 speed, then the gain over it with a "+" prefix. At level 2 the
            // values are 30 and 60.
            return new List<Pair<string, string>>() {
                PairFactory.Create(Strings.FormatSeconds(this.GetSpeedForLevel(0)), "+" + Strings.FormatSeconds(this.GetSpeedForLevel(this.GetLevel()) - this.GetSpeedForLevel(0)))
            };
        }

        private Train GetTrain() {
            // Hides the base GetTrain. Every call in this class gets the base train's tender, or
            // null when there is no train.
            return base.GetTrain()?.GetTender();
        }

        private EnergyShield GetShield() {
            return this.FindChild<EnergyShield>();
        }

        public TankWagon()
            : base("TankWagon_1", 1.6f, 0.75f, Switch.On)
        {
            this.tankModel = this.GetPrimaryService().LoadModel("TankWagon_1_Tank");
            this.smokeEmitter.Position = new Vector3(0f, 0f, 0.9f);
            this.labelAnchor = new Vector3(0f, 0f, 1.05f);
        }

        protected override List<Pair<MeshNode, Vector4?>> GetMeshParts() {
            return new List<Pair<MeshNode, Vector4?>>() {
                PairFactory.Create(this.renderState.GetMesh(), default(Vector4?)),
                PairFactory.Create(this.tankModel.GetMesh(), new Vector4?(this.GetTankColor()))
            };
        }

        protected override void OnActiveChanged(bool q) {
            base.OnActiveChanged(q);
            if (q) {
                // A new shield is created on the wagon's current layer and parented to it. Later
                // layer changes reach it through ApplyTerrain.
                EnergyShield r = new EnergyShield("EnergyShield_5");
                r.SetLayer(this.GetLayer());
                r.Parent = this;
                this.AddChild((Context)r);
            }
        }

        protected override void RefreshLevelVisuals() {
            base.RefreshLevelVisuals();
            // The level maps to a model tier clamped to the range 1 to 3. Level 0 loads
            // TankWagon_1, and level 4 loads TankWagon_3.
            int q = this.GetLevel() + 1;
            if (q >= 3) {
                q = 3;
            }

            if (q <= 1) {
                q = 1;
            }

            this.renderState = this.GetPrimaryService().LoadModel("TankWagon_" + q.ToString());
            this.tankModel = this.GetPrimaryService().LoadModel("TankWagon_" + q.ToString() + "_Tank");
        }

        protected override void OnUpgraded() {
            base.OnUpgraded();
            if (this.GetShield() != null) {
                // Strength is recalculated only when a shield child already exists.
                this.GetShield().SetStrength(this.GetShieldStrength());
            }
        }

        public override bool CanInteractWith(Worker q, SceneObject r) {
            // A TierUnit is refused before any other check.
            if (r is TierUnit) {
                return false;
            }

            // Passengers are accepted below MaxLevel. A refill needs a filled Breakable, heat at
            // refillThreshold and canRefill together; unlike OverheatingWagon, there is no
            // blocked-state alternative.
            return (r is Passenger && this.GetLevel() < this.MaxLevel) || (r is Breakable && (r as Breakable).IsFilled() && base.GetHeat() >= this.refillThreshold && this.canRefill);
        }

        protected override void OnActionStarted(UpdateContext q, Worker r, SceneObject s) {
            // Without a tender nothing happens, and the base handler is not called either.
            if (this.GetTrain() == null) {
                return;
            }

            if (s is Breakable) {
                this.SetHeat(0f);
                // Both heats are zeroed. Otherwise the next Add, which copies the tender's heat,
                // would bring the old value back.
                this.GetTrain().SetHeat(0f);
                (s as Breakable).ApplyState(false);
                (s as Breakable).PlayUseSound();
                // The binding targets the tender, not this wagon.
                this.AddChild((Context)new CarBinding(this.GetTrain()));
            }
        }

        protected override void OnActionUpdated(UpdateContext q, Worker r, SceneObject s) {
            // An empty override, so the base per-update action handling never runs.
            return;
        }

        private float GetFillFraction() {
            // Uses the maxHeat copied from the tender in Add.
            return base.GetHeat() / this.maxHeat;
        }

        protected override void ApplyTerrain() {
            base.ApplyTerrain();
            if (this.GetShield() != null) {
                // Keeps the shield on the same layer as the wagon after a terrain change.
                this.GetShield().SetLayer(this.GetLayer());
            }
        }

        protected override void ReleaseCargo() {
            base.ReleaseCargo();
            // With no shield child, the null-conditional call is skipped.
            this.GetShield()?.SetAwake(false);
        }

        public override void Add(FrameContext q) {
            base.Add(q);
            if (this.GetTrain() == null) {
                return;
            }

            // Copied every frame so the tank color follows the tender. Without a tender the last
            // copied values remain.
            this.maxHeat = this.GetTrain().GetMaxHeat();
            this.SetHeat(this.GetTrain().GetHeat());
        }

        public override void Draw(Matrix q, Matrix r, FrameContext s, Permissions u) {
            base.Draw(q, r, s, u);
            this.tankModel.DrawTinted(r, this.GetTankColor(), s.Input2, u);
        }

        private Vector4 GetTankColor() {
            // Blends palette colors 15 and 16 by fill fraction. Half full gives their midpoint,
            // and empty gives color 15.
            return Vector4.Lerp(this.GetPrimaryService().ColorAt(15).ToVector4(), this.GetPrimaryService().ColorAt(16).ToVector4(), this.GetFillFraction());
        }

        public override void DrawNormal(FrameContext q) {
            base.DrawNormal(q);
            this.tankModel.Draw(this.TransformMatrix, q.Input2, Permissions.Combo143);
        }

        public override void DrawHighlighted(FrameContext q) {
            base.DrawHighlighted(q);
            this.tankModel.Draw(this.TransformMatrix, q.Input2, Permissions.Combo76);
        }
    }
}
