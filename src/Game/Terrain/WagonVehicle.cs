/*
 * Represents a wagon held by a worker or attached to another wagon, and draws a separate display
 * copy built from the source wagon's kind and level. Two senders keep peers in step: one carries
 * the source wagon and rebuilds the display copy on arrival, and the other carries the attached
 * wagon through SetAttachedPiece so the attachment bookkeeping runs on every peer. While the
 * object is unattached and a worker is its parent, Add takes its position and direction from the
 * worker's cached animation frame; with no worker parent it sits at zero. Apply calls
 * SetAwake(false) once no worker is the parent.
 */
namespace Game.Terrain {

    internal class WagonVehicle : global::Components.SceneObject, global::Protocols.ITrackPiece, global::Layout.IMovement, global::Scripting.IUpdatable {

        /// <summary>
        /// The source wagon; its kind and level shape the display copy, and TryConnect swaps it
        /// into another wagon's train.
        /// </summary>
        public global::Gameplay.WagonBase Piece;

        global::Gameplay.WagonBase displayPiece;

        protected global::Profiles.Sender AttachBinding;

        protected global::Profiles.Sender PhysicsBinding;

        /// <summary>
        /// Change this only through SetAttachedPiece, so that the AttachedParts lists stay
        /// consistent.
        /// </summary>
        global::Gameplay.WagonBase attachedPiece;

        public override bool IsSolid { get {
            return true;
        } }

        /// <summary>
        /// The blocked, locked, mass and offset accessors return fixed values, and their setters
        /// ignore the value they are given.
        /// </summary>
        public bool IsBlocked() {
            return false;
        }

        public void SetBlocked(bool value) {
        }

        public bool IsLocked() {
            return false;
        }

        public void ApplyState(bool value) {
        }

        public float GetMass() {
            return 1.6f;
        }

        public void SetMass(float value) {
        }

        public global::Microsoft.Xna.Framework.Vector3 GetOffset() {
            return global::Microsoft.Xna.Framework.Vector3.Zero;
        }

        public void SetOffset(global::Microsoft.Xna.Framework.Vector3 value) {
        }

        /// <summary>
        /// The track interface's position and direction map to Position2 and the velocity.
        /// </summary>
        global::Microsoft.Xna.Framework.Vector3 global::Protocols.ITrackPiece.Position { get { return this.Position2; } set { this.Position2 = value; } }

        global::Microsoft.Xna.Framework.Vector3 global::Protocols.ITrackPiece.Direction { get { return this.Velocity(); } set { this.SetVelocity(value); } }

