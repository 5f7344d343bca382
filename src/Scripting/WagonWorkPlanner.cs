/*
 * Chooses the next task for a worker on a train, one planning call at a time. Each call scans the
 * train's wagons and decides which activities are wanted. In auto mode these come from WorkMode;
 * in manual mode they come from reachability flags. It then hands exactly one behavior to the base
 * TaskBehavior. Before choosing, UpdateTrackPlan turns a ping line into a tile route and fills
 * shared tile sets (lay, bolt, tree, rock and bridge tiles), which both the choice and the search
 * callbacks in the nested helper classes read. The route cost methods, highlights and ping markers
 * read the same ping line and sets, so they reflect the most recent planning call.
 */
using GameEngine.DynamicObjects.Behaviors;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using MaterialKind = Game.Terrain.MaterialBlock.MaterialKind;

namespace Scripting {
    /// <summary>
    /// Results of planning survive between calls in member fields. The wagon lists are rebuilt at
    /// the start of each PlanBehavior call and the tile sets in each UpdateTrackPlan call. The ping
    /// line and route stay until a replan drops or replaces them. Drawing and cost methods read
    /// these fields, so they show the state left by the last call.
    /// </summary>
    public class WagonWorkPlanner : TaskBehavior<Gameplay.Worker> {
        /// <summary>
        /// Only in auto mode do these values pick the wanted activities, and the mapping in
        /// PlanBehavior does not follow the names: RailFocus enables wantsAxe and BridgeFocus
        /// enables wantsWater. PickaxeFocus and ShovelFocus short-circuit planning into a single
        /// fixed behavior, and in auto mode Neutral makes every call that reaches the idle check
        /// idle.
        /// </summary>
        public enum WorkMode : int { Neutral, RailFocus, WaterFocus, RailAndWater, AxeAndRail, BucketFocus, BridgeFocus, WaitFocus, CarryFocus, DynamiteFocus, IronFocus, WoodAndRail, PickaxeFocus, ShovelFocus };

        /// <summary>
        /// Starts as RailFocus, so a new planner in auto mode begins with wantsAxe enabled.
        /// </summary>
        private WorkMode mode = WorkMode.RailFocus;

        public WorkMode Mode {
            get {
                return this.mode;
            }
            // Assigning a mode, even the current one, also passes null to the base SetBehavior,
            // the same call ResetPlan makes.
            set {
                this.mode = value;
                base.SetBehavior((Presentation.BehaviorResult<Gameplay.Worker>)null);
            }
        }

        /// <summary>
        /// Auto mode is the default. It takes wanted activities from Mode and uses each wagon's
        /// refillThreshold as its heat limit. Manual mode turns on nearly every activity and
        /// switches some off per unreachable target. It builds its ping line from OptimalPaths and
        /// allows a track chain of up to 12 pieces instead of 6 to count as near its end.
        /// </summary>
        private bool isAutoMode = true;

        public bool IsAutoMode {
            get {
                return this.isAutoMode;
            }
            set {
                this.isAutoMode = value;
            }
        }

        /// <summary>
        /// PlanBehavior clears this whenever a behavior is chosen and sets a specific reason when
        /// nothing is found; PlanContext.ReportError also sets it through a behavior's
        /// FallbackFactory. In manual mode the next call reads NoTrackLaydownAccess, NoTreeAccess
        /// and NoIronAccess back to switch off the matching activity for that call.
        /// </summary>
        private ErrorReason lastErrorReason;

        public ErrorReason LastErrorReason {
            get {
                return this.lastErrorReason;
            }
            set {
                this.lastErrorReason = value;
            }
        }

        public bool IsAutoAssign;

        /// <summary>
        /// Manual mode rebuilds the ping line once the last track's X plus this margin reaches the
        /// line's last node X: with the last track at 20.95 and the last node at 21.0, 21.05 is at
        /// least 21.0 and triggers a rebuild.
        /// </summary>
        private const float PingAdvanceMargin = 0.1f;

        /// <summary>
        /// Serves as the length of the fallback TimedBehavior when no behavior is found. It is also
        /// the slack subtracted from a buff pulse radius or a shield strength before the worker
        /// moves back toward the controlled worker.
        /// </summary>
        private const float RetryDelay = 1.5f;

        public const float SubTileStep = 1f / 16f;

        public const int CarryCapacity = 3;

        /// <summary>
        /// Half the side of the square area queried for creatures around the worker: 10 gives a 20
        /// by 20 area.
        /// </summary>
        private float searchRadius = 10f;

        /// <summary>
        /// Lower bound on how far away a resource must lie for FindPathToResource (compared
        /// squared, so 10 means 100). It is also the distance from the train head beyond which a
        /// carried block with no taker sends the worker back to the head.
        /// </summary>
        private float resourceRange = 10f;

        /// <summary>
        /// Alternates the planning calls that get past the early checks. When false, or in auto
        /// Neutral, the call only sends the worker toward the engine or waits, then sets it true;
        /// the next call clears it and plans real work. UpdateTrackPlan runs on both kinds of call.
        /// </summary>
        private bool idleTurn;

        /// <summary>
        /// These three manual-mode flags are set at the start of PlanBehavior from the previous
        /// task or LastErrorReason and turn off wantsAxe, wantsPickaxe, wantsTrack and
        /// wantsBuilding. They are cleared only at the end of PlanBehavior, so an early return
        /// leaves them set for the next call.
        /// </summary>
        private bool treeUnreachable;

        private bool ironUnreachable;

        private bool trackUnreachable;

        /// <summary>
        /// Manual mode only. It is set when HasReachableBridgeSite fails, which makes the next call
        /// start with wantsWater false and skip the reachability test. That call clears it again,
        /// so after a failure the test runs on every other call.
        /// </summary>
        private bool bridgeSkipped;

        /// <summary>
        /// When set, RenderHighlights and ApplyHighlights also animate rock tiles in WaterFocus and
        /// tree tiles in RailFocus, independently of the plan overlay.
        /// </summary>
        private bool highlightByMode;

        /// <summary>
        /// Gates the plan overlay: highlights and ping markers of the plan are drawn only when this
        /// is true and ShouldShowPlan also agrees.
        /// </summary>
        private bool showPlanOverlay = true;

        /// <summary>
        /// Path agent for the route searches in UpdateTrackPlan. Before each replan its
        /// usedPositions is refilled with the chain pieces that come before the chosen start track.
        /// </summary>
        private Game.Terrain.SpawnArea pathAgent = new Game.Terrain.SpawnArea();

        /// <summary>
        /// Route tiles whose child is a ScrewPart, recorded while laying was still possible. A
        /// non-empty set makes BoltTargetBehavior the first choice of PlanBehavior.
        /// </summary>
        private HashSet<Discord.GridPoint2> boltTiles = new HashSet<Discord.GridPoint2>(DelegateEqualityComparer<Discord.GridPoint2>.Default());

        /// <summary>
        /// Tiles on or beside the route with an undepleted ObjectProperty child, filled by
        /// TestLayoutTile. They are given to ChopTask when the worker carries a Rock, let
        /// TestRouteTile justify picking up a Rock, and are highlighted.
        /// </summary>
        private HashSet<Discord.GridPoint2> rockTiles = new HashSet<Discord.GridPoint2>(DelegateEqualityComparer<Discord.GridPoint2>.Default());

        /// <summary>
        /// Same as rockTiles for PropertyState children that are not fully chopped; ChopTask gets
        /// these when the worker carries a Barrel.
        /// </summary>
        private HashSet<Discord.GridPoint2> treeTiles = new HashSet<Discord.GridPoint2>(DelegateEqualityComparer<Discord.GridPoint2>.Default());

        /// <summary>
        /// Crater tiles without a BridgeSupport whose kind is walkable; stoneBridgeTiles holds the
        /// non-walkable ones. Non-empty sets steer carried blocks to BridgeBuildBehavior and make
        /// HasReachableBridgeSite search at all.
        /// </summary>
        private HashSet<Discord.GridPoint2> woodBridgeTiles = new HashSet<Discord.GridPoint2>(DelegateEqualityComparer<Discord.GridPoint2>.Default());

        /// <summary>
        /// Cleared with the other tile sets at the start of every UpdateTrackPlan call, so both
        /// bridge sets describe only the current route.
        /// </summary>
        private HashSet<Discord.GridPoint2> stoneBridgeTiles = new HashSet<Discord.GridPoint2>(DelegateEqualityComparer<Discord.GridPoint2>.Default());

        /// <summary>
        /// Route tiles in route order, from the first unconnected tile up to the first tile that
        /// fails TestLayoutTile or holds a fixed track. layTiles[0] is the next tile to lay on, and
        /// Count is how many pieces are fetched from a crafting wagon.
        /// </summary>
        private List<Discord.GridPoint2> layTiles = new List<Discord.GridPoint2>();

        /// <summary>
        /// Tile of each point of the last planned path from the start track to the ping line's last
        /// node. It is kept across calls until a replan and is drawn by DrawPingMarkers.
        /// </summary>
        private List<Discord.GridPoint2> pingRouteTiles = new List<Discord.GridPoint2>();

        /// <summary>
        /// First route tile where laying stopped, or InvalidTile when none. PlanBehavior inspects
        /// the object on it to report which obstacle blocks the plan.
        /// </summary>
        private Discord.GridPoint2 blockedTile;

        /// <summary>
        /// Holds the same tiles as pingRouteTiles, as a set, so the route cost methods can test
        /// membership for a tile and its four neighbours cheaply.
        /// </summary>
        private HashSet<Discord.GridPoint2> routeTileSet = new HashSet<Discord.GridPoint2>();

        /// <summary>
        /// Tiles of a second path that runs beside the route. TestLayoutTile only inspects a
        /// neighbour tile when it is in this set, so obstacles next to the route are collected only
        /// where that path passes.
        /// </summary>
        private HashSet<Discord.GridPoint2> slowRouteTiles = new HashSet<Discord.GridPoint2>(DelegateEqualityComparer<Discord.GridPoint2>.Default());

        /// <summary>
        /// These assets are static, so every constructor call reloads them for all instances.
        /// </summary>
        private static Contracts.ModelAsset pingCircleModel;

        private static Contracts.ModelAsset unitGroundModel;

        private static Contracts.ModelAsset straightTrackModel;

        private static Contracts.ModelAsset woodBridgeModel;

        private static Contracts.ModelAsset gridGroundModel;

        private static Discord.Entry gridTexture;

        /// <summary>
        /// Polyline the route follows. Manual mode builds it from the last track and OptimalPaths;
        /// auto mode takes the controlled worker's finished line. Null means no route, and the cost
        /// and distance methods then return their fixed fallback values.
        /// </summary>
        private Components.PingLine pingLine;

        /// <summary>
        /// Tile of the last connected track before the first unconnected route tile; LayTrackTask
        /// starts there. It is InvalidTile until UpdateTrackPlan finds one.
        /// </summary>
        private Discord.GridPoint2 trackStartTile;

        /// <summary>
        /// Reachable crafting wagons that have a next slot. readyCraftingWagons holds those with
        /// FillRatio of at least 1, and activeCraftingWagons those crafting now, with or without a
        /// slot.
        /// </summary>
        private List<Wagons2.CraftingWagon> craftingWagons = new List<Wagons2.CraftingWagon>();

        private List<Wagons2.CraftingWagon> readyCraftingWagons = new List<Wagons2.CraftingWagon>();

        private List<Wagons2.CraftingWagon> activeCraftingWagons = new List<Wagons2.CraftingWagon>();

        /// <summary>
        /// Box wagons that accept Stone; woodBoxWagons holds those accepting Wood. Their counts set
        /// wantsWood and wantsIron respectively.
        /// </summary>
        private List<Wagons2.BoxWagon> stoneBoxWagons = new List<Wagons2.BoxWagon>();

        private List<Wagons2.BoxWagon> woodBoxWagons = new List<Wagons2.BoxWagon>();

        /// <summary>
        /// Dynamite wagons of either type that have something selectable; they are offered for
        /// pickup when wantsDynamite is set.
        /// </summary>
        private List<Gameplay.WagonBase> pickupWagons = new List<Gameplay.WagonBase>();

        /// <summary>
        /// DynamiteWagon2 instances with nothing selectable that accept Stone; a carried stone
        /// block goes to the nearest one when dynamite work is on.
        /// </summary>
        private List<Wagons2.DynamiteWagon2> dynamiteWagons = new List<Wagons2.DynamiteWagon2>();

        /// <summary>
        /// Blocked wagons, plus overheating or tank wagons at or above GetHeatLimit. A filled
        /// bucket is carried to the nearest of them.
        /// </summary>
        private List<Gameplay.WagonBase> needyWagons = new List<Gameplay.WagonBase>();

        private List<Wagons2.TransformerWagon> transformerWagons = new List<Wagons2.TransformerWagon>();

        /// <summary>
        /// All reachable milk wagons. The first one receives creatures and is the target of
        /// WagonTrackBehavior when its flags call for it.
        /// </summary>
        private List<Wagons.MilkWagon> milkWagons = new List<Wagons.MilkWagon>();

        /// <summary>
        /// Non-transformer wagons that accept Stone, each paired with its stone fill ratio and
        /// sorted ascending, so First() is the emptiest; woodWagons works the same way for Wood.
        /// </summary>
        private List<Effects.Pair<float, Gameplay.WagonBase>> stoneWagons = new List<Effects.Pair<float, Gameplay.WagonBase>>();

        private List<Effects.Pair<float, Gameplay.WagonBase>> woodWagons = new List<Effects.Pair<float, Gameplay.WagonBase>>();

        /// <summary>
        /// Train found under the worker at the start of each plan. FindControlledWorker and
        /// MatchesTarget compare other units against it.
        /// </summary>
        private Effects.Train train;

        /// <summary>
        /// Loads the shared models and grid texture from the current game context, then starts the
        /// behavior inactive through SetActive(false).
        /// </summary>
        public WagonWorkPlanner() {
            pingCircleModel = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("PingCircle");
            unitGroundModel = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("UnitGround");
            straightTrackModel = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("Track_1_straight");
            woodBridgeModel = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("Bridge_wood");
            gridGroundModel = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("GridGround");
            gridTexture = Protocols.GameContext.GetCurrent().GetScreenManager().LoadSettings("Textures/Grid_1");
            base.SetActive(false);
        }

        /// <summary>
        /// In auto mode the limit is the wagon's refill threshold. In manual mode it is the maximum
        /// heat minus 15, so a maximum of 100 adds the wagon to needyWagons once its heat reaches 85.
        /// </summary>
        private float GetHeatLimit(Gameplay.WagonBase wagon) {
            if (this.IsAutoMode) {
                return wagon.refillThreshold;
            }
            return wagon.GetMaxHeat() - 15f;
        }

        private bool IsMode(WorkMode value) {
            return this.Mode == value;
        }

