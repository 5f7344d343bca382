/*
 * Holds one tower's stats and recomputes them from its State (a Kind) and its Level (a Mode).
 * ApplyUpgrade is the central step: it may advance Level, chooses the damage multiplier, adjusts
 * bonusFactor and the private flags, and can swap the targeting handler. BuildStats runs that
 * handler on a reused weighted table and draws one CullMode. CreateTargetSelector gives a CellGrid
 * a weight function that reads Level each time it is called. ComputeDamage, ComputeScaledCost and
 * ComputeBonus read multiplier or bonusFactor, so their results change after ApplyUpgrade.
 */
using System;
using System.Linq;
using App.Contracts;
using Contracts;
using Entities;
using Profiles;
using Protocols;
using Scripting;
using Screens;

namespace Rendering
{
    public class Tower
    {
        /// <summary>
        /// Only Rank comes from the argument; everything else starts from the field initialisers,
        /// so multiplier and bonusFactor stay 1 until ApplyUpgrade changes them.
        /// </summary>
        public Tower(int val)
        {
            Rank = val;
        }

        public Mode Level;
        public int Rank;
        public bool Enabled;
        /// <summary>
        /// The setters for splash, chaining, cooldown, attack speed, secondary element and strength
        /// are private and are called only from ApplyUpgrade.
        /// </summary>
        bool isFiring;
        bool isUpgrading;
        bool isSold;
        int ammo;
        bool isSniping;
        bool isSlowing;
        bool isPoisoning;
        bool isStunning;
        bool isSplashing;
        bool isChaining;
        bool isBuffed;
        public int Distance;
        /// <summary>
        /// BuildStats invokes this directly and ApplyUpgrade compares it, so SetTargetingHandler
        /// must run before either of them.
        /// </summary>
        CellRules.RuleHandler targetingHandler;

        public Kind State = Kind.Option1;
        public int Range = 20;
        int attackSpeed = 2;
        public Scalar ElementKind = (Scalar)1;
        Scalar secondaryElement = (Scalar)4;
        Scalar strength = Scalar.Half;
        Scalar multiplier = (Scalar)1;
        bool isEnabledByDefault = true;
        int cooldown = 10;
        int reload = 20;
        readonly int maxUpgrades = 5;
        Scalar bonusFactor = (Scalar)1;
        public int Slots = 15;
        /// <summary>
        /// A field reused by every BuildStats call rather than rebuilt each time.
        /// </summary>
        WeightedTable<CullMode> weights = new WeightedTable<CullMode>();

        public void SetTargetingHandler(CellRules.RuleHandler val)
        {
            targetingHandler = val;
        }

        public void SetIsFiring(bool val)
        {
            isFiring = val;
        }

        public bool GetIsFiring()
        {
            return isFiring;
        }

        void SetAttackSpeed(int val)
        {
            attackSpeed = val;
        }

        public int GetAttackSpeed()
        {
            return attackSpeed;
        }

        void SetSecondaryElement(Scalar val)
        {
            secondaryElement = val;
        }

        public Scalar GetSecondaryElement()
        {
            return secondaryElement;
        }

        void SetStrength(Scalar val)
        {
            strength = val;
        }

        public Scalar GetStrength()
        {
            return strength;
        }

        public bool HasNoState()
        {
            return !BiomeExtensions.IsWalkable(State);
        }

        public Scalar GetStateValue()
        {
            return BiomeExtensions.GetGravityScale(State);
        }

        public Scalar ComputeDamage()
        {
            // Example: with the initial multiplier 1, Rank 5 and Range 20 this gives 25; once
            // ApplyUpgrade sets multiplier to 2 it gives 50.
            return multiplier * ((Scalar)Rank + (Scalar)Range);
        }

        public bool GetIsUpgrading()
        {
            return isUpgrading;
        }

        public void SetIsUpgrading(bool val)
        {
            isUpgrading = val;
        }

        public bool GetIsSold()
        {
            return isSold;
        }

        internal void SetIsSold(bool val)
        {
            isSold = val;
        }

        public int GetAmmo()
        {
            return ammo;
        }

        internal void SetAmmo(int val)
        {
            ammo = val;
        }

        public bool GetIsSniping()
        {
            return isSniping;
        }

        public void SetIsSniping(bool val)
        {
            isSniping = val;
        }

        public bool GetIsSlowing()
        {
            return isSlowing;
        }

        public void SetIsSlowing(bool val)
        {
            isSlowing = val;
        }

