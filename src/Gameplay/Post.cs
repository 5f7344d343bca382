/*
 * Shows a paged strip of items on the tile grid under a titled widget, and lets owned workers
 * change page by standing at its left or right edge and pressing the main action. Each update,
 * Apply checks where workers are to show or highlight the title. PopulatePage then clears the
 * slots after a page change or refresh request, fills empty slots from ItemProvider, or both, and
 * RefreshPageCount updates the progress label. Page changes happen only on the master and go
 * through SetCurrentPage, so Initialize must run before the page first changes because it creates
 * the Layout sender that SetCurrentPage uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Gameplay
{
    public class Post : Screens.ScaledWidget, global::Layout.IMovement, Scripting.IUpdatable
    {
        /// <summary>
        /// Sender built in Initialize from a getter and setter on the current page; it is null
        /// until then and is the first value pushed in Serialize.
        /// </summary>
        protected Profiles.Sender Layout;

        /// <summary>
        /// Number of slots per page, also the page size used for page counts and for the first
        /// index of a page.
        /// </summary>
        public int ColumnCount = 5;

        /// <summary>
        /// Tile distance between neighbouring slots; together with ColumnCount it sets the widget
        /// width to 2 + columns * spacing.
        /// </summary>
        public int SlotSpacing = 2;

        /// <summary>
        /// Tile offset from the post's X position to the first slot.
        /// </summary>
        public int StartOffset = 1;

        /// <summary>
        /// Local X offset given to each placed item after it lands on its tile.
        /// </summary>
        public float ItemOffsetX;

        /// <summary>
        /// When set, the next Apply clears every slot tile and drops the removed nodes from
        /// SpawnedItems.
        /// </summary>
        private bool needsRedraw;

        private int currentPage;

        /// <summary>
        /// Builds the scene object for an index from 0 to TotalItems - 1; in non-compact mode
        /// RefreshPageCount also calls it for every index.
        /// </summary>
        protected Func<int, Components.SceneObject> ItemProvider;

        /// <summary>
        /// While set, every Apply places items into the empty slots of the current page;
        /// ResetToFirstPage clears it and RequestRefresh sets it.
        /// </summary>
        private bool keepFilling = true;

        protected int TotalItems;

        /// <summary>
        /// Per-worker count of updates during which Apply ignores that worker; IsEligible sets
        /// entries and Apply removes them once they reach zero.
        /// </summary>
        private Dictionary<Worker, int> workerCooldowns = new Dictionary<Worker, int>();

        /// <summary>
        /// Set on page changes; RefreshPageCount rebuilds the progress label only while this is
        /// set, then clears it.
        /// </summary>
        protected bool IsDirty = true;

        private const int HoldCooldown = 30;

        /// <summary>
        /// Objects this post has placed; compact mode destroys ShopItems among them that are no
        /// longer held by a worker, a wagon or their owner.
        /// </summary>
        protected List<Components.SceneObject> SpawnedItems = new List<Components.SceneObject>();

        /// <summary>
        /// Compact mode narrows the page-turn zones, blocks workers that carry an item, skips Apply
        /// while zoom is not positive, and shows the page number instead of the unlock count.
        /// </summary>
        public bool IsCompact;

        /// <summary>
        /// Width works out to 2 + columns * spacing, so 5 columns at spacing 2 give a title 12 wide
        /// and 3 high.
        /// </summary>
        public Post(bool showHint, Func<int, Components.SceneObject> itemProvider, int totalItems, int columns, int spacing, string title) : base(showHint, 2 + columns * spacing, 3f, title, Scripting.Switch.On)
        {
            ItemProvider = itemProvider;
            TotalItems = totalItems;
            ColumnCount = columns;
            SlotSpacing = spacing;
            // currentPage is already 0 here, so SetCurrentPage sees no change and never touches
            // Layout, which stays null until Initialize.
            ResetToFirstPage();
            TitleLabel.SetAlignment(Contracts.Hint.Alignment.BrU);
            needsRedraw = true;
        }

        /// <summary>
        /// On the master, steps the page one way and wraps at both ends. With 12 items at 5 per
        /// page there are ceil(12 / 5) = 3 pages, so going forward from page 2 lands on 0 and going
        /// back from 0 lands on 2. It sets needsRedraw, so the slots are cleared, but refilling
        /// still depends on keepFilling.
        /// </summary>
        public void SetMatrixValid(bool forward)
        {
            if (IsMaster)
            {
                if (forward)
                {
                    SetCurrentPage(GetCurrentPage() + 1);
                }
                else
                {
                    SetCurrentPage(GetCurrentPage() - 1);
                }
                int pageCount = (int)Math.Ceiling((float)TotalItems / (float)ColumnCount);
                if (GetCurrentPage() >= pageCount)
                {
                    SetCurrentPage(0);
                }
                if (GetCurrentPage() < 0)
                {
                    SetCurrentPage(pageCount - 1);
                }
                IsDirty = true;
                needsRedraw = true;
            }
        }

        public void RequestRefresh()
        {
            needsRedraw = true;
            keepFilling = true;
        }

        /// <summary>
        /// Returns to page 0 on the master and stops automatic filling, so the next Apply only
        /// clears the slots.
        /// </summary>
        public void ResetToFirstPage()
        {
            needsRedraw = true;
            keepFilling = false;
            if (IsMaster)
            {
                SetCurrentPage(0);
            }
        }

        protected int GetCurrentPage()
        {
            return currentPage;
        }

        /// <summary>
        /// Acts only when the page really changes: it flags the progress label for a rebuild and
        /// passes this post to Layout.Remove.
        /// </summary>
        protected void SetCurrentPage(int page)
        {
            if (page != currentPage)
            {
                IsDirty = true;
                currentPage = page;
                Layout.Remove(this);
            }
        }

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            // Pushes the page sender, the notifiers created by the base Initialize, and the Slot,
            // in that order.
            buffer.PushAll(Layout, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender)Slot);
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Both lambdas cast the context to Post, so the sender reads and writes currentPage
            // through GetCurrentPage and SetCurrentPage.
            Layout = Callbacks.LqFactory.Create<int>(Callbacks.Priority.High, context => (context as Post).GetCurrentPage(), (context, page) => (context as Post).SetCurrentPage(page));
        }

        /// <summary>
        /// Adds a 50 by 20 map part in which each tile is an EmptyTile tagged with its own grid
        /// coordinate; Apply calls this only for a non-compact post when no map part exists yet.
        /// </summary>
        private void CreateEmptyMap(Statistics.UpdateContext context)
        {
            Screens.TileMap map = new Screens.TileMap();
            int width = 50;
            map.tiles = new Entities.WorldObject[width, 20];
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    map.tiles[i, j] = new Screens.EmptyTile(new Discord.GridPoint2(i, j));
                }
            }
            context.Input.AddMapPart(map);
        }

        /// <summary>
        /// Besides filtering, this has a side effect. In compact mode, a worker holding a ShopItem
        /// or any other carried item gets a HoldCooldown of 30 updates, because the zone checks call this.
        /// </summary>
        private bool IsEligible(Worker worker)
        {
            // Workers with an active state machine, or whose IsOwner is false, are excluded before
            // the carried-item check.
            if (worker.stateMachine.IsActive())
            {
                return false;
            }
            if (!((Scripting.Context)worker).IsOwner)
            {
                return false;
            }
            if (worker.GetCarriedItem() is ShopItem || worker.GetCarriedItem() != null)
            {
                if (IsCompact)
                {
                    workerCooldowns[worker] = HoldCooldown;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The left zone runs from the post's X to X plus half the title width (a sixth when
        /// compact), and from the post's Y down by the title height. With a 12-wide title that is
        /// X+0 to X+6, or X+0 to X+2 when compact.
        /// </summary>
        private bool IsInLeftZone(Worker worker)
        {
            if (!IsEligible(worker))
            {
                return false;
            }
            Vector3 workerPosition = worker.WorldPosition;
            Vector3 postPosition = WorldPosition;
            float zoneWidth = TitleLabel.GetSize().X / 2f;
            if (IsCompact)
            {
                zoneWidth = TitleLabel.GetSize().X / 6f;
            }
            return workerPosition.X >= postPosition.X && workerPosition.X <= postPosition.X + zoneWidth && workerPosition.Y <= postPosition.Y && workerPosition.Y >= postPosition.Y - TitleLabel.GetSize().Y;
        }

        /// <summary>
        /// Mirrors the left zone against the title's right edge: with a 12-wide title it spans X+6
        /// to X+12, or X+10 to X+12 when compact. When not compact the two zones meet in the
        /// middle, and Apply tests the left one first.
        /// </summary>
        private bool IsInRightZone(Worker worker)
        {
            if (!IsEligible(worker))
            {
                return false;
            }
            Vector3 workerPosition = worker.WorldPosition;
            Vector3 postPosition = WorldPosition;
            float zoneWidth = TitleLabel.GetSize().X / 2f;
            if (IsCompact)
            {
                zoneWidth = TitleLabel.GetSize().X / 6f;
            }
            return workerPosition.X >= postPosition.X + TitleLabel.GetSize().X - zoneWidth && workerPosition.X <= postPosition.X + TitleLabel.GetSize().X && workerPosition.Y <= postPosition.Y && workerPosition.Y >= postPosition.Y - TitleLabel.GetSize().Y;
        }

        public void Apply(Statistics.UpdateContext context)
        {
            // A compact post does nothing at all while the view manager's ZoomLevel is not positive.
            if (IsCompact && Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel <= 0f)
            {
                return;
            }
            // Visibility and highlight are reset each update, then set again by any worker still
            // inside a zone.
            TitleLabel.SetVisible(false);
            TitleLabel.SetHighlighted(false);
            foreach (Worker item in context.Input.GetUnits())
            {
                if (!((Scripting.Context)item).IsOwner)
                {
                    continue;
                }
                int value;
                // A worker with a cooldown is skipped for the whole update. A fresh 30 counts down
                // over 30 updates, and the entry is removed on the 31st, which is also skipped.
                if (workerCooldowns.TryGetValue(item, out value))
                {
                    if (value == 0)
                    {
                        workerCooldowns.Remove(item);
                        continue;
                    }
                    workerCooldowns[item] = value - 1;
                    continue;
                }
                if (IsInLeftZone(item))
                {
                    TitleLabel.SetVisible(true);
                }
                else if (IsInRightZone(item))
                {
                    TitleLabel.SetHighlighted(true);
                }
                // ConsumePress takes the press, so one press adds one ToggleBinding: false for the
                // left zone, true for the right.
                if (item.GetAssignedController() != null && item.GetAssignedController().ConsumePress(Callbacks.ControllerState.Button.MainAction, false))
                {
                    if (IsInLeftZone(item))
                    {
                        ((Scripting.Context)this).AddChild(new Entities.ToggleBinding(this, false));
                    }
                    else if (IsInRightZone(item))
                    {
                        ((Scripting.Context)this).AddChild(new Entities.ToggleBinding(this, true));
                    }
                }
                // While the button stays held inside either zone, the title's Click is called
                // every update.
                if (item.GetAssignedController() != null && item.GetAssignedController().IsHeld(Callbacks.ControllerState.Button.MainAction) && (IsInLeftZone(item) || IsInRightZone(item)))
                {
                    TitleLabel.Click();
                }
            }
            if (IsCompact)
            {
                for (int i = 0; i < SpawnedItems.Count; i++)
                {
                    Components.SceneObject spawned = SpawnedItems[i];
                    if (!(spawned is ShopItem))
                    {
                        continue;
                    }
                    ShopItem shopItem = spawned as ShopItem;
                    // Compact mode destroys any placed ShopItem whose parent is not a worker, not
                    // a wagon and not its owner.
                    if (!(shopItem.Parent is Worker) && !(shopItem.Parent is WagonBase) && shopItem.Parent != shopItem.GetOwner())
                    {
                        SpawnedItems[i].Destroy(false);
                    }
                }
            }
            // Clearing runs before filling, so when both flags are set the slots are emptied and
            // refilled in the same update; needsRedraw is used up here but keepFilling stays on.
            if (needsRedraw)
            {
                if (!IsCompact && context.Input.GetMapParts().GetCount() == 0)
                {
                    CreateEmptyMap(context);
                }
                PopulatePage(context, redrawButtons: true);
                needsRedraw = false;
            }
            if (keepFilling)
            {
                PopulatePage(context, redrawButtons: false);
            }
            // Runs every update but does work only after something has set IsDirty.
            RefreshPageCount(context);
        }

        /// <summary>
        /// Places null at each slot tile with the same start and spacing as PopulatePage: with the
        /// post at X 10, StartOffset 1, spacing 2 and 5 columns, these are tiles 11, 13, 15, 17 and
        /// 19 on row Y - 2.
        /// </summary>
        public void ReserveSlots(Statistics.UpdateContext context)
        {
            int x = (int)WorldPosition.X + StartOffset;
            int y = (int)WorldPosition.Y - 2;
            for (int j = 0; j < ColumnCount; j++)
            {
                context.Input.PlaceNodeAt((Components.SceneObject)null, (Discord.GridPoint2)Effects.PairFactory.Create(x, y), false);
                x += SlotSpacing;
            }
        }

        protected virtual void RefreshPageCount(Statistics.UpdateContext context)
        {
            if (!IsDirty)
            {
                return;
            }
            if (IsCompact)
            {
                // Compact mode shows "page / pages": page index 1 with 12 items at 5 per page
                // gives 2 / 3.
                int pageCount = (int)Math.Ceiling((float)TotalItems / (float)ColumnCount);
                SetProgress(GetCurrentPage() + 1, pageCount);
            }
            else
            {
                // Otherwise it counts items that are not Pinned across all indices: 7 unpinned of
                // 12 gives 7 / 12.
                int unlockedCount = 0;
                for (int i = 0; i < TotalItems; i++)
                {
                    if (!ItemProvider(i).Pinned)
                    {
                        unlockedCount++;
                    }
                }
                SetProgress(unlockedCount, TotalItems);
            }
            IsDirty = false;
        }

        /// <summary>
        /// Only the master places items. Slots start at index page * ColumnCount, so with 5 columns
        /// page 2 covers indices 10 to 14, and slots past TotalItems stay empty.
        /// </summary>
        protected virtual void PopulatePage(Statistics.UpdateContext context, bool redrawButtons)
        {
            if (!IsMaster)
            {
                return;
            }
            int x = (int)WorldPosition.X + StartOffset;
            int y = (int)WorldPosition.Y - 2;
            int firstIndex = GetCurrentPage() * ColumnCount;
            int itemCount = TotalItems;
            for (int j = 0; j < ColumnCount; j++)
            {
                if (redrawButtons)
                {
                    // Redraw mode: whatever is on the tile is dropped from SpawnedItems and the
                    // tile is set to null.
                    Components.SceneObject existing = context.Input.GetNodeOnTile((Discord.GridPoint2)Effects.PairFactory.Create(x, y));
                    if (existing != null)
                    {
                        SpawnedItems.Remove(existing);
                    }
                    context.Input.PlaceNodeAt((Components.SceneObject)null, (Discord.GridPoint2)Effects.PairFactory.Create(x, y), false);
                }
                else if (firstIndex + j < itemCount && context.Input.GetNodeOnTile((Discord.GridPoint2)Effects.PairFactory.Create(x, y)) == null)
                {
                    // Fill mode creates an item only for a tile that is empty and whose index is
                    // in range, so repeating it every update does not stack items.
                    Components.SceneObject newItem = ItemProvider(firstIndex + j);
                    context.Input.PlaceNodeAt(newItem, (Discord.GridPoint2)Effects.PairFactory.Create(x, y), false);
                    ((Presentation.SceneNode)newItem).Position2 = new Vector3(ItemOffsetX, 0f, 0f);
                    if (newItem is ShopItem)
                    {
                        (newItem as ShopItem).GetPrimaryService();
                    }
                    // Tracking the item lets compact mode clean it up and redraw mode forget it.
                    SpawnedItems.Add(newItem);
                }
                x += SlotSpacing;
            }
        }
    }
}
