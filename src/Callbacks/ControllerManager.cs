/*
 * Tracks every input device (eight gamepad slots created at start, one keyboard controller, and
 * any split halves) and answers button queries across them. An SDL event watch and a polled timer
 * only raise the needsRefresh flag; Update later acts on it on the game loop by reassigning
 * gamepads to session slots, or by releasing workers whose controller was lost. When too few
 * gamepads remain, a state machine shows a confirm dialog whose two callbacks drive the next
 * refresh. Button queries and lookups run over availableControllers, a live filtered view of the
 * controllers set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Callbacks
{
    /// <summary>
    /// Owns the controllers set and the gamePads list; gamePads holds every pad ever created, in
    /// creation order, while controllers also holds the keyboard and registered split halves.
    /// </summary>
    public class ControllerManager
    {
        [Serializable, global::System.Runtime.CompilerServices.CompilerGenerated]
        private sealed class FuncCache
        {
            /// <summary>
            /// Single instance whose methods back the cached static delegates below; each delegate
            /// field is created on first use with ??= style assignment and reused afterwards.
            /// </summary>
            public static readonly ControllerManager.FuncCache Instance = new ControllerManager.FuncCache();

            public static Func<Controller, object> objectSelector;

            public static Func<Controller, bool> activeFilter;

            public static Func<Controller, bool> firstActiveSelector;

            public static Func<Controller, bool> touchedSelector;

            public static Func<Profiles.GamePadController, bool> cellFilter;

            public static Func<Controller, bool> candidateFilter;

            internal object GetId(Controller controller) =>
                controller.GetKey();

            /// <summary>
            /// True for a controller that is enabled and not split, despite the name; this is the
            /// filter behind availableControllers, so a split parent or a disabled pad drops out of
            /// every query.
            /// </summary>
            internal bool IsInactive(Controller controller) =>
                !controller.IsSplitted() && controller.IsEnabled();

            /// <summary>
            /// Any non-zero button bit counts, so a single held button makes the controller the
            /// active one in Update.
            /// </summary>
            internal bool HasActiveDevice(Controller controller) =>
                controller.GetState().GetButtons() != 0UL;

            internal bool IsTouchedController(Controller controller) =>
                ControllerManager.IsTouched(controller);

            internal bool IsCellOpen(Profiles.GamePadController controller) =>
                controller.IsUsable();

            internal bool IsCandidate(Controller controller) =>
                controller.IsUsable();
        }

        [global::System.Runtime.CompilerServices.CompilerGenerated]
        private sealed class ButtonQuery
        {
            /// <summary>
            /// Captured so QueryButton can pass an instance method as the Select delegate.
            /// </summary>
            public Callbacks.ControllerState.Button button;
            #region Methods

            internal Contracts.SpriteAnimation QueryController(Controller controller) =>
                controller.GetButtonBinding(button);
            #endregion
        }

        [global::System.Runtime.CompilerServices.CompilerGenerated]
        private sealed class SplitState
        {
            /// <summary>
            /// Holds the assignment data built by AssignControllers so the dialog callbacks can use
            /// it later, after that method has returned.
            /// </summary>
            public ControllerManager owner;

            public int controllerCount;

            public string[] controllerNames;

            public uint[] controllerIds;
            #region Methods

            internal void ApplyIdle()
            {
                // Accepting Idle here means the missing-controller case is not retried until
                // needsRefresh is raised again, and the counts and names sent to Batch are those
                // computed when the dialog was opened.
                owner.state = ControllerState.Idle;
                Statistics.GameApp.FileStorage.Batch(controllerCount, Statistics.GameApp.GetActiveScreen().CreateView()==null, controllerNames, controllerIds);
            }

            internal void ApplyReset()
            {
                owner.state = ControllerState.Reset;
                // Reset plus needsRefresh makes the next Update run AssignControllers again, and
                // if pads are still missing the Reset case restarts to the main menu.
                owner.needsRefresh = true;
            }
            #endregion
        }

        [global::System.Runtime.CompilerServices.CompilerGenerated]
        private sealed class ControllerMatch
        {
            public object target;
            #region Methods

            /// <summary>
            /// Equals is called on the controller's key, so a controller whose GetKey returns null
            /// throws here.
            /// </summary>
            internal bool MatchesTarget(Controller controller) =>
                controller.GetKey().Equals(target);
            #endregion
        }

        [global::System.Runtime.CompilerServices.CompilerGenerated]
        private sealed class ControllerFilter
        {
            public Func<Controller, bool> predicate;
            #region Methods

            /// <summary>
            /// IsTouched runs first and short-circuits, so the caller's predicate is only invoked
            /// for controllers that a session slot refers to.
            /// </summary>
            internal bool MatchesFilter(Controller controller) =>
                IsTouched(controller) && predicate(controller);
            #endregion
        }
        /// <summary>
        /// Set once per Update to the first available controller with any button bit set; it stays
        /// null when no button is down.
        /// </summary>
        private    Controller  activeController;
        public     double  elapsedMilliseconds;
        /// <summary>
        /// Its Poll result forces a refresh, and the same instance is handed to every controller's
        /// Tick.
        /// </summary>
        public     Contracts.InputState  FrameTimer;
        private   IEnumerable<Controller>  availableControllers;
        /// <summary>
        /// Deferred query over the live set, so each enumeration reflects current contents; adding
        /// or removing controllers while one of these views is being enumerated throws
        /// InvalidOperationException.
        /// </summary>
        public   IEnumerable<object>  ControllerIds;

        /// <summary>
        /// Strong handle to this manager passed to SDL as user data; it keeps the manager reachable
        /// so the callback can recover it with GCHandle.FromIntPtr.
        /// </summary>
        private    System.Runtime.InteropServices.GCHandle  selfHandle;
        [System.Runtime.CompilerServices.SpecialName]
private  bool IsKeyboardAvailable()
        {
            return true;
        }

[System.Runtime.CompilerServices.SpecialName]
        public    Controller LastController()
        {
            if (!this.IsKeyboardAvailable()) {
                return null;
            }
            // Last element in the set's enumeration order, which a HashSet does not tie to
            // insertion order; Last throws if the set is empty.
            return controllers.Last();
        }
        private    List<Profiles.GamePadController>  gamePads;

        private    HashSet<Controller>  controllers;
        public     bool  needsRefresh;
        /// <summary>
        /// Unqualified ControllerState inside this class means the nested enum below, while
        /// Callbacks.ControllerState.Button names a separate outer type.
        /// </summary>
        public     ControllerState  state;

        public     ControllerManager()
        {
            gamePads = new List<Profiles.GamePadController>();
            controllers = new HashSet<Controller>();
            // Starting with needsRefresh true makes the first Update run an assignment pass.
            needsRefresh = true;
            state = ControllerState.Idle;
            ControllerIds = controllers.Select<Controller, object>(FuncCache.objectSelector ?? (FuncCache.objectSelector = new Func<Controller, object>(FuncCache.Instance.GetId)));
            availableControllers = controllers.Where<Controller>(FuncCache.activeFilter ?? (FuncCache.activeFilter = new Func<Controller, bool>(FuncCache.Instance.IsInactive)));
            FrameTimer = new Contracts.InputState();
            {
                int j;
                for (j = 0; j < 8; j = j + 1) {
                    // Each startup pad gets 0 and the loop index, in the same argument order
                    // AddCell uses for deviceIndex and slot; eight pads are created, so FirstCell
                    // returns the one built with index 0.
                    gamePads.Add(new Profiles.GamePadController(0, j));
                    Register(gamePads.Last<Profiles.GamePadController>());
                }
            }
            if (this.IsKeyboardAvailable()) {
                controllers.Add(new Layout.KeyboardController());
            }
            // The handle must exist before the watch is added because its pointer is the user data
            // every callback receives.
            selfHandle = GCHandle.Alloc(this);
            SDL2.SDL.SDL_AddEventWatch(eventFilter, GCHandle.ToIntPtr(selfHandle));
        }
        /// <summary>
        /// Kept in a static field so the delegate passed to native SDL is not collected while SDL
        /// can still call it.
        /// </summary>
        private static  SDL2.SDL.SDL_EventFilter  eventFilter = new SDL2.SDL.SDL_EventFilter(OnSdlEvent);

 /// <summary>
 /// Runs for every SDL event; the work is limited to logging and setting a flag, and the actual
 /// reassignment happens later in Update.
 /// </summary>
 private static  int OnSdlEvent(IntPtr userData, IntPtr sdlEvent)
        {
            int ret = 0;
            unsafe{
            if(sdlEvent != IntPtr.Zero){
                SDL2.SDL.SDL_Event* evt = (SDL2.SDL.SDL_Event*)sdlEvent.ToPointer();
                SDL2.SDL.SDL_EventType evtt = evt->type;
            
                // Only gamepad add, remove and remap events matter; all other event types fall
                // through with no effect.
                if(evtt == SDL2.SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED||evtt == SDL2.SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED||evtt == SDL2.SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMAPPED){
                    Protocols.Log.Write("SDL: event="+evt->type+" which="+evt->cdevice.which, Protocols.Log.LogLevel.Info);
                    
                    GCHandle handle = GCHandle.FromIntPtr(userData);
                    ControllerManager manager = (ControllerManager)handle.Target;
                    manager.needsRefresh = true;
                }
            }
            }
            // Returns 0 on every path.
            return ret;
        }


        /// <summary>
        /// Unlike the constructor, the new pad goes straight into controllers and is appended to
        /// gamePads, so it joins the assignment passes and the arrays sized by gamePads.Count.
        /// </summary>
        public     void AddCell(int deviceIndex, int slot)
        {
            Profiles.GamePadController gamePad = new Profiles.GamePadController(deviceIndex, slot);
            gamePads.Add(gamePad);
            controllers.Add(gamePad);
        }


        private void Register(Controller controller)
        {
            controllers.Add(controller);
        }

        public virtual Contracts.SpriteAnimation[] QueryButton(Callbacks.ControllerState.Button button, bool activeOnly = false, Controller[] source = null)
        {
            ButtonQuery query = new ButtonQuery();
            query.button = button;
            // With activeOnly set but no active controller, the call falls through to the query
            // over every available controller.
            if (activeOnly && activeController != null) {
                return new Contracts.SpriteAnimation[] { activeController.GetButtonBinding(query.button) };
            }
            // Duplicate bindings are removed, so controllers sharing a layout yield a single
            // entry; the order of the result is not defined. No source means every available one.
            return new HashSet<Contracts.SpriteAnimation>((source ?? availableControllers).Select<Controller, Contracts.SpriteAnimation>(query.QueryController)).ToArray<Contracts.SpriteAnimation>();
        }

        /// <summary>
        /// Returns one array per button, in the order of buttons; buttons must not be null.
        /// </summary>
        public virtual List<Contracts.SpriteAnimation[]> QueryButtons(Callbacks.ControllerState.Button[] buttons, bool activeOnly = false, Controller[] source = null)
        {
            List<Contracts.SpriteAnimation[]> ret = new List<Contracts.SpriteAnimation[]>(buttons.Length);
            foreach (Callbacks.ControllerState.Button bt in buttons) {
                ret.Add(QueryButton(bt, activeOnly, source));
            }
            return ret;
        }
        private    void Unregister(Controller controller)
        {
            // Calling this for a controller that is not in the set does nothing, so repeated
            // unregistering is harmless.
            if (controllers.Contains(controller)) {
                // Removed before the Disconnected handlers run, so those handlers already see the
                // set without it; a disabled controller is removed silently.
                controllers.Remove(controller);
                if (controller.IsEnabled()) {
                    controller.Disconnected?.Invoke(controller);
                    controller.SetEnabled(false);
                }
            }
        }
        /// <summary>
        /// Used when the game mode accepts players; rather than giving a lost pad's worker a spare,
        /// the worker is detached and put to sleep.
        /// </summary>
        private void ReleaseWorkers(Scripting.GameSession session)
        {
            foreach (Gameplay.Worker worker in session.EnumerateOfType<Gameplay.Worker>()) {
                // Skips workers with no controller, with a still-enabled controller, or whose
                // controller is neither a gamepad nor a half of one; only workers on disabled
                // gamepads, or on halves of them, go on.
                if (worker.GetAssignedController() == null || worker.GetAssignedController().IsEnabled() || (!Support.ObjectLookup.TryCast<Profiles.GamePadController, Controller>(worker.GetAssignedController(), out Profiles.GamePadController gamePad) && !Support.ObjectLookup.TryCast<Profiles.GamePadController, Controller>(worker.GetAssignedController().GetParent(), out gamePad))) {
                    continue;
                }
                if (gamePad.IsSplitted()) {
                    // If the other half has already left the set the pair is merged back into its
                    // parent; otherwise only this half is unregistered and the partner stays
                    // usable.
                    if (!controllers.Contains(worker.GetAssignedController().GetSplitPartner())) {
                        Merge(worker.GetAssignedController());
                    } else {
                        Unregister(worker.GetAssignedController());
                    }
                }
                Protocols.GameSession.A(worker);
                ((Scripting.Context)worker).SetAwake(false);
            }
        }
        /// <summary>
        /// Runs three passes: count touched pads and stack spare pads, record the worker names and
        /// colors for each pad slot, then replace each disabled touched pad with a spare.
        /// </summary>
        private void AssignControllers(Scripting.GameSession session)
        {
            SplitState split = new SplitState();
            split.owner = this;
            Stack<Profiles.GamePadController> stack = new Stack<Profiles.GamePadController>();
            split.controllerCount = 0;
            foreach (Profiles.GamePadController gamePad in gamePads) {
                // A touched pad adds the number of slots that use it, so a split pad with both
                // halves in slots adds 2; enabled untouched pads become spares.
                if (IsTouched(gamePad)) {
                    split.controllerCount = split.controllerCount + CountTouches(gamePad);
                    continue;
                }
                if (((Controller)gamePad).IsEnabled())
                    stack.Push(gamePad);
            }
            bool missing = false;
            // Indexed by pad.GetId(), so every assigned pad's id must be below gamePads.Count or
            // the writes below throw IndexOutOfRangeException.
            split.controllerNames = new string[gamePads.Count];
            split.controllerIds = new uint[gamePads.Count];
            foreach (Gameplay.Worker worker in session.EnumerateOfType<Gameplay.Worker>()) {
                if (worker.GetAssignedController() != null) {
                    Profiles.GamePadController pad;
                    if (Support.ObjectLookup.TryCast<Profiles.GamePadController, Controller>(worker.GetAssignedController(), out pad)) {
                        int slot = pad.GetId();
                        split.controllerNames[slot] = Profiles.AssetLibrary.GetCharacterName(worker.GetWorkerId());
                        split.controllerIds[slot] = Profiles.AssetLibrary.GetCharacterColor(worker.GetWorkerId()).PackedValue;
                    } else if (worker.GetAssignedController().GetParent() != null && Support.ObjectLookup.TryCast<Profiles.GamePadController, Controller>(worker.GetAssignedController().GetParent(), out pad)) {
                        int slot = pad.GetId();
                        // Halves of one pad share a slot entry joined with "|", with the left
                        // half's name first whatever order the workers come in: right "B" then
                        // left "A" gives "B" and then "A|B".
                        if (split.controllerNames[slot] == null) {
                            split.controllerNames[slot] = Profiles.AssetLibrary.GetCharacterName(worker.GetWorkerId());
                            split.controllerIds[pad.GetId()] = Profiles.AssetLibrary.GetCharacterColor(worker.GetWorkerId()).PackedValue;
                        } else if (((Controller)pad).GetLeft() == worker.GetAssignedController()) {
                            split.controllerNames[slot] = Profiles.AssetLibrary.GetCharacterName(worker.GetWorkerId()) + "|" + split.controllerNames[slot];
                        } else {
                            split.controllerNames[slot] += "|" + Profiles.AssetLibrary.GetCharacterName(worker.GetWorkerId());
                        }
                    }
                }
            }
            // Spares come off the stack last-in-first-out: if pads 5 and 6 are spares, a disabled
            // touched pad 2 swaps with pad 6 first.
            foreach (Profiles.GamePadController gamePad in gamePads) {
                if (!((Controller)gamePad).IsEnabled()) {
                    if (!IsTouched(gamePad))
                        continue;
                    if (stack.Count > 0) {
                        stack.Pop().SwapWith(gamePad);
                    } else {
                        // One unmatched pad ends the pass, so later disabled pads are not swapped
                        // in this run.
                        missing = true;
                        break;
                    }
                }
            }
            if (missing) {
                switch (state) {
                        // A dialog is already pending, so nothing is done until one of its
                        // callbacks changes the state.
                        case ControllerState.Retry:
                            return;
                        case ControllerState.Error:
                            state = ControllerState.Waiting;
                            // Setting the flag again makes the next Update retry at once, now in
                            // the Waiting state.
                            needsRefresh = true;
                            return;
                        case ControllerState.Waiting:
                            state = ControllerState.Retry;
                            // The two callbacks share the split object built above; one returns to
                            // Idle and reports, the other requests a reset through a further
                            // refresh.
                            Statistics.MenuFactory2.CreateConfirmDialog(Protocols.Strings.GetText(Protocols.Strings.Instance.Error), Protocols.Strings.GetText(Protocols.Strings.Instance.ErrorNotEnoughControllerRetry), split.ApplyIdle, split.ApplyReset, false, Protocols.Strings.Instance.BtnAccept, Protocols.Strings.Instance.BtnReject).ActiveInput = null;
                            return;
                        case ControllerState.Reset:
                            // The reset detaches every worker, clears all screens and opens a
                            // gameplay screen over the main menu.
                            state = ControllerState.Idle;
                            using (IEnumerator<Gameplay.Worker> enumerator = session.EnumerateOfType<Gameplay.Worker>().GetEnumerator()) {
                                while (enumerator.MoveNext()) {
                                    Gameplay.Worker worker = enumerator.Current;
                                    Protocols.GameSession.A(worker);
                                }
                            }
                            Entities.SaveManager.ResetLastSaveSize();
                            Protocols.GameContext.GetCurrent().GetRenderer().ClearScreens();
                            Statistics.GameApp.GetActiveScreen().Restart();
                            Protocols.GameContext.GetCurrent().GetRenderer().AddScreen(new Profiles.GameplayScreen(new Screens.MainMenuScreen(), true));
                            return;
                    case ControllerState.Idle:
                            // In the Idle state a shortage is only reported through Batch;
                            // needsRefresh was cleared by the caller, so no retry happens until
                            // another device event or timer poll.
                            Statistics.GameApp.FileStorage.Batch(split.controllerCount, Statistics.GameApp.GetActiveScreen().CreateView()==null, split.controllerNames, split.controllerIds);
                            return;
                    default:
                            return;
                }
            }
            
            // A shortage has been resolved while the dialog was pending, so an open OptInPanel
            // screen is closed before returning to Idle.
            if(state == ControllerState.Retry){
            if (Protocols.GameContext.GetCurrent().GetRenderer().GetScreen() as Profiles.OptInPanel != null) {
                (Protocols.GameContext.GetCurrent().GetRenderer().GetScreen() as Profiles.OptInPanel).ExitScreen();
            }
            }
            // Reached only when every disabled touched pad got a spare.
            state = ControllerState.Idle;
        }

        public           enum ControllerState
        {
            Retry,
            Waiting,
            Idle,
            Reset,
            Error
        }

        private    void RefreshAssignments()
        {
            // Returns without clearing needsRefresh, so the check repeats on every Update until an
            // entity exists.
            if (Protocols.GameContext.GetCurrent().GetEntities().Count == 0) {
                return;
            }
            // Cleared before the passes so that AssignControllers can raise it again, as in the
            // Error case.
            needsRefresh = false;
            // The last GameSession entity is treated as the current session.
            Scripting.GameSession session = Protocols.GameContext.GetCurrent().GetEntities().Last<Scripting.GameSession>();
            Entities.GameModeBase mode = session.FindEntity<Entities.GameModeBase>();
            // Gamepads are reassigned unless the game mode reports CanAcceptPlayers(); in that case workers on
            // lost controllers are released instead.
            if (mode == null || !mode.CanAcceptPlayers()) {
                AssignControllers(session);
            } else {
                ReleaseWorkers(session);
            }
            if (mode != null) {
                // Runs after either pass, and only when a game mode entity was found.
                mode.SetTrackMap(session.FindEntity<Entities.TrackMap>());
            }
        }


        private void PollGamePads()
        {
            // A true Poll result forces a refresh even without an SDL device event.
            if (FrameTimer.Poll()) {
                needsRefresh = true;
            }
            if (needsRefresh) {
                foreach (Profiles.GamePadController gamePad in gamePads) {
                    gamePad.GetLeft();
                }
            }
        }

        public     void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Polling first lets a timer-triggered refresh run later in this same Update.
            PollGamePads();
            activeController = availableControllers.FirstOrDefault<Controller>(FuncCache.firstActiveSelector ?? (FuncCache.firstActiveSelector = new Func<Controller, bool>(FuncCache.Instance.HasActiveDevice)));
            // Every registered controller is ticked, including disabled and split ones that are
            // hidden from availableControllers.
            foreach (Controller controller in controllers) {
                controller.Tick(gameTime, FrameTimer);
            }
            if (needsRefresh) {
                // The time of the most recent refresh, in total game milliseconds.
                elapsedMilliseconds = gameTime.TotalGameTime.TotalMilliseconds;
                RefreshAssignments();
            }
        }
        public     void Split(Controller controller, out Controller left, out Controller right)
        {
            // The check uses IsConnected although the message speaks of splitting.
            if (!controller.IsConnected()) {
                throw new Exception("tried to split non splittable controller");
            }
            controller.Split(out left, out right);
            // Both halves join the set; the parent stays registered and drops out of
            // availableControllers once it reports IsSplitted.
            Register(left);
            Register(right);
        }
        /// <summary>
        /// Either half can be passed; both halves are unregistered, which fires Disconnected for
        /// enabled ones before the parent is unsplit and returned.
        /// </summary>
        public     Controller Merge(Controller controller)
        {
            if (!controller.IsSplit()) {
                throw new Exception("tried to merge non mergable controller");
            }
            Controller parent = controller.GetParent();
            Unregister(parent.GetLeft());
            Unregister(parent.GetRight());
            parent.Unsplit();
            return parent;
        }
        /// <summary>
        /// Returns the first session slot that uses the controller directly or through one of its
        /// halves, so a split pad counts as touched when any half is in a slot.
        /// </summary>
        public static    Protocols.GameSession FindTouch(Controller controller)
        {
            foreach (Protocols.GameSession iSlot in Protocols.GameSession.GetAll()) {
                if (iSlot.Controller != null && ((iSlot.Controller == controller) || (iSlot.Controller.GetParent() == controller))) {
                    return iSlot;
                }
            }
            return null;
        }
        /// <summary>
        /// Scans all session slots on each call, and callers invoke it inside controller loops, so
        /// cost grows with controllers times slots.
        /// </summary>
        public static bool IsTouched(Controller controller) =>
         FindTouch(controller)!=null?true:false;

        /// <summary>
        /// Same match rule as FindTouch but counts every slot: a pad whose two halves sit in two
        /// slots gives 2, a pad used directly once gives 1.
        /// </summary>
        public   static    int CountTouches(Controller controller)
        {
            int num = 0;
            foreach (Protocols.GameSession iSlot in Protocols.GameSession.GetAll()) {
                if (iSlot.Controller != null && ((iSlot.Controller == controller) || (iSlot.Controller.GetParent() == controller))) {
                    num++;
                }
            }
            return num;
        }


public     Controller FindById(object id)
        {
            ControllerMatch match = new ControllerMatch();
            match.target = id;
            // Returns null when no available controller's key equals id.
            return availableControllers.FirstOrDefault<Controller>(new Func<Controller, bool>(match.MatchesTarget));
        }

        public     Controller[] GetTouchedControllers() =>
            availableControllers.Where<Controller>(FuncCache.touchedSelector ?? (FuncCache.touchedSelector = new Func<Controller, bool>(FuncCache.Instance.IsTouchedController))).ToArray<Controller>();

        /// <summary>
        /// Returns a snapshot array of touched available controllers that also pass the caller's
        /// predicate.
        /// </summary>
        public   Controller[] FindAll(Func<Controller, bool> predicate)
        {
            ControllerFilter filter = new ControllerFilter();
            filter.predicate = predicate;
            return availableControllers.Where<Controller>(new Func<Controller, bool>(filter.MatchesFilter)).ToArray<Controller>();
        }

    internal Controller[] GetCandidates()
        {
            // In debug mode the candidates are usable gamepads taken straight from gamePads,
            // regardless of enabled or split state and without the keyboard.
            if (Protocols.GameContext.GetCurrent().GetDebugModeFlag()) {
                Controller[] result = gamePads.Where<Profiles.GamePadController>(FuncCache.cellFilter ?? (FuncCache.cellFilter = new Func<Profiles.GamePadController, bool>(FuncCache.Instance.IsCellOpen))).ToArray<Profiles.GamePadController>();
                return result;
            }
            return availableControllers.Where<Controller>(FuncCache.candidateFilter ?? (FuncCache.candidateFilter = new Func<Controller, bool>(FuncCache.Instance.IsCandidate))).ToArray<Controller>();
        }
        public Controller[] GetAll()
        {
            // A snapshot, so later changes to the set do not affect the returned array.
            return availableControllers.ToArray<Controller>();
        }
        public bool HasCandidates()
        {
            return GetCandidates().Length != 0;
        }
		/// <summary>
		/// Returns the first available controller passing the same check IsPressed uses without
		/// consuming, or null when none does.
		/// </summary>
		public Controller FindPressed(Callbacks.ControllerState.Button button, bool touchedOnly = false)
		{
			foreach (Controller iController in availableControllers) {
				if ((!touchedOnly || IsTouched(iController)) && iController.ConsumeHeld(button, false)) {
					return iController;
				}
			}
			return null;
		}
		/// <summary>
		/// Uses WasTapped, the same check IsReleased uses, so this reports the first controller for
		/// which that check holds.
		/// </summary>
		public Controller FindHeld(Callbacks.ControllerState.Button button, bool touchedOnly = false)
		{
			foreach (Controller iController in availableControllers) {
				if ((!touchedOnly || IsTouched(iController)) && iController.WasTapped(button)) {
					return iController;
				}
			}
			return null;
		}
		/// <summary>
		/// With consume set, the loop stops at the first match, so only that controller's input is
		/// consumed and later controllers are left as they were.
		/// </summary>
		public bool IsPressed(Callbacks.ControllerState.Button button, bool touchedOnly = false, bool consume = false, Controller controller = null)
		{
			bool result;
			if (controller != null) {
				result = controller.ConsumeHeld(button, consume);
			} else {
				result = false;
				foreach (Controller iController in availableControllers) {
					if ((!touchedOnly || IsTouched(iController)) && iController.ConsumeHeld(button, consume)) {
						result = true;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// The IsX methods map onto differently named Controller checks: IsTriggered uses IsHeld,
		/// Removed uses WasTapped, IsHeld uses WasPressed and IsUp uses ConsumePress. A given
		/// controller is checked directly and touchedOnly is ignored.
		/// </summary>
		public bool IsTriggered(Callbacks.ControllerState.Button button, bool touchedOnly = false, Controller controller = null)
		{
			bool result;
			if (controller != null) {
				result = controller.IsHeld(button);
			} else {
				result = false;
				foreach (Controller iController in availableControllers) {
					if ((!touchedOnly || IsTouched(iController)) && iController.IsHeld(button)) {
						result = true;
						break;
					}
				}
			}
			return result;
		}
		public bool IsReleased(Callbacks.ControllerState.Button button, bool touchedOnly = false, Controller controller = null)
		{
			bool result;
			if (controller != null) {
				result = controller.WasTapped(button);
			} else {
				result = false;
				foreach (Controller iController in availableControllers) {
					if ((!touchedOnly || IsTouched(iController)) && iController.WasTapped(button)) {
						result = true;
						break;
					}
				}
			}
			return result;
		}
		public bool IsHeld(Callbacks.ControllerState.Button button, bool touchedOnly = false, Controller controller = null)
		{
			bool result;
			if (controller != null) {
				result = controller.WasPressed(button);
			} else {
				result = false;
				foreach (Controller iController in availableControllers) {
					if ((!touchedOnly || IsTouched(iController)) && iController.WasPressed(button)) {
						result = true;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// As with IsPressed, consume applies only to the given controller or to the first matching
		/// one in the loop.
		/// </summary>
		public bool IsUp(Callbacks.ControllerState.Button button, bool touchedOnly = false, bool consume = false, Controller controller = null)
		{
			bool result;
			if (controller != null) {
				result = controller.ConsumePress(button, consume);
			} else {
				result = false;
				foreach (Controller iController in availableControllers) {
					if ((!touchedOnly || IsTouched(iController)) && iController.ConsumePress(button, consume)) {
						result = true;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// First in creation order; throws if gamePads is empty, which cannot happen after the
		/// constructor adds its eight pads.
		/// </summary>
		public Controller FirstCell()
		{
			return gamePads.First<Profiles.GamePadController>();
		}
	}
}
namespace Profiles
{
    /// <summary>
    /// Returns no bindings from either query override; its base constructor still runs, so it still
    /// creates pads and registers the SDL event watch.
    /// </summary>
    public class NullControllerManager : Callbacks.ControllerManager
    {
        public override Contracts.SpriteAnimation[] QueryButton(Callbacks.ControllerState.Button button, bool activeOnly = false, Callbacks.Controller[] source = null)
        {
            return new Contracts.SpriteAnimation[0];
        }

        /// <summary>
        /// Returns an empty list rather than one empty array per button, so callers must not index
        /// the result by button position.
        /// </summary>
        public override List<Contracts.SpriteAnimation[]> QueryButtons(Callbacks.ControllerState.Button[] buttons, bool activeOnly = false, Callbacks.Controller[] source = null)
        {
            return new List<Contracts.SpriteAnimation[]>();
        }
    }
}