        public bool GetIsPoisoning()
        {
            return isPoisoning;
        }

        public void SetIsPoisoning(bool val)
        {
            isPoisoning = val;
        }

        public bool GetIsStunning()
        {
            return isStunning;
        }

        public void SetIsStunning(bool val)
        {
            isStunning = val;
        }

        public bool GetIsEnabledByDefault()
        {
            return isEnabledByDefault;
        }

        internal void SetIsEnabledByDefault(bool val)
        {
            isEnabledByDefault = val;
        }

        public bool GetIsSplashing()
        {
            return isSplashing;
        }

        void SetIsSplashing(bool val)
        {
            isSplashing = val;
        }

        public bool GetIsChaining()
        {
            return isChaining;
        }

        void SetIsChaining(bool val)
        {
            isChaining = val;
        }

        public int GetCooldown()
        {
            return cooldown;
        }

        void SetCooldown(int val)
        {
            cooldown = val;
        }

        public static int GetFixedLimit()
        {
            return 1000;
        }

        public static void ResetLimit(int val)
        {
        }

        public bool IsLevelMax()
        {
            return State == Kind.Option4;
        }

        public int GetReload()
        {
            return reload;
        }

        public void SetReload(int val)
        {
            reload = val;
        }

        public int GetMaxUpgrades()
        {
            return maxUpgrades;
        }

        public bool GetIsBuffed()
        {
            return isBuffed;
        }

        internal void SetIsBuffed(bool val)
        {
            isBuffed = val;
        }

        public Scalar ComputeScaledCost(int q, int r)
        {
            // Scale is Scalar.One() minus Distance/Range, so the cost shrinks as Distance grows
            // toward Range.
            Scalar scale = Scalar.One() - Scalar.Ratio(Distance, Range);
            // Example: Range 20, Distance 5, q 7, r 3 and multiplier 1 give a scale of 3/4, so the
            // result is (20 + 4) × 1 × 3/4 = 18.
            return (Scalar)(Range + Math.Abs(q - r)) * multiplier * scale;
        }

        /// <summary>
        /// Weights by cell state are Single 1, Pair 2, Triple 3, Quad 5 and Full 8. Empty, any
        /// unlisted state, and Quad or Full under modes Option0 and Option4 get the 1000000 blocked
        /// value.
        /// </summary>
        static int GetCellWeight(CellGrid.CellState cell, Mode mode)
        {
            int blocked = 1000000;
            switch (cell)
            {
                case CellGrid.CellState.Empty:
                    return blocked;
                case CellGrid.CellState.Quad:
                    if (mode == Mode.Option0 || mode == Mode.Option4)
                    {
                        return blocked;
                    }
                    return 5;
                case CellGrid.CellState.Full:
                    if (mode == Mode.Option0 || mode == Mode.Option4)
                    {
                        return blocked;
                    }
                    return 8;
                case CellGrid.CellState.Triple:
                    return 3;
                case CellGrid.CellState.Pair:
                    return 2;
                case CellGrid.CellState.Single:
                    return 1;
                default:
                    return blocked;
            }
        }

        public CellGrid CreateTargetSelector()
        {
            // The method group binds to the one-argument instance overload, which reads Level on
            // every call, so a later change to Level also changes the weights this CellGrid
            // receives.
            return new CellGrid(new Func<CellGrid.CellState, int>(this.GetCellWeight), Range, Rank);
        }

        public int ComputeBonus(int val = 0)
        {
            // Example: bonusFactor 1, Range 20, Rank 3 and val 10 give 1 × (60 - 10) = 50, which
            // the cast then turns back into an int.
            return (int)(bonusFactor * (Scalar)(Range * Rank - val));
        }