        public override void Initialize() {
            base.Initialize();
            // Goes through the accessors rather than the field, so a received value also updates
            // AttachedParts and the pinned state.
            this.AttachBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Game.Terrain.WagonVehicle)context).GetAttachedPiece(), (context, value) => ((global::Game.Terrain.WagonVehicle)context).SetAttachedPiece(value), new global::System.Func<int, global::Scripting.Context>(this.FindById));
            // A received source wagon replaces Piece and then rebuilds the display copy from it.
            this.PhysicsBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Game.Terrain.WagonVehicle)context).Piece, (context, value) => {
                global::Game.Terrain.WagonVehicle vehicle = (global::Game.Terrain.WagonVehicle)context;
                vehicle.Piece = value;
                vehicle.CreateDisplayPiece();
            }, new global::System.Func<int, global::Scripting.Context>(this.FindById));
        }

        public override void Serialize(ref global::Callbacks.LqBuffer buffer) {
            buffer.PushAll(this.AttachBinding, this.PhysicsBinding, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (global::Profiles.Sender)Slot);
        }

        public WagonVehicle(global::Gameplay.WagonBase piece)
            : base(false, global::Callbacks.Priority.Medium, global::Scripting.Switch.On) {
            this.Piece = piece;
            this.CreateDisplayPiece();
        }

        /// <summary>
        /// Returns false at once if the other wagon has no train; otherwise it returns whatever
        /// SwapWagons reports for exchanging that wagon with Piece.
        /// </summary>
        public virtual bool TryConnect(global::Gameplay.WagonBase other) {
            if (other.GetTrain() == null)
                return false;
            return other.GetTrain().SwapWagons(other, this.Piece);
        }

        void CreateDisplayPiece() {
            // With no source wagon nothing is built, and any earlier display copy is kept.
            if (this.Piece == null)
                return;
            this.displayPiece = global::Gameplay.WagonBase.Create(this.Piece.GetKind());
            this.displayPiece.SetLevel(this.Piece.GetLevel());
            this.displayPiece.Parent = this;
            this.renderState = this.displayPiece.RenderState;
        }

        public global::Scripting.Layer Layer() {
            return global::Scripting.Layer.Front;
        }

        public void Apply(global::Statistics.UpdateContext context) {
            if (!(this.Parent is global::Gameplay.Worker))
                this.SetAwake(false);
        }

        public override void Remove(global::Interop2.FrameContext frameContext) {
            // The display copy is removed only while a worker is the parent.
            if (this.displayPiece != null && this.Parent is global::Gameplay.Worker)
                this.displayPiece.Remove(frameContext);
        }

        public global::Gameplay.WagonBase GetAttachedPiece() {
            return this.attachedPiece;
        }

        public void SetAttachedPiece(global::Gameplay.WagonBase piece) {
            // Setting the same wagon again does nothing, so the state reset below is also skipped.
            if (piece == this.attachedPiece)
                return;
            // Moves this object between AttachedParts lists: switching from wagon A to wagon B
            // removes it from A's list and adds it to B's, and clearing only removes it from the
            // old list.
            if (piece == null && this.attachedPiece != null)
                this.attachedPiece.AttachedParts.Remove(this);
            else if (piece != null)
                if (this.attachedPiece == null)
                    piece.AttachedParts.Add(this);
                else if (this.attachedPiece != piece) {
                    this.attachedPiece.AttachedParts.Remove(this);
                    piece.AttachedParts.Add(this);
                }
            this.attachedPiece = piece;
            // When attached, the wagon plays Idle and this object uses its local matrix and is
            // pinned; when detached, its position and velocity reset to zero.
            if (this.GetAttachedPiece() != null) {
                this.GetAttachedPiece().RenderState.Play(global::Contracts.AnimationData.Type.Idle);
                this.useLocalMatrix = true;
                this.Pinned = true;
                base.HasPendingOverride = false;
            } else {
                this.useLocalMatrix = false;
                base.HasPendingOverride = false;
                this.Pinned = false;
                this.Position2 = global::Microsoft.Xna.Framework.Vector3.Zero;
                this.SetVelocity(global::Microsoft.Xna.Framework.Vector3.Zero);
            }
            this.AttachBinding.Remove(this);
        }

        public override void Add(global::Interop2.FrameContext frameContext) {
            // On each Add, the display copy takes this object's pinned and pending-override flags.
            if (this.displayPiece != null) {
                this.displayPiece.Pinned = this.Pinned;
                this.displayPiece.HasPendingOverride = this.HasPendingOverride;
            }
            if (this.displayPiece != null && !this.useLocalMatrix) {
                global::Gameplay.Worker worker;
                if (global::Support.ObjectLookup.TryCast<global::Gameplay.Worker, global::Scripting.IMovable>(this.Parent, out worker)) {
                    global::Effects.Quad<global::Effects.CountdownSnapshot<float, float, float>[], float[], float[], float[]> offsets;
                    // If no cache entry matches the worker id, its animation type and the "Wagon"
                    // key, the position and velocity are left unchanged.
                    if (global::Protocols.GameContext.GetCurrent().GetScreenManager().GetAnimationCache().TryGetEntry(worker.GetWorkerId(), worker.RenderState.GetAnimationType(), "Wagon", out offsets)) {
                        int frame = worker.RenderState.GetFrame();
                        // Each array is indexed by the worker's current frame: at frame 4 the
                        // position is (Second[4], Third[4], Fourth[4]), and the velocity's Z is
                        // the negated Third value of First[4].
                        this.Position2 = new global::Microsoft.Xna.Framework.Vector3(offsets.Second[frame], offsets.Third[frame], offsets.Fourth[frame]);
                        this.SetVelocity(new global::Microsoft.Xna.Framework.Vector3(0f, 0f, -offsets.First[frame].Third));
                    }
                } else {
                    this.Position2 = global::Microsoft.Xna.Framework.Vector3.Zero;
                    this.SetVelocity(global::Microsoft.Xna.Framework.Vector3.Zero);
                }
            }
        }

        public override void Destroy() {
            // Detaching first removes this object from the attached wagon's AttachedParts list
            // before the base teardown runs.
            this.SetAttachedPiece(null);
            base.Destroy();
        }

    }

}
