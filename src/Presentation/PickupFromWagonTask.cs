/*
 * Walks the worker to a wagon and takes items from it, waiting on a CraftingWagon's progress when
 * needed. Execute falls back when the wagon has nothing at the worker's carry point and is not
 * crafting. It plans a path to within 1.75 of the wagon and plans again when the wagon moves more
 * than 0.25. On arrival it takes an item, by material kind for a TransformerWagon. For a
 * CraftingWagon it may return a DelayedBehavior that resumes this task, spending waitBudget each
 * time.
 */
using System.Collections.Generic;
using Game.Terrain;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;
using Wagons2;

namespace Presentation
{
    internal class PickupFromWagonTask : AimingBehaviour
    {
        private WagonBase wagon;

        /// <summary>
        /// Decremented only for crafting wagons. The kind constructor leaves it at 0, so with that
        /// constructor the repeat pickup never happens.
        /// </summary>
        private int pickupsLeft;

        private Vector3 lastWagonPosition;

        private const float PickupRange = 1f;

        private MaterialBlock.MaterialKind kind;

        /// <summary>
        /// Shared by both waits. Each wait subtracts the current craft progress and is granted only
        /// while the total stays at or above 0. Example: progress 0.8 twice leaves 0.4, and a third
        /// 0.8 would give -0.4 and skip the wait.
        /// </summary>
        private float waitBudget = 2f;

        public PickupFromWagonTask(WagonBase q, int r = 2)
        {
            pickupsLeft = r;
            wagon = q;
        }

        public PickupFromWagonTask(WagonBase q, MaterialBlock.MaterialKind r)
        {
            kind = r;
            wagon = q;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }

            CraftingWagon pn = wagon as CraftingWagon;
            if (wagon.PickAt(r.GetCarryPoint()) == null)
            {
                if (pn == null || !pn.IsCrafting())
                {
                    return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoItemToPickupFromTrain);
                }
            }

            if (!HasPath() || (lastWagonPosition - wagon.WorldPosition).LengthSquared() > 0.0625f)
            {
                LinkedList<Vector3> linkedList = FindPath(q, r, wagon.WorldPosition, 1.75f);
                lastWagonPosition = wagon.WorldPosition;
                if (linkedList != null)
                {
                    SetPath(linkedList, wagon.WorldPosition);
                }
                else
                {
                    return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoWagonAccess);
                }
            }
            BehaviorResult<Worker> jl = TryAim(q, r);

            if (jl == null && !PathFailed)
            {
                // Nothing to pick up yet on a crafting wagon with links: wait for the craft
                // progress value, then run this task again. Once the budget is spent, it falls
                // through and attempts the take anyway.
                if (wagon.PickAt(r.GetCarryPoint()) == null && pn != null && pn.IsCrafting() && pn.GetLinkCount() > 0)
                {
                    float num = pn.GetCraftProgress();
                    this.waitBudget -= num;
                    if (waitBudget >= 0)
                    {
                        DelayedBehavior<Worker> jO = new DelayedBehavior<Worker>(num);
                        jO.SetNext(this);
                        return jO;
                    }
                }
                if (wagon is TransformerWagon)
                {
                    r.TakeFromWagon(wagon as TransformerWagon, kind);
                }
                else
                {
                    r.TakeFromWagon(wagon);
                }

                if (pn != null)
                {
                    pickupsLeft--;
                    // Another pickup is scheduled only while the worker has spare capacity,
                    // pickups remain and the wagon still has links.
                    if (r.Children.Count < r.GetCarryCapacity() && pickupsLeft > 0 && pn.GetLinkCount() > 0)
                    {
                        float num = pn.GetCraftProgress();
                        this.waitBudget -= num;
                        if (waitBudget >= 0)
                        {
                            DelayedBehavior<Worker> jO = new DelayedBehavior<Worker>(num);
                            jO.SetNext(this);
                            return jO;
                        }
                    }
                }
                return null;
            }
            return jl;
        }
    }
}