        public CullMode BuildStats(GridBounds bounds, bool restricted, Loader random, int step)
        {
            // Because weights is shared across calls, these six disables run on every call before
            // the handler is applied.
            weights.Disable(CullMode.Blocked);
            weights.Disable(CullMode.Forest);
            weights.Disable(CullMode.Road);
            weights.Disable(CullMode.Sand);
            weights.Disable(CullMode.Stone);
            weights.Disable(CullMode.Water);
            targetingHandler(weights, bounds, step);
            if (restricted)
            {
                weights.Disable(CullMode.Road);
                switch (Level)
                {
                    case Mode.Option0:
                        // Returns Forest at once, skipping the Option7 scaling and the draw, so
                        // random is not used on this path.
                        return CullMode.Forest;
                    case Mode.Option2:
                        weights.ScaleWeight(CullMode.Forest, Scalar.FromInt(100));
                        break;
                    case Mode.Option3:
                        weights.ScaleWeight(CullMode.Forest, Scalar.FromInt(100));
                        break;
                }
            }
            else
            {
                // Unrestricted scaling: Option0 and Option4 scale only Forest, by 500 when Rank is
                // below 11 and by 5 otherwise. Option2 also scales Road by 3 and Water by 2, and
                // Option3 scales Road by 2. Any other Level adds no scaling.
                switch (Level)
                {
                    case Mode.Option0:
                    case Mode.Option4:
                        // Low ranks (below 11) get a much lighter Forest weight than higher ranks.
                        if (Rank < 11)
                        {
                            weights.ScaleWeight(CullMode.Forest, Scalar.FromInt(500));
                        }
                        else
                        {
                            weights.ScaleWeight(CullMode.Forest, Scalar.FromInt(5));
                        }
                        break;
                    case Mode.Option2:
                        weights.ScaleWeight(CullMode.Road, (Scalar)3);
                        weights.ScaleWeight(CullMode.Water, (Scalar)2);
                        weights.ScaleWeight(CullMode.Forest, Scalar.FromInt(100));
                        break;
                    case Mode.Option3:
                        weights.ScaleWeight(CullMode.Road, (Scalar)2);
                        weights.ScaleWeight(CullMode.Forest, Scalar.FromInt(100));
                        break;
                }
            }
            // Terrain kind Option7 scales Water by Scalar.FromInt(5) on top of the mode weights.
            if (State == Kind.Option7)
            {
                weights.ScaleWeight(CullMode.Water, Scalar.FromInt(5));
            }
            return weights.PickFrom(random);
        }

