/*
 * A physics body that can carry a chain of stacked items. Each item turns itself and shifts its
 * position according to which of four neighbours are present or overlapping. UpdateNeighbours sets
 * a rotation step from which neighbours exist, then a layout from which neighbours overlap.
 * ComputeOffset applies that layout to the offset and sits between Position2 and the local and
 * world positions. SetChild places one item on top at DepthScale height and links it both ways
 * through Parent and Parent2. LeafChild and RootParent walk that chain, and Destroy and
 * AttachChildren keep the child's lifetime tied to its holder.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Gameplay
{
    public abstract class AttachableItem : Game.Terrain.PhysicsBody
    {
        /// <summary>
        /// Each value tells ComputeOffset which of the offset's X and Y to negate or zero. Z is
        /// kept in every case except None, which gives a zero vector.
        /// </summary>
        public enum NeighbourLayout
        {
            None = 0,
            ZeroX = 1,
            ZeroY = 2,
            FlipXZeroY = 3,
            FlipYZeroX = 4,
            FlipX = 5,
            Identity = 6,
            FlipXY = 7,
            FlipY = 8
        }

        /// <summary>
        /// Written by ApplyState and read by both IsInteractable and CanAcceptItem.
        /// </summary>
        private bool isInteractable;

        /// <summary>
        /// Set once in the constructor from the collider size. It stays zero for colliders whose
        /// kind is not 0.
        /// </summary>
        private Vector3 offset;

        private NeighbourLayout layout;

        /// <summary>
        /// Written only by SetRotation, which keeps rotation.Z matching it.
        /// </summary>
        private RotationStep rotationStep;

        /// <summary>
        /// Each First/Second pair maps to the same angle in SetRotation, so the eight steps carry
        /// four angles.
        /// </summary>
        public enum RotationStep
        {
            Angle270First = 0,
            Angle180First = 1,
            Angle0First = 2,
            Angle90First = 3,
            Angle270Second = 4,
            Angle180Second = 5,
            Angle0Second = 6,
            Angle90Second = 7
        }

        /// <summary>
        /// The single item stacked on this one. That item's Parent2 points back here.
        /// </summary>
        private AttachableItem child;

        private AttachableItem parentItem;

        protected override void ApplyTerrain()
        {
            // The base terrain setup finishes before the OnInitialize hook runs.
            base.ApplyTerrain();
            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        public override bool IsInteractable
        {
            get { return isInteractable; }
        }

        [SpecialName]
        public virtual void ApplyState(bool value)
        {
            isInteractable = value;
        }

        [SpecialName]
        protected Vector3 GetOffset()
        {
            return offset;
        }

        [SpecialName]
        protected void Thrust(Vector3 value)
        {
            offset = value;
        }

        [Browsable(false)]
        public virtual float DepthScale
        {
            get
            {
                // The model height, used by SetChild as the Z at which a child sits on top.
                return renderState.GetHeight();
            }
        }

        [SpecialName]
        public override Vector3 GetLocalPosition()
        {
            // Local position subtracts the layout offset and SetLocalPosition adds it, so the two
            // round-trip. With Identity, an offset of (1,0,0) and Position2 of (5,2,0), local is
            // (4,2,0) while GetWorldPosition gives (6,2,0).
            return Position2 - ComputeOffset();
        }

        [SpecialName]
        public override void SetLocalPosition(Vector3 value)
        {
            Position2 = value + ComputeOffset();
        }

        public Vector3 GetWorldPosition()
        {
            return Position2 + ComputeOffset();
        }

        private Vector3 ComputeOffset()
        {
            // Stays zero for None and for any value not listed.
            Vector3 result = Vector3.Zero;
            switch (Thrust())
            {
                case NeighbourLayout.FlipX:
                    // For example, an offset of (1,2,0) under FlipX becomes (-1,2,0).
                    result = new Vector3(0f - GetOffset().X, GetOffset().Y, GetOffset().Z);
                    break;
                case NeighbourLayout.Identity:
                    result = new Vector3(GetOffset().X, GetOffset().Y, GetOffset().Z);
                    break;
                case NeighbourLayout.FlipY:
                    result = new Vector3(GetOffset().X, 0f - GetOffset().Y, GetOffset().Z);
                    break;
                case NeighbourLayout.FlipXY:
                    result = new Vector3(0f - GetOffset().X, 0f - GetOffset().Y, GetOffset().Z);
                    break;
                case NeighbourLayout.ZeroX:
                    result = new Vector3(0f, GetOffset().Y, GetOffset().Z);
                    break;
                case NeighbourLayout.ZeroY:
                    result = new Vector3(GetOffset().X, 0f, GetOffset().Z);
                    break;
                case NeighbourLayout.FlipYZeroX:
                    result = new Vector3(0f, 0f - GetOffset().Y, GetOffset().Z);
                    break;
                case NeighbourLayout.FlipXZeroY:
                    result = new Vector3(0f - GetOffset().X, 0f, GetOffset().Z);
                    break;
                case NeighbourLayout.None:
                    break;
            }

            return result;
        }

        public void Drag()
        {
            // Each branch moves to the next enum value, wrapping from Angle90Second (7) to
            // Angle270First (0). The angles run 180, 0, 90, 270 and repeat. Only one branch runs
            // because each returns.
            if (GetLayer() == RotationStep.Angle180First)
            {
                SetRotation(RotationStep.Angle0First);
                return;
            }

            if (GetLayer() == RotationStep.Angle0First)
            {
                SetRotation(RotationStep.Angle90First);
                return;
            }

            if (GetLayer() == RotationStep.Angle90First)
            {
                SetRotation(RotationStep.Angle270Second);
                return;
            }

            if (GetLayer() == RotationStep.Angle270Second)
            {
                SetRotation(RotationStep.Angle180Second);
                return;
            }

            if (GetLayer() == RotationStep.Angle180Second)
            {
                SetRotation(RotationStep.Angle0Second);
                return;
            }

            if (GetLayer() == RotationStep.Angle0Second)
            {
                SetRotation(RotationStep.Angle90Second);
                return;
            }

            if (GetLayer() == RotationStep.Angle90Second)
            {
                SetRotation(RotationStep.Angle270First);
                return;
            }

            if (GetLayer() == RotationStep.Angle270First)
            {
                SetRotation(RotationStep.Angle180First);
            }
        }

        [SpecialName]
        public NeighbourLayout Thrust()
        {
            return layout;
        }

        [SpecialName]
        public void SetDirection(NeighbourLayout value)
        {
            // Position2 is read before the layout changes and assigned back afterwards, so its
            // setter runs again with the new layout in effect.
            Vector3 currentPosition = Position2;
            layout = value;
            Position2 = currentPosition;
        }

        [SpecialName]
        public RotationStep GetLayer()
        {
            return rotationStep;
        }

        [SpecialName]
        public void SetRotation(RotationStep value)
        {
            // The step is stored first. The 180 steps map to π and the 90 steps to π/2. Both 270
            // steps fall to the default, 3π/2 (4.712389).
            rotationStep = value;
            switch (value)
            {
                case RotationStep.Angle180First:
                case RotationStep.Angle180Second:
                    rotation.Z = 3.1415927f;
                    break;
                case RotationStep.Angle90First:
                case RotationStep.Angle90Second:
                    rotation.Z = 1.5707964f;
                    break;
                case RotationStep.Angle0First:
                case RotationStep.Angle0Second:
                    rotation.Z = 0f;
                    break;
                default:
                    rotation.Z = 4.712389f;
                    break;
            }

            // Subclasses see the new step before the transform matrix is marked for rebuilding.
            OnRotationChanged();
            InvalidateMatrix();
        }

        protected virtual void OnRotationChanged()
        {
        }

        [SpecialName]
        public AttachableItem GetPrimaryService()
        {
            return child;
        }

        [SpecialName]
        public void SetChild(AttachableItem item)
        {
            // A previous child is destroyed only if it differs from the new item and is managed.
            // Passing the current child again keeps it, and passing null clears the link.
            if (child != null && child != item && child.Managed)
            {
                child.Destroy(false);
            }

            child = item;
            if (item != null)
            {
                // The child's layout is reset to None so it gets no offset. It is then placed at
                // this item's model height, directly on top.
                child.SetDirection(NeighbourLayout.None);
                child.Parent = this;
                child.Position2 = new Vector3(0f, 0f, DepthScale);
                child.Parent2 = this;
                // The child is only added here while this item is managed; AttachChildren adds it
                // later otherwise.
                if (Managed && !child.Managed)
                {
                    AddChild(child);
                }
            }
        }

        protected override void AttachChildren(bool enabled)
        {
            base.AttachChildren(enabled);
            // Adds a child that was attached while this item was unmanaged, once children are
            // enabled.
            if (enabled && child != null && !child.Managed)
            {
                AddChild(child);
            }
        }

        public override void Destroy()
        {
            // The child is destroyed only if managed, but the reference is cleared in either case.
            base.Destroy();
            if (child != null)
            {
                if (child.Managed)
                {
                    child.Destroy(false);
                }

                child = null;
            }
        }

        [Browsable(false)]
        public AttachableItem Parent2
        {
            get
            {
                return parentItem;
            }
            private set
            {
                parentItem = value;
            }
        }

        [Browsable(false)]
        public AttachableItem LeafChild
        {
            get
            {
                // Recurses down the chain. For A holding B holding C, A.LeafChild is C, and
                // C.RootParent (below) is A.
                if (child != null)
                {
                    return child.LeafChild;
                }

                return this;
            }
        }

        [Browsable(false)]
        public AttachableItem RootParent
        {
            get
            {
                if (Parent2 != null)
                {
                    return Parent2.RootParent;
                }

                return this;
            }
        }

        public AttachableItem(string modelName, float mass, float width, float depth, Profiles.Shape shape)
            : base(false, mass, width, depth, shape, Callbacks.Priority.Medium, Scripting.Switch.On)
        {
            // base. is needed because this class's own GetPrimaryService returns the child item.
            renderState = base.GetPrimaryService().LoadModel(modelName);
            // Starts at Angle90First, so rotation.Z begins at π/2.
            SetRotation(RotationStep.Angle90First);
            if (Collider().GetKind() == 0)
            {
                // Each axis of the offset is the collider size minus 1, clamped at 0. A width of 3
                // and a height of 1 give (2,0,0).
                Thrust(new Vector3(global::System.Math.Max(0f, Collider().GetWidth() - 1f), global::System.Math.Max(0f, Collider().GetHeight() - 1f), 0f));
            }
        }

        public override bool CanAcceptItem(Entities.TrackMap map)
        {
            // Depends only on the interactable flag; the map argument is not consulted.
            return IsInteractable;
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            if (child != null)
            {
                // The child is updated through its holder's Add.
                child.Add(frame);
            }
        }

        public void UpdateNeighbours(Components.SceneObject first, Components.SceneObject second, Components.SceneObject third, Components.SceneObject fourth)
        {
            // Rotation uses plain presence of neighbours, and layout uses overlap. Rotation is set
            // first.
            UpdateRotation(first, second, third, fourth);
            UpdateLayout(first, second, third, fourth);
        }

        private void UpdateLayout(Components.SceneObject first, Components.SceneObject second, Components.SceneObject third, Components.SceneObject fourth)
        {
            AttachableItem firstItem = first as AttachableItem;
            AttachableItem secondItem = second as AttachableItem;
            AttachableItem thirdItem = third as AttachableItem;
            AttachableItem fourthItem = fourth as AttachableItem;
            // With a zero offset every layout gives the same position, so nothing is changed.
            if (GetOffset().LengthSquared() == 0f)
            {
                return;
            }

            bool matchesFirst = Matches(firstItem);
            bool matchesSecond = Matches(secondItem);
            bool matchesThird = Matches(thirdItem);
            bool matchesFourth = Matches(fourthItem);
            // Only single matches and the pairs (second, fourth), (first, fourth), (second, third)
            // and (first, third) pick a layout. No match, three or four matches, or the pairs
            // (first, second) and (third, fourth) keep the current one.
            if (matchesFirst && !matchesSecond && !matchesThird && !matchesFourth)
            {
                SetDirection(NeighbourLayout.ZeroY);
            }
            else if (!matchesFirst && matchesSecond && !matchesThird && !matchesFourth)
            {
                SetDirection(NeighbourLayout.FlipXZeroY);
            }
            else if (!matchesFirst && !matchesSecond && !matchesThird && matchesFourth)
            {
                SetDirection(NeighbourLayout.ZeroX);
            }
            else if (!matchesFirst && !matchesSecond && matchesThird && !matchesFourth)
            {
                SetDirection(NeighbourLayout.FlipYZeroX);
            }
            else if (!matchesFirst && matchesSecond && !matchesThird && matchesFourth)
            {
                SetDirection(NeighbourLayout.FlipX);
            }
            else if (matchesFirst && !matchesSecond && !matchesThird && matchesFourth)
            {
                SetDirection(NeighbourLayout.Identity);
            }
            else if (!matchesFirst && matchesSecond && matchesThird && !matchesFourth)
            {
                SetDirection(NeighbourLayout.FlipXY);
            }
            else if (matchesFirst && !matchesSecond && matchesThird && !matchesFourth)
            {
                SetDirection(NeighbourLayout.FlipY);
            }
        }

        private bool Matches(AttachableItem other)
        {
            if (other == null)
            {
                return false;
            }

            // A neighbour that is missing or not an AttachableItem never counts as a match.
            return DefaultStatus.Overlaps(this, other);
        }

        private void UpdateRotation(Components.SceneObject first, Components.SceneObject second, Components.SceneObject third, Components.SceneObject fourth)
        {
            AttachableItem firstItem = first as AttachableItem;
            AttachableItem secondItem = second as AttachableItem;
            AttachableItem thirdItem = third as AttachableItem;
            AttachableItem fourthItem = fourth as AttachableItem;
            ApplyRotation(firstItem, secondItem, thirdItem, fourthItem);
        }

        private void ApplyRotation(AttachableItem first, AttachableItem second, AttachableItem third, AttachableItem fourth)
        {
            // Presence means a non-null AttachableItem, because the caller converted with as. The
            // same eight patterns as UpdateLayout pick a step, and any other pattern keeps the
            // current rotation.
            bool hasFirst = first != null;
            bool hasSecond = second != null;
            bool hasThird = third != null;
            bool hasFourth = fourth != null;
            if (hasFirst && !hasSecond && !hasThird && !hasFourth)
            {
                SetRotation(RotationStep.Angle180First);
            }
            else if (!hasFirst && hasSecond && !hasThird && !hasFourth)
            {
                SetRotation(RotationStep.Angle0First);
            }
            else if (!hasFirst && !hasSecond && !hasThird && hasFourth)
            {
                SetRotation(RotationStep.Angle270First);
            }
            else if (!hasFirst && !hasSecond && hasThird && !hasFourth)
            {
                SetRotation(RotationStep.Angle90First);
            }
            else if (!hasFirst && hasSecond && !hasThird && hasFourth)
            {
                SetRotation(RotationStep.Angle270Second);
            }
            else if (hasFirst && !hasSecond && !hasThird && hasFourth)
            {
                SetRotation(RotationStep.Angle180Second);
            }
            else if (!hasFirst && hasSecond && hasThird && !hasFourth)
            {
                SetRotation(RotationStep.Angle0Second);
            }
            else if (hasFirst && !hasSecond && hasThird && !hasFourth)
            {
                SetRotation(RotationStep.Angle90Second);
            }
        }
    }
}
