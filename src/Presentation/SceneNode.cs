/*
 * Keeps a node's position, rotation and scale, builds a local matrix from them and a world matrix
 * through the parent chain, and maintains a parent/child hierarchy and a list of anchored fade
 * behaviors. Transform setters call InvalidateMatrix and hierarchy changes go through the Parent
 * setter; both lead to SetEnabled, which notifies render listeners and OnTransformChanged and
 * marks every descendant's world matrix stale. TransformMatrix and WorldPosition rebuild stale
 * matrices on demand, parent first. The setters call sender objects that Initialize creates from
 * an animation clock, so Initialize has to run first. Static accessor pairs let those senders read
 * and write X, Y, rotation Z and both parent links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Microsoft.Xna.Framework;

using Callbacks;
using Interop2;
using Profiles;
using Rendering;
using Scripting;
using Statistics;
using Support;

namespace Presentation
{
    /// <summary>
    /// Within this class, the Parent setter is the only code that adds this node to another node's
    /// Children list or removes it from one.
    /// </summary>
    public class SceneNode : Context, IMovable
    {
        /// <summary>
        /// Senders for position X, position Y and rotation Z, built in Initialize from the
        /// animation clock; setters call Remove on them after a matching change.
        /// </summary>
        protected Sender xNotifier;
        protected Sender yNotifier;
        protected Sender zNotifier;
        /// <summary>
        /// Sender for Parent; the Parent setter calls Remove on it unless the static suspended flag
        /// is set or the sender is not alive.
        /// </summary>
        protected Sender worldNotifier;
        /// <summary>
        /// Sender for PreviousParent; receives Remove each time Parent ends up different from
        /// PreviousParent.
        /// </summary>
        protected Sender parentNotifier;

        /// <summary>
        /// When true, TransformMatrix returns the local matrix instead of the world matrix.
        /// </summary>
        protected bool useLocalMatrix;

        /// <summary>
        /// Chooses in Initialize between NetSerializers senders gated on having a parent and
        /// LqFactory senders with change-checking setters; it must be set before Initialize to
        /// matter.
        /// </summary>
        protected bool useAnimationPredicates;

        /// <summary>
        /// Set only by the constructor that takes a clock; Initialize returns early without it.
        /// </summary>
        private bool hasAnimationClock;

        protected Priority animationClock;

        private EntityAction onTransformChanged;

        /// <summary>
        /// Translation part of the local matrix; InvalidateMatrix keeps its X and Y finite by
        /// restoring lastValidPosition.
        /// </summary>
        protected Vector3 position;

        /// <summary>
        /// Yaw, pitch and roll in X, Y and Z, passed in that order to
        /// Matrix.CreateFromYawPitchRoll; exposed through Velocity and SetVelocity.
        /// </summary>
        protected Vector3 rotation;

        private IMovable parent;

        /// <summary>
        /// The Parent setter compares Parent against this to decide whether to notify
        /// parentNotifier and send a second notification pass.
        /// </summary>
        private IMovable previousParent;

        /// <summary>
        /// When true, the world matrix has to be recomputed.
        /// </summary>
        private bool worldDirty;

        /// <summary>
        /// The last position without NaN or infinite coordinates.
        /// </summary>
        private Vector3 lastValidPosition;

        /// <summary>
        /// Scale, then rotation, then translation; current only while localDirty is false.
        /// </summary>
        private Matrix localMatrix;

        /// <summary>
        /// localMatrix times the parent's TransformMatrix, or localMatrix alone at the root;
        /// current only while worldDirty is false.
        /// </summary>
        private Matrix worldMatrix;

        /// <summary>
        /// Shared by all nodes: while true, Parent assignments skip worldNotifier.
        /// </summary>
        private static bool suspended;

        /// <summary>
        /// Shared by all nodes: while true, a parent change skips the second SetEnabled(false)
        /// pass.
        /// </summary>
        private static bool recursing;

        public override void Initialize()
        {
            base.Initialize();
            // Without a clock from the three-argument constructor, no senders are made and the
            // five sender fields stay unassigned.
            if (!hasAnimationClock)
            {
                return;
            }
            // Both X/Y variants go through the static accessors below; the first also passes a
            // predicate that is true only while the node has a parent.
            if (useAnimationPredicates)
            {
                xNotifier = NetSerializers.CreateSender(animationClock, new ValueFactory<float>(GetPositionX), new ItemHandler<float>(SetPositionX), new Func<bool>(() => Parent != null));
                yNotifier = NetSerializers.CreateSender(animationClock, new ValueFactory<float>(GetPositionY), new ItemHandler<float>(SetPositionY), new Func<bool>(() => Parent != null));
            }
            else
            {
                xNotifier = LqFactory.Create<float>(animationClock, new ValueFactory<float>(GetPositionXIfChanged), new ItemHandler<float>(SetPositionXIfChanged));
                yNotifier = LqFactory.Create<float>(animationClock, new ValueFactory<float>(GetPositionYIfChanged), new ItemHandler<float>(SetPositionYIfChanged));
            }
            zNotifier = LqFactory.Create<float>(animationClock, new ValueFactory<float>(GetRotationZ), new ItemHandler<float>(SetRotationZ));
            // The two parent senders also receive FindById, a function from an int to a Context.
            worldNotifier = NetSerializers.CreateSender<Context>(animationClock, new ValueFactory<Context>(GetParent), new ItemHandler<Context>(SetParent), new Func<int, Context>(FindById));
            parentNotifier = NetSerializers.CreateSender<Context>(animationClock, new ValueFactory<Context>(GetPreviousParent), new ItemHandler<Context>(SetPreviousParent), new Func<int, Context>(FindById));
        }

        /// <summary>
        /// The scaling vector.
        /// </summary>
        protected Vector3 scale = Vector3.One;

        /// <summary>
        /// Attached behaviors in attach order; only the last one has RequiresAnchor set to true.
        /// </summary>
        private List<FadeTransition> behaviors = new List<FadeTransition>();

        /// <summary>
        /// Reused buffer that SetEnabled fills from Children before walking them.
        /// </summary>
        private List<IMovable> childrenSnapshot = new List<IMovable>();

        private List<IMovable> children = new List<IMovable>(10);

        /// <summary>
        /// When true, the local matrix has to be recomputed.
        /// </summary>
        private bool localDirty = true;

        public SceneNode(Switch owner) : base(owner)
        {
        }

        /// <summary>
        /// Only this constructor enables sender creation in Initialize.
        /// </summary>
        public SceneNode(bool reserved, Priority animationClock, Switch owner) : this(owner)
        {
            hasAnimationClock = true;
            this.animationClock = animationClock;
        }

        public override void Destroy()
        {
            // Detaching first removes the node from its parent's Children and sends the parent
            // notifications while the node is still whole.
            Parent = null;
            base.Destroy();
            // Iterates a copy, so the loop is unaffected if destroying a child changes Children.
            foreach (IMovable child in Children.ToArray())
            {
                if (child is Context)
                {
                    ((Context)child).Destroy(false);
                }
            }
            foreach (FadeTransition behavior in behaviors)
            {
                // Clearing RemovedCallback drops the handler Attach added, which calls
                // RemoveBehavior and would change behaviors while this loop enumerates it.
                behavior.Hide();
                ((Context)behavior).RemovedCallback = null;
                behavior.Destroy(false);
            }
        }

        /// <summary>
        /// Detaches the node from its parent while keeping its position, rotation and scale.
        /// </summary>
        public void ClearParentKeepingTransform()
        {
            // World position is read before Parent is cleared because it depends on the parent's
            // matrix; rotation and scale are taken from the parent's own Velocity and Position
            // values. Example: parent translated to (10,0,0), node at local (2,0,0), identity
            // rotation and scale, gives Position2 = (12,0,0).
            if (parent != null)
            {
                Position2 = WorldPosition;
                SetVelocity(Parent.Velocity());
                SetPosition(Parent.Position());
                Parent = null;
            }
        }

        [Browsable(false)]
        public EntityAction OnTransformChanged
        {
            get
            {
                return onTransformChanged;
            }
            set
            {
                onTransformChanged = value;
            }
        }

        /// <summary>
        /// The position relative to the parent.
        /// </summary>
        [Browsable(false)]
        public virtual Vector3 Position2
        {
            get
            {
                return position;
            }
            set
            {
                // Equal vectors return early with no sender call or invalidation; only a changed X
                // or Y is reported, and only to a live sender.
                if (position == value)
                    return;
                if (value.X != position.X && xNotifier.IsAlive)
                    xNotifier.Remove(this);
                if (value.Y != position.Y && yNotifier.IsAlive)
                    yNotifier.Remove(this);
                position = value;
                InvalidateMatrix();
            }
        }

        [Browsable(false)]
        public float PositionZ
        {
            get
            {
                return position.Z;
            }
            set
            {
                // InvalidateMatrix does not check Z, so a NaN or infinite Z is kept.
                if (position.Z == value)
                    return;
                position.Z = value;
                InvalidateMatrix();
            }
        }

        /// <summary>
        /// Absolute position in the game world.
        /// </summary>
        [Browsable(false)]
        public Vector3 WorldPosition
        {
            get
            {
                // Transforming the origin yields the translation row of TransformMatrix; with
                // useLocalMatrix set this is the local position.
                return Vector3.Transform(Vector3.Zero, TransformMatrix);
            }
        }

        public virtual Vector3 Velocity()
        {
            // Returns the stored rotation vector (yaw, pitch, roll).
            return rotation;
        }

        public virtual void SetVelocity(Vector3 value)
        {
            // Only a change in roll (Z) is reported to zNotifier and invalidates the matrix.
            if (rotation.Z != value.Z)
            {
                zNotifier.Remove(this);
                InvalidateMatrix();
            }
            rotation = value;
        }

        public virtual Vector3 Position()
        {
            // Returns the scale vector that UpdateMatrices applies first.
            return scale;
        }

        public virtual void SetPosition(Vector3 value)
        {
            // Invalidates even when the scale is unchanged.
            scale = value;
            InvalidateMatrix();
        }

        /// <summary>
        /// The position relative to the parent, as Position2 holds it.
        /// </summary>
        public virtual Vector3 GetPosition()
        {
            return Position2;
        }

        /// <summary>
        /// Places the node at the given position relative to its parent.
        /// </summary>
        public virtual void Attach(Vector3 position)
        {
            Position2 = position;
        }

        void IMovable.SetPositionValue(Vector3 value)
        {
            // Forwards to SetPosition, so the value becomes the scale.
            SetPosition(value);
        }

        public void SetTransform(Vector3 position, Vector3 rotation)
        {
            // Writes both fields directly, bypassing the change checks of Position2 and
            // SetVelocity, then reports to zNotifier and invalidates unconditionally.
            this.position = position;
            this.rotation = rotation;
            zNotifier.Remove(this);
            InvalidateMatrix();
        }

        [Browsable(false)]
        public IMovable PreviousParent
        {
            get
            {
                return previousParent;
            }
            private set
            {
                previousParent = value;
            }
        }

        public bool HasBehaviors()
        {
            // False for an empty list; true as soon as one behavior reports IsNotHidden.
            return behaviors.Any(behavior => behavior.IsNotHidden());
        }

        public void Attach(FadeTransition behavior)
        {
            // Unmanaged behaviors are also added as children of this Context; managed ones are
            // only anchored.
            if (!behavior.Managed)
            {
                base.AddChild(behavior);
            }
            behavior.Anchor = this;
            behavior.RequiresAnchor = true;
            // Keeps RequiresAnchor true on the newest behavior only. Example: attaching A then B
            // leaves A false and B true.
            if (behaviors.Count > 0)
            {
                behaviors.Last().RequiresAnchor = false;
            }
            behaviors.Add(behavior);
            // Attaching the same behavior twice adds it, and this handler, twice.
            behavior.RemovedCallback += context => RemoveBehavior((FadeTransition)context);
        }

        public void RemoveBehavior(FadeTransition behavior)
        {
            // Removes the first occurrence only. Example: with A and B attached, removing B sets A
            // back to true; the removed behavior keeps its own flag.
            behaviors.Remove(behavior);
            behavior.Anchor = null;
            if (behaviors.Count > 0)
            {
                behaviors.Last().RequiresAnchor = true;
            }
        }

        [Browsable(false)]
        public IMovable Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Three cases: clearing an existing parent, attaching when there was none, and
                // moving to another parent; reassigning the same parent, or null when parentless,
                // touches no Children list. OnParentChanged runs before the field changes, so an
                // override sees the old Parent and gets the new one as its argument. Stop is
                // called on each parent that lost or gained the node.
                if (value == null && parent != null)
                {
                    IMovable oldParent = parent;
                    parent.Children.Remove(this);
                    OnParentChanged(null);
                    parent = value;
                    SetEnabled(true);
                    oldParent.Stop();
                }
                else if (value != null)
                {
                    if (parent == null)
                    {
                        value.Children.Add(this);
                        OnParentChanged(value);
                        parent = value;
                        SetEnabled(true);
                        value.Stop();
                    }
                    else if (parent != value)
                    {
                        parent.Children.Remove(this);
                        parent.Stop();
                        value.Children.Add(this);
                        OnParentChanged(value);
                        parent = value;
                        SetEnabled(true);
                        value.Stop();
                    }
                }
                // Runs on every assignment but acts only when Parent differs from PreviousParent.
                if (Parent != PreviousParent)
                {
                    PreviousParent = Parent;
                    parentNotifier.Remove(this);
                    if (!IsRecursing())
                    {
                        // Second notification pass that leaves this node's world flag as it is;
                        // skipped while the static recursing flag is set.
                        SetEnabled(false);
                    }
                }
                // Called even for an assignment that changed nothing, unless suspended or the
                // sender is not alive.
                if (!IsSuspended() && worldNotifier.IsAlive)
                {
                    worldNotifier.Remove(this);
                }
            }
        }

        /// <summary>
        /// Notifies listeners and marks the world matrix of this node and all its children as out of date.
        /// </summary>
        public virtual void SetEnabled(bool value)
        {
            // listeners comes from Context; each one gets TrackDirty(this) through InvokeListener.
            List<IRenderPass> listeners = this.listeners;
            if (listeners != null)
            {
                ObjectLookup.ForEach<IRenderPass, SceneNode>(listeners, InvokeListener, this);
            }
            OnTransformChanged?.Invoke(this);
            // Walking a copy keeps the loop stable if a child's handler changes this node's
            // Children.
            childrenSnapshot.Clear();
            childrenSnapshot.AddRange(Children);
            // True marks this node's world matrix stale; false only notifies, which suffices after
            // InvalidateMatrix because a dirty local matrix forces a world rebuild.
            worldDirty |= value;
            foreach (IMovable child in childrenSnapshot)
            {
                // Children always get true since a change above them changes their world matrix;
                // this recurses through the whole subtree.
                child.SetEnabled(true);
            }
        }

        /// <summary>
        /// Called by the Parent setter before the field changes; newParent is null when detaching.
        /// </summary>
        protected virtual void OnParentChanged(IMovable newParent)
        {
        }

        [Browsable(false)]
        public List<IMovable> Children
        {
            get
            {
                return children;
            }
            private set
            {
                children = value;
            }
        }

        /// <summary>
        /// Called by a child's Parent setter on the parent it joined or left.
        /// </summary>
        public virtual void Stop()
        {
        }

        /// <summary>
        /// Returns all children that are of the given type.
        /// </summary>
        public IEnumerable<object> Attach(Type type)
        {
            // Lazy, so Children is read while the caller enumerates; a child matches when its
            // runtime type is the given type or derives from or implements it.
            foreach (IMovable child in Children)
            {
                if (type.IsAssignableFrom(child.GetType()))
                {
                    yield return child;
                }
            }
        }

        IEnumerable<object> IMovable.GetComponents(Type type)
        {
            return Attach(type);
        }

        public T FindChild<T>() where T : class
        {
            foreach (IMovable child in Children)
            {
                T found;
                // ObjectLookup.TryCast decides the match; returns the first accepted child, or
                // null since T is a class.
                if (ObjectLookup.TryCast<T, IMovable>(child, out found))
                {
                    return found;
                }
            }
            return default(T);
        }

        public IEnumerable<T> GetChildren<T>() where T : class
        {
            foreach (IMovable child in Children)
            {
                T found;
                // Lazy, yielding every accepted child in Children order.
                if (ObjectLookup.TryCast<T, IMovable>(child, out found))
                {
                    yield return found;
                }
            }
        }

        public object GetComponent(Type type)
        {
            // Same match rule as Attach(Type), but returns only the first match, or null.
            foreach (IMovable child in Children)
            {
                if (type.IsAssignableFrom(child.GetType()))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Restores the last valid position if the current one is not finite,
        /// and marks the local matrix as out of date.
        /// </summary>
        protected void InvalidateMatrix()
        {
            // Only X and Y are checked. Example: with lastValidPosition (1,2,0), setting (NaN,5,0)
            // restores (1,2,0), discarding the new Y too; a node never given a finite X and Y
            // falls back to the zero vector.
            if (float.IsNaN(position.X) || float.IsInfinity(position.X) || float.IsNaN(position.Y) || float.IsInfinity(position.Y))
            {
                position = lastValidPosition;
            }
            else
            {
                lastValidPosition = position;
            }
            // Notifications fire only on the clean-to-dirty step, so several changes before the
            // next TransformMatrix read notify once. A new node starts dirty, so its transform
            // changes notify nobody until the matrix has been computed.
            if (!IsLocalMatrixDirty())
            {
                SetLocalMatrixDirty(true);
                SetEnabled(false);
            }
        }

        private bool IsLocalMatrixDirty()
        {
            return localDirty;
        }

        private void SetLocalMatrixDirty(bool value)
        {
            localDirty = value;
        }

        [Browsable(false)]
        public Matrix TransformMatrix
        {
            get
            {
                // Rebuilds stale matrices before returning one.
                UpdateMatrices();
                if (!useLocalMatrix)
                {
                    return worldMatrix;
                }
                return localMatrix;
            }
        }

        /// <summary>
        /// Forces the local matrix to be recomputed.
        /// </summary>
        public void Refresh()
        {
            // Setting the flag directly skips the SetEnabled notification that InvalidateMatrix
            // would send.
            SetLocalMatrixDirty(true);
            UpdateMatrices();
        }

        private void UpdateMatrices()
        {
            if (IsLocalMatrixDirty())
            {
                // Row-vector order: scale first, then rotation, then the translation written into
                // the fourth row.
                Matrix.CreateScale(ref scale, out localMatrix);
                Matrix rotationMatrix;
                Matrix.CreateFromYawPitchRoll(rotation.X, rotation.Y, rotation.Z, out rotationMatrix);
                Matrix.Multiply(ref localMatrix, ref rotationMatrix, out localMatrix);
                localMatrix.Translation = position;
                SetLocalMatrixDirty(false);
                // A rebuilt local matrix always makes the world matrix stale.
                worldDirty = true;
            }
            if (worldDirty)
            {
                // Brings a SceneNode parent's matrices up to date before combining.
                if (Parent is SceneNode)
                {
                    (Parent as SceneNode).UpdateMatrices();
                }
                // Cleared before reading the parent's matrix; a parent with useLocalMatrix set
                // supplies its local matrix here.
                worldDirty = false;
                if (Parent == null)
                {
                    worldMatrix = localMatrix;
                    return;
                }
                // Example: local translation (2,0,0) under a parent translated by (10,0,0) gives
                // world translation (12,0,0).
                worldMatrix = localMatrix * Parent.TransformMatrix;
            }
        }

        [Browsable(false)]
        public Sender WorldChangedNotifier
        {
            get
            {
                return worldNotifier;
            }
        }

        public static bool IsSuspended()
        {
            return suspended;
        }

        public static void SetSuspended(bool value)
        {
            suspended = value;
        }

        public static bool IsRecursing()
        {
            return recursing;
        }

        public static void SetRecursing(bool value)
        {
            recursing = value;
        }

        /// <summary>
        /// Accessors for the senders built in Initialize; each casts with as and expects a
        /// SceneNode.
        /// </summary>
        private static float GetPositionX(Context context)
        {
            return (context as SceneNode).position.X;
        }

        /// <summary>
        /// Always invalidates, even when the value is unchanged.
        /// </summary>
        private static void SetPositionX(Context context, float value)
        {
            SceneNode node = context as SceneNode;
            node.position.X = value;
            node.InvalidateMatrix();
        }

        private static float GetPositionY(Context context)
        {
            return (context as SceneNode).position.Y;
        }

        private static void SetPositionY(Context context, float value)
        {
            SceneNode node = context as SceneNode;
            node.position.Y = value;
            node.InvalidateMatrix();
        }

        private static float GetPositionXIfChanged(Context context)
        {
            return (context as SceneNode).position.X;
        }

        /// <summary>
        /// Skips invalidation for an unchanged value, so repeated writes of the same value send no
        /// notifications.
        /// </summary>
        private static void SetPositionXIfChanged(Context context, float value)
        {
            SceneNode node = context as SceneNode;
            if (node.position.X != value)
            {
                node.position.X = value;
                node.InvalidateMatrix();
            }
        }

        private static float GetPositionYIfChanged(Context context)
        {
            return (context as SceneNode).position.Y;
        }

        private static void SetPositionYIfChanged(Context context, float value)
        {
            SceneNode node = context as SceneNode;
            if (node.position.Y != value)
            {
                node.position.Y = value;
                node.InvalidateMatrix();
            }
        }

        private static float GetRotationZ(Context context)
        {
            return (context as SceneNode).rotation.Z;
        }

        /// <summary>
        /// Always invalidates, like SetPositionX.
        /// </summary>
        private static void SetRotationZ(Context context, float value)
        {
            SceneNode node = context as SceneNode;
            node.rotation.Z = value;
            node.InvalidateMatrix();
        }

        private static Context GetParent(Context context)
        {
            return (context as SceneNode).Parent as Context;
        }

        /// <summary>
        /// Goes through the Parent setter, so hierarchy updates and notifications run.
        /// </summary>
        private static void SetParent(Context context, Context value)
        {
            (context as SceneNode).Parent = (IMovable)value;
        }

        private static Context GetPreviousParent(Context context)
        {
            return (context as SceneNode).PreviousParent as Context;
        }

        /// <summary>
        /// Uses the private setter directly, with no notifications.
        /// </summary>
        private static void SetPreviousParent(Context context, Context value)
        {
            (context as SceneNode).PreviousParent = (IMovable)value;
        }

        private static void InvokeListener(IRenderPass listener, SceneNode node)
        {
            listener.TrackDirty(node);
        }
    }
}