        /// <summary>
        /// Pairs sort ascending by First. On equal First below 0.5, the first wagon is placed first
        /// when it is a DynamiteWagon2 or not a BoxWagon. Otherwise it is placed after. At 0.5 and
        /// above, ties always put the first argument first.
        /// </summary>
        private int CompareWagonPairs(Effects.Pair<float, Gameplay.WagonBase> first, Effects.Pair<float, Gameplay.WagonBase> second) {
            if (first.First == second.First) {
                if (first.First < 0.5f) {
                    if (first.Second is Wagons2.DynamiteWagon2) {
                        return -1;
                    }
                    if (!(first.Second is Wagons2.BoxWagon)) {
                        return -1;
                    }
                    return 1;
                } else {
                    if (!(first.Second is Wagons2.BoxWagon)) {
                        return -1;
                    }
                    return -1;
                }
            }
            return first.First.CompareTo(second.First);
        }

        /// <summary>
        /// Decides the worker's next behavior for one planning call. It gathers wagon facts,
        /// derives the want flags, then tries the cases in a fixed priority order, so moving a
        /// branch changes which task wins. Most paths fall through to the end, where a missing
        /// behavior becomes a RetryDelay wait and the error reporter is attached as fallback. The
        /// early returns skip that tail.
        /// </summary>
        protected override void PlanBehavior(Presentation.BehaviorResult<Gameplay.Worker> previous, Gameplay.Worker worker, Entities.TrackMap map) {
            PlanContext context = new PlanContext();
            context.routeMap = map;
            context.planner = this;
            context.worker = worker;
            // In manual mode a MoveToTask that led here marks its target as unreachable for this
            // call. A TrackPiece switches off track work, a Rock switches off pickaxe work through
            // ironUnreachable, and a Barrel switches off axe work.
            if (!this.IsAutoMode) {
                if (previous is Presentation.MoveToTask) {
                    if ((previous as Presentation.MoveToTask).TargetObject() is Game.Terrain.TrackPiece) {
                        this.trackUnreachable = true;
                    } else if ((previous as Presentation.MoveToTask).TargetObject() is Gameplay.Rock) {
                        this.ironUnreachable = true;
                    } else if ((previous as Presentation.MoveToTask).TargetObject() is Gameplay.Barrel) {
                        this.treeUnreachable = true;
                    }
                }
                // The last reported error acts the same way, so a failure reported through
                // ReportError during the previous behavior disables the matching activity now.
                if (this.LastErrorReason == ErrorReason.NoTrackLaydownAccess) {
                    this.trackUnreachable = true;
                } else if (this.LastErrorReason == ErrorReason.NoTreeAccess) {
                    this.treeUnreachable = true;
                } else if (this.LastErrorReason == ErrorReason.NoIronAccess) {
                    this.ironUnreachable = true;
                }
            }
            // Captured once; later distance checks, the area query and the idle check all use this
            // value.
            Vector3 position = context.worker.WorldPosition;
            // Stored in a field, so FindControlledWorker, called later in this method, compares
            // units against this train.
            this.train = context.routeMap.TrackLocator(context.worker.Position2, context.worker);
            context.woodCount = 0;
            context.ironCount = 0;
            bool anyCrafting = false;
            context.hasCargoNeed = false;
            context.hasStoneCargoNeed = false;
            bool transformerHasWood = false;
            bool transformerHasStone = false;
            bool hasNeedyWagon = false;
            // The per-call wagon lists are members, so they are emptied here before the scan fills
            // them again.
            this.craftingWagons.Clear();
            this.readyCraftingWagons.Clear();
            this.activeCraftingWagons.Clear();
            this.stoneBoxWagons.Clear();
            this.woodBoxWagons.Clear();
            this.pickupWagons.Clear();
            this.dynamiteWagons.Clear();
            this.needyWagons.Clear();
            this.transformerWagons.Clear();
            context.carriedWagon = null;
            Wagons.SlotMachineWagon slotWagon = null;
            // Starting at infinity means the first releasable slot machine is always taken, and
            // each later one only if nearer.
            float slotDistance = float.PositiveInfinity;
            this.milkWagons.Clear();
            Wagons.BrakeWagon brakeWagon = null;
            int minBrake = int.MaxValue;
            Protocols.CommodityFlags milkFlags = Protocols.CommodityFlags.None;
            this.stoneWagons.Clear();
            this.woodWagons.Clear();
            if (this.train != null) {
                // Each wagon lands in at most one type category. Wrecked or blocked wagons skip
                // categorising but can still become carriedWagon or needy. Wagons the worker
                // cannot reach (CanReach with 30) skip the whole iteration, including the needy
                // check.
                foreach (Gameplay.WagonBase wagon in this.train.GetWagonList()) {
                    if (!wagon.IsWrecked() && !wagon.IsBlocked()) {
                        if (!Presentation.CarryToWagonBehavior.CanReach(context.routeMap, context.worker, wagon, 30)) {
                            continue;
                        }
                        // Transformers stay out of the fill-ratio lists, so a carried block
                        // reaches them only through the cargo-need path.
                        if (!(wagon is Wagons2.TransformerWagon)) {
                            if (wagon.CanAcceptKind(MaterialKind.Stone)) {
                                this.stoneWagons.Add(Effects.PairFactory.Create<float, Gameplay.WagonBase>(wagon.GetFillRatio(MaterialKind.Stone), wagon));
                            }
                            if (wagon.CanAcceptKind(MaterialKind.Wood)) {
                                this.woodWagons.Add(Effects.PairFactory.Create<float, Gameplay.WagonBase>(wagon.GetFillRatio(MaterialKind.Wood), wagon));
                            }
                        }
                        if (wagon is Wagons2.BoxWagon) {
                            Wagons2.BoxWagon box = wagon as Wagons2.BoxWagon;
                            if (box.CanAcceptKind(MaterialKind.Stone)) {
                                this.stoneBoxWagons.Add(box);
                            }
                            if (box.CanAcceptKind(MaterialKind.Wood)) {
                                this.woodBoxWagons.Add(box);
                            }
                            // Contents are summed over all box wagons. The totals decide which
                            // error is reported and which block kind TestRouteTile looks for in
                            // building mode.
                            context.woodCount += box.CountSecondary();
                            context.ironCount += box.CountPrimary();
                        } else if (wagon is Wagons2.CraftingWagon) {
                            Wagons2.CraftingWagon crafter = wagon as Wagons2.CraftingWagon;
                            // Only wagons with a next slot count as crafting wagons. A wagon
                            // crafting without a free slot lands only in activeCraftingWagons.
                            if (crafter.NextSlot() != null) {
                                this.craftingWagons.Add(crafter);
                                if (crafter.FillRatio() >= 1) {
                                    this.readyCraftingWagons.Add(crafter);
                                }
                            }
                            if (crafter.IsCrafting()) {
                                anyCrafting = true;
                                this.activeCraftingWagons.Add(crafter);
                            }
                        } else if (wagon is Wagons2.TransformerWagon) {
                            Wagons2.TransformerWagon transformer = wagon as Wagons2.TransformerWagon;
                            this.transformerWagons.Add(transformer);
                            // The |= forms collect over all transformers. Any one holding wood or
                            // stone sets the matching has-cargo flag, and any one accepting a kind
                            // sets the matching cargo need.
                            transformerHasWood |= transformer.HasCargoOfKind(MaterialKind.Wood);
                            transformerHasStone |= transformer.HasCargoOfKind(MaterialKind.Stone);
                            context.hasCargoNeed |= transformer.CanAcceptKind(MaterialKind.Wood);
                            context.hasStoneCargoNeed |= transformer.CanAcceptKind(MaterialKind.Stone);
                        } else {
                            // All other wagon types are tested against the concrete types below;
                            // BuffWagon is checked separately afterwards.
                            if (wagon is Wagons2.DynamiteWagon2) {
                                // A dynamite wagon with a selectable item is offered for pickup;
                                // otherwise a DynamiteWagon2 that accepts Stone becomes a delivery
                                // target.
                                if ((wagon as Wagons2.DynamiteWagon2).FindSelectable() != null) {
                                    this.pickupWagons.Add(wagon);
                                } else if ((wagon as Wagons2.DynamiteWagon2).CanAcceptKind(MaterialKind.Stone)) {
                                    this.dynamiteWagons.Add(wagon as Wagons2.DynamiteWagon2);
                                }
                            } else if (wagon is Wagons2.DynamiteWagon) {
                                if ((wagon as Wagons2.DynamiteWagon).FindSelectable() != null) {
                                    this.pickupWagons.Add(wagon);
                                }
                            } else if (wagon is Wagons.SlotMachineWagon) {
                                // TryRelease is called with (true, false, worker) as a test; the
                                // nearest wagon that passes is kept along with its distance.
                                if ((wagon as Wagons.SlotMachineWagon).TryRelease(true, false, context.worker)) {
                                    float distance = (wagon.WorldPosition - position).Length();
                                    if (distance < slotDistance) {
                                        slotDistance = distance;
                                        slotWagon = wagon as Wagons.SlotMachineWagon;
                                    }
                                }
                            } else if (wagon is Wagons.BrakeWagon) {
                                if ((wagon as Wagons.BrakeWagon).TryRelease(true, false, context.worker) && (wagon as Wagons.BrakeWagon).RemainingBrake() < minBrake) {
                                    brakeWagon = wagon as Wagons.BrakeWagon;
                                }
                            } else if (wagon is Wagons.MilkWagon) {
                                this.milkWagons.Add(wagon as Wagons.MilkWagon);
                                // Only milk wagons with progress of at least 2 add their active
                                // flags. Camel then sends an empty-handed worker to the first milk
                                // wagon, and Cow does so for a worker carrying a Rock or Barrel.
                                if ((wagon as Wagons.MilkWagon).GetProgressValue() >= 2f) {
                                    milkFlags |= (wagon as Wagons.MilkWagon).GetActiveFlags();
                                }
                            }
                            if (wagon is Wagons.BuffWagon) {
                                context.carriedWagon = wagon as Wagons.BuffWagon;
                            }
                        }
                    }
                    // This also runs for blocked wagons, so any reachable, non-wrecked BuffWagon
                    // becomes carriedWagon, and the last one in wagon order wins.
                    if (!wagon.IsWrecked() && wagon is Wagons.BuffWagon) {
                        context.carriedWagon = wagon as Wagons.BuffWagon;
                    }
                    // Operator precedence reads this as blocked, or an overheating or tank wagon
                    // whose heat is at or above its limit. Only blocked wagons set hasNeedyWagon,
                    // which later adds the aim bonus to bucket tasks.
                    if (wagon.IsBlocked() || (wagon is Wagons.OverheatingWagon || wagon is Wagons2.TankWagon) && wagon.GetHeat() >= this.GetHeatLimit(wagon)) {
                        this.needyWagons.Add(wagon);
                        if (wagon.IsBlocked()) {
                            hasNeedyWagon = true;
                        }
                    }
                }
            }
            // Sorted ascending by fill ratio, so First() is the emptiest wagon of each kind;
            // CompareWagonPairs decides ties.
            this.stoneWagons.Sort(this.CompareWagonPairs);
            this.woodWagons.Sort(this.CompareWagonPairs);
            // The flags cross over: wantsIron is true when a box wagon accepts Wood, and wantsWood
            // when one accepts Stone. hasTrackNeed and hasWaterNeed mean some non-transformer
            // wagon accepts Wood or Stone.
            context.wantsIron = this.woodBoxWagons.Count > 0;
            context.wantsWood = this.stoneBoxWagons.Count > 0;
            context.hasTrackNeed = this.woodWagons.Count > 0;
            context.hasWaterNeed = this.stoneWagons.Count > 0;
            bool hasCraftingWagons = this.craftingWagons.Count > 0;
            // The chain comes from a fresh TrackLocator call rather than from this.train. Its last
            // element is the end of the laid track, which many branches below use.
            context.trackChain = context.routeMap.GetTrackChain(context.routeMap.TrackLocator(context.worker.Position2, context.worker), null);
            // The auto-mode mapping is: RailFocus gives axe work, WaterFocus pickaxe, BucketFocus
            // buckets, BridgeFocus water, IronFocus rock and CarryFocus cargo. DynamiteFocus gives
            // dynamite, RailAndWater building and track, WoodAndRail building, and AxeAndRail
            // track. The manual override below does not touch wantsRock.
            context.wantsAxe = this.IsMode(WorkMode.RailFocus);
            context.wantsPickaxe = this.IsMode(WorkMode.WaterFocus);
            context.wantsBridge = this.IsMode(WorkMode.BucketFocus);
            context.wantsBuilding = this.IsMode(WorkMode.RailAndWater) || this.IsMode(WorkMode.WoodAndRail);
            context.wantsTrack = this.IsMode(WorkMode.AxeAndRail) || this.IsMode(WorkMode.RailAndWater);
            context.wantsWater = this.IsMode(WorkMode.BridgeFocus);
            context.wantsRock = this.IsMode(WorkMode.IronFocus);
            context.wantsCargo = this.IsMode(WorkMode.CarryFocus);
            context.wantsDynamite = this.IsMode(WorkMode.DynamiteFocus);
            // Manual mode replaces the mapping. Bucket, cargo and dynamite work are always on;
            // axe, pickaxe, track and building work are on unless the matching unreachable flag
            // was set this call. wantsWater here only mirrors bridgeSkipped and is recomputed
            // after UpdateTrackPlan.
            if (!this.IsAutoMode) {
                context.wantsAxe = !this.treeUnreachable;
                context.wantsPickaxe = !this.ironUnreachable;
                context.wantsWater = !this.bridgeSkipped;
                context.wantsBridge = true;
                context.wantsBuilding = !this.trackUnreachable;
                context.wantsTrack = !this.trackUnreachable;
                context.wantsCargo = true;
                context.wantsDynamite = true;
            }
            // The carried item selects the branch below. Null means the worker is empty-handed and
            // searches for something to fetch.
            context.targetObject = context.worker.GetCarriedItem();
            Presentation.BehaviorResult<Gameplay.Worker> behavior = null;
            // Computed before any branch because the score-screen emote, the reversed-train chase
            // and the bucket branch all need it.
            Gameplay.Worker controlledWorker = this.FindControlledWorker(context.routeMap);
            // While ZoomLevel is above zero, the worker only emotes at the score-screen buttons. The
            // behavior is dropped when the continue or lobby button is not near the view centre
            // (0.9).
            if (Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f) {
                this.LastErrorReason = ErrorReason.None;
                Presentation.EmoteTask emote = new Presentation.EmoteTask();
                behavior = emote;
                Effects.LevelBase level = context.worker.GetComponent<Effects.LevelBase>();
                if (level is Components.EndlessRougeScene) {
                    Screens.StandScreen stand = (level as Components.EndlessRougeScene).GetScoreboard();
                    if (!Entities.TrackMap.IsNearCenter(stand.GetContinueButton().GetPosition(), 0.9f)) {
                        behavior = null;
                    }
                    emote.AddBubble(stand.GetContinueButton());
                    emote.AddBubble(stand.GetSaveButton());
                    emote.AddItems(stand.GetPieces());
                    emote.SetItemStore(stand);
                } else if (level is Screens.SandboxScreen) {
                    Screens.Station station = (level as Screens.SandboxScreen).GetEvaluator();
                    if (!Entities.TrackMap.IsNearCenter(station.GetLobbyHint().GetPosition(), 0.9f)) {
                        behavior = null;
                    }
                    emote.AddBubble(station.GetContinueHint());
                    emote.AddBubble(station.GetLobbyHint());
                }
                // With no controlled worker, the emote task is also sent to bubble 0.
                if (controlledWorker == null) {
                    emote.MoveToBubble(context.routeMap, context.worker, 0);
                }
            } else {
                PlanStep step = new PlanStep();
                step.context = context;
                // A reversed train ends normal planning, and the score picks the emote: 150 gives
                // "GG", 50 "Surprised", 10 "Sad". At 0 or below the worker chases the controlled
                // worker on its first update and otherwise waits 2 seconds. These returns skip the
                // fallback reporter and the flag reset at the end.
                if (this.train.IsReversed()) {
                    string emoteName = "Sad";
                    float score = Effects.LevelBase.ComputeScore(step.context.routeMap, this.train);
                    if (score >= 100f) {
                        emoteName = "GG";
                    } else if (score >= 20f) {
                        emoteName = "Surprised";
                    } else if (score > 0f) {
                        emoteName = "Sad";
                    } else {
                        if (step.context.worker.GetFirstUpdate()) {
                            this.SetBehavior(new Presentation.AngryChaseBehavior(controlledWorker));
                            return;
                        }
                        this.SetBehavior(new TimedWaitBehavior(2f));
                        return;
                    }
                    // After a positive score the emote is shown and the worker waits 10 seconds.
                    step.context.worker.ShowEmote(emoteName);
                    this.SetBehavior(new TimedWaitBehavior(10f));
                    return;
                }
                // These focus modes bypass planning entirely and clear the error reason.
                if (this.IsMode(WorkMode.PickaxeFocus)) {
                    this.LastErrorReason = ErrorReason.None;
                    this.SetBehavior(new Presentation.ThinkBehavior());
                    return;
                } else if (this.IsMode(WorkMode.ShovelFocus)) {
                    this.LastErrorReason = ErrorReason.None;
                    this.SetBehavior(new Presentation.HeartEyesBehavior());
                    return;
                } else if (!Contracts.BiomeExtensions.IsNatural(this.train.GetTrainClass()) && step.context.worker.GetBreathSeconds() < 9f) {
                    this.SetBehavior(new Presentation.ShieldGuardBehavior());
                    return;
                } else if (this.train.GetTrainClass() == Contracts.Kind.Option8) {
                    if (step.context.targetObject != null) {
                        this.SetBehavior(new Presentation.MoveToTask());
                        return;
                    }
                    this.SetBehavior(new Presentation.FollowFirstUnitBehavior());
                    return;
                } else {
                    // Runs on every call that gets this far, idle turns included, so layTiles, the
                    // bridge sets and the route are current before the checks below.
                    this.UpdateTrackPlan(step.context.routeMap, this.train, step.context.worker, step.context.trackChain, step.context.wantsTrack);
                    // After a skip, the flag is consumed and wantsWater stays false from above.
                    // Otherwise bridge work is wanted only if a bridge site is reachable, and a
                    // failed test sets bridgeSkipped for the next call.
                    if (!this.IsAutoMode) {
                        if (this.bridgeSkipped) {
                            this.bridgeSkipped = false;
                        } else {
                            step.context.wantsWater = this.HasReachableBridgeSite(step.context.routeMap, step.context.worker);
                            if (!step.context.wantsWater) {
                                this.bridgeSkipped = true;
                            }
                        }
                    }
                    // Idle turn: the worker walks to the engine when it is not near the view
                    // centre (0.95), otherwise it waits briefly. idleTurn is then set so the next
                    // call plans work. In auto Neutral every call takes this branch.
                    if (!this.idleTurn || this.IsAutoMode && this.IsMode(WorkMode.Neutral)) {
                        if (!Entities.TrackMap.IsNearCenter(position, 0.95f)) {
                            this.SetBehavior(new Presentation.MoveToEngineTask());
                        } else {
                            this.SetBehavior(new TimedWaitBehavior());
                        }
                        this.idleTurn = true;
                        return;
                    }
                    this.idleTurn = false;
                    step.needsSlowRoute = false;
                    // A slow route is needed when the active building's parent is an IAffected and
                    // the building is off the view centre (0.8) or more than 4 units from the
                    // track end (16 is 4 squared). It lets TestRouteTile accept buckets and
                    // prevents the auto wait for water below.
                    if (step.context.routeMap.GetActiveBuilding() != null && step.context.routeMap.GetActiveBuilding().Parent is Statistics.IAffected) {
                        step.needsSlowRoute = !Entities.TrackMap.IsNearCenter(step.context.routeMap.GetActiveBuilding().WorldPosition, 0.8f);
                        if (step.context.trackChain.Count > 0) {
                            if ((step.context.routeMap.GetActiveBuilding().WorldPosition - step.context.trackChain[step.context.trackChain.Count - 1].WorldPosition).LengthSquared() > 16f) {
                                step.needsSlowRoute = true;
                            }
                        }
                    }
                    bool nearTrackEnd = false;
                    // With track work wanted and crafting wagons present, a short chain counts as
                    // near its end: at most 6 pieces in auto mode and 12 in manual. A chain of 8
                    // qualifies only in manual mode.
                    if (step.context.wantsTrack) {
                        if (step.context.trackChain.Count <= (this.IsAutoMode ? 6 : 12) && this.craftingWagons.Count > 0) {
                            nearTrackEnd = true;
                        }
                    }
                    // From here the branches run in priority order: bolts on the route; a
                    // releasable slot machine within 5 units; a Camel-flagged milk wagon when the
                    // worker lacks a speed boost; a brake wagon when the chain has at most 2
                    // pieces; then the empty-handed search.
                    if (this.boltTiles.Count > 0) {
                        behavior = new Presentation.BoltTargetBehavior(this.boltTiles);
                    } else if (step.context.wantsCargo && slotWagon != null && slotDistance < 5f) {
                        behavior = new Presentation.WagonTrackBehavior(slotWagon);
                    } else if (step.context.wantsCargo && !step.context.worker.HasSpeedBoost() && this.milkWagons.Count > 0 && (milkFlags & Protocols.CommodityFlags.Camel) != 0) {
                        behavior = new Presentation.WagonTrackBehavior(this.milkWagons[0]);
                    } else if (step.context.wantsCargo && brakeWagon != null && step.context.trackChain.Count <= 2) {
                        behavior = new Presentation.WagonTrackBehavior(brakeWagon);
                    } else if (step.context.targetObject == null) {
                        // Empty-handed search. Occupied tiles and visible creatures near the
                        // worker are recorded first, because the cost callback and TestRouteTile
                        // read them.
                        ResourceRouteSearch search = new ResourceRouteSearch();
                        search.step = step;
                        search.tileSet = search.step.context.routeMap.GetOccupiedTiles(search.step.context.worker);
                        search.tileObjects = new Dictionary<Discord.GridPoint2, Gameplay.Creature>(DelegateEqualityComparer<Discord.GridPoint2>.Default());
                        LinkedList<Vector3> path;
                        // The area is centred on the worker and spans twice searchRadius each way,
                        // so 10 gives 20 by 20.
                        App.Contracts.AreaQuery area = new App.Contracts.AreaQuery(new Vector2(search.step.context.worker.WorldPosition.X, position.Y), 2f * this.searchRadius, 2f * this.searchRadius);
                        search.step.context.routeMap.Query(new Func<Layout.IEntity, bool>(search.RecordResourceTile), ref area);
                        search.foundObject = null;
                        path = null;
                        // If the next lay tile is a junction, the worker first walks to the track
                        // there, searching with a limit of 25.
                        if (search.step.context.wantsTrack && this.layTiles.Count > 0 && search.step.context.routeMap.IsJunction(this.layTiles[0])) {
                            path = search.step.context.routeMap.Pathfinder.FindPathWithinLimit(search.step.context.worker, search.step.context.worker.WorldPosition, search.step.context.routeMap.GetTileCenter(this.layTiles[0]), null, 1, 25, true);
                            if (path != null) {
                                behavior = new Presentation.WalkAlongPathTask(path, search.step.context.routeMap.GetTrackAt(this.layTiles[0]));
                            }
                        }
                        // Near the track end, the worker compares squared distances to the nearest
                        // crafting wagon and to the nearest loose track piece found with maxSteps
                        // 30. A crafter at 9 and a piece at 16 means fetching layTiles.Count
                        // pieces from the crafter; the reverse means walking to the piece. Equal
                        // distances fall back to an active crafter when the chain has at most 3
                        // pieces; otherwise the error is recorded.
                        if (behavior == null && search.step.context.wantsTrack) {
                            if (nearTrackEnd && this.layTiles.Count > 0) {
                                path = this.FindPathToSuggestion(search.tileSet, search.step.context.trackChain, search.step.context.routeMap, search.step.context.worker, out search.foundObject, 30);
                                float craftDistance = float.PositiveInfinity;
                                float suggestionDistance = (search.foundObject != null) ? (search.foundObject.WorldPosition - search.step.context.worker.WorldPosition).LengthSquared() : float.PositiveInfinity;
                                Wagons2.CraftingWagon closestCrafter = null;
                                if (this.craftingWagons.Count > 0) {
                                    closestCrafter = this.FindClosest<Wagons2.CraftingWagon>(search.step.context.worker, this.craftingWagons);
                                    craftDistance = (closestCrafter.WorldPosition - search.step.context.worker.WorldPosition).LengthSquared();
                                }
                                if (craftDistance < suggestionDistance) {
                                    behavior = new Presentation.PickupFromWagonTask(closestCrafter, this.layTiles.Count);
                                } else if (craftDistance > suggestionDistance && path != null) {
                                    behavior = new Presentation.WalkAlongPathTask(path, search.foundObject);
                                } else if (anyCrafting && search.step.context.trackChain.Count <= 3) {
                                    behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Wagons2.CraftingWagon>(search.step.context.worker, this.activeCraftingWagons), 1);
                                } else {
                                    this.LastErrorReason = ErrorReason.NoTrackAccess;
                                }
                            }
                        }
                        if (behavior == null) {
                            // Bucket work while the active building's parent is a BuffWagon: the
                            // worker picks up from carriedWagon (2) when the building is unfilled
                            // on a natural train class, or when carriedWagon is full. Otherwise it
                            // waits. Both cases return at once.
                            if (search.step.context.wantsBridge) {
                                if (search.step.context.carriedWagon != null && search.step.context.routeMap.GetActiveBuilding() != null && search.step.context.routeMap.GetActiveBuilding().Parent is Wagons.BuffWagon) {
                                    if (!search.step.context.routeMap.GetActiveBuilding().IsFilled() && Contracts.BiomeExtensions.IsNatural(this.train.GetTrainClass()) || search.step.context.carriedWagon.IsFull()) {
                                        behavior = new Presentation.PickupFromWagonTask(search.step.context.carriedWagon, 2);
                                        this.SetBehavior(behavior);
                                        return;
                                    } else {
                                        this.LastErrorReason = ErrorReason.WaitingForWagonNeedingWater;
                                        behavior = new TimedWaitBehavior();
                                        this.SetBehavior(behavior);
                                        return;
                                    }
                                } else if (this.IsAutoMode && search.step.context.carriedWagon == null && !search.step.needsSlowRoute && this.needyWagons.Count <= 0) {
                                    // In auto mode with no buff wagon, no slow route and no needy
                                    // wagon, the worker waits unless an active building exists
                                    // that is not yet filled.
                                    if (!(search.step.context.routeMap.GetActiveBuilding() != null) || search.step.context.routeMap.GetActiveBuilding().IsFilled()) {
                                        this.LastErrorReason = ErrorReason.WaitingForWagonNeedingWater;
                                        behavior = new TimedWaitBehavior();
                                        this.SetBehavior(behavior);
                                        return;
                                    }
                                }
                            }
                            // General search: a path of up to 45 steps to a tile that
                            // TestRouteTile accepts. Each test writes foundObject, and that object
                            // becomes the target once a path is found and it lies inside the view.
                            path = search.step.context.routeMap.Pathfinder.FindPathToPredicate(search.step.context.worker, search.step.context.worker.WorldPosition, new Func<Discord.GridPoint2, bool>(search.TestRouteTile), new Func<Discord.GridPoint2, Discord.GridPoint2, float>(search.CostRouteTile), 45, -1, true);
                            if (path != null && Entities.TrackMap.IsInsideView(search.foundObject.WorldPosition)) {
                                // A creature target is ridden; any other target is walked to.
                                if (search.foundObject is Gameplay.Creature) {
                                    behavior = new Presentation.RideTask(path, search.foundObject as Gameplay.Creature);
                                } else {
                                    behavior = new Presentation.WalkAlongPathTask(path, search.foundObject);
                                }
                            } else if ((((search.step.context.wantsBuilding | search.step.context.wantsCargo) && this.CanReachTrack(search.step.context.worker, search.step.context.routeMap, search.step.context.trackChain.Last())) | search.step.context.wantsTrack) & hasCraftingWagons) {
                                // With crafting wagons present, the worker fetches layTiles.Count
                                // pieces from the nearest one when track work is wanted. It also
                                // does so when building or cargo work is wanted and the last chain
                                // track is reachable. Thanks to the &&, CanReachTrack runs only
                                // for building or cargo work.
                                behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Wagons2.CraftingWagon>(search.step.context.worker, this.craftingWagons), this.layTiles.Count);
                            } else if (search.step.context.wantsDynamite && this.pickupWagons.Count > 0) {
                                behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Gameplay.WagonBase>(search.step.context.worker, this.pickupWagons), 2);
                            } else {
                                // Nothing was found. Each wanted activity in turn overwrites
                                // LastErrorReason, so the last matching check in this sequence
                                // decides the reason. A behavior found further below clears it
                                // again at the end.
                                if (search.step.context.wantsPickaxe) {
                                    this.LastErrorReason = ErrorReason.NoPickaxeAccess;
                                }
                                if (search.step.context.wantsAxe) {
                                    this.LastErrorReason = ErrorReason.NoAxeAccess;
                                }
                                if (search.step.context.wantsBridge) {
                                    this.LastErrorReason = ErrorReason.NoBucketAccess;
                                }
                                if (search.step.context.wantsDynamite) {
                                    this.LastErrorReason = ErrorReason.NoDynamiteAccess;
                                }
                                if (search.step.context.wantsBuilding) {
                                    // The building reason depends on the box wagons. With none
                                    // accepting anything it is BoxWagonNeedsNoRessources; with
                                    // only wood counted, NoIronAccess; with only iron counted,
                                    // NoWoodAccess; otherwise NoCommodityAccess. When track work
                                    // is wanted and crafting is under way, it becomes
                                    // WaitingForTracksBeingCrafted instead.
                                    if (!search.step.context.wantsWood && !search.step.context.wantsIron) {
                                        this.LastErrorReason = ErrorReason.BoxWagonNeedsNoRessources;
                                    } else if (search.step.context.ironCount == 0 && search.step.context.woodCount > 0) {
                                        this.LastErrorReason = ErrorReason.NoIronAccess;
                                    } else if (search.step.context.woodCount == 0 && search.step.context.ironCount > 0) {
                                        this.LastErrorReason = ErrorReason.NoWoodAccess;
                                    } else {
                                        this.LastErrorReason = ErrorReason.NoCommodityAccess;
                                    }
                                    if (search.step.context.wantsTrack && anyCrafting) {
                                        this.LastErrorReason = ErrorReason.WaitingForTracksBeingCrafted;
                                    }
                                }
                                if (search.step.context.wantsWater && this.woodBridgeTiles.Count > 0) {
                                    this.LastErrorReason = ErrorReason.NoWoodAccess;
                                }
                                if (search.step.context.wantsWater && this.stoneBridgeTiles.Count > 0) {
                                    this.LastErrorReason = ErrorReason.NoIronAccess;
                                }
                                // With bridge work wanted but no bridge tiles, the reason is the
                                // missing ping line if there is none. Otherwise it names the block
                                // kind the train class needs: wood when walkable, iron otherwise.
                                if (search.step.context.wantsWater && this.woodBridgeTiles.Count == 0 && this.stoneBridgeTiles.Count == 0) {
                                    if (this.pingLine == null) {
                                        this.LastErrorReason = ErrorReason.PingRequiredButMissing;
                                    } else if (Contracts.BiomeExtensions.IsWalkable(this.train.GetTrainClass())) {
                                        this.LastErrorReason = ErrorReason.NoWoodAccess;
                                    } else {
                                        this.LastErrorReason = ErrorReason.NoIronAccess;
                                    }
                                }
                                // Cargo or track work first empties a transformer holding the kind
                                // the wagons need; the has-cargo flag guarantees the filtered list
                                // has at least one wagon. Otherwise the worker walks to a distant
                                // track piece or block found by FindPathToResource.
                                if (search.step.context.wantsCargo || search.step.context.wantsTrack) {
                                    if (search.step.context.hasTrackNeed && transformerHasWood) {
                                        // Each predicate is created on first use and cached in a
                                        // CargoFilters static field.
                                        behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Wagons2.TransformerWagon>(search.step.context.worker, this.transformerWagons.FindAll(CargoFilters.PriorityCargoPredicate ?? (CargoFilters.PriorityCargoPredicate = new Predicate<Wagons2.TransformerWagon>(CargoFilters.Instance.IsPriorityCargo)))), MaterialKind.Wood);
                                    } else if (search.step.context.hasWaterNeed && transformerHasStone) {
                                        behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Wagons2.TransformerWagon>(search.step.context.worker, this.transformerWagons.FindAll(CargoFilters.StandardCargoPredicate ?? (CargoFilters.StandardCargoPredicate = new Predicate<Wagons2.TransformerWagon>(CargoFilters.Instance.IsStandardCargo)))), MaterialKind.Stone);
                                    } else {
                                        path = this.FindPathToResource(search.tileSet, search.step.context.trackChain, search.step.context.routeMap, search.step.context.worker, out search.foundObject, this.train, this.resourceRange, 30);
                                        if (path != null) {
                                            behavior = new Presentation.WalkAlongPathTask(path, search.foundObject);
                                        } else {
                                            this.LastErrorReason = ErrorReason.NoCommodityAccess;
                                        }
                                    }
                                } else if (search.step.context.wantsBuilding) {
                                    // Building work follows the same pattern with crossed kinds:
                                    // wood from a transformer when a box wagon accepts Wood, stone
                                    // when one accepts Stone.
                                    if (search.step.context.wantsIron && transformerHasWood) {
                                        behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Wagons2.TransformerWagon>(search.step.context.worker, this.transformerWagons.FindAll(CargoFilters.PriorityBufferPredicate ?? (CargoFilters.PriorityBufferPredicate = new Predicate<Wagons2.TransformerWagon>(CargoFilters.Instance.IsPriorityBuffer)))), MaterialKind.Wood);
                                    } else if (search.step.context.wantsWood && transformerHasStone) {
                                        behavior = new Presentation.PickupFromWagonTask(this.FindClosest<Wagons2.TransformerWagon>(search.step.context.worker, this.transformerWagons.FindAll(CargoFilters.StandardBufferPredicate ?? (CargoFilters.StandardBufferPredicate = new Predicate<Wagons2.TransformerWagon>(CargoFilters.Instance.IsStandardBuffer)))), MaterialKind.Stone);
                                    } else {
                                        path = this.FindPathToResource(search.tileSet, search.step.context.trackChain, search.step.context.routeMap, search.step.context.worker, out search.foundObject, this.train, this.resourceRange, 30);
                                        if (path != null) {
                                            behavior = new Presentation.WalkAlongPathTask(path, search.foundObject);
                                        } else {
                                            this.LastErrorReason = ErrorReason.NoCommodityAccess;
                                        }
                                    }
                                }
                            }
                        }
                    } else if (step.context.targetObject is Game.Terrain.MaterialBlock && (step.context.wantsBuilding | step.context.wantsWater | step.context.wantsCargo)) {
                        // Carrying a block: first look within 4 steps for a block that the carried
                        // one Accepts, given the worker's carry capacity, and walk to it.
                        BridgeRouteSearch bridgeSearch = new BridgeRouteSearch();
                        bridgeSearch.step = step;
                        bridgeSearch.bridgeObject = null;
                        LinkedList<Vector3> bridgePath = bridgeSearch.step.context.routeMap.Pathfinder.FindPathToPredicate(bridgeSearch.step.context.worker, bridgeSearch.step.context.worker.WorldPosition, new Func<Discord.GridPoint2, bool>(bridgeSearch.TestBridgeTile), null, 4, -1, true);
                        Game.Terrain.MaterialBlock heldBlock = (Game.Terrain.MaterialBlock)bridgeSearch.step.context.targetObject;
                        if (bridgePath != null) {
                            behavior = new Presentation.WalkAlongPathTask(bridgePath, bridgeSearch.bridgeObject);
                        } else if (bridgeSearch.step.context.wantsWater) {
                            // Without recorded bridge tiles, the worker builds with null tiles
                            // only when its block suits the train class: wood when walkable, stone
                            // otherwise. With tiles, it builds on the set matching the block kind.
                            // A mismatch leaves it with a plain MoveToTask.
                            if (this.woodBridgeTiles.Count == 0 && this.stoneBridgeTiles.Count == 0) {
                                if (this.pingLine == null) {
                                    this.LastErrorReason = ErrorReason.PingRequiredButMissing;
                                } else {
                                    bool walkable = Contracts.BiomeExtensions.IsWalkable(this.train.GetTrainClass());
                                    if (walkable && heldBlock.GetKind() == MaterialKind.Wood) {
                                        behavior = new Presentation.BridgeBuildBehavior(this, null);
                                    } else if (!walkable && heldBlock.GetKind() == MaterialKind.Stone) {
                                        behavior = new Presentation.BridgeBuildBehavior(this, null);
                                    } else {
                                        behavior = new Presentation.MoveToTask();
                                        this.LastErrorReason = ErrorReason.NoBridgePlacementSuggestions;
                                    }
                                }
                            } else if (this.woodBridgeTiles.Count > 0 && heldBlock.GetKind() == MaterialKind.Wood) {
                                behavior = new Presentation.BridgeBuildBehavior(this, this.woodBridgeTiles);
                            } else if (this.stoneBridgeTiles.Count > 0 && heldBlock.GetKind() == MaterialKind.Stone) {
                                behavior = new Presentation.BridgeBuildBehavior(this, this.stoneBridgeTiles);
                            } else {
                                behavior = new Presentation.MoveToTask();
                            }
                        } else {
                            // For building work, a wood block goes to the nearest box wagon
                            // accepting Wood when wantsIron is set, and a stone block to one
                            // accepting Stone when wantsWood is set. Failing that, and always in
                            // cargo mode, it goes to the emptiest wagon of the block's kind.
                            CargoTargetFilter cargoFilter = new CargoTargetFilter();
                            cargoFilter.cargoKind = heldBlock;
                            Gameplay.WagonBase targetWagon = null;
                            if (bridgeSearch.step.context.wantsBuilding) {
                                if (cargoFilter.cargoKind.GetKind() == MaterialKind.Wood && bridgeSearch.step.context.wantsIron) {
                                    targetWagon = this.FindClosest<Wagons2.BoxWagon>(bridgeSearch.step.context.worker, this.woodBoxWagons);
                                } else if (cargoFilter.cargoKind.GetKind() == MaterialKind.Stone && bridgeSearch.step.context.wantsWood) {
                                    targetWagon = this.FindClosest<Wagons2.BoxWagon>(bridgeSearch.step.context.worker, this.stoneBoxWagons);
                                }
                                if (targetWagon == null) {
                                    if (cargoFilter.cargoKind.GetKind() == MaterialKind.Wood && this.woodWagons.Count > 0) {
                                        targetWagon = this.woodWagons.First().Second;
                                    } else if (cargoFilter.cargoKind.GetKind() == MaterialKind.Stone && this.stoneWagons.Count > 0) {
                                        targetWagon = this.stoneWagons.First().Second;
                                    }
                                }
                            } else if (cargoFilter.cargoKind.GetKind() == MaterialKind.Wood && this.woodWagons.Count > 0) {
                                targetWagon = this.woodWagons.First().Second;
                            } else if (cargoFilter.cargoKind.GetKind() == MaterialKind.Stone && this.stoneWagons.Count > 0) {
                                targetWagon = this.stoneWagons.First().Second;
                            }
                            if (targetWagon != null) {
                                // In cargo mode a non-box target takes only 1 item when a box
                                // wagon also accepts that kind; otherwise the limit is
                                // int.MaxValue.
                                int carryLimit = int.MaxValue;
                                if (bridgeSearch.step.context.wantsCargo && !(targetWagon is Wagons2.BoxWagon)) {
                                    if (cargoFilter.cargoKind.GetKind() == MaterialKind.Wood && bridgeSearch.step.context.wantsIron) {
                                        carryLimit = 1;
                                    } else if (cargoFilter.cargoKind.GetKind() == MaterialKind.Stone && bridgeSearch.step.context.wantsWood) {
                                        carryLimit = 1;
                                    }
                                }
                                behavior = new Presentation.CarryToWagonBehavior(bridgeSearch.step.context.worker.GetCarriedItem(), targetWagon, carryLimit);
                            } else if (bridgeSearch.step.context.hasStoneCargoNeed && cargoFilter.cargoKind.GetKind() == MaterialKind.Stone || bridgeSearch.step.context.hasCargoNeed && cargoFilter.cargoKind.GetKind() == MaterialKind.Wood) {
                                // With no wagon for the kind, a transformer that accepts it takes
                                // the block. && binds before ||, so each need is paired with its
                                // kind, and that need flag ensures the filtered list is not empty.
                                behavior = new Presentation.CarryToWagonBehavior(bridgeSearch.step.context.worker.GetCarriedItem(), this.FindClosest<Wagons2.TransformerWagon>(bridgeSearch.step.context.worker, this.transformerWagons.FindAll(new Predicate<Wagons2.TransformerWagon>(cargoFilter.MatchesCargoTarget))));
                            } else if ((cargoFilter.cargoKind.WorldPosition - this.train.GetHeadPosition()).LengthSquared() >= this.resourceRange * this.resourceRange) {
                                // No taker: a block at least resourceRange from the train head
                                // (squared distance 100 or more) sends the worker to the head
                                // tile; nearer blocks get a plain MoveToTask.
                                behavior = new Presentation.MoveToTask(Entities.TrackMap.ToTile(this.train.GetHeadPosition()));
                            } else {
                                behavior = new Presentation.MoveToTask();
                            }
                        }
                    } else if (step.context.wantsDynamite && step.context.targetObject is Game.Terrain.MaterialBlock && (step.context.targetObject as Game.Terrain.MaterialBlock).GetKind() == MaterialKind.Stone && this.dynamiteWagons.Count > 0) {
                        // Stone blocks go to the nearest DynamiteWagon2 that accepts Stone when
                        // dynamite work is on.
                        Wagons2.DynamiteWagon2 dynamiteWagon = this.FindClosest<Wagons2.DynamiteWagon2>(step.context.worker, this.dynamiteWagons);
                        behavior = new Presentation.CarryToWagonBehavior(step.context.worker.GetCarriedItem(), dynamiteWagon);
                    } else if (step.context.targetObject is Gameplay.Rock && step.context.wantsPickaxe) {
                        // Carrying a Rock with pickaxe work on: a Cow-flagged milk wagon takes
                        // priority when the worker has no speed boost; otherwise the worker chops
                        // the recorded rock tiles. The Barrel case below mirrors this with tree
                        // tiles.
                        if (!step.context.worker.HasSpeedBoost() && this.milkWagons.Count > 0 && (milkFlags & Protocols.CommodityFlags.Cow) != 0) {
                            behavior = new Presentation.WagonTrackBehavior(this.milkWagons[0]);
                        } else {
                            behavior = new Presentation.ChopTask(this, this.rockTiles);
                        }
                    } else if (step.context.targetObject is Gameplay.Barrel && step.context.wantsAxe) {
                        if (!step.context.worker.HasSpeedBoost() && this.milkWagons.Count > 0 && (milkFlags & Protocols.CommodityFlags.Cow) != 0) {
                            behavior = new Presentation.WagonTrackBehavior(this.milkWagons[0]);
                        } else {
                            behavior = new Presentation.ChopTask(this, this.treeTiles);
                        }
                    } else if (step.context.wantsRock && (step.context.targetObject is Gameplay.Rock || step.context.targetObject is Gameplay.Barrel)) {
                        behavior = new Presentation.NpcSeekBehavior(this);
                    } else if (step.context.targetObject is Gameplay.Breakable && step.context.wantsBridge) {
                        // A bucket on a natural layer is filled or delivered when there is no buff
                        // wagon, some wagon is needy, or the bucket is empty. A filled bucket goes
                        // to the nearest needy wagon, with an aim bonus if any wagon is blocked.
                        // With no needy wagon, the worker moves to the end of the track.
                        Gameplay.Breakable bucket = (Gameplay.Breakable)step.context.targetObject;
                        if (Contracts.BiomeExtensions.IsNatural(bucket.GetLayer()) && (step.context.carriedWagon == null || this.needyWagons.Count != 0 || !bucket.IsFilled())) {
                            if (bucket.IsFilled()) {
                                if (this.needyWagons.Count > 0) {
                                    behavior = new Presentation.CarryItemTask(step.context.worker.GetCarriedItem(), this.FindClosest<Gameplay.WagonBase>(step.context.worker, this.needyWagons));
                                    if (hasNeedyWagon) {
                                        ((Presentation.CarryItemTask)behavior).hasAimBonus = true;
                                    }
                                } else if (this.IsAutoMode) {
                                    behavior = new Presentation.MoveToTask(Entities.TrackMap.ToTile(step.context.trackChain[step.context.trackChain.Count - 1].WorldPosition));
                                    this.LastErrorReason = ErrorReason.WaitingForWagonNeedingWater;
                                } else {
                                    behavior = new Presentation.MoveToTask(Entities.TrackMap.ToTile(step.context.trackChain[step.context.trackChain.Count - 1].WorldPosition));
                                }
                            } else {
                                behavior = new Presentation.WaterFillBehavior();
                                if (hasNeedyWagon) {
                                    ((Presentation.WaterFillBehavior)behavior).hasAimBonus = true;
                                }
                            }
                        } else if (controlledWorker != null) {
                            // Otherwise the worker stays near the controlled worker. With a ready
                            // buff wagon it moves closer once farther than PulseRadius minus
                            // RetryDelay, so a radius of 6 gives 4.5. An unready buff wagon
                            // receives the bucket. With no buff wagon, the bucket's shield
                            // strength minus RetryDelay is the limit.
                            if (step.context.carriedWagon != null) {
                                if (step.context.carriedWagon.IsReady()) {
                                    if ((step.context.worker.WorldPosition - controlledWorker.WorldPosition).Length() > step.context.carriedWagon.PulseRadius() - RetryDelay) {
                                        behavior = new Presentation.MoveToNearestTask();
                                    }
                                } else {
                                    behavior = new Presentation.CarryToWagonBehavior(step.context.targetObject, step.context.carriedWagon);
                                }
                            } else if ((step.context.worker.WorldPosition - controlledWorker.WorldPosition).Length() > bucket.GetShieldStrength() - RetryDelay) {
                                behavior = new Presentation.MoveToNearestTask();
                            }
                        }
                    } else if (step.context.targetObject is Gameplay.Dynamite) {
                        behavior = new Presentation.DynamiteTask(this);
                    } else if (step.context.targetObject is Gameplay.Creature) {
                        // A carried creature goes to the nearest milk wagon; with none, the worker
                        // just moves.
                        if (this.milkWagons.Count > 0) {
                            behavior = new Presentation.CarryToWagonBehavior(step.context.targetObject, this.FindClosest<Wagons.MilkWagon>(step.context.worker, this.milkWagons));
                        } else {
                            behavior = new Presentation.MoveToTask();
                        }
                    } else if (step.context.targetObject is Game.Terrain.TrackPiece && step.context.wantsTrack) {
                        // Carrying track with track work on: a junction at the next lay tile sends
                        // the worker to the last chain tile; otherwise it lays from trackStartTile
                        // to layTiles[0].
                        if (this.layTiles.Count > 0) {
                            if (step.context.routeMap.IsJunction(this.layTiles[0])) {
                                behavior = new Presentation.MoveToTask(Entities.TrackMap.ToTile(step.context.trackChain.Last().WorldPosition));
                            } else {
                                behavior = new Presentation.LayTrackTask(this.trackStartTile, this.layTiles[0]);
                            }
                        } else {
                            // With no lay tiles, a chain of 1 or 2 pieces can still get a
                            // neighbour slot from FindBestTrackSlot; a negative X means none fits.
                            this.LastErrorReason = ErrorReason.TrackPlanNotPossible;
                            if (step.context.trackChain.Count <= 2 && step.context.trackChain.Count > 0) {
                                Discord.GridPoint2 slot = this.FindBestTrackSlot(step.context.routeMap, step.context.trackChain.Last(), step.context.targetObject as Game.Terrain.TrackPiece);
                                if (slot.X >= 0) {
                                    behavior = new Presentation.LayTrackTask(Entities.TrackMap.ToTile(step.context.trackChain.Last().WorldPosition), slot);
                                }
                            }
                            // In auto mode the object on blockedTile names the obstacle. A crater
                            // means a missing bridge, and the worker also moves if bridge work is
                            // on; rocks and plants get their own reasons. A BlockObject or an
                            // empty tile keeps TrackPlanNotPossible. Manual mode just moves.
                            if (behavior == null) {
                                Entities.WorldObject blocker = step.context.routeMap.GetTileAt(this.blockedTile);
                                if (!this.IsAutoMode) {
                                    behavior = new Presentation.MoveToTask();
                                } else if (blocker != null && !(blocker is Screens.BlockObject)) {
                                    if (blocker is Game.Terrain.CraterTile) {
                                        this.LastErrorReason = ErrorReason.TrackPlanBlockedByMissingBridge;
                                        if (step.context.wantsWater) {
                                            behavior = new Presentation.MoveToTask();
                                        }
                                    } else if (blocker is Game.Terrain.Rock) {
                                        this.LastErrorReason = ErrorReason.TrackPlanBlockedByRock;
                                    } else if (blocker is Game.Terrain.Plant) {
                                        this.LastErrorReason = ErrorReason.TrackPlanBlockedByTree;
                                    }
                                }
                            }
                        }
                    } else if (step.context.targetObject is Game.Terrain.TrackPiece && (step.context.wantsCargo | step.context.wantsBuilding)) {
                        // Track carried while only cargo or building work is on: move to the end
                        // of the chain, or to the train head when the chain is empty.
                        if (step.context.trackChain.Count > 0) {
                            behavior = new Presentation.MoveToTask(Entities.TrackMap.ToTile(step.context.trackChain.Last().WorldPosition));
                        } else {
                            behavior = new Presentation.MoveToTask(Entities.TrackMap.ToTile(this.train.GetHeadPosition()));
                        }
                    } else if (step.context.targetObject != null && behavior == null) {
                        // Anything else carried gets a default MoveToTask.
                        behavior = new Presentation.MoveToTask();
                    }
                }
            }
            // A missing behavior becomes a RetryDelay wait and keeps the error reason. Any chosen
            // behavior clears it, including reasons set alongside a behavior above.
            if (behavior == null) {
                behavior = new TimedBehavior<Gameplay.Worker>(RetryDelay);
            } else {
                this.LastErrorReason = ErrorReason.None;
            }
            // When the behavior fails, ReportError stores the reason in LastErrorReason and
            // returns null; the next call reads it in manual mode.
            behavior.FallbackFactory = new Func<ErrorReason, Presentation.BehaviorResult<Gameplay.Worker>>(context.ReportError);
            this.SetBehavior(behavior);
            // The unreachable flags thus last only for the one call that reaches this point.
            this.treeUnreachable = false;
            this.ironUnreachable = false;
            this.trackUnreachable = false;
        }

        /// <summary>
        /// Searches with maxSteps for a track piece inside the view that has no connected rail and
        /// is not part of the chain. It returns the path and the piece, or null for both. Tiles in
        /// tileSet cost 5 instead of 1, and tiles off the view centre add 100.
        /// </summary>
        private LinkedList<Vector3> FindPathToSuggestion(HashSet<Discord.GridPoint2> tileSet, List<Game.Terrain.TrackPiece> trackChain, Entities.TrackMap routeMap, Gameplay.Worker worker, out Components.SceneObject suggestion, int maxSteps) {
            SuggestionRouteSearch search = new SuggestionRouteSearch();
            search.routeMap = routeMap;
            search.excludedTiles = trackChain;
            search.tileSet = tileSet;
            search.foundSuggestion = null;
            LinkedList<Vector3> path = search.routeMap.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, new Func<Discord.GridPoint2, bool>(search.TestSuggestionTile), new Func<Discord.GridPoint2, Discord.GridPoint2, float>(search.CostSuggestionTile), maxSteps, -1, true);
            if (path != null) {
                suggestion = search.foundSuggestion;
                return path;
            }
            suggestion = null;
            return null;
        }

        /// <summary>
        /// Searches with maxSteps for a loose track piece at least minDistance from the last chain
        /// track (or from the head when the chain is empty), or for a block at least minDistance
        /// from the head. maxDistanceSquared holds minDistance squared and acts as a lower bound:
        /// with 10, a block 8 units from the head (64) is rejected and one 11 units away (121) is
        /// accepted.
        /// </summary>
        private LinkedList<Vector3> FindPathToResource(HashSet<Discord.GridPoint2> tileSet, List<Game.Terrain.TrackPiece> trackChain, Entities.TrackMap routeMap, Gameplay.Worker worker, out Components.SceneObject resource, Effects.Train currentTrain, float minDistance, int maxSteps) {
            PathCostSearch search = new PathCostSearch();
            search.routeMap = routeMap;
            search.excludedTiles = trackChain;
            search.tileSet = tileSet;
            search.foundObject = null;
            search.startPosition = currentTrain.GetHeadPosition();
            search.lastTarget = search.startPosition;
            if (search.excludedTiles.Count > 0) {
                search.lastTarget = search.excludedTiles.Last().WorldPosition;
            }
            search.maxDistanceSquared = minDistance * minDistance;
            LinkedList<Vector3> path = search.routeMap.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, new Func<Discord.GridPoint2, bool>(search.TestCostTile), new Func<Discord.GridPoint2, Discord.GridPoint2, float>(search.CostTile), maxSteps, -1, true);
            if (path != null) {
                resource = search.foundObject;
                return path;
            }
            resource = null;
            return null;
        }

        /// <summary>
        /// True when FindPathWithinLimit finds a path to the track with a limit of 30. PlanBehavior
        /// uses it to decide whether building or cargo work may fetch from a crafting wagon.
        /// </summary>
        private bool CanReachTrack(Gameplay.Worker worker, Entities.TrackMap routeMap, Game.Terrain.TrackPiece track) {
            return routeMap.Pathfinder.FindPathWithinLimit(worker, worker.WorldPosition, track.WorldPosition, null, 1, 30, false) != null;
        }

        /// <summary>
        /// Rebuilds the tile sets on every call and the route when needed. The route runs from a
        /// start track to the ping line's last node. Walking it afterwards fills layTiles up to the
        /// first blocked tile and records obstacles on and beside it. When a controlled worker
        /// exists but has no finished line, the route is dropped instead.
        /// </summary>
        private void UpdateTrackPlan(Entities.TrackMap routeMap, Effects.Train currentTrain, Gameplay.Worker worker, List<Game.Terrain.TrackPiece> trackChain, bool useRangeSearch) {
            TrackLayoutContext layout = new TrackLayoutContext();
            layout.routeMap = routeMap;
            layout.planner = this;
            layout.useRangeSearch = useRangeSearch;
            layout.worker = worker;
            this.boltTiles.Clear();
            this.rockTiles.Clear();
            this.stoneBridgeTiles.Clear();
            this.layTiles.Clear();
            this.woodBridgeTiles.Clear();
            this.treeTiles.Clear();
            bool replan = false;
            // Only auto mode looks for a controlled worker, so manual mode always takes the
            // planning branch.
            Gameplay.Worker controlled = this.IsAutoMode ? this.FindControlledWorker(layout.routeMap) : null;
            if (controlled == null || controlled.GetInteractionMenu().FinishedLine() != null) {
                TrackPlanContext plan = new TrackPlanContext();
                plan.layout = layout;
                Vector3 lastPosition = trackChain.Last().WorldPosition;
                // Manual mode rebuilds the ping line from the last chain track followed by the
                // tile centres of this train's OptimalPaths. It does so when there is no line or
                // no route, or when the track has reached the line's last X within
                // PingAdvanceMargin.
                if (!this.IsAutoMode && (this.pingLine == null || this.pingRouteTiles.Count == 0 || lastPosition.X + PingAdvanceMargin >= this.pingLine.LastPosition().X)) {
                    this.pingLine = new Components.PingLine(Switch.Off);
                    this.pingLine.AddNode(trackChain.Last(), new Vector2(lastPosition.X, lastPosition.Y));
                    foreach (Discord.GridPoint2 tile in plan.layout.routeMap.OptimalPaths[currentTrain]) {
                        this.pingLine.AddNode(null, new Vector2(tile.X + 0.5f, tile.Y + 0.5f));
                    }
                    replan = true;
                } else if (this.IsAutoMode && (controlled == null || this.pingLine == controlled.GetInteractionMenu().FinishedLine()) && this.pingRouteTiles.Count > 0) {
                    // Auto mode with an unchanged line checks that the route still matches the
                    // laid track. It follows connected track from the first route tile, replans at
                    // the first tile whose track differs, and also replans when the first route
                    // tile has no track.
                    Game.Terrain.TrackPiece track = plan.layout.routeMap.GetTrackAt(this.pingRouteTiles[0]);
                    int index = 0;
                    while (track != null && track.ConnectedRail != null && this.pingRouteTiles.Count > index) {
                        if (plan.layout.routeMap.GetTrackAt(this.pingRouteTiles[index]) == track) {
                            track = track.NeighbourAtEnd(plan.layout.routeMap);
                            index++;
                        } else {
                            replan = true;
                            break;
                        }
                    }
                    if (plan.layout.routeMap.GetTrackAt(this.pingRouteTiles[0]) == null) {
                        replan = true;
                    }
                } else if (controlled != null) {
                    // A controlled worker with a new finished line replaces the ping line and
                    // forces a replan.
                    replan = true;
                    this.pingLine = controlled.GetInteractionMenu().FinishedLine();
                }
                plan.lastObject = trackChain.Last();
                plan.expandNeighbors = true;
                // Replan: search from the start track to the line's last node using GetLayoutCost,
                // then rebuild pingRouteTiles, routeTileSet and slowRouteTiles from the result. A
                // failed search leaves all three empty.
                if (replan && this.pingLine != null) {
                    RoutePlanContext route = new RoutePlanContext();
                    route.layout = plan;
                    Vector3 target = this.pingLine.GetNodePosition(this.pingLine.NodeCount() - 1);
                    Vector3 start = this.pingLine.GetNodePosition(0);
                    this.pathAgent.usedPositions.Clear();
                    // The start track is the track under the line's first node. The last chain
                    // track replaces it when it is missing or fixed, and the train's head car
                    // replaces it when it is disabled.
                    Game.Terrain.TrackPiece startTrack = route.layout.layout.routeMap.GetTrackAt(Entities.TrackMap.ToTile(start));
                    if (startTrack == null) {
                        startTrack = trackChain.Last();
                    }
                    if (startTrack.IsFixed) {
                        startTrack = trackChain.Last();
                    }
                    if (startTrack.IsDisabled) {
                        startTrack = currentTrain.GetHeadCar();
                    }
                    // Chain pieces before the start track go into pathAgent.usedPositions; if the
                    // start track is not in the chain, every chain piece does.
                    foreach (Game.Terrain.TrackPiece piece in trackChain) {
                        if (piece == startTrack) {
                            break;
                        }
                        this.pathAgent.usedPositions.Add(piece);
                    }
                    start = startTrack.WorldPosition;
                    LinkedList<Vector3> path = route.layout.layout.routeMap.Pathfinder.FindPathWithinLimit(this.pathAgent, start, target, new Func<Discord.GridPoint2, Discord.GridPoint2, float>(route.layout.layout.GetLayoutCost), 0, -1, true);
                    this.pingRouteTiles.Clear();
                    this.routeTileSet.Clear();
                    this.slowRouteTiles.Clear();
                    route.routeTiles = new List<Discord.GridPoint2>();
                    if (path != null) {
                        foreach (Vector3 point in path) {
                            Discord.GridPoint2 tile = Entities.TrackMap.ToTile(point);
                            this.pingRouteTiles.Add(tile);
                            this.routeTileSet.Add(tile);
                            route.routeTiles.Add(tile);
                        }
                        // If any line node sits on a ScrewPart, no second path is searched and
                        // slowRouteTiles stays empty.
                        bool crossesBolt = false;
                        for (int i = 0; i < this.pingLine.NodeCount(); i++) {
                            Vector3 node = this.pingLine.GetNodePosition(i);
                            if (route.layout.layout.routeMap.GetNodeOnTile(Entities.TrackMap.ToTile(node)) is Game.Terrain.ScrewPart) {
                                crossesBolt = true;
                                break;
                            }
                        }
                        // The second search uses GetRouteStepCost, where route tiles cost 100 and
                        // steps alongside the route cost little, so its path runs next to the
                        // route. TestLayoutTile uses its tiles to decide which neighbour tiles to
                        // inspect.
                        if (route.layout.expandNeighbors && !crossesBolt) {
                            LinkedList<Vector3> slowPath = route.layout.layout.routeMap.Pathfinder.FindPathWithinLimit(this.pathAgent, start, target, new Func<Discord.GridPoint2, Discord.GridPoint2, float>(route.GetRouteStepCost), 1, -1, true);
                            if (slowPath != null) {
                                foreach (Vector3 point in slowPath) {
                                    this.slowRouteTiles.Add(Entities.TrackMap.ToTile(point));
                                }
                            }
                        }
                    }
                }
                // passFilter has to be assigned before expand runs, because ExpandLayoutTile calls
                // it.
                plan.passFilter = new Func<bool, Discord.GridPoint2, bool, bool>(plan.TestLayoutTile);
                Func<bool, Discord.GridPoint2, bool> expand = new Func<bool, Discord.GridPoint2, bool>(plan.ExpandLayoutTile);
                Game.Terrain.TrackPiece previousTrack = null;
                Discord.GridPoint2 lastTile = Discord.GridPoint2.InvalidTile;
                this.blockedTile = Discord.GridPoint2.InvalidTile;
                this.trackStartTile = Discord.GridPoint2.InvalidTile;
                // Leading route tiles with connected track are skipped until the first unconnected
                // tile, and scanned for obstacles when useRangeSearch is off. The previous track
                // becomes trackStartTile. A Hub as that track stops the scan, and a Hub next at
                // its end returns with layTiles empty.
                if (this.pingRouteTiles.Count > 0) {
                    bool canLay = plan.expandNeighbors;
                    foreach (Discord.GridPoint2 tile in this.pingRouteTiles) {
                        Game.Terrain.TrackPiece track = plan.layout.routeMap.GetTrackAt(tile);
                        if (this.trackStartTile.X == -1) {
                            if (track != null && track.ConnectedRail != null) {
                                if (!plan.layout.useRangeSearch) {
                                    expand(true, tile);
                                }
                                previousTrack = track;
                                continue;
                            } else if (previousTrack != null) {
                                if (previousTrack is Gameplay.Hub) {
                                    break;
                                } else if (previousTrack.NeighbourAtEnd(plan.layout.routeMap) is Gameplay.Hub) {
                                    return;
                                }
                                this.trackStartTile = Entities.TrackMap.ToTile(previousTrack.WorldPosition);
                                previousTrack = null;
                            }
                        }
                        // Consecutive duplicate tiles are skipped, and the & makes expand run on
                        // every tile, so obstacles are still recorded after laying stops. For
                        // route A, B, C with an uncut tree on B, A goes into layTiles, B becomes
                        // blockedTile and C is only scanned.
                        if (lastTile.X == -1 || !lastTile.Equals(tile)) {
                            lastTile = tile;
                            if (expand(canLay, tile) & canLay && (track == null || !track.IsFixed)) {
                                this.layTiles.Add(tile);
                            } else {
                                if (canLay) {
                                    this.blockedTile = tile;
                                }
                                canLay = false;
                            }
                        }
                    }
                }
            } else {
                // No finished line yet: the route and the ping line are dropped, so nothing is
                // drawn and the cost methods use their no-line values.
                this.slowRouteTiles.Clear();
                this.pingRouteTiles.Clear();
                this.routeTileSet.Clear();
                this.pingLine = null;
            }
        }

        /// <summary>
        /// Step cost that favours moving along the ping line. With one node it is 5 times the
        /// change in distance to that node. Otherwise every segment within 0.9 of either tile
        /// centre yields 5 minus 5 times the absolute cosine between step and segment, and the
        /// smallest value wins; a step far from all segments costs 50. So a step along a segment
        /// costs 0, at 45 degrees about 1.46, and across it 5.
        /// </summary>
        public float EstimateStepCost(Discord.GridPoint2 from, Discord.GridPoint2 to) {
            Vector2 fromCenter = new Vector2(from.X + 0.5f, from.Y + 0.5f);
            Vector2 toCenter = new Vector2(to.X + 0.5f, to.Y + 0.5f);
            float cost = 50f;
            if (this.pingLine.NodeCount() == 1) {
                float fromDistance = from.DistanceTo(this.pingLine.GetPlanarPosition(0));
                float toDistance = to.DistanceTo(this.pingLine.GetPlanarPosition(0));
                return 5f * Math.Abs(toDistance - fromDistance);
            }
            Vector2 segmentStart = this.pingLine.GetPlanarPosition(0);
            for (int i = 1; i < this.pingLine.NodeCount(); i++) {
                Vector2 segmentEnd = this.pingLine.GetPlanarPosition(i);
                bool nearSegment = SegmentGeometry.DistanceToSegment(segmentStart, segmentEnd, fromCenter) < 0.9f;
                if (!nearSegment && SegmentGeometry.DistanceToSegment(segmentStart, segmentEnd, toCenter) < 0.9f) {
                    nearSegment = true;
                }
                if (nearSegment) {
                    Vector2 segmentDirection = segmentEnd - segmentStart;
                    Vector2 stepDirection = new Vector2(to.X - from.X, to.Y - from.Y);
                    segmentDirection.Normalize();
                    stepDirection.Normalize();
                    float alignment = Vector2.Dot(stepDirection, segmentDirection);
                    if (alignment < 0f) {
                        alignment *= -1f;
                    }
                    cost = Math.Min(cost, 5f - 5f * alignment);
                }
                segmentStart = segmentEnd;
            }
            return cost;
        }

        /// <summary>
        /// Step cost for a path that must not reuse route tiles: a route tile, HardRock or
        /// BlockObject is impassable. A step is along the route when a side neighbour of either
        /// tile is a route tile and some route tile within 2 of from is, or is followed by one that
        /// is, within 2 of to. Trees and rocks cost 1 and unbridged craters 2. Off the route this
        /// becomes 30 plus ten times that, so such a crater costs 50.
        /// </summary>
        public float GetBlockedPathCost(List<Discord.GridPoint2> routeTiles, Entities.TrackMap routeMap, Discord.GridPoint2 from, Discord.GridPoint2 to) {
            if (this.routeTileSet.Contains(to)) {
                return float.PositiveInfinity;
            }
            Entities.WorldObject tileObject = routeMap.GetTileAt(to);
            if (tileObject is Game.Terrain.HardRock || tileObject is Screens.BlockObject) {
                return float.PositiveInfinity;
            }
            bool alongRoute = false;
            if (
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X, to.Y + 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X + 1, to.Y)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X - 1, to.Y)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X, to.Y - 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X, from.Y + 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X, from.Y - 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X + 1, from.Y)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X - 1, from.Y))
            ) {
                for (int i = 0; i < routeTiles.Count; i++) {
                    if (routeTiles[i].DistanceTo(from) <= 2) {
                        if (routeTiles[i].DistanceTo(to) <= 2) {
                            alongRoute = true;
                            break;
                        } else if (i + 1 < routeTiles.Count) {
                            if (routeTiles[i + 1].DistanceTo(to) <= 2) {
                                alongRoute = true;
                                break;
                            }
                        }
                    }
                }
            }
            float obstacleCost = 0f;
            if (tileObject.Child is Gameplay.PropertyState || tileObject.Child is Gameplay.ObjectProperty) {
                obstacleCost = 1f;
            } else if (tileObject is Game.Terrain.CraterTile && !(tileObject.Child is Game.Terrain.BridgeSupport)) {
                obstacleCost = 2f;
            }
            if (alongRoute) {
                return obstacleCost;
            }
            return 30f + (obstacleCost * 10f);
        }

        /// <summary>
        /// Same rules as GetBlockedPathCost, except that stepping onto a route tile costs 100
        /// instead of being impassable. RoutePlanContext uses it for the second search in
        /// UpdateTrackPlan.
        /// </summary>
        public float GetRoutePathCost(List<Discord.GridPoint2> routeTiles, Entities.TrackMap routeMap, Discord.GridPoint2 from, Discord.GridPoint2 to) {
            if (this.routeTileSet.Contains(to)) {
                return 100f;
            }
            Entities.WorldObject tileObject = routeMap.GetTileAt(to);
            if (tileObject is Game.Terrain.HardRock || tileObject is Screens.BlockObject) {
                return float.PositiveInfinity;
            }
            bool alongRoute = false;
            if (
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X, to.Y + 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X + 1, to.Y)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X - 1, to.Y)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(to.X, to.Y - 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X, from.Y + 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X, from.Y - 1)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X + 1, from.Y)) ||
                this.routeTileSet.Contains(new Discord.GridPoint2(from.X - 1, from.Y))
            ) {
                for (int i = 0; i < routeTiles.Count; i++) {
                    if (routeTiles[i].DistanceTo(from) <= 2) {
                        if (routeTiles[i].DistanceTo(to) <= 2) {
                            alongRoute = true;
                            break;
                        } else if (i + 1 < routeTiles.Count) {
                            if (routeTiles[i + 1].DistanceTo(to) <= 2) {
                                alongRoute = true;
                                break;
                            }
                        }
                    }
                }
            }
            float obstacleCost = 0f;
            if (tileObject.Child is Gameplay.PropertyState || tileObject.Child is Gameplay.ObjectProperty) {
                obstacleCost = 1f;
            } else if (tileObject is Game.Terrain.CraterTile && !(tileObject.Child is Game.Terrain.BridgeSupport)) {
                obstacleCost = 2f;
            }
            if (alongRoute) {
                return obstacleCost;
            }
            return 30f + (obstacleCost * 10f);
        }

        /// <summary>
        /// With no line every step costs 1. Otherwise the cost is the distance from the destination
        /// centre to the nearest segment, capped at 50. A one-node line has no segments, so its
        /// steps cost 50, except steps that move closer to the node, which cost 1.
        /// </summary>
        public float EstimatePingStep(Discord.GridPoint2 from, Discord.GridPoint2 to) {
            if (this.pingLine == null) {
                return 1f;
            }
            Vector2 fromCenter = new Vector2(from.X + 0.5f, from.Y + 0.5f);
            Vector2 toCenter = new Vector2(to.X + 0.5f, to.Y + 0.5f);
            float cost = 50f;
            Vector2 segmentStart = this.pingLine.GetPlanarPosition(0);
            for (int i = 1; i < this.pingLine.NodeCount(); i++) {
                Vector2 segmentEnd = this.pingLine.GetPlanarPosition(i);
                float distance = SegmentGeometry.DistanceToSegment(segmentStart, segmentEnd, toCenter);
                cost = Math.Min(cost, distance);
                segmentStart = segmentEnd;
            }
            if (this.pingLine.NodeCount() == 1) {
                Vector2 node = this.pingLine.GetPlanarPosition(0);
                float fromDistance = (fromCenter - node).LengthSquared();
                if ((toCenter - node).LengthSquared() < fromDistance) {
                    cost = 1f;
                }
            }
            return cost;
        }

        public bool HasPingRoute() {
            return this.pingLine != null;
        }

        /// <summary>
        /// Distance from the tile centre to the nearest segment of the ping line, or straight to
        /// the node for a one-node line; 10000 without a line. FindBestTrackSlot uses it to choose
        /// among free neighbours.
        /// </summary>
        public float GetRouteDistance(Discord.GridPoint2 tile) {
            if (this.pingLine == null) {
                return 10000f;
            }
            Vector2 center = new Vector2(tile.X + 0.5f, tile.Y + 0.5f);
            float distance = 10000f;
            Vector2 segmentStart = this.pingLine.GetPlanarPosition(0);
            for (int i = 1; i < this.pingLine.NodeCount(); i++) {
                Vector2 segmentEnd = this.pingLine.GetPlanarPosition(i);
                float segmentDistance = SegmentGeometry.DistanceToSegment(segmentStart, segmentEnd, center);
                distance = Math.Min(distance, segmentDistance);
                segmentStart = segmentEnd;
            }
            if (this.pingLine.NodeCount() == 1) {
                Vector2 node = this.pingLine.GetPlanarPosition(0);
                distance = (center - node).Length();
            }
            return distance;
        }

        /// <summary>
        /// Replaces the current behavior with the short angry idle defined below.
        /// </summary>
        public void RequestIdle() {
            this.SetBehavior(new AngryIdleBehavior());
        }

        /// <summary>
        /// True when some bridge tile exists and a search with limit 25 reaches a tile beside one
        /// of them.
        /// </summary>
        private bool HasReachableBridgeSite(Entities.TrackMap routeMap, Gameplay.Worker worker) {
            return (this.woodBridgeTiles.Count > 0 || this.stoneBridgeTiles.Count > 0) && routeMap.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, new Func<Discord.GridPoint2, bool>(this.IsNextToBridgeSite), null, 25, -1, false) != null;
        }

        /// <summary>
        /// Checks the four neighbours of the last track in the order +X, +Y, -Y, -X and keeps the
        /// placeable one nearest the ping line. A later candidate must be strictly nearer, so ties
        /// keep the earlier one. A result of (-1, -1) means none fits.
        /// </summary>
        private Discord.GridPoint2 FindBestTrackSlot(Entities.TrackMap routeMap, Game.Terrain.TrackPiece lastTrack, Game.Terrain.TrackPiece newTrack) {
            Discord.GridPoint2 origin = Entities.TrackMap.ToTile(lastTrack.WorldPosition);
            float bestDistance = 10000f;
            Discord.GridPoint2 best = new Discord.GridPoint2(-1, -1);
            Discord.GridPoint2 candidate = origin + new Discord.GridPoint2(1, 0);
            if (routeMap.CanPlaceNode(candidate, newTrack, true, true, false)) {
                bestDistance = this.GetRouteDistance(candidate);
                best = candidate;
            }
            candidate = origin + new Discord.GridPoint2(0, 1);
            if (routeMap.CanPlaceNode(candidate, newTrack, true, true, false)) {
                float distance = this.GetRouteDistance(candidate);
                if (distance < bestDistance) {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            candidate = origin + new Discord.GridPoint2(0, -1);
            if (routeMap.CanPlaceNode(candidate, newTrack, true, true, false)) {
                float distance = this.GetRouteDistance(candidate);
                if (distance < bestDistance) {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            candidate = origin + new Discord.GridPoint2(-1, 0);
            if (routeMap.CanPlaceNode(candidate, newTrack, true, true, false)) {
                float distance = this.GetRouteDistance(candidate);
                if (distance < bestDistance) {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            return best;
        }

        /// <summary>
        /// Nearest candidate by squared distance. A single candidate is returned without measuring,
        /// and an empty list yields null, since T is a SceneObject.
        /// </summary>
        private T FindClosest<T>(Components.SceneObject origin, List<T> candidates) where T : Components.SceneObject {
            float bestDistance = float.MaxValue;
            T best = default(T);
            if (candidates.Count == 1) {
                return candidates[0];
            }
            foreach (T candidate in candidates) {
                float distance = (candidate.WorldPosition - origin.WorldPosition).LengthSquared();
                if (distance < bestDistance) {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            return best;
        }

        public void OnPreDraw(Interop2.FrameContext context) {
        }

        public void OnPostDraw(Interop2.FrameContext context) {
        }

        /// <summary>
        /// Highlights are skipped while the score screen is active (ZoomLevel above zero).
        /// </summary>
        private void HighlightTile<T>(Interop2.FrameContext context, Discord.GridPoint2 tile) {
            if (Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f) {
                return;
            }
            Entities.WorldObject tileObject = context.Input.GetTileAt(tile);
            // Only a child that is both T and an IEntityMover is animated.
            if (tileObject.Child is T && tileObject.Child is Entities.IEntityMover) {
                (tileObject.Child as Entities.IEntityMover).PlayCloseAnimation(context);
            }
        }

        /// <summary>
        /// Counterpart of HighlightTile that plays the open animation instead of the close one,
        /// with the same zoom and type checks.
        /// </summary>
        private void HighlightTileBack<T>(Interop2.FrameContext context, Discord.GridPoint2 tile) {
            if (Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f) {
                return;
            }
            Entities.WorldObject tileObject = context.Input.GetTileAt(tile);
            if (tileObject.Child is T && tileObject.Child is Entities.IEntityMover) {
                (tileObject.Child as Entities.IEntityMover).PlayOpenAnimation(context);
            }
        }

        /// <summary>
        /// Returns null when no unit qualifies; callers treat that as having no controlled worker.
        /// </summary>
        private Gameplay.Worker FindControlledWorker(Entities.TrackMap routeMap) {
            for (int i = 0; i < routeMap.GetUnits().Count; i++) {
                Gameplay.Worker unit = routeMap.GetUnits()[i];
                // The controlled worker is the first unit whose state machine reports IsActive() as false
                // and that stands on this planner's train.
                if (!((TaskBehavior<Gameplay.Worker>)unit.stateMachine).IsActive() && this.train == routeMap.TrackLocator(unit.WorldPosition, unit)) {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// True when this planner is active and the given worker is one FindControlledWorker would
        /// accept: its own state machine is inactive and it stands on this planner's train.
        /// </summary>
        public bool MatchesTarget(Entities.TrackMap routeMap, Gameplay.Worker worker) {
            return base.IsActive() && (!((TaskBehavior<Gameplay.Worker>)worker.stateMachine).IsActive() && this.train == routeMap.TrackLocator(worker.WorldPosition, worker));
        }

        /// <summary>
        /// The plan overlay shows while the controlled worker has an emote effect or a ping draft
        /// (HasDraft()). With no such worker it is hidden.
        /// </summary>
        private bool ShouldShowPlan(Statistics.UpdateContext context) {
            Gameplay.Worker worker = this.FindControlledWorker(context.Input);
            return worker?.emoteEffect != null || (worker?.GetInteractionMenu().HasDraft() ?? false);
        }

        /// <summary>
        /// Plays the open animation on rock and tree tiles while the overlay shows, and again per
        /// mode when highlightByMode is set.
        /// </summary>
        public void RenderHighlights(Interop2.FrameContext context) {
            if (this.showPlanOverlay && this.ShouldShowPlan(context)) {
                foreach (Discord.GridPoint2 tile in this.rockTiles) {
                    this.HighlightTileBack<Gameplay.ObjectProperty>(context, tile);
                }
                foreach (Discord.GridPoint2 tile in this.treeTiles) {
                    this.HighlightTileBack<Gameplay.PropertyState>(context, tile);
                }
            }
            if (this.highlightByMode) {
                if (this.Mode == WorkMode.WaterFocus) {
                    foreach (Discord.GridPoint2 tile in this.rockTiles) {
                        this.HighlightTileBack<Gameplay.ObjectProperty>(context, tile);
                    }
                } else if (this.Mode == WorkMode.RailFocus) {
                    foreach (Discord.GridPoint2 tile in this.treeTiles) {
                        this.HighlightTileBack<Gameplay.PropertyState>(context, tile);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors RenderHighlights under the same conditions, playing the close animation on the
        /// same tile sets.
        /// </summary>
        public void ApplyHighlights(Interop2.FrameContext context) {
            if (this.showPlanOverlay && this.ShouldShowPlan(context)) {
                foreach (Discord.GridPoint2 tile in this.rockTiles) {
                    this.HighlightTile<Gameplay.ObjectProperty>(context, tile);
                }
                foreach (Discord.GridPoint2 tile in this.treeTiles) {
                    this.HighlightTile<Gameplay.PropertyState>(context, tile);
                }
            }
            if (this.highlightByMode) {
                if (this.Mode == WorkMode.WaterFocus) {
                    foreach (Discord.GridPoint2 tile in this.rockTiles) {
                        this.HighlightTile<Gameplay.ObjectProperty>(context, tile);
                    }
                } else if (this.Mode == WorkMode.RailFocus) {
                    foreach (Discord.GridPoint2 tile in this.treeTiles) {
                        this.HighlightTile<Gameplay.PropertyState>(context, tile);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the grid model once per route tile while the overlay shows, shifted by the same
        /// amount along X and Y and raised by 0.001.
        /// </summary>
        public void DrawPingMarkers(Interop2.FrameContext context) {
            if (this.showPlanOverlay && this.ShouldShowPlan(context)) {
                foreach (Discord.GridPoint2 tile in this.pingRouteTiles) {
                    float offset = 0.52380955f;
                    gridGroundModel.GetMesh().DrawWithMaterial(Matrix.CreateTranslation(Entities.TrackMap.TileToWorld(tile) + new Vector3(offset, offset, 0.001f)), gridTexture, context.Input2, Contracts.Permissions.Combo139);
                }
            }
        }

        /// <summary>
        /// Same base call the Mode setter makes.
        /// </summary>
        internal void ResetPlan() {
            base.SetBehavior((Presentation.BehaviorResult<Gameplay.Worker>)null);
        }

        /// <summary>
        /// Goal test for HasReachableBridgeSite: true when one of the four side neighbours is a
        /// wood or stone bridge tile; diagonal neighbours do not count.
        /// </summary>
        private bool IsNextToBridgeSite(Discord.GridPoint2 tile) {
            Discord.GridPoint2 neighbour = new Discord.GridPoint2(tile.X, tile.Y + 1);
            if (this.woodBridgeTiles.Contains(neighbour) || this.stoneBridgeTiles.Contains(neighbour)) {
                return true;
            }
            neighbour = new Discord.GridPoint2(tile.X, tile.Y - 1);
            if (this.woodBridgeTiles.Contains(neighbour) || this.stoneBridgeTiles.Contains(neighbour)) {
                return true;
            }
            neighbour = new Discord.GridPoint2(tile.X - 1, tile.Y);
            if (this.woodBridgeTiles.Contains(neighbour) || this.stoneBridgeTiles.Contains(neighbour)) {
                return true;
            }
            neighbour = new Discord.GridPoint2(tile.X + 1, tile.Y);
            if (this.woodBridgeTiles.Contains(neighbour) || this.stoneBridgeTiles.Contains(neighbour)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The seconds constructor passes the same value twice; the parameterless one passes 0.1
        /// and 0.3.
        /// </summary>
        private class TimedWaitBehavior : TimedBehavior<Gameplay.Worker> {
            public TimedWaitBehavior(float seconds) : base(seconds, seconds) {
            }

            public TimedWaitBehavior() : base(0.1f, 0.3f) {
            }
        }

        /// <summary>
        /// Constructed with 0.6 and 1.2; it shows the "Angry" emote when it starts.
        /// </summary>
        private class AngryIdleBehavior : TimedBehavior<Gameplay.Worker> {
            public AngryIdleBehavior() : base(0.6f, 1.2f) {
            }

            public override void OnStart(Gameplay.Worker worker, Entities.TrackMap routeMap) {
                base.OnStart(worker, routeMap);
                worker.ShowEmote("Angry");
            }

            /// <summary>
            /// Each update lets the body drift with its current planar velocity and turns it toward
            /// its aim before the timed base logic runs.
            /// </summary>
            public override Presentation.BehaviorResult<Gameplay.Worker> Execute(Statistics.UpdateContext context, Gameplay.Worker worker) {
                ((Game.Terrain.PhysicsBody)worker).Drift(worker.Velocity2());
                worker.UpdateRotationFromAim();
                return base.Execute(context, worker);
            }
        }

        /// <summary>
        /// Holds lazily created predicates in static fields. The Priority ones test transformers
        /// for Wood cargo and the Standard ones for Stone, for both the cargo and the buffer
        /// variants.
        /// </summary>
        private sealed class CargoFilters {
            public static readonly CargoFilters Instance = new CargoFilters();

            public static Predicate<Wagons2.TransformerWagon> StandardCargoPredicate;

            public static Predicate<Wagons2.TransformerWagon> StandardBufferPredicate;

            public static Predicate<Wagons2.TransformerWagon> PriorityBufferPredicate;

            public static Predicate<Wagons2.TransformerWagon> PriorityCargoPredicate;

            internal bool IsPriorityCargo(Wagons2.TransformerWagon wagon) {
                return wagon.HasCargoOfKind(MaterialKind.Wood);
            }

            internal bool IsStandardCargo(Wagons2.TransformerWagon wagon) {
                return wagon.HasCargoOfKind(MaterialKind.Stone);
            }

            internal bool IsPriorityBuffer(Wagons2.TransformerWagon wagon) {
                return wagon.HasCargoOfKind(MaterialKind.Wood);
            }

            internal bool IsStandardBuffer(Wagons2.TransformerWagon wagon) {
                return wagon.HasCargoOfKind(MaterialKind.Stone);
            }
        }

        /// <summary>
        /// Per-call facts shared by PlanBehavior and the search callbacks. It is created fresh each
        /// call, so only what ReportError writes to the planner outlives it.
        /// </summary>
        private sealed class PlanContext {
            public Entities.TrackMap routeMap;

            public bool wantsBridge;

            public bool wantsWater;

            public WagonWorkPlanner planner;

            public Wagons.BuffWagon carriedWagon;

            public bool wantsPickaxe;

            public bool hasWaterNeed;

            public bool wantsAxe;

            public bool hasTrackNeed;

            public bool wantsTrack;

            public List<Game.Terrain.TrackPiece> trackChain;

            public bool wantsRock;

            public bool wantsCargo;

            public bool hasCargoNeed;

            public bool hasStoneCargoNeed;

            public bool wantsBuilding;

            public int ironCount;

            public int woodCount;

            public bool wantsWood;

            public bool wantsIron;

            public bool wantsDynamite;

            public Components.SceneObject targetObject;

            public Gameplay.Worker worker;

            /// <summary>
            /// Used as FallbackFactory: it records the reason on the planner and returns null.
            /// </summary>
            internal Presentation.BehaviorResult<Gameplay.Worker> ReportError(ErrorReason reason) {
                this.planner.LastErrorReason = reason;
                return null;
            }
        }

        /// <summary>
        /// Pairs the per-call context with the slow-route decision that TestRouteTile reads.
        /// </summary>
        private sealed class PlanStep {
            public bool needsSlowRoute;

            public PlanContext context;
        }

        /// <summary>
        /// State for the empty-handed search: creatures by tile, occupied tiles, and the object
        /// under the last tested tile.
        /// </summary>
        private sealed class ResourceRouteSearch {
            public Dictionary<Discord.GridPoint2, Gameplay.Creature> tileObjects;

            public HashSet<Discord.GridPoint2> tileSet;

            public Components.SceneObject foundObject;

            public PlanStep step;

            /// <summary>
            /// Query callback. Each visible creature is stored under its tile, and that tile joins
            /// tileSet, which makes it cost 5 instead of 1. It always returns true.
            /// </summary>
            internal bool RecordResourceTile(Layout.IEntity entity) {
                Vector3 entityPosition = entity.WorldPosition;
                if (entity is Gameplay.Creature && !(entity as Gameplay.Creature).Hidden) {
                    Discord.GridPoint2 tile = Entities.TrackMap.ToTile(entityPosition);
                    this.tileObjects[tile] = entity as Gameplay.Creature;
                    this.tileSet.Add(tile);
                }
                return true;
            }

            /// <summary>
            /// Goal test for the general search; tiles outside the view are rejected. The tile's
            /// object is stored in foundObject before any check, and the checks run in order, so
            /// the first matching case decides. An empty tile can still match a recorded creature.
            /// </summary>
            internal bool TestRouteTile(Discord.GridPoint2 tile) {
                if (!Entities.TrackMap.IsInsideView(this.step.context.routeMap.GetTileCenter(tile))) {
                    return false;
                }
                this.foundObject = this.step.context.routeMap.GetNodeAt(this.step.context.routeMap.GetTileCenter(tile), false);
                if (this.foundObject != null) {
                    if (this.step.needsSlowRoute & this.step.context.wantsBridge && this.foundObject is Gameplay.Breakable) {
                        return true;
                    }
                    // With water work on, a block is accepted when a bridge set exists for its
                    // kind or when its kind matches the train class. Blocks then skip all cases
                    // below.
                    if (this.step.context.wantsWater && this.foundObject is Game.Terrain.MaterialBlock) {
                        if (this.step.context.planner.woodBridgeTiles.Count > 0 && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Wood) {
                            return true;
                        }
                        if (this.step.context.planner.stoneBridgeTiles.Count > 0 && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                            return true;
                        }
                        bool walkable = Contracts.BiomeExtensions.IsWalkable(this.step.context.planner.train.GetTrainClass());
                        if (walkable && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Wood) {
                            return true;
                        }
                        if (!walkable && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                            return true;
                        }
                    } else {
                        // A bucket is worth fetching when a buff wagon exists, some wagon is
                        // needy, or the bucket is not filled.
                        if (this.step.context.wantsBridge && this.foundObject is Gameplay.Breakable) {
                            if (this.step.context.carriedWagon != null || this.step.context.planner.needyWagons.Count > 0 || !(this.foundObject as Gameplay.Breakable).IsFilled()) {
                                return true;
                            }
                        }
                        // Rocks count in WaterFocus, when some wagon accepts Stone, or when rock
                        // or stone bridge tiles exist. Barrels count likewise under RailFocus, a
                        // Wood need, or tree or wood bridge tiles.
                        if (this.step.context.wantsPickaxe && this.foundObject is Gameplay.Rock) {
                            if (this.step.context.planner.Mode == WorkMode.WaterFocus | this.step.context.hasWaterNeed || this.step.context.planner.rockTiles.Count > 0 || this.step.context.planner.stoneBridgeTiles.Count > 0) {
                                return true;
                            }
                        }
                        if (this.step.context.wantsAxe && this.foundObject is Gameplay.Barrel) {
                            if (this.step.context.planner.Mode == WorkMode.RailFocus | this.step.context.hasTrackNeed || this.step.context.planner.treeTiles.Count > 0 || this.step.context.planner.woodBridgeTiles.Count > 0) {
                                return true;
                            }
                        }
                        // A track piece counts only while there are lay tiles, and only if it is
                        // not part of the chain.
                        if (this.step.context.wantsTrack && this.foundObject is Game.Terrain.TrackPiece && this.step.context.planner.layTiles.Count > 0) {
                            return !this.step.context.trackChain.Contains(this.foundObject as Game.Terrain.TrackPiece);
                        }
                        if (this.step.context.wantsRock) {
                            if (this.foundObject is Gameplay.Rock || this.foundObject is Gameplay.Barrel) {
                                return true;
                            }
                        }
                        // In cargo mode, blocks are accepted by kind when a wagon or transformer
                        // accepts that kind. In building mode they follow the box wagon contents:
                        // with only wood counted a stone block is wanted, with only iron counted a
                        // wood block, and otherwise either crossed kind.
                        if (this.step.context.wantsCargo && this.foundObject is Game.Terrain.MaterialBlock) {
                            if (this.step.context.hasTrackNeed && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Wood) {
                                return true;
                            }
                            if (this.step.context.hasWaterNeed && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                                return true;
                            }
                            if (this.step.context.hasCargoNeed && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Wood) {
                                return true;
                            }
                            if (this.step.context.hasStoneCargoNeed && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                                return true;
                            }
                        } else if (this.step.context.wantsBuilding && this.foundObject is Game.Terrain.MaterialBlock) {
                            if (this.step.context.ironCount == 0 && this.step.context.woodCount > 0) {
                                if (this.step.context.wantsWood && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                                    return true;
                                }
                            } else if (this.step.context.ironCount > 0 && this.step.context.woodCount == 0) {
                                if (this.step.context.wantsIron && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Wood) {
                                    return true;
                                }
                            } else {
                                if (this.step.context.wantsIron && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Wood) {
                                    return true;
                                }
                                if (this.step.context.wantsWood && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                                    return true;
                                }
                            }
                        } else if (this.step.context.wantsDynamite && this.foundObject is Game.Terrain.MaterialBlock) {
                            if (this.step.context.planner.dynamiteWagons.Count > 0 && ((Game.Terrain.MaterialBlock)this.foundObject).GetKind() == MaterialKind.Stone) {
                                return true;
                            }
                        } else if (this.step.context.wantsDynamite && this.foundObject is Gameplay.Dynamite && !(this.foundObject as Gameplay.Dynamite).ShouldUseAltStatus()) {
                            return true;
                        }
                    }
                } else if (this.step.context.wantsCargo && this.step.context.planner.milkWagons.Count > 0 && this.step.context.planner.milkWagons[0].PassengerCount < 4) {
                    // A selectable creature recorded on an empty tile is a target while the first
                    // milk wagon holds fewer than 4 passengers and no milk wagon already contains
                    // it.
                    Gameplay.Creature creature = null;
                    if (this.tileObjects.TryGetValue(tile, out creature) && creature.Selectable) {
                        this.foundObject = creature;
                        foreach (Wagons.MilkWagon milkWagon in this.step.context.planner.milkWagons) {
                            if (milkWagon.Contains(creature)) {
                                return false;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Tiles in tileSet cost 5 instead of 1, and tiles not near the view centre (0.9) add
            /// 100. A free tile near the centre costs 1, and an occupied one away from it 105.
            /// </summary>
            internal float CostRouteTile(Discord.GridPoint2 from, Discord.GridPoint2 to) {
                return (this.tileSet.Contains(to) ? 5 : 1) + (Entities.TrackMap.IsNearCenter(this.step.context.routeMap.GetTileCenter(to), 0.9f) ? 0 : 100);
            }
        }

        private sealed class BridgeRouteSearch {
            public Components.SceneObject bridgeObject;

            public PlanStep step;

            /// <summary>
            /// Accepts a tile whose object is a block the carried block Accepts, given the worker's
            /// carry capacity; bridgeObject keeps the block from the last tested tile.
            /// </summary>
            internal bool TestBridgeTile(Discord.GridPoint2 tile) {
                this.bridgeObject = this.step.context.routeMap.GetNodeAt(this.step.context.routeMap.GetTileCenter(tile), false) as Game.Terrain.MaterialBlock;
                if (this.bridgeObject != null && (this.step.context.targetObject as Game.Terrain.MaterialBlock).Accepts(this.bridgeObject, this.step.context.worker.GetCarryCapacity())) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Predicate state for transformers that accept the carried block's kind.
        /// </summary>
        private sealed class CargoTargetFilter {
            public Game.Terrain.MaterialBlock cargoKind;

            internal bool MatchesCargoTarget(Wagons2.TransformerWagon wagon) {
                return wagon.CanAcceptKind(this.cargoKind.GetKind());
            }
        }

        /// <summary>
        /// State for FindPathToSuggestion; the chain pieces are excluded as targets.
        /// </summary>
        private sealed class SuggestionRouteSearch {
            public Components.SceneObject foundSuggestion;

            public Entities.TrackMap routeMap;

            public List<Game.Terrain.TrackPiece> excludedTiles;

            public HashSet<Discord.GridPoint2> tileSet;

            internal bool TestSuggestionTile(Discord.GridPoint2 tile) {
                this.foundSuggestion = this.routeMap.GetNodeAt(this.routeMap.GetTileCenter(tile), false);
                return this.foundSuggestion is Game.Terrain.TrackPiece && Entities.TrackMap.IsInsideView(this.foundSuggestion.WorldPosition) && ((this.foundSuggestion as Game.Terrain.TrackPiece).ConnectedRail == null && !this.excludedTiles.Contains(this.foundSuggestion as Game.Terrain.TrackPiece));
            }

            internal float CostSuggestionTile(Discord.GridPoint2 from, Discord.GridPoint2 to) {
                return (this.tileSet.Contains(to) ? 5 : 1) + (Entities.TrackMap.IsNearCenter(this.routeMap.GetTileCenter(to), 0.9f) ? 0 : 100);
            }
        }

        /// <summary>
        /// State for FindPathToResource. Unlike the other searches, GetNodeAt is called with true
        /// here.
        /// </summary>
        private sealed class PathCostSearch {
            public Components.SceneObject foundObject;

            public Entities.TrackMap routeMap;

            public Vector3 lastTarget;

            public float maxDistanceSquared;

            public List<Game.Terrain.TrackPiece> excludedTiles;

            public Vector3 startPosition;

            public HashSet<Discord.GridPoint2> tileSet;

            /// <summary>
            /// A track piece inside the view is accepted when it is far enough from lastTarget and
            /// not in the chain. A block is accepted when it is far enough from startPosition. A
            /// track piece that is too near falls through to the block test and fails.
            /// </summary>
            internal bool TestCostTile(Discord.GridPoint2 tile) {
                this.foundObject = this.routeMap.GetNodeAt(this.routeMap.GetTileCenter(tile), true);
                if (this.foundObject is Game.Terrain.TrackPiece && Entities.TrackMap.IsInsideView(this.foundObject.WorldPosition)) {
                    if ((this.foundObject.WorldPosition - this.lastTarget).LengthSquared() >= this.maxDistanceSquared) {
                        return !this.excludedTiles.Contains(this.foundObject as Game.Terrain.TrackPiece);
                    }
                }
                if (this.foundObject is Game.Terrain.MaterialBlock) {
                    if ((this.foundObject.WorldPosition - this.startPosition).LengthSquared() >= this.maxDistanceSquared) {
                        return true;
                    }
                }
                return false;
            }

            internal float CostTile(Discord.GridPoint2 from, Discord.GridPoint2 to) {
                return (this.tileSet.Contains(to) ? 5 : 1) + (Entities.TrackMap.IsNearCenter(this.routeMap.GetTileCenter(to), 0.9f) ? 0 : 100);
            }
        }

        private sealed class TrackLayoutContext {
            public Entities.TrackMap routeMap;

            public WagonWorkPlanner planner;

            public bool useRangeSearch;

            public Gameplay.Worker worker;

            /// <summary>
            /// Cost of one layout step: 5 for an uncut tree or undepleted rock child, 10 for a
            /// crater without BridgeSupport, and infinity onto a disabled track piece, plus
            /// EstimateStepCost. A crater step far from the line costs 60, and an uncut tree on a
            /// step along a segment costs 5.
            /// </summary>
            internal float GetLayoutCost(Discord.GridPoint2 from, Discord.GridPoint2 to) {
                float cost = 0f;
                Entities.WorldObject tileObject = this.routeMap.GetTileAt(to);
                IMovable child = tileObject.Child;
                if (child is Gameplay.ObjectProperty && !(child as Gameplay.ObjectProperty).IsDepleted) {
                    cost += 5f;
                } else if (child is Gameplay.PropertyState && !(child as Gameplay.PropertyState).IsFullyChopped) {
                    cost += 5f;
                } else if (tileObject is Game.Terrain.CraterTile && tileObject.FindChild<Game.Terrain.BridgeSupport>() == null) {
                    cost += 10f;
                }
                Game.Terrain.TrackPiece track;
                if (Support.ObjectLookup.TryCast<Game.Terrain.TrackPiece, IMovable>(child, out track) && track.IsDisabled) {
                    return float.PositiveInfinity;
                }
                return cost + this.planner.EstimateStepCost(from, to);
            }
        }

        private sealed class TrackPlanContext {
            public Game.Terrain.TrackPiece lastObject;

            public Func<bool, Discord.GridPoint2, bool, bool> passFilter;

            public bool expandNeighbors;

            public TrackLayoutContext layout;

            /// <summary>
            /// Decides whether track can go on a tile and records obstacles. A neighbour is
            /// inspected only if it is in slowRouteTiles. Bolts pass while laying is possible;
            /// trees, rocks and unbridged craters are recorded and block. A neighbour crater of a
            /// space-like kind is not recorded. Otherwise the tile must allow standing, or placing
            /// the last track under range search.
            /// </summary>
            internal bool TestLayoutTile(bool canLay, Discord.GridPoint2 tile, bool isNeighbour) {
                if (isNeighbour) {
                    if (this.layout.planner.slowRouteTiles.Count == 0 || !this.layout.planner.slowRouteTiles.Contains(tile)) {
                        return false;
                    }
                }
                Entities.WorldObject tileObject = this.layout.routeMap.GetTileAt(tile);
                IMovable child = tileObject.Child;
                if (child is Game.Terrain.ScrewPart && canLay) {
                    this.layout.planner.boltTiles.Add(tile);
                    return true;
                }
                if (child is Gameplay.PropertyState && !(child as Gameplay.PropertyState).IsFullyChopped) {
                    this.layout.planner.treeTiles.Add(tile);
                    return false;
                }
                if (child is Gameplay.ObjectProperty && !(child as Gameplay.ObjectProperty).IsDepleted) {
                    this.layout.planner.rockTiles.Add(tile);
                    return false;
                }
                if (tileObject is Game.Terrain.CraterTile && !(child is Game.Terrain.BridgeSupport)) {
                    Contracts.Kind kind = (tileObject as Game.Terrain.CraterTile).GetKind();
                    if (!isNeighbour || !Contracts.BiomeExtensions.IsSpaceLike(kind)) {
                        if (Contracts.BiomeExtensions.IsWalkable(kind)) {
                            this.layout.planner.woodBridgeTiles.Add(tile);
                        } else {
                            this.layout.planner.stoneBridgeTiles.Add(tile);
                        }
                    }
                    return false;
                }
                if (!this.layout.useRangeSearch && this.layout.routeMap.CanStandOnTile(tile, this.layout.worker) || this.layout.useRangeSearch && this.layout.routeMap.CanPlaceNode(tile, this.lastObject, true, true, true)) {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Tests the tile and, when expandNeighbors is set, all eight surrounding tiles for
            /// their recording side effects; only the tile's own result is returned.
            /// </summary>
            internal bool ExpandLayoutTile(bool canLay, Discord.GridPoint2 tile) {
                bool result = this.passFilter(canLay, tile, false);
                if (this.expandNeighbors) {
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X, tile.Y + 1), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X + 1, tile.Y + 1), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X + 1, tile.Y), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X + 1, tile.Y - 1), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X, tile.Y - 1), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X - 1, tile.Y - 1), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X - 1, tile.Y), true);
                    this.passFilter(canLay, new Discord.GridPoint2(tile.X - 1, tile.Y + 1), true);
                }
                return result;
            }
        }

        /// <summary>
        /// Binds the first route's tiles to GetRoutePathCost for the second search in
        /// UpdateTrackPlan.
        /// </summary>
        private sealed class RoutePlanContext {
            public List<Discord.GridPoint2> routeTiles;

            public TrackPlanContext layout;

            internal float GetRouteStepCost(Discord.GridPoint2 from, Discord.GridPoint2 to) {
                return this.layout.layout.planner.GetRoutePathCost(this.routeTiles, this.layout.layout.routeMap, from, to);
            }
        }
    }
}
