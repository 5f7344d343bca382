/*
 * Base for placeable scene objects that carry a label, selection and pin flags, a layer, and a
 * countdown that paces worker actions. Drawing goes through renderState. When UsesVertexBuffer and
 * GameContext.EnableExperiments are both true, CaptureVertices copies the object's mesh into a
 * shared batch and records where it sits. After that, Add blanks or restores that slice each
 * frame, and Remove skips the separate draw while the slice is live. ProcessAction runs the
 * countdown, calling OnActionUpdated when it starts and OnActionStarted when it expires. Parent
 * changes pass through OnParentChanged and UpdateParentLink to the link and parent hooks.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using App.Contracts;
using Callbacks;
using Contracts;
using Discord;
using Entities;
using Gameplay;
using Interop2;
using Layout;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Screens;
using Statistics;
using Support;

namespace Components
{
    public abstract class SceneObject : SceneNode, IComposite, IAnimatable, Scripting.IUpdatable, IRenderVisitor
    {
        public         string            GetLabel()                                                         => label;
        public         void              SetLabel(string q)                                                 => label          = q;
        private        string            label;

        /// <summary>
        /// True after ClearVertexData blanks this object's slice and false after RestoreVertexData
        /// writes it back. Remove reads it to decide whether to draw separately.
        /// </summary>
        [Browsable(false)]
        protected bool bufferDirty;

        [Browsable(false)]
        public virtual bool IsMovable => false;

        [Browsable(false)]
        public virtual bool IsSolid => true;

        [Browsable(false)]
        protected virtual bool UsesVertexBuffer => false;

        /// <summary>
        /// Counts the parent's children, this object included, and gives 0 when the parent is not a
        /// SceneNode.
        /// </summary>
        [Browsable(false)]
        public int ChildCount => (Parent as SceneNode)?.Children.Count ?? 0;

        /// <summary>
        /// Countdown of length 1 that ProcessAction starts, checks for expiry and stops.
        /// </summary>
        protected Protocols.Countdown movement = new Protocols.Countdown(1f, Priority.Low, null, false);

        [Browsable(false)]
        public bool IsInZoomArea => GameContext.GetCurrent().GetViewManager().IsInZoomArea(WorldPosition);

        [Browsable(false)]                                             protected Screens.TileMap  bufferHolder;
        [Browsable(false)]                                             protected int             uploadOffset;
        [Browsable(false)]                                             protected ColoredVertex[] vertexData;
        [Browsable(false)]                                             protected MeshNode        lastSource;
        [Browsable(false)]                                             protected Sender          updateQueue;
        protected ModelAsset renderState;

        [Browsable(false)]
        public ModelAsset RenderState => renderState;

        /// <summary>
        /// ShouldUseAltStatus picks the full unit rectangle; otherwise the half-unit rectangle is
        /// used.
        /// </summary>
        [Browsable(false)] public Shape ActiveStatus  => ShouldUseAltStatus() ? Shape.UnitRectangle : Shape.HalfUnitRectangle;
        [Browsable(false)] public virtual Shape DefaultStatus => ActiveStatus;

        [Browsable(false)] 
        public virtual bool HasPendingOverride
        {
            // True when set explicitly, or when the parent is a statistics recorder that can
            // record this object.
            get => pendingOverride || ((Parent as IStatisticsRecorder)?.CanRecord(this) ?? false);
            set => pendingOverride = value;
        }
        private bool pendingOverride;

        protected virtual bool ShouldUseAltStatus()             => false;
        protected virtual void ApplyState(bool q)               { }
        public virtual bool IsStatic()                          => false;

        /// <summary>
        /// Height of the render state, or 0 when there is none.
        /// </summary>
        [Browsable(false)]
        public    float CurrentScale => RenderState?.GetHeight() ?? 0f;

        public override void Initialize()
        {
            base.Initialize();

            // Syncs the layer as a byte. The setter goes through SetLayer, so a synced change also
            // triggers ApplyTerrain.
            updateQueue = LqFactory.Create<byte>(animationClock,
                q => (byte) ((SceneObject) q).GetLayer(),
                (q, r) => ((SceneObject) q).SetLayer((Kind) r));
        }

        public SceneObject(bool q, Priority r, Switch s = Switch.On) : base(q, r, s)
        {
        }

        protected override void OnParentChanged(IMovable q)
        {
            // Removed objects no longer update their parent link.
            if (!Removed)
                UpdateParentLink(q);
        }

        public virtual void Add(FrameContext q)
        {
            if (UsesVertexBuffer && GameContext.EnableExperiments)
            {
                // A pending override or a mesh other than the one captured blanks the batched
                // slice; otherwise the saved vertices are written back.
                if (HasPendingOverride || renderState.GetMesh() != lastSource)
                {
                    ClearVertexData();
                }
                else
                {
                    RestoreVertexData();
                }
            }

            // The render state is advanced every frame, whether or not batching is in use.
            renderState.Update(q.Time);
        }

        public virtual void Remove(FrameContext q)
        {
            // While the batched slice still holds live vertices, the object is already drawn by
            // the batch, so it returns early.
            if (UsesVertexBuffer && GameContext.EnableExperiments && !bufferDirty)
            {
                return;
            }

            if (!Removed)
            {
                // Draw flags: solid adds Option8, movable Option4, pinned Option2 and a pending
                // override Option1.
                Permissions r = Permissions.None;

                if (IsSolid)
                    r |= Permissions.Option8;
                if (IsMovable)
                    r |= Permissions.Option4;

                if (Pinned)
                    r |= Permissions.Option2;

                if (HasPendingOverride)
                    r |= Permissions.Option1;

                renderState.Draw(TransformMatrix, q.Input2, r);
            }
        }

        public virtual BoundingBox GetBounds()
        {
                // Only the Min and Max corners of frame 0's bounds are transformed, and the box is
                // built from those two points.
                var q = RenderState.GetFrames()[0].GetBounds();
                return new BoundingBox(Vector3.Transform(q.Min, TransformMatrix), Vector3.Transform(q.Max, TransformMatrix));
        }

        [Browsable(false)] public virtual bool        Pinned { get; set; }

        [Browsable(false)]
        public bool Selected { get; internal set; } = false;

        [Browsable(false)] 
        public float MotionProgress => movement.Duration;

        [Browsable(false)]
        public virtual bool Selectable { get; set; }

        protected static Vector3 DefaultTint = Color.White.ToVector3();
        /// <summary>
        /// A shared run of 1000 transparent vertices that ClearVertexData uses to overwrite a
        /// slice.
        /// </summary>
        private static ColoredVertex[] blankVertices = Enumerable.Repeat(new ColoredVertex(Vector3.Zero, Vector3.Zero, Color.Transparent), 1000).ToArray();
        /// <summary>
        /// Limit passed to IStatisticsFilter.Accepts in TryLink.
        /// </summary>
        private int linkLimit = 99;

        public List<SceneObject> FindNearby(Vector3 q, float r)
        {
            var s = q;
            var t = new List<SceneObject>();

            // Queries a square of side 2r centred on q, then keeps objects inside the circle by
            // squared distance. Example: r = 3 gives a 6 by 6 square and a cutoff of 9.
            var u = new AreaQuery(new Vector2(s.X, s.Y), 2 * r, 2 * r);

            var v = r * r;
            Query((Func<IEntity, bool>) (w =>
            {
                var x = (w.WorldPosition - s).LengthSquared();
                if (w is SceneObject && x < v)
                    t.Add(w as SceneObject);

                // Returning true keeps the query visiting every entity in the area.
                return true;
            }), ref u);

            return t;
        }

        public virtual bool CanAcceptItem(TrackMap q)                  => false;
        public virtual bool IsIdle()                                   => false;
        public virtual bool IsPersistent()                             => false;
        public virtual bool CanInteractWith(Worker q, SceneObject r)   => false;

        public virtual void ProcessAction(UpdateContext q, Worker r, SceneObject s = null)
        {
            if (!CanInteractWith(r, s))
                return;

            // Advances the countdown first. An idle countdown fires OnActionUpdated and starts,
            // and an expired one fires OnActionStarted and stops, so the next call starts a new
            // cycle.
            movement.ApplyState(q);

            if (!movement.IsRunning)
            {
                OnActionUpdated(q, r, s);
                movement.Start();
            }

            if (movement.IsExpired)
            {
                OnActionStarted(q, r, s);
                movement.Stop();
            }
        }

        public virtual void OnAttached(SceneObject q) { }

        public virtual void OnDetached(SceneObject q) { }

        public virtual void ResetMotion()
        {
            movement.Stop();
        }

        protected virtual void OnActionStarted(UpdateContext q, Worker r, SceneObject s) { }

        protected virtual void OnActionUpdated(UpdateContext q, Worker r, SceneObject s) { }

        [Browsable(false)]
        public virtual bool HasParentLink => IsLinkedParent(Parent);

        /// <summary>
        /// A parent counts as linked when it is non-null and not an IAffected.
        /// </summary>
        private bool IsLinkedParent(IMovable q) => !(q is IAffected) && q != null;

        #region Stuff

        public Kind GetLayer() => layer;

        /// <summary>
        /// Only a real change of layer removes the object from updateQueue and reapplies terrain.
        /// </summary>
        public void SetLayer(Kind q)
        {
            if (layer != q)
            {
                layer = q;
                updateQueue.Remove(this);
                ApplyTerrain();
            }
        }

        protected virtual void ApplyTerrain()
        {
            
        }

        public IGameHost GetPrimaryService()                   => GameContext.GetCurrent().GetScreenManager();

        protected ControllerManager GetSecondaryService()      => GameContext.GetCurrent().GetWorldState();
        public SoundManager GetTertiaryService()               => GameContext.GetCurrent().GetUserSession();

        protected float GetBaseScale()                         => 1f;

        #endregion

        protected void UpdateParentLink(IMovable q)
        {
            // Compares the link state for the new parent q with the state worked out from the
            // current Parent. Nothing happens unless they differ. A previous link means the parent
            // was removed; otherwise one was assigned. The parent hooks run only when Parent is
            // set or this object is an IChildHost.
            bool r = IsLinkedParent(q);
            bool s = HasParentLink;

            if (s != r)
            {
                OnLinkChanged(r);

                if (Parent != null || this is IChildHost)
                {
                    if (s)
                        OnParentRemoved(q);
                    else
                        OnParentAssigned(q);
                }
            }
        }

        protected virtual void OnLinkChanged(bool q) { }

        private bool hidden = false;
        private Kind layer;
        [Browsable(false)]
        public bool Hidden
        {
            get => hidden;
            protected set => hidden = value;
        }

        public virtual SceneObject FindSelectable()
        {
            // Returns this object only when it is selectable, and null otherwise.
            if (Selectable)
                return this;

            return null;
        }

        public virtual SceneObject FindSelectableRoot()
        {
            if (Selectable)
                return this;

            return null;
        }

        public virtual SceneObject PickAt(Vector3 q)         => FindSelectableRoot();

        public virtual bool TryLink(SceneObject q, bool r)
        {
            // Linking requires this object to be an IStatisticsFilter that accepts q within
            // linkLimit. With r false, q is moved under this object's parent. It returns true
            // whether or not the move happens.
            if (q != null && this is IStatisticsFilter filter && filter.Accepts(q, linkLimit))
            {
                if(!r) 
                   q.Parent = Parent;

                return true;
            }

            return false;
        }
        public virtual SceneObject ResolveLink(SceneObject q, bool r)
        {
            // Resolves to this object only when FindSelectable returns it.
            if (FindSelectable() == this)
                return this;

            return null;
        }
        public virtual bool CanLinkTo(SceneObject q)                => false;

        /// <summary>
        /// response to parent change
        /// </summary>
        protected virtual void OnParentAssigned(IMovable q) { }

        protected virtual void OnParentRemoved(IMovable q) { }

        public virtual void CaptureVertices(MeshBuilder q, Screens.TileMap r)
        {
            if (UsesVertexBuffer && GameContext.EnableExperiments)
            {
                // The offset is counted first in vertices and then turned into bytes. With 10
                // earlier vertices and an N-byte vertex it becomes 10·N.
                uploadOffset = q.GetVertices().Count();
                q.AddMesh(renderState.GetMesh(), TransformMatrix, false);
                // Keeps a copy of just this object's vertices so RestoreVertexData can write them
                // back later.
                vertexData = q.GetVertices().Skip(uploadOffset).ToArray();
                uploadOffset *= Marshal.SizeOf(typeof(ColoredVertex));
                lastSource = renderState.GetMesh();
                bufferHolder = r;
            }
        }

        /// <summary>
        /// Adds the mesh to the builder without recording an offset or a copy, so Add and Remove
        /// have no slice of their own to blank or restore from this call.
        /// </summary>
        public virtual void AppendVertices(MeshBuilder q)             
        {
            if (UsesVertexBuffer && GameContext.EnableExperiments)
            {
                q.AddMesh(renderState.GetMesh(), TransformMatrix, false);
            }
        }

        private void RestoreVertexData()
        {
            var q = bufferHolder?.GetPrimaryBatch()?.GetVertexBuffer();
            // Writes back only when the slice was blanked and a vertex buffer is reachable.
            if (bufferDirty && q != null)
            {
                q.SetData(uploadOffset, vertexData, 0, vertexData.Length, Marshal.SizeOf(typeof(ColoredVertex)));
                bufferDirty = false;
            }
        }

        private void ClearVertexData()
        {
            var q = bufferHolder?.GetPrimaryBatch()?.GetVertexBuffer();
            // Blanks only a live slice, writing as many transparent vertices as the saved copy
            // holds.
            if (!bufferDirty && q != null)
            {
                q.SetData(uploadOffset, blankVertices, 0, vertexData.Length, Marshal.SizeOf(typeof(ColoredVertex)));
                bufferDirty = true;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        protected void ShowTooltip(string q, string r = null)
        {
            // Plays the named sound at the object's position. A Creature passes its current tile,
            // while any other object passes its layer.
            if (ObjectLookup.TryCast<Creature, SceneObject>(this, out Creature s))
            {
                GameContext.GetCurrent().GetUserSession().PlaySoundByName(q, WorldPosition, s.CurrentTile, r);
            }
            else
            {
                GameContext.GetCurrent().GetUserSession().PlaySoundByName(q, WorldPosition, GetLayer(), r);
            }
        }
    }
}
