/*
 * Keeps a worker near whichever hint bubble an inactive unit stands in. When there is no such
 * bubble, the worker wanders to shop items and reacts with emotes. Execute runs only while
 * ZoomLevel is 0-free, i.e. not 0. Each tick it watches the first unit whose state machine is
 * inactive and moves to the bubble containing it. With no bubble it counts down sleepFrames and
 * waits on retryCountdown. It then alternates between PickRandomItem, which paths to an item, and
 * an emote reaction when that walk ends. Bubbles, items and the store come from AddBubble,
 * AddItems and SetItemStore.
 */
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Contracts;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;

namespace Presentation
{

    internal class EmoteTask : AimingBehaviour
    {
        private StandScreen itemStore;

        private List<Hint> bubbles = new List<Hint>();

        private List<ShopItem> items = new List<ShopItem>();

        /// <summary>
        /// -1 means no bubble. MoveToBubble compares against this value to ignore repeat calls.
        /// </summary>
        private int currentBubble = -1;

        /// <summary>
        /// Index into items, or -1 when no item walk is under way.
        /// </summary>
        private int currentItem = -1;

        private Worker watchedWorker;

        private Countdown idleCountdown = new Countdown(15f, Priority.Low, null, false);

        private Countdown retryCountdown = new Countdown(4f, Priority.Low, null, false);

        /// <summary>
        /// Ticks left before the worker dozes. It starts at 3600, and being inside a bubble resets
        /// it to 3000.
        /// </summary>
        private int sleepFrames = 60 * 60;

        private static Loader random = new Loader();

        public void AddBubble(Hint q)
        {
            bubbles.Add(q);
        }

        public void AddItems(IEnumerable<ShopItem> q)
        {
            items.AddRange(q);
        }

        public void SetItemStore(StandScreen q)
        {
            itemStore = q;
        }

        public EmoteTask()
        {
            ArrivalRadius = 1.5f;
        }

        /// <summary>
        /// Picks any index, but paths only to an item whose GetLayer is false and whose Parent is
        /// its owner. Any other outcome, including an empty list or no path, clears currentItem and
        /// restarts retryCountdown.
        /// </summary>
        private void PickRandomItem(UpdateContext q, Worker r)
        {
            if (items.Count > 0)
            {
                currentItem = random.NextIntBelow(items.Count);
                ShopItem pW = items[currentItem];
                if (!pW.GetLayer() && ((object)pW.Parent == pW.GetOwner()))
                {
                    LinkedList<Vector3> linkedList = q.Input.Pathfinder.FindPathByDistance(r, r.WorldPosition, pW.WorldPosition, null, 1.8f);
                    if (linkedList != null)
                    {
                        SetPath(linkedList);
                        return;
                    }
                }
            }
            currentItem = -1;
            retryCountdown.Start();
        }

        /// <summary>
        /// A repeat call with the same index does nothing, so a path is requested only when the
        /// bubble changes. The destination is the bubble position shifted by half its width and by
        /// minus half its height. A failed search leaves the bubble set with no path, and -1
        /// restarts retryCountdown.
        /// </summary>
        public void MoveToBubble(TrackMap q, Worker r, int s)
        {
            if (currentBubble == s)
            {
                return;
            }

            currentBubble = s;
            currentItem = -1;
            if (currentBubble >= 0)
            {
                Hint hL = bubbles[currentBubble];
                Vector3 vector = hL.GetPosition() + new Vector3(hL.GetSize().X / 2f, -hL.GetSize().Y / 2f, 0f);
                LinkedList<Vector3> linkedList = q.Pathfinder.FindPathByDistance(r, r.WorldPosition, vector, null, 1.5f);
                if (linkedList != null)
                {
                    SetPath(linkedList);
                    return;
                }
            }
            else
            {
                retryCountdown.Start();
            }
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel == 0)
            {
                return null;
            }

            if (this.watchedWorker == null || this.watchedWorker.Removed)
            {
                // Chosen again only when missing or removed; it may stay null when every unit is
                // active.
                watchedWorker = q.Input.GetUnits().FirstOrDefault((Worker q2) => !q2.stateMachine.IsActive());
            }
            if (this.watchedWorker != null)
            {
                bool flag = true;
                // Every bubble containing the watched worker is visited, so when bubbles overlap
                // the last index wins.
                for (int i = 0; i < bubbles.Count; i++)
                {
                    if (bubbles[i].Contains(watchedWorker))
                    {
                        this.MoveToBubble(q.Input, r, i);
                        flag = false;
                    }
                }
                if (flag)
                {
                    this.MoveToBubble(q.Input, r, -1);
                }
            }

            if (this.currentBubble == -1)
            {
                this.sleepFrames--;

                // The ZZZ emote shows once, on the tick sleepFrames hits exactly 0. The count
                // keeps falling below 0 while the worker stays still.
                if (this.sleepFrames <= 0)
                {
                    if (this.sleepFrames == 0)
                    {
                        r.ShowEmote("ZZZ/ZZZ_3");
                    }
                    r.Thrust(Vector3.Zero);
                    return this;
                }

                // retryCountdown spaces out item attempts, and until it expires the worker stands
                // still.
                retryCountdown.ApplyState(q);
                if (!retryCountdown.IsExpired)
                {
                    r.Thrust(Vector3.Zero);
                    return this;
                }
                if (this.currentItem == -1)
                {
                     this.PickRandomItem(q, r);
                }
                else if (base.Execute(q, r) == null)
                {
                    ShopItem pW = this.items[this.currentItem];

                    r.Thrust(Vector3.Zero);
                    if (!pW.GetLayer())
                    {
                        if (pW.Parent is Worker)
                        {
                            FaceToward(r, pW.WorldPosition);
                            r.ShowEmote("ThumbsUp");
                        }
                        else
                        {
                            FaceToward(r, pW.WorldPosition);
                            // Bolt when the item's Thrust value exceeds the store's free space.
                            // Otherwise Hearteyes when NextIntBelow(3) gives 0, and Thinking in
                            // the other cases.
                            if (itemStore != null && pW.Thrust() > this.itemStore.GetFreeSpace())
                            {
                                r.ShowEmote("Bolt");
                            }
                            else if (random.NextIntBelow(3) == 0)
                            {
                                r.ShowEmote("Hearteyes");
                            }
                            else
                            {
                                r.ShowEmote("Thinking");
                            }
                        }
                    }

                    // The reaction is done, with or without an emote, and the next item waits for
                    // retryCountdown.
                    this.currentItem = -1;
                    this.retryCountdown.Start();
                }
            }
            else
            {
                // Inside a bubble the doze timer is reset. The worker walks until the bubble
                // contains it, then stands still.
                this.sleepFrames = 3000;
                if (!this.bubbles[this.currentBubble].Contains(r))
                {
                    base.Execute(q, r);
                    return this;
                }
                r.Thrust(Vector3.Zero);
            }
            return this;
        }
    }
}
