/*
 * Represents one grid tile of track with two ends, each chosen from four directions. Every change
 * of ends, whether it comes from a caller, from UnpackEnds or from a replicated byte, goes through
 * ConnectEnds, which picks the straight or curve model and sets the Z rotation. Initialize builds
 * the senders that replicate ends, fixed, selectable, disabled and parent state; their handlers
 * can refuse an incoming value on the local authority. Neighbour queries turn WorldPosition into a
 * tile and look it up in a TrackMap. Parent, terrain and rail changes set needsRefresh so that the
 * next Add reloads the models.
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
using Entities;
using Gameplay;
using Interop2;
using Layout;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;
using Wagons;

namespace Game.Terrain
{
    public class TrackPiece : SceneObject, IStatisticsFilter, IShopReceiver, IEntityMover, IAnimatable, Scripting.IUpdatable, IRenderVisitor, IResettable
    {
        /// <summary>
        /// Byte-backed so PackEnds can store both ends in one byte; the values are Left 0, Right 1,
        /// Up 2, Down 3.
        /// </summary>
        public enum Direction : byte {Left, Right, Up, Down};
        private Sender stateSignal;
        private Sender isFixedSignal;
        protected Sender activeSignal;
        private Sender disabledSignal;
        private ModelAsset straightModel;
        private ModelAsset curveModel;
        public bool suppressDraw;
        /// <summary>
        /// Set in Add from the selection info at this piece's world position.
        /// </summary>
        private Kind tintColor;
        private Train connectedRail;
        private Direction startDirection;
        private Direction endDirection;
        private bool isFixed;
        private bool selectable;
        private bool usesSpaceVariant;
        private bool isPreview;
        private bool isDisabled;
        /// <summary>
        /// Numeric part of the loaded model name: 1 with no rail, or the rail's path id plus 2 once
        /// TryPlaceRail attaches one.
        /// </summary>
        private int modelLevel = 1;
        /// <summary>
        /// Starts true so the first Add call loads the models for this piece's layer and level.
        /// </summary>
        public bool needsRefresh = true;

        /// <summary>
        /// Pushes this class's four senders together with the inherited notifiers and the slot
        /// sender into the buffer.
        /// </summary>
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(stateSignal, isFixedSignal, activeSignal, disabledSignal, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        [Browsable(false)]
        public Sender StateSignal
        {
            get
            {
                return stateSignal;
            }
        }

        public bool IsEnabled()
        {
            return !IsDisabled;
        }

        [Browsable(false)]
        public Kind TintColor
        {
            get
            {
                return tintColor;
            }
            private set
            {
                tintColor = value;
            }
        }

        /// <summary>
        /// A piece can be moved only while it is both attached to a rail and fixed.
        /// </summary>
        [Browsable(false)]
        public override bool IsMovable
        {
            get
            {
                return ConnectedRail != null && IsFixed;
            }
        }

        [Browsable(false)]
        public Train ConnectedRail
        {
            get
            {
                return connectedRail;
            }
            private set
            {
                connectedRail = value;
            }
        }

        public Pair<Direction, Direction> GetEnds()
        {
            return PairFactory.Create<Direction, Direction>(StartDirection, EndDirection);
        }

        /// <summary>
        /// Goes through ConnectEnds rather than the private setters, so the rotation, the model and
        /// the state sender all follow the new ends.
        /// </summary>
        public void SetEnds(Pair<Direction, Direction> ends)
        {
            ConnectEnds(ends.First, ends.Second);
        }

        [Browsable(false)]
        public Direction StartDirection
        {
            get
            {
                return startDirection;
            }
            private set
            {
                startDirection = value;
            }
        }

        [Browsable(false)]
        public Direction EndDirection
        {
            get
            {
                return endDirection;
            }
            private set
            {
                endDirection = value;
            }
        }

        [Browsable(false)]
        public bool IsFixed
        {
            get
            {
                return isFixed;
            }
            // The sender is touched only on a real change, so setting the same value again does
            // nothing.
            set
            {
                if (isFixed != value)
                {
                    isFixed = value;
                    isFixedSignal.Remove(this);
                }
            }
        }

        [Browsable(false)]
        public override bool Selectable
        {
            // True only when the flag is set, the piece is not disabled, and it either has no rail
            // or is an unfixed preview piece.
            get
            {
                return selectable && !IsDisabled && (ConnectedRail == null || !IsFixed && IsPreview);
            }
            set
            {
                if (selectable != value)
                {
                    selectable = value;
                    activeSignal.Remove(this);
                }
            }
        }

        /// <summary>
        /// With suppressDraw set, the base removal is skipped.
        /// </summary>
        public override void Remove(FrameContext frame)
        {
            if (!suppressDraw)
            {
                base.Remove(frame);
            }
        }

        [Browsable(false)]
        public bool UsesSpaceVariant
        {
            get
            {
                return usesSpaceVariant;
            }
            // Reloads only the level-1 models, using the "_space" suffix when enabled; a later
            // RefreshModels loads its own names based on modelLevel and layer.
            set
            {
                if (usesSpaceVariant != value)
                {
                    usesSpaceVariant = value;
                    string suffix = usesSpaceVariant ? "_space" : "";
                    straightModel = GetPrimaryService().LoadModel("Track_1_straight" + suffix);
                    curveModel = GetPrimaryService().LoadModel("Track_1_curve" + suffix);
                }
            }
        }

        public override bool HasPendingOverride
        { get {
            // Always false while any of the seven Craft animation types is playing; otherwise it
            // needs the base value and either no rail or preview mode. The setter passes the value
            // straight to the base.
            return RenderState.GetAnimationType() != AnimationData.Type.Craft && RenderState.GetAnimationType() != AnimationData.Type.Craft1 && RenderState.GetAnimationType() != AnimationData.Type.Craft2 && RenderState.GetAnimationType() != AnimationData.Type.Craft2A && RenderState.GetAnimationType() != AnimationData.Type.Craft2B && RenderState.GetAnimationType() != AnimationData.Type.Craft3A && RenderState.GetAnimationType() != AnimationData.Type.Craft3B && (base.HasPendingOverride && (ConnectedRail == null || IsPreview));
        }

        set
        {
            base.HasPendingOverride = value;
        } }

        /// <summary>
        /// Start goes in the low four bits and end in the high four, so Left to Right packs as 0 +
        /// (1 &lt;&lt; 4) = 16 and Up to Down as 2 + 48 = 50.
        /// </summary>
        public byte PackEnds()
        {
            return (byte)((byte)StartDirection + ((byte)EndDirection << 4));
        }

        /// <summary>
        /// Reverses PackEnds, e.g. 16 gives start Left (16 &amp; 15 = 0) and end Right (16 &gt;&gt;
        /// 4 &amp; 15 = 1), then calls ConnectEnds to update rotation and model.
        /// </summary>
        public void UnpackEnds(byte value)
        {
            StartDirection = (Direction)(value & 15);
            EndDirection = (Direction)(value >> 4 & 15);
            ConnectEnds(StartDirection, EndDirection);
        }

        public TrackPiece() : this(false, false)
        {
        }

        /// <summary>
        /// Handler for the replicated ends byte. A byte equal to the current packing is ignored. A
        /// disabled piece, or one whose rail auto-reverses, may not change on the local authority
        /// outside replay, and its sender is reset. Everywhere else the byte is applied through
        /// UnpackEnds.
        /// </summary>
        private void ApplyReplicatedEnds(byte value)
        {
            if (value == PackEnds())
            {
                return;
            }
            if (IsDisabled || (ConnectedRail != null && ConnectedRail.autoReverse))
            {
                if (IsLocalAuthority && !IsReplayed)
                {
                    // Only reachable for a disabled piece, since the outer test allows a
                    // non-auto-reversing rail only when IsDisabled is set. A preview piece then
                    // keeps its own start and takes only the incoming end, as long as that end
                    // differs from the start.
                    if (IsPreview && ConnectedRail != null && !ConnectedRail.autoReverse)
                    {
                        Direction toDir = (Direction)(value >> 4 & 15);
                        if (toDir != StartDirection)
                        {
                            EndDirection = toDir;
                            ConnectEnds(StartDirection, EndDirection);
                            return;
                        }
                    }
                    stateSignal.Reset();
                    return;
                }
            }
            UnpackEnds(value);
        }

        /// <summary>
        /// Handler for a replicated parent. On the authority, a piece that is not selectable, or
        /// whose rail auto-reverses, refuses to be reparented, and the world reference is reset.
        /// A piece read in from a stream (remote, as while a save game loads) takes its parent.
        /// </summary>
        private void ApplyReplicatedParent(Context value)
        {
            if (value == Parent as Context)
            {
                return;
            }
            // The refusal applies only to a local, non-replayed, non-remote piece; other pieces
            // fall through and take the parent.
            if (IsLocalAuthority && !IsReplayed && !IsRemote())
            {
                if (!Selectable || (ConnectedRail?.autoReverse ?? false))
                {
                    worldNotifier.Reset();
                    return;
                }
            }
            Parent = (IMovable)value;
        }

        /// <summary>
        /// The base must initialise first, and the inherited z and world notifiers are released
        /// before they are replaced below.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            zNotifier.TryRelease();
            worldNotifier.TryRelease();
            isFixedSignal = LqFactory.Create<bool>(Priority.Medium, new ValueFactory<bool>(q => ((TrackPiece)q).IsFixed), new ItemHandler<bool>((q, value) => ((TrackPiece)q).IsFixed = value));
            // Incoming rotation values are ignored, so the rotation on the receiving side still
            // comes from the ends through ConnectEnds.
            zNotifier = LqFactory.Create<float>(Priority.Medium, new ValueFactory<float>(q => ((TrackPiece)q).rotation.Z), new ItemHandler<float>((q, value) => { }));
            activeSignal = LqFactory.Create<bool>(Priority.Medium, new ValueFactory<bool>(q => ((TrackPiece)q).selectable), new ItemHandler<bool>((q, value) => ((TrackPiece)q).selectable = value));
            // This is the only sender here built with High priority; the others use Medium.
            disabledSignal = LqFactory.Create<bool>(Priority.High, new ValueFactory<bool>(q => ((TrackPiece)q).IsDisabled), new ItemHandler<bool>((q, value) => ((TrackPiece)q).IsDisabled = value));
            // Carries the single byte from PackEnds, and incoming bytes go to ApplyReplicatedEnds
            // instead of straight to the setters.
            stateSignal = LqFactory.Create<byte>(Priority.Medium, new ValueFactory<byte>(q => ((TrackPiece)q).PackEnds()), new ItemHandler<byte>((q, value) => ((TrackPiece)q).ApplyReplicatedEnds(value)));
            // Resolves the parent by id through FindById, and changes go through
            // ApplyReplicatedParent, which may veto them.
            worldNotifier = NetSerializers.CreateSender<Context>(Priority.Medium, new ValueFactory<Context>(q => ((TrackPiece)q).Parent as Context), new ItemHandler<Context>((q, value) => ((TrackPiece)q).ApplyReplicatedParent(value)), new Func<int, Context>(FindById));
        }

        /// <summary>
        /// A new piece starts as a straight Left-to-Right level-1 track; a fixed piece starts not
        /// selectable and a loose one selectable.
        /// </summary>
        public TrackPiece(bool fixedInPlace = false, bool connToCraft = false) : base(false, Priority.Medium, Switch.On)
        {
            straightModel = GetPrimaryService().LoadModel("Track_1_straight");
            curveModel = GetPrimaryService().LoadModel("Track_1_curve");
            this.UseStraightModel();
            StartDirection = Direction.Left;
            EndDirection = Direction.Right;
            IsFixed = fixedInPlace;
            Selectable = !fixedInPlace;
        }

        protected override void OnParentChanged(IMovable value)
        {
            // The checks below run after the base handler, so Parent is read as it stands once
            // that handler returns.
            base.OnParentChanged(value);
            if (Parent is WagonBase && value is Worker && !IsReplayed)
            {
                GetTertiaryService().PlaySoundByName("sfx_rail_pickup", WorldPosition, ((WagonBase)Parent).GetLayer(), null);
            }
            // Only the authority copies the layer from the new parent; a BridgeSupport parent is
            // checked last, so its layer wins if both casts succeed.
            if (IsLocalAuthority)
            {
                WorldObject worldObject;
                if (ObjectLookup.TryCast<WorldObject, IMovable>(value, out worldObject))
                {
                    base.SetLayer(worldObject.GetKind());
                }
                BridgeSupport bridge;
                if (ObjectLookup.TryCast<BridgeSupport, IMovable>(value, out bridge))
                {
                    base.SetLayer(bridge.GetLayer());
                }
            }
            // The layer may have changed, so the next Add reloads the models.
            needsRefresh = true;
        }

        protected override void OnLinkChanged(bool value)
        {
            base.OnLinkChanged(value);
            // When the link drops, both models go back to idle, and ConnectEnds restores the
            // rotation and model that Add flattened while the link was up.
            if (!value)
            {
                straightModel.Play(AnimationData.Type.Idle);
                curveModel.Play(AnimationData.Type.Idle);
                ConnectEnds(this.StartDirection, this.EndDirection);
                return;
            }
            renderState = straightModel;
            // A grounded physics-body parent also stops this piece's velocity.
            if (Parent is PhysicsBody && (Parent as PhysicsBody).IsOnGround())
            {
                SetVelocity(Vector3.Zero);
            }
        }

        public void SetRecursing(bool value)
        {
            if (value != IsPreview)
            {
                IsPreview = value;
            }
        }

        /// <summary>
        /// Returns true only when the rail actually changes. While disabled, clearing the rail is
        /// refused. For example, a train with path id 0 gives modelLevel 2, so the next refresh
        /// loads the "Track_2_" models.
        /// </summary>
        public bool TryPlaceRail(Train train, bool playSound = false)
        {
            if (ConnectedRail != train)
            {
                if (IsDisabled && train == null)
                {
                    return false;
                }
                modelLevel = train != null ? train.GetPathId() + 2 : 1;
                ConnectedRail = train;
                needsRefresh = true;
                if (playSound)
                {
                    ShowTooltip("sfx_rail_place", null);
                }
                return true;
            }
            return false;
        }

        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();
            needsRefresh = true;
        }

        /// <summary>
        /// Clears needsRefresh first, then takes the layer, resolved through a WorldObject parent,
        /// and loads e.g. "Track_" + 2 + "_straight" + biome suffix, then picks the model from
        /// IsStraight.
        /// </summary>
        private void RefreshModels(TrackMap map)
        {
            this.needsRefresh = false;
            Kind kind = this.GetLayer();
            if (this.Parent is WorldObject)
            {
                kind = SceneQueries.ResolveKind(this.Parent, kind);
            }
            const string pathName = "Track_";
            this.straightModel = GetPrimaryService().LoadModel(pathName + this.modelLevel.ToString() + "_straight" + BiomeExtensions.GetSuffix(kind));
            this.curveModel = GetPrimaryService().LoadModel(pathName + this.modelLevel.ToString() + "_curve" + BiomeExtensions.GetSuffix(kind));
            if (this.IsStraight)
            {
                this.UseStraightModel();
            }
            else
            {
                this.UseCurveModel();
            }
        }

        [Browsable(false)]
        public bool IsStraight
        {
            // Straight means the ends are opposite, such as Left/Right or Up/Down; any other pair
            // is a curve.
            get
            {
                return this.StartDirection == Opposite(this.EndDirection);
            }
        }

        private void UseStraightModel()
        {
            this.renderState = this.straightModel;
        }

        private void UseCurveModel()
        {
            this.renderState = this.curveModel;
        }

        internal void ConnectEnds(Direction q, Direction r)
        {
            // Equal ends cannot form a track, so the error is logged and the end is forced
            // opposite: (Up, Up) becomes (Up, Down).
            if (q == r)
            {
                Log.Write("Broken track detected", Log.LogLevel.Error);
                r = Opposite(q);
            }
            // The state sender is touched only when at least one end really changes.
            if (StartDirection != q ||
                EndDirection != r)
            {
                if (EndDirection != r ||
                    StartDirection != q)
                {
                    stateSignal.Remove(this);
                }
            }
            StartDirection = q;
            EndDirection = r;
            // The end pair, taken in either order, selects the model and a Z rotation in quarter
            // turns: Left/Right 0 and Up/Down a quarter turn with the straight model; the four
            // curve pairs use 0, a quarter turn, a half turn or minus a quarter turn.
            if (this.Touches(Direction.Left) && Touches(Direction.Right))
            {
                rotation.Z = 0f;
                UseStraightModel();
            }
            else if (Touches(Direction.Up) && Touches(Direction.Down))
            {
                rotation.Z = 1.5707964f;
                UseStraightModel();
            }
            else if (Touches(Direction.Left) && Touches(Direction.Down))
            {
                rotation.Z = -3.1415927f;
                UseCurveModel();
            }
            else if (Touches(Direction.Left) && Touches(Direction.Up))
            {
                rotation.Z = 1.5707964f;
                UseCurveModel();
            }
            else if (Touches(Direction.Up) && Touches(Direction.Right))
            {
                rotation.Z = 0f;
                UseCurveModel();
            }
            else if (Touches(Direction.Down) && Touches(Direction.Right))
            {
                rotation.Z = -1.5707964f;
                UseCurveModel();
            }
            // The transform matrix is invalidated so the new rotation is used in later drawing.
            InvalidateMatrix();
        }

        /// <summary>
        /// True when this piece has a rail and the tile past its end has no track, a track whose
        /// start does not point back here, or a track with no rail.
        /// </summary>
        public virtual bool IsOpenTowards(TrackMap map)
        {
            TrackPiece track = this.NeighbourAt(this.EndDirection, map);
            return this.ConnectedRail != null && (track == null || track.StartDirection != Opposite(this.EndDirection) || track.ConnectedRail == null);
        }

        public TrackPiece NeighbourAtEnd(TrackMap map)
        {
            return this.NeighbourAt(this.EndDirection, map);
        }

        public TrackPiece NeighbourAtStart(TrackMap map)
        {
            return this.NeighbourAt(this.StartDirection, map);
        }

        public Vector3 EndPoint()
        {
            return this.EdgePosition(this.EndDirection, false);
        }

        public Vector3 StartPoint()
        {
            return this.EdgePosition(this.StartDirection, false);
        }

        public Vector3 StartEdge()
        {
            return this.EdgePosition(this.StartDirection, true);
        }

        public Vector3 EndEdge()
        {
            return this.EdgePosition(this.EndDirection, true);
        }

        /// <summary>
        /// After the base Add, this reloads models if flagged and refreshes the tint when frame
        /// input exists. A piece without a parent link plays idle and stops there. A linked piece
        /// is always shown flat and straight, whatever its ends.
        /// </summary>
        public override void Add(FrameContext frame)
        {
            base.Add(frame);
            if (this.needsRefresh)
            {
                this.RefreshModels(frame.Input);
            }
            if (frame.Input != null)
            {
                this.TintColor = frame.Input.GetSelectionInfo(this.WorldPosition);
            }
            if (!this.HasParentLink)
            {
                this.RenderState.Play(AnimationData.Type.Idle);
                return;
            }
            if (this.rotation.Z != 0f)
            {
                this.rotation.Z = 0f;
                this.InvalidateMatrix();
            }
            if (this.renderState != this.straightModel)
            {
                this.UseStraightModel();
            }
        }

        /// <summary>
        /// Offsets the world position by the base scale along the given direction's axis, or by
        /// half of it when half is set; with scale 1, a half Left edge is WorldPosition + (-0.5, 0,
        /// 0).
        /// </summary>
        private Vector3 EdgePosition(Direction q, bool half)
        {
            float num = 1f;
            if (half)
            {
                num = 0.5f;
            }
            if (q == Direction.Left)
            {
                return this.WorldPosition + new Vector3(-this.GetBaseScale() * num, 0f, 0f);
            }
            if (q == Direction.Right)
            {
                return this.WorldPosition + new Vector3(this.GetBaseScale() * num, 0f, 0f);
            }
            if (q == Direction.Up)
            {
                return this.WorldPosition + new Vector3(0f, this.GetBaseScale() * num, 0f);
            }
            if (q == Direction.Down)
            {
                return this.WorldPosition + new Vector3(0f, -this.GetBaseScale() * num, 0f);
            }
            return this.WorldPosition;
        }

        private bool Touches(Direction q)
        {
            return this.StartDirection == q || this.EndDirection == q;
        }

        /// <summary>
        /// The final return only runs for values outside the four named directions.
        /// </summary>
        internal static Direction Opposite(Direction direction)
        {
            if (direction == Direction.Up)
            {
                return Direction.Down;
            }
            if (direction == Direction.Down)
            {
                return Direction.Up;
            }
            if (direction == Direction.Left)
            {
                return Direction.Right;
            }
            if (direction == Direction.Right)
            {
                return Direction.Left;
            }
            return Direction.Right;
        }

        /// <summary>
        /// Counts the TrackPiece children of the parent, treating the parent as a SceneNode, or
        /// gives 1 when there is no parent.
        /// </summary>
        private int StackCount
        {
            get
            {
                if (Parent != null)
                {
                    return Enumerable.Count<TrackPiece>(((SceneNode)Parent).GetChildren<TrackPiece>());
                }
                return 1;
            }
        }

        [Browsable(false)]
        public Layer PlacementLayer
        {
            get
            {
                return Layer.Front;
            }
        }

        [Browsable(false)]
        public virtual bool IsPreview
        {
            get
            {
                return isPreview;
            }
            private set
            {
                isPreview = value;
            }
        }

        [Browsable(false)]
        public bool IsDisabled
        {
            get
            {
                return isDisabled;
            }
            set
            {
                if (isDisabled != value)
                {
                    isDisabled = value;
                    disabledSignal.Remove(this);
                }
            }
        }

        /// <summary>
        /// Refuses stacking a track once the stack reaches the level, and refuses when either piece
        /// has a rail or is fixed. Otherwise it accepts only when this piece is held by a Worker or
        /// the other object is a track.
        /// </summary>
        public bool Accepts(SceneObject other, int level)
        {
            if (StackCount >= level && other is TrackPiece)
            {
                return false;
            }
            if (ConnectedRail != null || (other as TrackPiece)?.ConnectedRail != null || IsFixed || ((other as TrackPiece)?.IsFixed ?? false))
            {
                return false;
            }
            return this.Parent is Worker || other is TrackPiece;
        }

        /// <summary>
        /// Needs the other object to be an unrailed track that Accepts would take.
        /// </summary>
        public bool Rejects(SceneObject other, int level)
        {
            TrackPiece anotherCell = other as TrackPiece;
            return anotherCell != null && Accepts(other, level) && anotherCell.ConnectedRail == null;
        }

        /// <summary>
        /// Skipped during replay; plays the pickup cue, plus the disconnect cue when a rail was
        /// attached, and zeroes the velocity.
        /// </summary>
        protected override void OnParentAssigned(IMovable value)
        {
            if (IsReplayed)
            {
                return;
            }
            ShowTooltip("sfx_rail_pickup", null);
            if (ConnectedRail != null)
            {
                ShowTooltip("sfx_rail_disconnect", null);
            }
            SetVelocity(Vector3.Zero);
        }

        protected override void OnParentRemoved(IMovable value)
        {
            if (IsReplayed)
            {
                return;
            }
            // The throw sound plays only when the piece is not leaving a wagon, or is leaving a
            // collector wagon, has no rail, and the zoom level is at most 0.
            if (!(Parent is WagonBase) || Parent is CollectorWagon)
            {
                if (ConnectedRail == null && GameContext.GetCurrent().GetViewManager().ZoomLevel <= 0f)
                {
                    Kind kind = SceneQueries.ResolveKind(value, GetLayer());
                    GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_rail_throw", WorldPosition, kind, null);
                }
            }
        }

        /// <summary>
        /// True only when this piece has exactly one child and the given piece sits on the tile at
        /// its start or at its end.
        /// </summary>
        public bool IsFacing(TrackPiece first, TrackMap map)
        {
            TrackPiece track = NeighbourAt(StartDirection, map);
            TrackPiece track2 = NeighbourAt(EndDirection, map);
            return ChildCount == 1 && (first == track || first == track2);
        }

        /// <summary>
        /// The second piece follows the first when it starts on the side facing the first one's
        /// end; a first piece ending Down needs a second piece starting Up.
        /// </summary>
        private static bool Follows(TrackPiece first, TrackPiece second)
        {
            switch (first.EndDirection)
            {
            case Direction.Down:
                return second.StartDirection == Direction.Up;
            case Direction.Left:
                return second.StartDirection == Direction.Right;
            case Direction.Up:
                return second.StartDirection == Direction.Down;
            case Direction.Right:
                return second.StartDirection == Direction.Left;
            default:
                return false;
            }
        }

        /// <summary>
        /// Works in tile coordinates, where Up is +Y and Right is +X; a piece at tile (3, 4) has
        /// its Down neighbour at (3, 3).
        /// </summary>
        private GridPoint2 NeighbourCell(Direction direction)
        {
            GridPoint2 cell = TrackMap.ToTile(WorldPosition);
            int x = cell.X;
            int y = cell.Y;
            switch (direction)
            {
            case Direction.Down:
                y--;
                break;
            case Direction.Left:
                x--;
                break;
            case Direction.Up:
                y++;
                break;
            case Direction.Right:
                x++;
                break;
            }
            return new GridPoint2(x, y);
        }

        private TrackPiece NeighbourAt(Direction direction, TrackMap map)
        {
            return map.GetTrackAt(this.NeighbourCell(direction));
        }

        /// <summary>
        /// Gives 0 to 2: one for a neighbour at the end that follows this piece, and one for a
        /// neighbour at the start that this piece follows.
        /// </summary>
        public int CountLinks(TrackMap map)
        {
            int num = 0;
            TrackPiece track = this;
            TrackPiece neighbour = this.NeighbourAt(this.EndDirection, map);
            if (neighbour != null && Follows(track, neighbour))
            {
                num++;
            }
            neighbour = this.NeighbourAt(this.StartDirection, map);
            if (neighbour != null && Follows(neighbour, track))
            {
                num++;
            }
            return num;
        }

        /// <summary>
        /// The start side is checked first, so when both neighbouring tiles are empty the start
        /// direction is returned; null means both ends have a neighbour.
        /// </summary>
        public Direction? GetFreeEnd(TrackMap map)
        {
            GridPoint2 cell = NeighbourCell(this.StartDirection);
            if (map.GetTrackAt(cell) == null)
            {
                return new Direction?(StartDirection);
            }
            cell = NeighbourCell(this.EndDirection);
            if (map.GetTrackAt(cell) == null)
            {
                return new Direction?(this.EndDirection);
            }
            return null;
        }

        public void ReceiveEvent(UpdateContext context)
        {
        }

        /// <summary>
        /// Keeps the start and points the end at the given piece.
        /// </summary>
        public void ConnectToward(TrackPiece parent)
        {
            Direction toDir = this.DirectionTo(parent);
            this.ConnectEnds(this.StartDirection, toDir);
        }

        /// <summary>
        /// Points the start at the given piece. The end is kept unless it would equal the start or
        /// forceOpposite is set; in either case the track becomes straight.
        /// </summary>
        public void LinkTo(TrackPiece parent, bool forceOpposite = false)
        {
            Direction fromDir = this.DirectionTo(parent);
            Direction toDir = this.EndDirection;
            if (toDir == fromDir | forceOpposite)
            {
                toDir = TrackPiece.Opposite(fromDir);
            }
            this.ConnectEnds(fromDir, toDir);
        }

        /// <summary>
        /// Works only when a track with no rail sits at the start. If that neighbour is fixed and
        /// is not the given piece, the ends are swapped. Otherwise the ends are swapped only when
        /// the start neighbour is not the given piece and the end tile is empty or holds the given
        /// piece.
        /// </summary>
        public void AutoLink(TrackPiece other, TrackMap map)
        {
            TrackPiece track = null;
            track = this.NeighbourAt(this.StartDirection, map);
            TrackPiece track2 = this.NeighbourAt(this.EndDirection, map);
            if (track == null || track.ConnectedRail != null)
            {
                return;
            }
            if (track != other && track.IsFixed)
            {
                this.ConnectEnds(this.EndDirection, this.StartDirection);
                return;
            }
            if (track2 != null && track2 != other)
            {
                return;
            }
            if (track != other)
            {
                this.ConnectEnds(this.EndDirection, this.StartDirection);
            }
        }

        public void SwapEnds()
        {
            this.ConnectEnds(this.EndDirection, this.StartDirection);
        }

        /// <summary>
        /// The Y offset is tested before X, and each must pass 0.5: an offset of (1, 1) gives Up,
        /// and an offset within 0.5 on both axes falls back to Right.
        /// </summary>
        private Direction DirectionTo(TrackPiece other)
        {
            Vector3 vector3 = other.WorldPosition - this.WorldPosition;
            Direction direction = Direction.Right;
            if (vector3.Y > 0.5)
            {
                direction = Direction.Up;
            }
            else if (vector3.Y < -0.5)
            {
                direction = Direction.Down;
            }
            else if (vector3.X > 0.5)
            {
                direction = Direction.Right;
            }
            else if (vector3.X < -0.5)
            {
                direction = Direction.Left;
            }
            return direction;
        }

        /// <summary>
        /// Sets the start toward the first piece and the end toward the second, through
        /// ConnectEnds.
        /// </summary>
        public void LinkPair(TrackPiece from, TrackPiece to)
        {
            Direction fromDir = this.DirectionTo(from);
            Direction toDir = this.DirectionTo(to);
            this.ConnectEnds(fromDir, toDir);
        }

        /// <summary>
        /// A piece held by a Worker draws at layer 10, and any other piece at layer 5.
        /// </summary>
        public int GetRenderLayer()
        {
            if (!(Parent is Worker))
            {
                return 5;
            }
            return 10;
        }

        /// <summary>
        /// Draws the current model shifted by (0, -0.1, 0.1) after its own transform, except under
        /// a UnitProperty parent.
        /// </summary>
        public void PlayOpenAnimation(FrameContext frame)
        {
            if (!(this.Parent is UnitProperty))
            {
                this.renderState.Draw(this.TransformMatrix * Matrix.CreateTranslation(0f, -0.1f, 0.1f), frame.Input2, Permissions.Combo139);
            }
        }

        /// <summary>
        /// Draws with the same offset as the open pass but with a different permission value, and
        /// with no parent check.
        /// </summary>
        public void PlayCloseAnimation(FrameContext frame)
        {
            this.renderState.Draw(this.TransformMatrix * Matrix.CreateTranslation(0f, -0.1f, 0.1f), frame.Input2, Permissions.Combo72);
        }
    }
}
