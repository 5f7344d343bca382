/*
 * Runs a step-by-step tutorial for several players on one shared track map, where each player gets
 * their own copy of the tutorial area shifted by a per-player grid offset. Each frame Apply checks
 * the current step for every player, records per-player completion in stepDone, steers an
 * on-screen pointer cursor toward the next thing to use, and shows a waiting bubble over players
 * who are done. When all players are done it calls TryAdvance, which on its first call spawns what
 * the next step needs and on the following call switches to that step and shows its prompt screen.
 * Handle draws the cursors, and the constructor builds every per-player array sized by the player
 * count before any frame runs.
 */
namespace Effects
{
    using Microsoft.Xna.Framework;
    using System.Collections.Generic;
    using System.Linq;

    public class TutorialController : Scripting.Context, Scripting.IEventSink, Layout.IMovement, Scripting.IUpdatable
    {
        /// <summary>
        /// Steps run in declaration order from Start to Stopped. Apply has a case for each step
        /// except Stopped, so once Stopped is current only the cursor and bubble updates keep
        /// running.
        /// </summary>
        public enum TutorialStep: int
        {
            Start,
            Move,
            Dash,
            MineWood,
            MineIron,
            CraftTrack,
            PlaceBridge,
            FillBucket,
            FillTrain,
            EmojiMessage,
            FinalMessage,
            Finished,
            Stopped
        }

        /// <summary>
        /// Added to a unit's world position so the Dash and EmojiMessage button hints are drawn one
        /// unit away along Z.
        /// </summary>
        private Microsoft.Xna.Framework.Vector3 cursorOffset = new Microsoft.Xna.Framework.Vector3(0, 0, 1);
        /// <summary>
        /// Changed only by TryAdvance's committing call. Setting it directly skips that step's
        /// PrepareStep setup and its prompt screen.
        /// </summary>
        public TutorialController.TutorialStep CurrentStep;
        public Train[] Workers;
        private Entities.TrackMap trackMap;
        private LevelBase level;
        private Protocols.PointerCursor[] cursors;
        private Gameplay.Barrel[] barrels;
        private Gameplay.Rock[] rocks;
        private Gameplay.Breakable[] breakables;
        /// <summary>
        /// All grid cells below are local tutorial coordinates. Offset adds a player's slot offset
        /// before a cell touches the map, and RemoveOffset turns found map tiles back into local
        /// cells.
        /// </summary>
        private Discord.GridPoint2 moveTarget;
        private Discord.GridPoint2[] bridgeCells;
        private Discord.GridPoint2[] treeCells;
        private Discord.GridPoint2[] ironCells;
        private Discord.GridPoint2 breakableTargetCell;
        private Discord.GridPoint2 treeSearchCell;
        private Discord.GridPoint2 ironSearchCell;
        private Discord.GridPoint2 barrelCell;
        private Discord.GridPoint2 rockSearchCell;
        private Discord.GridPoint2[] trackCells;
        private Discord.GridPoint2[] rockCells;
        private Discord.GridPoint2 breakableSearchCell;
        /// <summary>
        /// One flag per player for the current step. TryAdvance replaces it with a fresh all-false
        /// array when it commits a step.
        /// </summary>
        private bool[] stepDone;
        /// <summary>
        /// Makes PlaceBridge spawn a player's iron only once, on the first frame that player's
        /// bridge support is found.
        /// </summary>
        private bool[] ironPlaced;
        private global::Game.Terrain.TrackPiece[] craftedTracks;
        private Components.SceneObject[] extraObjects;
        private int playerCount;
        /// <summary>
        /// Built in the Move step just before advancing, then reused by Dash and EmojiMessage as
        /// one-second per-player timers, so Move must run before either of them.
        /// </summary>
        private Protocols.Countdown[] stepTimers;