        /// <summary>
        /// Example: State Option3, Level Option1, the SetDefaults handler, replays off and
        /// bonusFactor 1 give multiplier 9/4 and bonusFactor 3/40, or 3/20 when Rank is 11 or less.
        /// </summary>
        public void ApplyUpgrade()
        {
            // Only States Option4 and Option5 advance Level, and by one step at most: Option0
            // becomes Option1, or Option1 becomes Option2.
            if (State == Kind.Option4 || State == Kind.Option5)
            {
                if (Level == Mode.Option0)
                {
                    Level = Mode.Option1;
                }
                else if (Level == Mode.Option1)
                {
                    Level = Mode.Option2;
                }
            }
            // The multiplier follows the possibly advanced Level: Option4 gives 3/2, Option0 gives
            // 2, Option1 gives 9/4, and Option2 and Option3 give 11/4. Any other Level keeps the
            // previous multiplier.
            switch (Level)
            {
                case Mode.Option4:
                    multiplier = Scalar.Ratio(3, 2);
                    break;
                case Mode.Option0:
                    multiplier = (Scalar)2;
                    break;
                case Mode.Option1:
                    multiplier = Scalar.Ratio(9, 4);
                    break;
                case Mode.Option2:
                    multiplier = Scalar.Ratio(11, 4);
                    break;
                case Mode.Option3:
                    multiplier = Scalar.Ratio(11, 4);
                    break;
            }
            // Option4 becomes Option0 only after its 3/2 multiplier is chosen, so every later
            // check in this method sees Option0.
            if (Level == Mode.Option4)
            {
                Level = Mode.Option0;
            }
            // Delegate equality compares target and method, so these new delegates match a stored
            // handler made from the same method. Only the steep and slope handlers reset
            // bonusFactor to 4/5; otherwise it keeps its current value, and the *= steps below
            // multiply that value.
            if (targetingHandler != new CellRules.RuleHandler(CellRules.SetDefaults))
            {
                if (targetingHandler == new CellRules.RuleHandler(CellRules.SetSteepRules))
                {
                    bonusFactor = Scalar.Ratio(4, 5);
                }
                else if (targetingHandler == new CellRules.RuleHandler(CellRules.SetSlopeRules))
                {
                    bonusFactor = Scalar.Ratio(4, 5);
                }
            }
            // Option1 and Option2 are set up here, before the replay check, because that branch
            // excludes them and the switch below has no case for them.
            Kind state = State;
            if (state == Kind.Option1)
            {
                SetIsSplashing(true);
                SetCooldown(1);
                SetAttackSpeed(2);
                SetSecondaryElement((Scalar)3);
                SetStrength((Scalar)2);
                bonusFactor *= Scalar.Ratio(1, 20);
            }
            else if (state == Kind.Option2)
            {
                SetIsSplashing(false);
                SetAttackSpeed(2);
                SetSecondaryElement((Scalar)4);
                SetStrength((Scalar)2);
                bonusFactor *= Scalar.Ratio(1, 10);
            }
            // With replays on, every State other than Option1 and Option2 gets this fixed setup
            // and bonusFactor reset to 1, in place of the per-State switch.
            if (GameContext.EnableReplays && State != Kind.Option1 && State != Kind.Option2)
            {
                SetIsSplashing(true);
                SetCooldown(1);
                SetAttackSpeed(1922);
                bonusFactor = Scalar.FromInt(1);
            }
            else
            {
                switch (State)
                {
                    case Kind.Option4:
                        SetIsSplashing(true);
                        SetCooldown(1);
                        SetAttackSpeed(0);
                        SetSecondaryElement((Scalar)4);
                        SetStrength((Scalar)2);
                        bonusFactor *= Scalar.Ratio(3, 25);
                        break;
                    case Kind.Option3:
                        SetAttackSpeed(2);
                        SetSecondaryElement((Scalar)3);
                        SetStrength((Scalar)2);
                        bonusFactor *= Scalar.Ratio(3, 40);
                        break;
                    case Kind.Option6:
                        SetAttackSpeed(2);
                        SetSecondaryElement((Scalar)4);
                        SetStrength(Scalar.Ratio(5, 2));
                        bonusFactor *= Scalar.Ratio(3, 40);
                        break;
                    case Kind.Option5:
                        SetIsEnabledByDefault(false);
                        SetIsSplashing(true);
                        SetCooldown(5);
                        SetAttackSpeed(0);
                        SetSecondaryElement((Scalar)3);
                        SetStrength((Scalar)2);
                        bonusFactor *= Scalar.FromInt(5);
                        // Option5 and Option7 both replace the handler: SetBlockedRules becomes
                        // SetFlatRules and any other handler becomes SetUniformRules, so a second
                        // call turns SetFlatRules into SetUniformRules.
                        if (targetingHandler == new CellRules.RuleHandler(CellRules.SetBlockedRules))
                        {
                            targetingHandler = new CellRules.RuleHandler(CellRules.SetFlatRules);
                        }
                        else
                        {
                            targetingHandler = new CellRules.RuleHandler(CellRules.SetUniformRules);
                        }
                        break;
                    case Kind.Option7:
                        Slots = -1;
                        SetIsSplashing(true);
                        SetCooldown(2);
                        SetStrength((Scalar)2);
                        bonusFactor *= Scalar.FromInt(5);
                        SetIsChaining(true);
                        if (targetingHandler == new CellRules.RuleHandler(CellRules.SetBlockedRules))
                        {
                            targetingHandler = new CellRules.RuleHandler(CellRules.SetFlatRules);
                        }
                        else
                        {
                            targetingHandler = new CellRules.RuleHandler(CellRules.SetUniformRules);
                        }
                        break;
                }
            }
            if (Level == Mode.Option3)
            {
                // Any link in this chain can yield null; then parts is null and the factor 3
                // applies, while with at least three map parts the factor is 3/2.
                RingBuffer<TileMap> parts = GameContext.GetCurrent().GetEntities()?.FirstOrDefault()?.FindEntity<TrackMap>()?.GetMapParts();
                if (parts == null || parts.GetCount() < 3)
                {
                    bonusFactor *= (Scalar)3;
                }
                else
                {
                    bonusFactor *= Scalar.Ratio(3, 2);
                }
                SetReload(10000);
                // Option5 keeps the cooldown set earlier; every other State gets 2.
                if (State != Kind.Option5)
                {
                    SetCooldown(2);
                }
            }
            // Ranks up to and including 11 double bonusFactor. Because Option4 has already become
            // Option0, the splash flag is cleared for towers that started in either mode.
            if (Rank <= 11)
            {
                bonusFactor *= (Scalar)2;
                if (Level == Mode.Option0 || Level == Mode.Option4)
                {
                    SetIsSplashing(false);
                }
            }
        }

        int GetCellWeight(CellGrid.CellState cell)
        {
            // Binds the static weight table to this tower's current Level; this is the function
            // CreateTargetSelector passes to CellGrid.
            return GetCellWeight(cell, Level);
        }
    }
}
