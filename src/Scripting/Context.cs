/*
 * Base type for scripted entities. It gives each new instance an id and tracks whether an entity
 * manager holds it. It answers ownership and authority questions from its slot value, the active
 * host and, for movement entities, their layer. The constructor draws ids from shared static
 * counters under a lock: negative ids for Switch.Off entities, positive ids otherwise. Attach
 * binds the entity to a manager and selector, runs Initialize if still needed, optionally hands
 * queued children to the manager, and then calls OnAttached. Destroy either asks the manager to
 * remove the entity or, for an unmanaged one, runs the removal callback and marks it removed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Layout;
using Callbacks;
using Components;
using App.Contracts;
using System.ComponentModel;
using Protocols;
using Statistics;
using Rendering;
using Profiles;

namespace Scripting
{
    public abstract class Context : IEquatable<Context>
    {
        /// <summary>
        /// Holds the owner value that IsOwner and IsMaster compare with the host's
        /// GetTimeoutSeconds(); Initialize creates it with medium priority, and Slots exposes the
        /// same object.
        /// </summary>
        [Browsable(false)]
        protected TrackedValue<int> Slot;
        /// <summary>
        /// When true, AddChild drops any child whose EntityId is above zero, so only children with
        /// ids of zero or below, such as those built with Switch.Off, are added or queued.
        /// </summary>
        [Browsable(false)]
        public bool SkipIfOwned                 = false;
        [Browsable(false)]
        public TrackedValue<int> Slots                { get { return Slot; } }


        [Browsable(false)]
        private Switch  mode                 = Switch.On;
        [Browsable(false)]
        public Switch Mode { get {return mode;} private set {mode = value;}} 

        ~Context()
        {
        }

        [Browsable(false)]
        public bool IsOwner                
        { 
            get
            {
                // An entity with no slot and no dirty flag counts as owned on every client. Slots
                // is unassigned until Initialize runs.
                if (Slots.IsSet(this) || GetDirty())
                    return GameApp.GetActiveHost().GetTimeoutSeconds() == Slots.GetOrDefault2(-1, this);
                else return true;
            }
        }
    
        /// <summary>
        /// Subclasses override this; the base entity reports zero.
        /// </summary>
        [Browsable(false)]
        public virtual double Mass { get { return 0; } }

        /// <summary>
        /// Yields only the entity itself; subclasses that group other entities can override it to
        /// include them.
        /// </summary>
        public virtual IEnumerable Enumerate()
        {
            yield return this;
        }
        public virtual bool IsRemote()
        {
            return remote;
        }

        /// <summary>
        /// Set on entities a timeline creates from data that came from another peer.
        /// </summary>
        public void SetRemote(bool value)
        {
            remote = value;
        }

        [Browsable(false)]
        private bool remote;

        /// <summary>
        /// Set on entities a timeline creates when it plays them forward itself rather than only
        /// receiving their state.
        /// </summary>
        [Browsable(false)]
        public bool IsSimulated;

        [Browsable(false)]
        public bool IsNetworked                { get { if (Mode == Switch.On) return true; else return false; } }

        [Browsable(false)]
        public bool IsLocalAuthority                
        { 
            get
            {
                // When disconnected, authority holds only when no slot is set and the host reports
                // -1 seconds; a slot-less entity with host value 30 gets false. A connected host
                // grants authority to every entity.
                if (GameApp.GetActiveHost().GetIsConnected() == false)
                {
                    if (!Slots.IsSet(this) && GameApp.GetActiveHost().GetTimeoutSeconds() == -1)
                        return true;

                    return false;
                }
                
                return true;
            }
        }


        /// <summary>
        /// Next positive id; it starts at 10, and after a block allocation it holds the block's
        /// base rather than the last id handed out.
        /// </summary>
        [Browsable(false)]
        private static int nextId = 10;

        /// <summary>
        /// Counts down from -1 for Switch.Off entities, keeping counter-issued local ids below
        /// zero.
        /// </summary>
        [Browsable(false)]
        private static int nextLocalId = -1;
        
        [Browsable(false)]
        public bool IsMaster                 
        { 
            get 
            {
                if (!(this is IMovement))
                {
                    Log.Write("Remove this call and replace it with IsMaster", Log.LogLevel.Info);
                    return IsLocalAuthority;
                }
                
                // Back-layer movements are always master; a movement with no slot and no dirty
                // flag is master too, as the final else shows.
                Layer layer = (this as IMovement).Layer();

                if (layer == Layer.Back)
                {
                    return true;
                }

                if (Slots.IsSet(this) || GetDirty())
                {
                    // Middle layer: master only when the slot value, or -1 when unset, matches the
                    // host's timeout seconds.
                    if (layer == Layer.Middle)
                    {
                        if (Slots.GetOrDefault2(-1, this) == GameApp.GetActiveHost().GetTimeoutSeconds())
                            return true;

                        if (Slots.IsSet(this))
                        {
                            GameApp.GetActiveScreen().Find((int)Slots);
                            return false;
                        }
                        
                        return false;
                    }

                    // Front layer: master whenever the host is connected, whatever the slot holds.
                    if (layer == Layer.Front)
                    {
                        if (GameApp.GetActiveHost().GetIsConnected())
                            return true;
                        
                        return false;
                    }
                }
                else
                    return true;

                // Reached only for a slotted or dirty movement on a layer other than Back, Middle
                // or Front.
                return false;
            } 
        }

        [Browsable(false)]
        public static void SetMinimumId (int value)
        {
            // Only ever raises the counter: SetMinimumId(5) leaves the default 10, while
            // SetMinimumId(200) makes the next sequential id 200.
            nextId = Math.Max(value, nextId);
        }

        /// <summary>
        /// Restores the counters' starting values; entities created afterwards can repeat ids of
        /// older ones.
        /// </summary>
        public static void ResetIdCounters ()
        {
            nextId = 10;
            nextLocalId = -1;
        }

        /// <summary>
        /// Writes nothing in the base class; subclasses add their own state to the buffer.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual void Serialize (ref LqBuffer buffer)
        {
        }

        /// <summary>
        /// Attach calls this only while IsInitialized is false; an override that neither calls this
        /// base nor sets IsInitialized gets run again on every Attach.
        /// </summary>
        public virtual void Initialize ()
        {
            Slot = LqFactory.Create<int>(Priority.Medium);
            IsInitialized = true;
        }

        [System.ComponentModel.Browsable(false)]
        private EntityAction removedCallback           = null;
        [Browsable(false)]
        public EntityAction RemovedCallback { get {return removedCallback;} set {removedCallback = value;}}

        [System.ComponentModel.Browsable(false)]
        private bool managed     = false;
        [Browsable(false)]
        public bool Managed { get {return managed;} private set {managed = value;}}

        [System.ComponentModel.Browsable(false)]
        private bool removed = false;
        [Browsable(false)]
        public bool Removed { get {return removed;} private set {removed = value;}}
        
        [System.ComponentModel.Browsable(false)]
        private int entityId = -1;
        [Browsable(false)]
        public int EntityId                
        { 
            get { return entityId; } 
            set { entityId = value; } 
        }
        

        [System.ComponentModel.Browsable(false)]
        public bool IsInitialized = false;

        /// <summary>
        /// Set by the replay player on every entity it plays back, which then changes no state of
        /// its own.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsReplayed = false;

        [System.ComponentModel.Browsable(false)]
        private bool awake = true;

        /// <summary>
        /// An entity is awake until put to sleep; the update passes skip sleeping entities.
        /// </summary>
        [Browsable(false)]
        public bool IsAwake { get { return awake; } }

        [Browsable(false)]
        public bool IsAsleep { get { return !awake; } }

        /// <summary>
        /// Calls OnActiveChanged only on a real change; setting the current value again does
        /// nothing.
        /// </summary>
        public void SetAwake(bool value)
        {
            if (awake != value)
            {
                awake = value;
                OnActiveChanged(value);
            }
        }

        /// <summary>
        /// Runs whenever SetAwake changes the awake state.
        /// </summary>
        protected virtual void OnActiveChanged(bool active)
        {
        }

        /// <summary>
        /// In a manager and not removed.
        /// </summary>
        [Browsable(false)]
        public bool IsActive { get { return Managed && !Removed; } }

        /// <summary>
        /// Serves both as the width of each id block and as the modulus applied to GetPriority() in
        /// the constructor; it is read at each construction, so changing it affects only later
        /// entities.
        /// </summary>
        public static int IdBlockSize = 50;


        /// <summary>
        /// Set only through SetDirty; IsOwner and IsMaster treat a dirty entity like one with a
        /// slot, even when none is set.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        private bool dirty = false;
        public bool GetDirty ()
        {
            return dirty;
        }
        public void SetDirty (bool value)
        {
            dirty = value;
        }

        [System.ComponentModel.Browsable(false)]
        private static object idLock = new object();

        protected Context(Switch initialMode = Switch.On)
        {
            Managed = false;
            Mode = initialMode;

            // The lock keeps two constructors on different threads from reading and advancing the
            // same counter.
            lock (idLock)
            {
                if (initialMode == Switch.Off)
                {
                    EntityId = nextLocalId;
                    nextLocalId--;
                }
                else
                {
                    if (GameApp.GetActiveScreen() != null)
                    {
                        // Each networked entity takes a fresh block of IdBlockSize ids and uses
                        // GetPriority() mod 50 as its offset. With nextId 10 and GetPriority()
                        // 123, the offset is 23 and nextId rounds to 50, giving 73. The next
                        // entity gets 100 + offset. A negative GetPriority() gives a negative
                        // offset, since C# % keeps the dividend's sign.
                        int id = GameApp.GetActiveScreen().GetPriority();
                        id = id % Context.IdBlockSize;
                        nextId = nextId + IdBlockSize;
                        nextId = nextId / IdBlockSize * IdBlockSize;
                        EntityId = nextId + id; // Set our Id
                    }
                    else
                    {
                        // Without an active screen, ids are sequential from nextId, for example
                        // 10, 11 and 12 after a reset.
                        EntityId = nextId; // Set our Id
                        nextId++;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Clears only the Managed and Removed flags; manager, selector, id, dirty and awake states
        /// stay as they were, and a later Destroy can run its callback again.
        /// </summary>
        public virtual void Reset ()
        {
            Removed = false;
            Managed = false;
        }


        public void Attach (EntityManager entityManager, ISelector entitySelector, bool attachChildren)
        {
            // The manager must be stored before AttachChildren runs, since AddChild sends children
            // to the manager only once one is set and queues them otherwise.
            manager = entityManager;
            selector = entitySelector;
            Managed = true;
            Removed = false;
            // Entities no sync registry claims (a screen's minimap, for one) set up here.
            if (!IsInitialized) Initialize();
            if (attachChildren) AttachChildren(attachChildren);
            OnAttached();
        }

        protected virtual void OnAttached(){}

        /// <summary>
        /// The list is created on first use, so listeners stays null until something is added or
        /// removed.
        /// </summary>
        public void AddListener(IRenderPass listener)
        {
            if (listeners == null)
            {
                listeners = new List<IRenderPass>();
            }

            listeners.Add(listener);
        }

            
        public void RemoveListener(IRenderPass listener)
        {
            if (listeners == null)
            {
                listeners = new List<IRenderPass>();
            }
                        
            listeners.Remove(listener);
        }

        /// <summary>
        /// Children already Managed are skipped so they aren't added twice; the pending list is
        /// never cleared, so each later Attach with attachChildren true offers the unmanaged ones
        /// again.
        /// </summary>
        protected virtual void AttachChildren(bool value)
        {
            if (pendingChildren != null)
            {
                foreach (Context child in pendingChildren)
                {
                    if (!child.Managed)
                        AddChild(child);
                }
            }
        }

        /// <summary>
        /// Builds a filter over this entity's manager, which is null before Attach and after
        /// ClearManager.
        /// </summary>
        protected EntityFilter<T> CreateFilter<T>(bool flag = false) where T : class
        {
            return new EntityFilter<T>(manager, false, flag);
        }
        /// <summary>
        /// Reads manager directly, so it needs a prior Attach; like GetComponent, it looks for the
        /// first entity of type T in the whole manager, not just among this entity's children.
        /// </summary>
        protected bool HasComponent <T>() where T : Context
        {
            return manager.GetFirst<T>() != null;
        }
        public void AddChild (Context child)
        {
            if (child == null) return;

            if (SkipIfOwned == true && child.EntityId > 0)
            {
                return;
            }

            // Not added yet, so just add to list 
            if (manager == null)
            {
                if (pendingChildren == null)
                {
                    pendingChildren = new List<Context>();
                }

                pendingChildren.Add(child);
            }
            else
                manager.Add(child, true);
        }
        
        /// <summary>
        /// Takes the entity out of its manager, at the manager's next update or, with immediate,
        /// releasing it at once; an entity that was never managed is destroyed here.
        /// </summary>
        public void Destroy(bool immediate = false)
        {
            // For an unmanaged entity, the call below binds to the parameterless virtual Destroy
            // rather than back to this method, because C# prefers the overload that needs no
            // default argument; an already removed entity is left alone.
            if (this.Managed == false)
            {
                if (this.Removed == false)
                {
                    Destroy();
                }
            }
            else
            {
                // An entity can be managed without a manager after ClearManager, which leaves
                // Managed set.
                if (manager == null)
                    throw new Exception("Add the current entity to the entityManager first");

                manager.MarkForRemoval(this.EntityId, immediate);
            }
        }
        /// <summary>
        /// Forwards to the selector set by Attach; the predicate decides which entities go into
        /// query.
        /// </summary>
        public void Query(Func<IEntity, bool> predicate, ref AreaQuery query)
        {
            selector.Filter(predicate, ref query);
        }

        /// <summary>
        /// Returns null both before Attach and when the manager holds no entity with that id.
        /// </summary>
        public Context FindById(int id)
        {
            if (manager == null)
                return null;

            if (manager.Contains(id))
                return manager.GetEntity(id);
            else
                return null;
        }

        public T GetComponent<T>() where T : Context
        {
            return manager.GetFirst<T>();
        }
        
        /// <summary>
        /// Equality is reference identity throughout: == defers to object.Equals, which after its
        /// null checks calls the Equals(object) override below.
        /// </summary>
        public bool Equals(Context other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // The cast to object selects plain reference comparison; the overloaded == here would
            // call object.Equals, which calls back into this method without end.
            return (object)this == obj;
        }

        public override int GetHashCode()
        {
            // EntityId has a public setter, so changing it while the entity sits in a hashed
            // collection would leave the entity under the wrong hash.
            return EntityId;
        }

        public static bool operator == (Context left, Context right)
        {
            return object.Equals(left, right);
        }

        public static bool operator != (Context left, Context right)
        {
            return object.Equals(left, right) == false;
        }

        /// <summary>
        /// Runs the callback and flips the flags at most once, until Reset clears Removed.
        /// </summary>
        public virtual void Destroy ()
        {
            if (!Removed)
            {
                RemovedCallback?.Invoke(this);
                Managed = false;
                Removed = true;
            }
        }

        /// <summary>
        /// Leaves Managed and Removed untouched, so the entity still reports itself managed with no
        /// manager to act on.
        /// </summary>
        protected void ClearManager ()
        {
            // Don't null out pendingChildren
            manager = null;
            selector = null;
        }

        [Browsable(false)]
        private EntityManager manager  = null;
        [Browsable(false)]
        private ISelector selector  = null;
        private List<Context> pendingChildren = null;
        protected List<IRenderPass> listeners = null;
    }
}