        /// <summary>
        /// True between TryAdvance's preparing call and its committing call.
        /// </summary>
        private bool stepPending = false;
        /// <summary>
        /// Per-player wait bubbles attached to each unit. bubbleTimers delays each bubble's fade-in
        /// by one second after that player finishes.
        /// </summary>
        private Interop2.FadeTransition[] waitBubbles;
        private Protocols.Countdown[] bubbleTimers;
        private Wagons2.CraftingWagon[] craftingWagons;
        private Wagons2.BoxWagon[] boxWagons;
        private System.Collections.Generic.List<string> waitMessages = new List<string>() { Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialBubbleWaitForOthers1), Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialBubbleWaitForOthers2) };
        /// <summary>
        /// Gates the first transition after 2.5 seconds and is restarted at 3 seconds when Move
        /// begins. Move cannot complete, and no bubble timer can start, until it expires again.
        /// </summary>
        private Protocols.Countdown startTimer = new Protocols.Countdown(2.5f, Callbacks.Priority.Low, null, false);
        /// <summary>
        /// Map offset of each player's copy of the tutorial area, taken from BuildSlots.
        /// </summary>
        private Discord.GridPoint2[] playerOffsets;
        private System.Collections.Generic.List<string> bridgeMessages = new List<string>() { Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialBubbleBuildABridge) };
        private Statistics.IRenderer renderer;
        /// <summary>
        /// Writes only Slot, cast to Profiles.Sender, into the buffer.
        /// </summary>
        public override void Serialize(ref Callbacks.LqBuffer q) { q.Append((Profiles.Sender)Slot); }

        public Scripting.Layer Layer() { return Scripting.Layer.Front; }

        /// <summary>
        /// Height passed to SpawnIron's neighbour update. It is the tutorial map's default height,
        /// not a size queried from the map.
        /// </summary>
        private int GetMapHeight()
        {
            return Layout.TutorialMap.DefaultHeight;
        }

        /// <summary>
        /// q supplies the units, r the level that yields each player's train, s the renderer for
        /// prompt screens, and u the player count. q must list at least u units, indexed by player.
        /// </summary>
        public TutorialController(Entities.TrackMap q, Components.TutorialLevel r, Statistics.IRenderer s, int u) : base(Scripting.Switch.On)
        {
            playerCount = u;
            Workers = new Train[u];
            moveTarget = new Discord.GridPoint2(1, 6);
            breakableTargetCell = new Discord.GridPoint2(8, 4);
            // Five entries are allocated but only index 0 is set. FillTrain's setup puts a bridge
            // support on that cell.
            bridgeCells = new Discord.GridPoint2[5];
            bridgeCells[0] = new Discord.GridPoint2(8, 5);
            treeCells = new Discord.GridPoint2[u];
            treeSearchCell = new Discord.GridPoint2(1, 5);
            ironCells = new Discord.GridPoint2[u];
            ironSearchCell = new Discord.GridPoint2(3, 5);
            trackCells = new Discord.GridPoint2[2];
            trackCells[0] = new Discord.GridPoint2(7, 6);
            trackCells[1] = new Discord.GridPoint2(8, 6);
            barrelCell = new Discord.GridPoint2(1, 2);
            rockSearchCell = new Discord.GridPoint2(3, 2);
            breakableSearchCell = new Discord.GridPoint2(9, 2);
            rockCells = new Discord.GridPoint2[u];
            // Every per-player array here has length u, so a player's index means the same thing
            // in every array of this class.
            playerOffsets = BuildSlots(u);
            stepDone = new bool[u];
            ironPlaced = new bool[u];
            extraObjects = new Components.SceneObject[u];
            craftingWagons = new Wagons2.CraftingWagon[u];
            boxWagons = new Wagons2.BoxWagon[u];
            craftedTracks = new global::Game.Terrain.TrackPiece[u];
            barrels = new Gameplay.Barrel[u];
            rocks = new Gameplay.Rock[u];
            breakables = new Gameplay.Breakable[u];
            cursors = new Protocols.PointerCursor[u];
            waitBubbles = new Interop2.FadeTransition[u];
            bubbleTimers = new Protocols.Countdown[u];
            for (int v = 0; v < u; v++)
            {
                q.GetUnits()[v].GetAssignedController();
                cursors[v] = new Protocols.PointerCursor(q.GetUnits()[v].GetAssignedController());
                // The bubble begins fading out at once, so it stays hidden until UpdateBubbles
                // fades it in.
                waitBubbles[v] = Support.LabelFactory.CreateEmptyMessage(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialBubbleWaitForOthers1));
                waitBubbles[v].BeginFadeOut();
                ((Presentation.SceneNode)q.GetUnits()[v]).Attach(waitBubbles[v]);
                bubbleTimers[v] = new Protocols.Countdown(1.0f, Callbacks.Priority.Low, null, false);
                // Each player's train is obtained from the level by player index.
                Workers[v] = r.SetActionCounter(v);
            }
            trackMap = q;
            level = r;
            renderer = s;
            // Units start asleep and the map neither snaps nor draws. PlaceBridge's setup turns
            // snapping back on and wakes each unit.
            foreach (Gameplay.Worker unit in q.GetUnits())
            {
                unit.SetAwake(false);
            }
            q.SetIsSnapping(false);
            q.SetIsDrawing(false);
        }

        /// <summary>
        /// Works in two phases. The first call runs PrepareStep for q and returns false. The next
        /// call resets stepDone, makes q current, shows its prompt, hides every wait bubble and
        /// returns true. Callers keep calling while their condition holds, so each transition spans
        /// two frames. If a different step is passed between the two calls, that later step is
        /// committed with only the earlier step's setup.
        /// </summary>
        public bool TryAdvance(TutorialController.TutorialStep q)
        {
            if (stepPending)
            {
                stepPending = false;
                stepDone = new bool[playerCount];
                CurrentStep = q;
                ShowStepMessage();
                for (int r = 0; r < playerCount; r++)
                {
                    waitBubbles[r].BeginFadeOut();
                    bubbleTimers[r].Stop();
                }
                return true;
            }
            PrepareStep(q);
            stepPending = true;
            return false;
        }

        /// <summary>
        /// Reads wagon 2 of every train as the box wagon and wagon 3 as the crafting wagon. The
        /// casts throw if a train's wagons are ordered differently.
        /// </summary>
        public void CacheSlots()
        {
            for (int r = 0; r < playerCount; r++)
            {
                boxWagons[r] = (Wagons2.BoxWagon)Workers[r].GetWagonList()[2];
                craftingWagons[r] = (Wagons2.CraftingWagon)Workers[r].GetWagonList()[3];
            }
        }

        /// <summary>
        /// Spawns or reconfigures what step q needs for each player, one frame before q becomes
        /// current. Steps without a case need no setup.
        /// </summary>
        private void PrepareStep(TutorialController.TutorialStep q)
        {
            switch (q)
            {
                case TutorialController.TutorialStep.MineWood:
                    int r2;
                    for (r2 = 0; r2 < playerCount; r2++)
                    {
                        // Each player gets a tree and a barrel. The barrel's local cell (1,2) is
                        // the same for every player, shifted by that player's offset.
                        SpawnTree(r2);
                        barrels[r2] = new Gameplay.Barrel();
                        PlaceObject(barrels[r2], Offset(barrelCell, r2));
                        barrels[r2].ResetWarning();
                    }
                    break;
                case TutorialController.TutorialStep.PlaceBridge:
                    // Clears the remembered crafted track, which PlaceBridge uses to choose
                    // between pointing at the box wagon and at the track. It also respawns a tree,
                    // re-enables snapping and wakes the unit that the constructor put to sleep.
                    for (r2 = 0; r2 < playerCount; r2++)
                    {
                        craftedTracks[r2] = null;
                        SpawnTree(r2);
                        trackMap.SetIsSnapping(true);
                        trackMap.GetUnits()[r2].SetAwake(true);
                    }
                    break;
                case TutorialController.TutorialStep.MineIron:
                    for (r2 = 0; r2 < playerCount; r2++)
                    {
                        SpawnIron(r2);
                        rocks[r2] = new Gameplay.Rock();
                        trackMap.TryFindFreeTile(trackMap.GetTileCenter(Offset(rockSearchCell, r2)), barrels[r2], out var s, 10, null);
                        // The found map tile is stored as a local cell, then offset again for
                        // placement, so later lookups through Offset land on the same tile.
                        s = RemoveOffset(s, r2);
                        rockCells[r2] = s;
                        PlaceObject(rocks[r2], Offset(rockCells[r2], r2));
                        rocks[r2].ResetWarning();
                    }
                    break;
                case TutorialController.TutorialStep.FillBucket:
                    for (r2 = 0; r2 < playerCount; r2++)
                    {
                        // All four wagons get the cooldown rate as their maximum heat and cannot be
                        // selected; they are made selectable again in FillTrain setup.
                        Workers[r2].GetWagonList()[0].SetMaxHeat(Wagons.OverheatingWagon.GetCooldownRate());
                        Workers[r2].GetWagonList()[1].SetMaxHeat(Wagons.OverheatingWagon.GetCooldownRate());
                        Workers[r2].GetWagonList()[2].SetMaxHeat(Wagons.OverheatingWagon.GetCooldownRate());
                        Workers[r2].GetWagonList()[3].SetMaxHeat(Wagons.OverheatingWagon.GetCooldownRate());
                        Workers[r2].FindFirstWagon<Wagons.OverheatingWagon>().SetWarningVisible(true);
                        Workers[r2].GetWagonList()[0].Selectable = false;
                        Workers[r2].GetWagonList()[1].Selectable = false;
                        Workers[r2].GetWagonList()[2].Selectable = false;
                        Workers[r2].GetWagonList()[3].Selectable = false;
                        SpawnBreakable(r2);
                        breakables[r2].ResetWarning();
                    }
                    break;
                case TutorialController.TutorialStep.FillTrain:
                    for (r2 = 0; r2 < playerCount; r2++)
                    {
                        // Every wagon gets a new maximum heat, is filled to it, and is marked
                        // blocked and selectable again. The step completes only once all of them
                        // are unblocked, and its cursor chain leads the player to each blocked
                        // wagon in turn.
                        Workers[r2].GetWagonList()[0].SetMaxHeat(Wagons.OverheatingWagon.GetWarmupLimit());
                        Workers[r2].GetWagonList()[0].SetHeat(Workers[r2].GetWagonList()[0].GetMaxHeat());
                        Workers[r2].GetWagonList()[0].SetBlocked(true);
                        Workers[r2].GetWagonList()[0].Selectable = true;
                        Workers[r2].GetWagonList()[1].SetMaxHeat(Wagons.OverheatingWagon.GetWarmupLimit());
                        Workers[r2].GetWagonList()[1].SetHeat(Workers[r2].GetWagonList()[1].GetMaxHeat());
                        Workers[r2].GetWagonList()[1].SetBlocked(true);
                        Workers[r2].GetWagonList()[1].Selectable = true;
                        Workers[r2].GetWagonList()[2].SetMaxHeat(Wagons.OverheatingWagon.GetWarmupLimit());
                        Workers[r2].GetWagonList()[2].SetHeat(Workers[r2].GetWagonList()[2].GetMaxHeat());
                        Workers[r2].GetWagonList()[2].SetBlocked(true);
                        Workers[r2].GetWagonList()[2].Selectable = true;
                        Workers[r2].GetWagonList()[3].SetMaxHeat(Wagons.OverheatingWagon.GetWarmupLimit());
                        Workers[r2].GetWagonList()[3].SetHeat(Workers[r2].GetWagonList()[3].GetMaxHeat());
                        Workers[r2].GetWagonList()[3].SetBlocked(true);
                        Workers[r2].GetWagonList()[3].Selectable = true;
                        // Puts a bridge support on the player's local cell (8,5) when none is
                        // there, so that cell holds a support whatever the player built.
                        if (!(trackMap.GetNodeOnTile(Offset(bridgeCells[0], r2)) is global::Game.Terrain.BridgeSupport))
                        {
                            trackMap.PlaceNodeAt(new global::Game.Terrain.BridgeSupport(true), Offset(bridgeCells[0], r2), false);
                        }
                    }
                    break;
                case TutorialController.TutorialStep.FinalMessage:
                    for (r2 = 0; r2 < playerCount; r2++)
                    {
                        // Starts each train at target speed 2 with its overheating warning hidden.
                        // FinalMessage then completes per player once AllWagonsReady returns true.
                        Workers[r2].StartRunning();
                        Workers[r2].FindFirstWagon<Wagons.OverheatingWagon>().SetWarningVisible(false);
                        Workers[r2].warningSuppressed = false;
                        Workers[r2].SetTargetSpeed(2f);
                    }
                    break;
                case TutorialController.TutorialStep.Stopped:
                    {
                        // Stopped's setup moves every cursor to Vector3.Zero, the value the rest
                        // of the class assigns when a player needs no hint.
                        foreach (var r3 in cursors)
                        {
                            r3.CursorPosition = Vector3.Zero;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Per-frame driver. Nothing happens until the map reports at least two parts. After that
        /// the cursors tick, wagons are cached on first use, bubbles update, and the current step's
        /// checks run for every player. The step advances once stepDone is all true, and some steps
        /// also wait for their timers.
        /// </summary>
        public void Apply(Statistics.UpdateContext q)
        {
            Microsoft.Xna.Framework.GameTime gameTime = q.Time;
            if (trackMap.GetMapParts().GetCount() < 2)
            {
                return;
            }
            foreach (var v in cursors)
            {
                if (v != null)
                {
                    v.Update(q.Time);
                }
            }

            // Caches all players' wagons together. Slot 0 stands for all of them because
            // CacheSlots fills every slot in one pass.
            if (craftingWagons[0] == null)
            {
                CacheSlots();
            }
            // Runs before the step checks, so a cursor it hides for a finished player can be set
            // again below in the same frame.
            UpdateBubbles(gameTime);
            switch (CurrentStep)
            {
                case TutorialController.TutorialStep.Start:
                    if (!startTimer.IsRunning)
                    {
                        startTimer.Start();
                    }
                    startTimer.ApplyState(q);
                    // After 2.5 seconds TryAdvance is called every frame. Its first call prepares
                    // Move, and its second commits Move and returns true, which restarts
                    // startTimer at 3 seconds as Move's minimum duration.
                    if (startTimer.IsExpired && TryAdvance(TutorialController.TutorialStep.Move))
                    {
                        startTimer.Restart(3.0f);
                    }
                    break;
                case TutorialController.TutorialStep.Move:
                    for (int r = 0; r < playerCount; r++)
                    {
                        // The target tile is local (1,6) plus the player's offset. For example,
                        // player 0 with offset (5,11) targets map tile (6,17).
                        var v = new Discord.GridPoint2(moveTarget.X + playerOffsets[r].X, moveTarget.Y + playerOffsets[r].Y);
                        var w = new Microsoft.Xna.Framework.Vector2(((Presentation.SceneNode)trackMap.GetUnits()[r]).Position2.X, ((Presentation.SceneNode)trackMap.GetUnits()[r]).Position2.Y);
                        var x = new Microsoft.Xna.Framework.Vector2(trackMap.GetTileCenter(v).X, trackMap.GetTileCenter(v).Y);
                        // A player counts as done once their unit is farther than the square root
                        // of 2 (about 1.41) from that tile's centre in X and Y. The flag then
                        // stays set for the rest of the step.
                        if ((w - x).LengthSquared() > 2f)
                        {
                            stepDone[r] = true;
                        }
                    }
                    startTimer.ApplyState(q);
                    if (stepDone.All((bool done) => done) && startTimer.IsExpired)
                    {
                        // Dash and EmojiMessage need these timers, so they are built here. This
                        // runs on both TryAdvance frames, so the second set replaces the first.
                        stepTimers = new Protocols.Countdown[playerCount];
                        for (int y = 0; y < playerCount; y++)
                        {
                            stepTimers[y] = new Protocols.Countdown(1.0f, Callbacks.Priority.Low, null, false);
                        }
                        TryAdvance(TutorialController.TutorialStep.Dash);
                    }
                    break;
                case TutorialController.TutorialStep.Dash:
                    for (int r = 0; r < playerCount; r++)
                    {
                        // A running carry timer on the unit is taken as the dash. It also starts
                        // that player's one-second timer, which must expire before the step can
                        // end.
                        if (trackMap.GetUnits()[r].GetCarryTimer().IsRunning)
                        {
                            stepDone[r] = true;
                            if (!stepTimers[r].IsRunning)
                            {
                                stepTimers[r].Start();
                            }
                        }
                        // Dash and EmojiMessage tick stepTimers with the frame's GameTime, whereas
                        // startTimer is advanced through ApplyState.
                        stepTimers[r].Update(gameTime);
                        if (!stepDone[r])
                        {
                            cursors[r].CursorPosition = trackMap.GetUnits()[r].WorldPosition + cursorOffset;
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.Dash;
                        }
                        else
                        {
                            cursors[r].CursorPosition = Vector3.Zero;
                        }
                    }
                    if (stepDone.All((bool done) => done) && stepTimers.All((Protocols.Countdown timer) => timer.IsExpired))
                    {
                        TryAdvance(TutorialController.TutorialStep.MineWood);
                    }
                    break;
                case TutorialController.TutorialStep.MineWood:
                    for (int r = 0; r < playerCount; r++)
                    {
                        // While the unit holds the barrel, the hint points at that player's tree
                        // with no button. Otherwise it shows the action button over the barrel.
                        if (trackMap.GetUnits()[r].GetCarriedItem() is Gameplay.Barrel)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = trackMap.GetTileWorldPos(treeCells[r].X + playerOffsets[r].X, treeCells[r].Y + playerOffsets[r].Y);
                        }
                        else
                        {
                            barrels[r].ResetWarning();
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            cursors[r].CursorPosition = barrels[r].WorldPosition;
                        }
                        // Done only when the held barrel has felled a tree. Merely picking it up is not
                        // enough.
                        if (trackMap.GetUnits()[r].GetCarriedItem() is Gameplay.Barrel && ((Gameplay.Barrel)trackMap.GetUnits()[r].GetCarriedItem()).hasFelled)
                        {
                            stepDone[r] = true;
                        }
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.MineIron);
                    }
                    break;
                // Follows the MineWood pattern with the rock and the iron cell. The step ends once
                // every player holds a rock with hasMined set.
                case TutorialController.TutorialStep.MineIron:
                    for (int r = 0; r < playerCount; r++)
                    {
                        if (trackMap.GetUnits()[r].GetCarriedItem() is Gameplay.Rock)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = trackMap.GetTileWorldPos(ironCells[0].X + playerOffsets[r].X, ironCells[0].Y + playerOffsets[r].Y);
                        }
                        else
                        {
                            rocks[r].ResetWarning();
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            cursors[r].CursorPosition = rocks[r].WorldPosition;
                        }
                        if (trackMap.GetUnits()[r].GetCarriedItem() is Gameplay.Rock && ((Gameplay.Rock)trackMap.GetUnits()[r].GetCarriedItem()).hasMined)
                        {
                            stepDone[r] = true;
                        }
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.CraftTrack);
                    }
                    break;
                // Later checks in this loop override earlier cursor positions. A placed track
                // hides the cursor. Otherwise a carried track points it at the target tile.
                // Otherwise the first chain applies: the box wagon before anything is crafted, the
                // crafting wagon while it holds a slot, and else the crafted piece.
                case TutorialController.TutorialStep.CraftTrack:
                    for (int r = 0; r < playerCount; r++)
                    {
                        if (craftedTracks[r] == null)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].CursorPosition = boxWagons[r].WorldPosition;
                        }
                        else if (craftingWagons[r].NextSlot() != null)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            cursors[r].CursorPosition = craftingWagons[r].WorldPosition;
                        }
                        else
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            cursors[r].CursorPosition = craftedTracks[r].WorldPosition;
                        }
                        // Remembers the crafting wagon's next slot item as this player's crafted
                        // track. The cast assumes that item is a TrackPiece.
                        if (craftingWagons[r].NextSlot() != null)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            craftedTracks[r] = (global::Game.Terrain.TrackPiece)craftingWagons[r].NextSlot();
                        }
                        if (trackMap.GetUnits()[r].GetCarriedItem() != null && trackMap.GetUnits()[r].GetCarriedItem() is global::Game.Terrain.TrackPiece)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            cursors[r].CursorPosition = trackMap.GetTileWorldPos(trackCells[0].X + playerOffsets[r].X, trackCells[0].Y + playerOffsets[r].Y);
                        }
                        // The player is done when any TrackPiece sits on local (7,6) plus offset.
                        // That piece is then marked not Selectable and the cursor is hidden.
                        var placed = trackMap.GetTrackAt((Discord.GridPoint2)PairFactory.Create(trackCells[0].X + playerOffsets[r].X, trackCells[0].Y + playerOffsets[r].Y));
                        if (placed is global::Game.Terrain.TrackPiece)
                        {
                            stepDone[r] = true;
                            placed.Selectable = false;
                            cursors[r].CursorPosition = Vector3.Zero;
                        }
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.PlaceBridge);
                    }
                    break;
                // The default hint is local tile (8,6). It shows the action button only while the
                // unit holds a material block of kind 0. Once a bridge support stands on that
                // tile, the hint switches to crafting and laying the track.
                case TutorialController.TutorialStep.PlaceBridge:
                    for (int r = 0; r < playerCount; r++)
                    {
                        cursors[r].CursorPosition = trackMap.GetTileCenter(Offset(trackCells[1], r));
                        if (craftingWagons[r].NextSlot() != null)
                        {
                            craftedTracks[r] = (global::Game.Terrain.TrackPiece)craftingWagons[r].NextSlot();
                        }
                        var v = trackMap.GetUnits()[r].GetCarriedItem();
                        if (v is global::Game.Terrain.MaterialBlock block && (int)block.GetKind() == 0)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                        }
                        else
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                        }
                        var w = trackMap.GetNodeOnTile(Offset(trackCells[1], r));
                        if (w is global::Game.Terrain.BridgeSupport)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            if (craftedTracks[r] == null)
                            {
                                cursors[r].CursorPosition = boxWagons[r].WorldPosition;
                            }
                            else
                            {
                                cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                                cursors[r].CursorPosition = craftedTracks[r].WorldPosition;
                            }
                            // A tree is respawned only when the player has no crafted track, the
                            // crafting wagon's idle count is zero, HasWoodSource finds nothing and
                            // the player is not yet done.
                            if (craftedTracks[r] == null && craftingWagons[r].CountIdle() == 0 && !HasWoodSource(r) && !stepDone[r])
                            {
                                SpawnTree(r);
                            }
                            if (!ironPlaced[r])
                            {
                                SpawnIron(r);
                                ironPlaced[r] = true;
                            }
                            if (trackMap.GetUnits()[r].GetCarriedItem() is global::Game.Terrain.TrackPiece)
                            {
                                cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                                cursors[r].CursorPosition = trackMap.GetTileCenter(Offset(trackCells[1], r));
                            }
                            var rb = trackMap.GetTrackAt(Offset(trackCells[1], r));
                            // Once a track is on the tile, or the player was already done, done
                            // stays set, the track is marked not Selectable and the cursor is
                            // hidden.
                            if (rb != null || stepDone[r] == true)
                            {
                                cursors[r].CursorPosition = Vector3.Zero;
                                stepDone[r] = true;
                                if (rb != null)
                                {
                                    rb.Selectable = false;
                                }
                            }
                            continue;
                        }
                        else if (!HasWoodSource(r) && !stepDone[r])
                        {
                            SpawnTree(r);
                        }
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.FillBucket);
                    }
                    break;
                case TutorialController.TutorialStep.FillBucket:
                    for (int r = 0; r < playerCount; r++)
                    {
                        cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                        cursors[r].CursorPosition = breakables[r].WorldPosition;
                        bool v = false;
                        // Looks for a bridge support at local column 8, rows 0 to 3, or at (9,4)
                        // or (10,4). A tree is respawned only when none of these holds a support
                        // and the player is unfinished and lacks a wood source.
                        for (int w = 0; w < 4; w++)
                        {
                            if (trackMap.GetNodeOnTile(Offset(new Discord.GridPoint2(8, w), r)) is global::Game.Terrain.BridgeSupport)
                            {
                                v = true;
                            }
                        }
                        if (trackMap.GetNodeOnTile(Offset(new Discord.GridPoint2(9, 4), r)) is global::Game.Terrain.BridgeSupport)
                        {
                            v = true;
                        }
                        if (trackMap.GetNodeOnTile(Offset(new Discord.GridPoint2(10, 4), r)) is global::Game.Terrain.BridgeSupport)
                        {
                            v = true;
                        }
                        if (!v && !HasWoodSource(r) && !stepDone[r])
                        {
                            SpawnTree(r);
                        }
                        // Carrying the breakable moves the hint to local (8,4) with no button
                        // shown.
                        if (trackMap.GetUnits()[r].GetCarriedItem() is Gameplay.Breakable)
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = trackMap.GetTileCenter(Offset(breakableTargetCell, r));
                        }
                        // Done as soon as the breakable is filled. Where it is then carried is
                        // not checked here.
                        if (breakables[r].IsFilled())
                        {
                            stepDone[r] = true;
                        }
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.FillTrain);
                    }
                    break;
                // The hint is hidden once the player is done. Otherwise it goes to the breakable
                // if not held, to the target cell if held but not filled, and then to the first of
                // wagons 0, 2 and 3 that is still blocked. If none applies it stays on wagon 0.
                case TutorialController.TutorialStep.FillTrain:
                    for (int r = 0; r < playerCount; r++)
                    {
                        // The cast assumes wagon 0 is an OverheatingWagon.
                        var v = (Wagons.OverheatingWagon)Workers[r].GetWagonList()[0];
                        cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                        cursors[r].AnimateSecondary = false;
                        cursors[r].CursorPosition = v.WorldPosition;
                        if (stepDone[r])
                        {
                            cursors[r].CursorPosition = Vector3.Zero;
                        }
                        else if (!(trackMap.GetUnits()[r].GetCarriedItem() is Gameplay.Breakable))
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.MainAction;
                            cursors[r].CursorPosition = breakables[r].WorldPosition;
                            breakables[r].ResetWarning();
                        }
                        else if (!breakables[r].IsFilled())
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = trackMap.GetTileCenter(Offset(breakableTargetCell, r));
                        }
                        else if (Workers[r].GetWagonList()[0].IsBlocked())
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = Workers[r].GetWagonList()[0].WorldPosition;
                        }
                        else if (Workers[r].GetWagonList()[2].IsBlocked())
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = Workers[r].GetWagonList()[2].WorldPosition;
                        }
                        else if (Workers[r].GetWagonList()[3].IsBlocked())
                        {
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.None;
                            cursors[r].AnimateSecondary = false;
                            cursors[r].CursorPosition = Workers[r].GetWagonList()[3].WorldPosition;
                        }
                        // Done only while no wagon burns. Otherwise done is cleared again and
                        // the waiting bubble is hidden, so this step can fall back.
                        if (Workers[r].GetWagonList().All((Gameplay.WagonBase wagon) => !wagon.IsBlocked()))
                        {
                            stepDone[r] = true;
                            continue;
                        }
                        stepDone[r] = false;
                        waitBubbles[r].BeginFadeOut();
                        bubbleTimers[r].Stop();
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.EmojiMessage);
                    }
                    break;
                case TutorialController.TutorialStep.EmojiMessage:
                    for (int r = 0; r < playerCount; r++)
                    {
                        // HasBehaviors on the unit counts as the emote. As in Dash, each player's
                        // one-second timer must also expire before the step ends.
                        if (trackMap.GetUnits()[r].HasBehaviors())
                        {
                            stepDone[r] = true;
                            if (!stepTimers[r].IsRunning)
                            {
                                stepTimers[r].Start();
                            }
                        }
                        // The emoji hint shows only while the player is not done and the unit has
                        // no emote effect.
                        if (!stepDone[r] && trackMap.GetUnits()[r].emoteEffect == null)
                        {
                            cursors[r].CursorPosition = trackMap.GetUnits()[r].WorldPosition + cursorOffset;
                            cursors[r].PressedButton = Callbacks.ControllerState.Button.EmojiTrigger;
                        }
                        else
                        {
                            cursors[r].CursorPosition = Vector3.Zero;
                        }
                        stepTimers[r].Update(gameTime);
                    }
                    if (stepDone.All((bool done) => done) && stepTimers.All((Protocols.Countdown timer) => timer.IsExpired))
                    {
                        TryAdvance(TutorialController.TutorialStep.FinalMessage);
                    }
                    break;
                // This step gives no cursor guidance. Each player is done once their train,
                // started in this step's setup, reports all wagons ready.
                case TutorialController.TutorialStep.FinalMessage:
                    for (int r = 0; r < playerCount; r++)
                    {
                        if (Workers[r].AllWagonsReady())
                        {
                            stepDone[r] = true;
                        }
                    }
                    if (stepDone.All((bool done) => done))
                    {
                        TryAdvance(TutorialController.TutorialStep.Finished);
                    }
                    break;
                case TutorialController.TutorialStep.Finished:
                    // Takes two frames. The first prepares Stopped, which hides the cursors, and
                    // the second commits it. ShowStepMessage adds no screen for Stopped.
                    TryAdvance(TutorialController.TutorialStep.Stopped);
                    break;
            }
        }

        /// <summary>
        /// A finished player's bubble timer starts only once startTimer has expired, and after one
        /// second the wait bubble fades in. Until then the bubble fades out whenever the unit
        /// carries nothing. TryAdvance's commit stops these timers and hides the bubbles, and so
        /// does FillTrain when a wagon is blocked again.
        /// </summary>
        private void UpdateBubbles(Microsoft.Xna.Framework.GameTime q)
        {
            for (int r = 0; r < playerCount; r++)
            {
                if (stepDone[r] && !bubbleTimers[r].IsRunning && startTimer.IsExpired)
                {
                    bubbleTimers[r].Start();
                }
                if (bubbleTimers[r].IsExpired)
                {
                    waitBubbles[r].BeginFadeIn();
                }
                else
                {
                    if (trackMap.GetUnits()[r].GetCarriedItem() == null)
                    {
                        waitBubbles[r].BeginFadeOut();
                    }
                }
            }
            // Finished players' cursors are moved to zero, and every bubble timer is advanced by
            // the frame's time.
            for (int s = 0; s < playerCount; s++)
            {
                if (stepDone[s])
                {
                    cursors[s].CursorPosition = Vector3.Zero;
                }
                bubbleTimers[s].Update(q);
            }
        }

        /// <summary>
        /// Maps a local tutorial cell to player r's map cell. For example, local (1,5) for player 1
        /// with offset (14,0) gives (15,5). RemoveOffset is the exact inverse.
        /// </summary>
        private Discord.GridPoint2 Offset(Discord.GridPoint2 q, int r)
        {
            int newGridX = q.X + playerOffsets[r].X;
            int newGridY = q.Y + playerOffsets[r].Y;
            return new Discord.GridPoint2(newGridX, newGridY);
        }

        private Discord.GridPoint2 RemoveOffset(Discord.GridPoint2 q, int r)
        {
            int newGridX = q.X - playerOffsets[r].X;
            int newGridY = q.Y - playerOffsets[r].Y;
            return new Discord.GridPoint2(newGridX, newGridY);
        }

        /// <summary>
        /// Creates a planted tree and searches for a free tile near local (1,5). If the search
        /// fails, the stored tree cell is kept. The tile is cleared with a null node before the
        /// tree is placed on it.
        /// </summary>
        private void SpawnTree(int q)
        {
            Gameplay.PropertyState r = new Gameplay.PropertyState(Gameplay.PropertyState.TreeOrigin.Planted, Contracts.Kind.Option1);
            Discord.GridPoint2 s;
            if (trackMap.TryFindFreeTile(trackMap.GetTileCenter(Offset(treeSearchCell, q)), r, out s, 10, null))
            {
                treeCells[q] = RemoveOffset(s, q);
            }
            s = Offset(treeCells[q], q);
            trackMap.PlaceNodeAt(null, s, false);
            trackMap.PlaceNodeAt(r, s, false);
        }

        /// <summary>
        /// Uses the same search as SpawnTree, but near local (3,5). The property's neighbours are
        /// updated from the tile's neighbourhood, any decoration that is a Scripting.Context is
        /// destroyed, and then the node is placed.
        /// </summary>
        private void SpawnIron(int q)
        {
            Gameplay.ObjectProperty r = new Gameplay.ObjectProperty(Contracts.Kind.Option1, false);
            Discord.GridPoint2 s;
            if (trackMap.TryFindFreeTile(trackMap.GetTileCenter(Offset(ironSearchCell, q)), r, out s, 10, null))
            {
                ironCells[q] = RemoveOffset(s, q);
            }
            Discord.GridPoint2 u = Offset(ironCells[q], q);
            r.UpdateNeighbors(trackMap.GetNeighborhood(u.X, u.Y), GetMapHeight());
            (trackMap.GetTileAt(u).Decoration as Scripting.Context)?.Destroy(true);
            trackMap.PlaceNodeAt(r, u, false);
        }

        /// <summary>
        /// Places a new breakable for player q on the free tile found near local (9,2), going
        /// through PlaceObject.
        /// </summary>
        private void SpawnBreakable(int q)
        {
            breakables[q] = new Gameplay.Breakable();
            Discord.GridPoint2 r;
            trackMap.TryFindFreeTile(trackMap.GetTileCenter(Offset(breakableSearchCell, q)), breakables[q], out r, 10, null);
            r = RemoveOffset(r, q);
            PlaceObject(breakables[q], Offset(r, q));
        }

        /// <summary>
        /// A tool that lands on a bridge support is linked into that support instead of replacing
        /// it. Any other tile simply gets the tool as its node.
        /// </summary>
        private void PlaceObject(global::Game.Terrain.Tool q, Discord.GridPoint2 r)
        {
            var s = trackMap.GetNodeOnTile(r);
            if (s is global::Game.Terrain.BridgeSupport)
            {
                ((global::Game.Terrain.BridgeSupport)s).TryLink(q, false);
                return;
            }
            trackMap.PlaceNodeAt(q, r, false);
        }
        

        /// <summary>
        /// Builds the prompt for CurrentStep. Steps that teach a button get button icons for the
        /// current input groups, and the rest get plain text. A ReadyCheckScreen over all units is
        /// added only when the name is non-empty, so Finished and Stopped, which keep the initial
        /// empty name, add none.
        /// </summary>
        public void ShowStepMessage()
        {
            Discord.ShapeTimeline q = new Discord.ShapeTimeline(string.Empty, null);
            switch (CurrentStep)
            {
                case TutorialController.TutorialStep.Move:
                    q = Protocols.Strings.BuildPromptForCurrentGroups(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialMove), new Callbacks.ControllerState.Button[] { Callbacks.ControllerState.Button.Move });
                    break;
                case TutorialController.TutorialStep.Dash:
                    q = Protocols.Strings.BuildPromptForCurrentGroups(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialDash), new Callbacks.ControllerState.Button[] { Callbacks.ControllerState.Button.Dash });
                    break;
                case TutorialController.TutorialStep.MineWood:
                    q = Protocols.Strings.BuildPromptForCurrentGroups(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialMineWood), new Callbacks.ControllerState.Button[] { Callbacks.ControllerState.Button.MainAction });
                    break;
                case TutorialController.TutorialStep.MineIron:
                    {
                        q.Name(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialMineIron));
                        break;
                    }
                case TutorialController.TutorialStep.CraftTrack:
                    q.Name(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialCraftTrack));
                    break;
                case TutorialController.TutorialStep.PlaceBridge:
                    {
                        q.Name(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialPlaceBridge));
                        break;
                    }
                case TutorialController.TutorialStep.FillBucket:
                    q.Name(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialFillBucket));
                    break;
                case TutorialController.TutorialStep.FillTrain:
                    {
                        q.Name(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialFillTrain));
                        break;
                    }
                case TutorialController.TutorialStep.EmojiMessage:
                    q = Protocols.Strings.BuildPromptForCurrentGroups(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialEmojiMessage), new Callbacks.ControllerState.Button[] { Callbacks.ControllerState.Button.EmojiTrigger, Callbacks.ControllerState.Button.Move, Callbacks.ControllerState.Button.EmojiModifier });
                    break;
                case TutorialController.TutorialStep.FinalMessage:
                    q.Name(Protocols.Strings.GetText(Protocols.Strings.Instance.TutorialFinalMessage));
                    break;
                case TutorialController.TutorialStep.Finished:
                    break;
                case TutorialController.TutorialStep.Stopped:
                    break;
            }
            if (q.Name() != string.Empty)
            {
                renderer.AddScreen(new Entities.ReadyCheckScreen(trackMap.GetUnits(), q, null));
            }
        }

        /// <summary>
        /// Removes every non-null extra scene object through the frame context.
        /// </summary>
        public void UpdateEntities(Interop2.FrameContext q)
        {
            foreach (Components.SceneObject u in extraObjects)
            {
                if (u != null)
                {
                    u.Remove(q);
                }
            }
        }

        /// <summary>
        /// Draws each non-null player cursor with the frame's batcher and time.
        /// </summary>
        public void Handle(Interop2.FrameContext q)
        {
            foreach (Protocols.PointerCursor u in cursors)
            {
                if (u != null)
                {
                    u.Draw(q.Input2.Batcher, q.Time);
                }
            }
        }

        /// <summary>
        /// Gives per-player area offsets for one to four players: slot 0 is (5,11), slot 1 is
        /// (14,0), slot 2 is (19,11) and slot 3 is (0,0). For more than four players no entry is
        /// set, and for zero the array is empty.
        /// </summary>
        public static Discord.GridPoint2[] BuildSlots(int q)
        {
            var r = new Discord.GridPoint2[q];
            if (q == 4)
            {
                r[3] = new Discord.GridPoint2(0, 0);
            }
            if (q >= 3 && q <= 4)
            {
                r[2] = new Discord.GridPoint2(19, 11);
            }
            if (q >= 2 && q <= 4)
            {
                r[1] = new Discord.GridPoint2(14, 0);
            }
            if (q >= 1 && q <= 4)
            {
                r[0] = new Discord.GridPoint2(5, 11);
            }
            return r;
        }

        /// <summary>
        /// Reports whether player q still has material. A stored tree cell with X of -1 means none.
        /// Otherwise it is true if the unit holds a material block of kind 0, if the tree on the
        /// stored cell is not fully chopped, or if a kind 0 block lies anywhere in the local 9 by 9
        /// area from (0,0) to (8,8).
        /// </summary>
        private bool HasWoodSource(int q)
        {
            if (treeCells[q].X == -1)
            {
                return false;
            }
            bool r = false;
            var s = trackMap.GetUnits()[q].GetCarriedItem();
            if (s != null && s is global::Game.Terrain.MaterialBlock heldBlock && (int)heldBlock.GetKind() == 0)
            {
                return true;
            }
            var u = trackMap.GetNodeOnTile(Offset(treeCells[q], q));
            if (u is Gameplay.PropertyState tree && !tree.IsFullyChopped)
            {
                r = true;
            }
            if (!r)
            {
                for (int v = 0; v < 9; v++)
                {
                    for (int w = 0; w < 9; w++)
                    {
                        Discord.GridPoint2 x = Offset(new Discord.GridPoint2(v, w), q);
                        s = trackMap.GetNodeAt(trackMap.GetTileCenter(x), true);
                        if (s != null && s is global::Game.Terrain.MaterialBlock tileBlock && (int)tileBlock.GetKind() == 0)
                        {
                            r = true;
                            break;
                        }
                    }
                    // The outer break is needed as well, since the inner break alone would end
                    // only the current column of the scan.
                    if (r)
                    {
                        break;
                    }
                }
            }
            return r;
        }
    }
}
