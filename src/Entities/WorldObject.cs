/*
 * Models one grid tile of the world as a scene node: its cell, a per-axis offset, a stage from 0
 * to MaxStage, a kind that picks the layer model, visibility and lock flags, and up to two
 * occupants. Initialize builds a notifier for every change-tracked property, and each setter
 * reports to its notifier only when the value really changes. Moving the tile or changing its
 * stage marks the stage transform dirty, and UpdateStageTransform rebuilds it lazily when
 * Remove(FrameContext) draws the layer. DrawFaces and DrawWall emit the tile's top and walls into
 * a MeshBuilder, using the elevation, opacity and shade that each subclass supplies.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Screens;
using Scripting;
using Statistics;
namespace Entities {
    public abstract class WorldObject : SceneNode, IAffected, IStatisticsRecorder {
        protected Sender offsetXNotifier;
        protected Sender offsetYNotifier;
        protected Sender positionNotifier;
        protected Sender kindNotifier;
        protected Sender lockNotifier;
        protected Sender hiddenNotifier;
        protected Sender visibleNotifier;
        protected Sender stageNotifier;

        protected const int MaxStage = 4;
        /// <summary>
        /// Height of one stage; at MaxStage the layer is 4 × 0.14 = 0.56 tall.
        /// </summary>
        protected const float StageHeight = 0.14f;
        protected int stage;

        /// <summary>
        /// Starts true so the first draw builds the stage transform.
        /// </summary>
        private bool stageMatrixDirty=true;

        [System.ComponentModel.Browsable(false)]
        public MeshNode Model;
        /// <summary>
        /// Shared by all tiles and created when the class is first initialized, through the current
        /// game context's screen manager.
        /// </summary>
        private static MeshNode snowModel=GameContext.GetCurrent().GetScreenManager().CreateAsset("Snow", AnimationData.Type.Idle);
        private static MeshNode spaceDustModel=GameContext.GetCurrent().GetScreenManager().CreateAsset("SpaceDust", AnimationData.Type.Idle);
        private Matrix stageTransform;
        private bool highlighted;
        private int offsetX;
        private int offsetY;
        private bool selected;
        /// <summary>
        /// New tiles start hidden and locked.
        /// </summary>
        private bool hidden=true;
        private bool locked=true;

        public string Label;
        private GridPoint2 gridPosition=(GridPoint2)PairFactory.Create<int, int>(0, 0);
        private bool attached;
        private Kind kind;
        private SceneObject occupant;
        private SceneObject secondaryOccupant;
        private bool active=true;

        public abstract WorldObject Clone(GridPoint2? position=null);
        public abstract bool CanEnter(SceneObject visitor);
        protected internal abstract float Opacity();
        public abstract RenderQuality Kind();
        protected internal abstract Color ShadeAt(float height);
        public abstract float Elevation();
        public abstract Color TintColor();

        public override void Initialize() {
            base.Initialize();
            // Each notifier reads and writes through the public accessors, so a value written back
            // runs the same clamping and change checks as a local set; offsetY travels as a short,
            // and kind and stage travel as bytes.
            offsetXNotifier=LqFactory.Create<int>(Priority.High, context => (context as WorldObject).GetOffsetX(), (context, value) => (context as WorldObject).SetOffsetX(value));
            offsetYNotifier=LqFactory.Create<short>(Priority.High, context => (short)(context as WorldObject).GetOffsetY(), (context, value) => (context as WorldObject).SetOffsetY(value));
            positionNotifier=LqFactory.Create<ShortPoint>(Priority.High, context => new ShortPoint((context as WorldObject).Position3), (context, value) => (context as WorldObject).Position3=new GridPoint2(value));
            kindNotifier=LqFactory.Create<byte>(Priority.High, context => (byte)(context as WorldObject).GetKind(), (context, value) => (context as WorldObject).SetKind((Contracts.Kind)value));
            lockNotifier=LqFactory.Create<bool>(Priority.High, context => (context as WorldObject).Locked, (context, value) => (context as WorldObject).Locked=value);
            hiddenNotifier=LqFactory.Create<bool>(Priority.High, context => (context as WorldObject).Hidden, (context, value) => (context as WorldObject).Hidden=value);
            visibleNotifier=LqFactory.Create<bool>(Priority.High, context => (context as WorldObject).IsHighlighted, (context, value) => (context as WorldObject).IsHighlighted=value);
            stageNotifier=LqFactory.Create<byte>(Priority.High, context => (byte)(context as WorldObject).GetStage(), (context, value) => (context as WorldObject).SetStage(value));
        }

        public WorldObject(Kind initialKind, GridPoint2 position) : base(Switch.On) {
            this.SetKind(initialKind);
            // Option0 is the kind it already has, where SetKind calls no ApplyModel.
            if(initialKind==Contracts.Kind.Option0)
                this.ApplyModel();
            // Position3 ignores a value equal to the current cell, so a tile placed at (0,0) sends
            // no position change.
            Position3=position;
            this.SetActive(true);
        }

        public override void SetEnabled(bool enabled) {
            // Forces the stage transform to be rebuilt from TransformMatrix on the next draw.
            stageMatrixDirty=true;
            base.SetEnabled(enabled);
        }

        public bool CanRecord(SceneObject target) {
            // Answers from the flag that Record last set; the target itself is not looked at.
            return attached;
        }

        public void Record(SceneObject target) {
            // Recording a null target clears the flag.
            attached=target!=null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetStage() {
            return stage;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStage(int value) {
            // Out-of-range values are clamped, so 7 becomes 4 and -2 becomes 0; only a real change
            // stores the value, marks the transform dirty and notifies.
            if(value<0)
                value=0;
            else if(value>MaxStage)
                value=MaxStage;

            if(value!=stage) {
                stage=value;
                stageMatrixDirty=true;
                stageNotifier.Remove(this);
            }
        }

        /// <summary>
        /// Builds an occupant through CreateOccupant if there is none, then reparents it to this
        /// tile and adds each current child again.
        /// </summary>
        public void Attach() {
            if(Occupant==null)
                Occupant=CreateOccupant();

            if(Occupant!=null) {
                SceneObject current=Occupant;
                // The occupant is detached, moved to the origin and parented here, so it sits at
                // this tile's own origin.
                current.Parent=null;
                current.Position2=Vector3.Zero;
                current.Parent=this;
                this.AddChild(current);
            }

            foreach(IMovable child in Children) {
                this.AddChild(child as Context);
            }
        }

        public void EnsureOccupant() {
            if(Occupant==null)
                Occupant=CreateOccupant();
        }

        /// <summary>
        /// The base tile has no occupant, so Attach and EnsureOccupant leave Occupant null unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual SceneObject CreateOccupant() {
            return null;
        }

        public bool IsSpecial() {
            // True for block objects and for kinds that the biome helpers treat as space-like.
            return this is BlockObject||BiomeExtensions.IsSpaceLike(GetKind());
        }

        public virtual float GetSpeedMultiplier() {
            // Deeper stages slow movement on Option3 and Option5: at stage 2 these give 1/(1+4.8)
            // ≈ 0.17 and 1/(1+1.6) ≈ 0.38. Every other kind, and any stage-0 tile, gets 0.85.
            if(stage>0) {
                if(GetKind()==Contracts.Kind.Option3)
                    return 1/(1+2.4f*stage);
                else if(GetKind()==Contracts.Kind.Option5)
                    return 1/(1+0.8f*stage);
            }

            return 0.85f;
        }

        protected virtual void DrawEdges(MeshBuilder builder, Vector3 corner00, Vector3 corner10, Vector3 corner11, Vector3 corner01, FlagSet flags, int index) {}

        public virtual bool IsValidNeighbor(MaterialBlock block) {
            return false;
        }

        public bool HasSecondaryObject() {
            return SecondaryOccupant!=null;
        }

        public bool HasMainObject() {
            return Occupant!=null;
        }
        public virtual float GetTotalHeight() {
            float height=Elevation();
            SceneObject decoration=Decoration;
            if(decoration!=null) {
                // Decoration height counts only for a fully mined ObjectProperty or a lit Torch;
                // other decorations leave the elevation alone.
                if(decoration is ObjectProperty&&((ObjectProperty)decoration).IsFullyMined)
                    height+=decoration.RenderState.GetHeight();
                else if(decoration is Torch&&((Torch)decoration).IsLit())
                    height+=decoration.RenderState.GetHeight();
            }

            return height;
        }
        protected internal virtual Color GetTint() {
            // A decoration's tint override wins; with no decoration, render state or override, the
            // tile is white.
            if(Decoration!=null&&Decoration!=null&&Decoration!=null)
                if(Decoration.RenderState!=null)
                    if(Decoration.RenderState.TintOverride!=null)
                        return Decoration.RenderState.TintOverride.Value;

            return Color.White;
        }

        protected Color GetTintColor() {
            return this.GetTint();
        }

        public virtual void DrawFaces(MeshBuilder builder, bool drawLeft, bool drawFront, bool drawTop, FlagSet flags, int index) {
            // The top quad lies flat at the elevation over the cell, shifted by the offsets: cell
            // (2,3) with no offset spans (2,3) to (3,4).
            int x=Position3.X;
            int y=Position3.Y;
            float elevation=Elevation();
            Vector3 corner00=new Vector3(GetOffsetX()+x*1, GetOffsetY()+y*1, elevation);
            Vector3 corner10=new Vector3(GetOffsetX()+(x+1)*1, GetOffsetY()+y*1, elevation);
            Vector3 corner11=new Vector3(GetOffsetX()+(x+1)*1, GetOffsetY()+(y+1)*1, elevation);
            Vector3 corner01=new Vector3(GetOffsetX()+x*1, GetOffsetY()+(y+1)*1, elevation);
            if(drawTop)
                builder.AddQuad(corner00, corner01, corner11, corner10, GetTintColor());

            // The left wall runs along the cell's low-X edge and the front wall along its low-Y
            // edge; DrawEdges comes last and does nothing in the base class.
            if(drawLeft)
                this.DrawWall(builder, corner01, corner00);

            if(drawFront)
                this.DrawWall(builder, corner00, corner10);

            this.DrawEdges(builder, corner00, corner10, corner11, corner01, flags, index);
        }

        /// <summary>
        /// Drops a wall from the edge start–end down to baseZ. When Opacity() is positive and the
        /// top is above it, the wall is split at that level: a recursive call draws the part from
        /// the opacity level down to -1, shaded at that level, and this call draws only the part
        /// above. With a top of 2 and an opacity of 0.5, that gives 0.5 down to -1 plus 2 down to
        /// 0.5.
        /// </summary>
        protected void DrawWall(MeshBuilder builder, Vector3 start, Vector3 end, float baseZ=-1f) {
            Vector3 startBase=new Vector3(start.X, start.Y, baseZ);
            Vector3 endBase=new Vector3(end.X, end.Y, baseZ);
            Color shade=this.ShadeAt(start.Z);
            if(Opacity()>0&&start.Z>Opacity()) {
                startBase.Z=Opacity();
                endBase.Z=Opacity();
                this.DrawWall(builder, startBase, endBase);
            }

            // The vertex order is reversed when the top is not above the base.
            if(baseZ<start.Z)
                builder.AddQuad(start, end, endBase, startBase, shade);
            else
                builder.AddQuad(start, startBase, endBase, end, shade);
        }

        public override void Destroy() {
            base.Destroy();
            // Iterates a copy so children can leave the collection while each one is destroyed.
            foreach(IMovable child in Children.ToArray()) {
                (child as Context).Destroy(false);
            }
        }

        public void Highlight() {
            // Highlighting only turns on; the setter is private, so nothing in this class clears
            // it, and the notifier hears of it once.
            if(IsHighlighted)
                return;

            IsHighlighted=true;
            visibleNotifier.Remove(this);
        }

        public void Add(FrameContext frame) {}

        public virtual void Remove(FrameContext frame) {
            // Bare tiles draw no layer model; tiles out of view are left to the renderer's culling.
            if(stage>0) {
                this.UpdateStageTransform();
                Model.Draw(stageTransform, frame.Input2, Permissions.Option8);
            }
        }

        public virtual bool Decay() {
            // Takes off one stage and reports whether there was one to remove; a stage-0 tile is
            // left alone and returns false.
            if(GetStage()>0) {
                int currentStage=GetStage();
                this.SetStage(currentStage-1);
                return true;
            } else
                return false;
        }

        public virtual bool IsStatic() {
            return false;
        }
        public virtual void IncrementStage() {}
        [System.ComponentModel.Browsable(false)]
        public float Height {
            get {
                // Stage 3 gives 3 × 0.14 = 0.42.
                return stage*StageHeight;
            }
        }

        private void UpdateStageTransform() {
            // The transform is rebuilt only after a move, a stage change or SetEnabled has marked
            // it dirty.
            if(stageMatrixDirty) {
                stageMatrixDirty=false;
                // The layer model is stretched to twice the stage height in Z, for example 0.56 at
                // stage 2, then placed by the tile's own transform.
                Matrix scale=Matrix.CreateScale(1.0001f, 1.0001f, 2*Height);
                stageTransform=scale*TransformMatrix;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsSolid {
            get {
                return false;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public BoundingBox GetBounds() {
                // Only the box's two corners are carried through the tile's transform.
                BoundingBox bounds=Model.GetBounds();
                return new BoundingBox(Vector3.Transform(bounds.Min, TransformMatrix), Vector3.Transform(bounds.Max, TransformMatrix));
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsHighlighted {
            get {
                return highlighted;
            }
            private set {
                highlighted=value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsSelected {
            get {
                return selected;
            }
            set {
                selected=value;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetOffsetX() {
            return offsetX;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffsetX(int value) {
            if(offsetX!=value) {
                offsetX=value;
                // Changing an offset refreshes the stored scene position, marks the stage
                // transform dirty, notifies and invalidates the node matrix; SetOffsetY follows
                // the same steps.
                this.position=Position2;
                stageMatrixDirty=true;
                offsetXNotifier.Remove(this);
                this.InvalidateMatrix();
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetOffsetY() {
            return offsetY;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffsetY(int value) {
            if(offsetY!=value) {
                offsetY=value;
                this.position=Position2;
                stageMatrixDirty=true;
                offsetYNotifier.Remove(this);
                this.InvalidateMatrix();
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool Hidden {
            get {
                return hidden;
            }
            set {
                if(hidden!=value) {
                    // Showing a tile (false) also unlocks it, since the lock is ANDed with the new
                    // value; hiding leaves the lock as it was.
                    Locked&=value;
                    hidden=value;
                    hiddenNotifier.Remove(this);
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool Locked {
            get {
                return locked;
            }
            set {
                if(value!=locked) {
                    // The notifier is told before the field changes.
                    lockNotifier.Remove(this);
                    locked=value;
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public GridPoint2 Position3 {
            get {
                return gridPosition;
            }
            set {
                // Unchanged cells and any cell with X equal to -1 are ignored.
                if(!gridPosition.Equals(value)&&value.X!=-1) {
                    gridPosition=value;
                    this.position=Position2;
                    stageMatrixDirty=true;
                    positionNotifier.Remove(this);
                    this.InvalidateMatrix();
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public GridPoint2 WorldPosition2 {
            get {
                // Cell plus offset: cell (2,3) with offset (10,0) gives (12,3).
                return (GridPoint2)PairFactory.Create<int, int>(gridPosition.X+GetOffsetX(), gridPosition.Y+GetOffsetY());
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override Vector3 Position2 {
            get {
                // Centre of the cell plus the offsets, at the tile's elevation: cell (2,3) with no
                // offset gives (2.5, 3.5).
                return new Vector3(Position3.X+0.5f+GetOffsetX(), Position3.Y+0.5f+GetOffsetY(), Elevation());
            }
            set {
                // The offsets are removed and the result floored to the containing cell, so 2.5
                // with no offset goes to 2.
                Position3=new GridPoint2((int)Math.Floor(value.X-GetOffsetX()), (int)Math.Floor(value.Y-GetOffsetY()));
                this.InvalidateMatrix();
            }
        }
        public override void Stop() {
            // Stacks the children upward from local zero, each resting on the summed CurrentScale
            // of those before it: with scales 1 and 0.5, the first sits at 0, the second at 1 and
            // a third at 1.5.
            float height=0f;
            foreach(SceneObject child in this.GetChildren<SceneObject>()) {
                child.Position2=new Vector3(0f, 0f, height);
                height+=child.CurrentScale;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetActive() {
            return active;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetActive(bool value) {
            active=value;
        }

        protected virtual void ApplyModel() {
            // Option5 tiles get the space dust model; every other kind gets snow.
            if(GetKind()==Contracts.Kind.Option5)
                Model=spaceDustModel;
            else
                Model=snowModel;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Kind GetKind() {
            return kind;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetKind(Kind value) {
            // Only a real change notifies and reapplies the model, which in a subclass can also
            // reset the stage.
            if(kind!=value) {
                kind=value;
                kindNotifier.Remove(this);
                this.ApplyModel();
            }
        }

        [System.ComponentModel.Browsable(false)]
        public SceneObject Occupant {
            get {
                return occupant;
            }
            set {
                occupant=value;
            }
        }

        /// <summary>
        /// The thing standing on this ground (its occupant), or null.
        /// </summary>
        public SceneObject GetParent() {
            return occupant;
        }

        [System.ComponentModel.Browsable(false)]
        public SceneObject SecondaryOccupant {
            get {
                return secondaryOccupant;
            }
            set {
                secondaryOccupant=value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public IMovable Child {
            get {
                if(Children.Count>0)
                    return Children[0];
                else
                    return null;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public SceneObject Decoration {
            get {
                return this.FindChild<SceneObject>();
            }
        }
    }
}
