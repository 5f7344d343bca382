/*
 * Defines the base type for layout elements and the state a layout pass works on. EnsureMeasured
 * asks the subclass for its inner size once per pass, applies the minimum sizes and snaps the
 * result to a grid. A container can then offer an element a larger outer size through
 * ArrangeHorizontal or ArrangeVertical. The element either stretches into the extra room or turns
 * it into alignment spacing. Outer size is always padding plus margin plus spacing plus arranged
 * size. LayoutContext carries the available size and the same-width groups, which give matching
 * content widths to elements that share a SameWidthId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GameEngine;
using Support;
using Contracts;
using Callbacks;
using Profiles;
using Effects;
using Microsoft.Xna.Framework;
using Protocols;

namespace Statistics
{
    public abstract class LayoutElement
    {
        /// <summary>
        /// Grid step that EnsureMeasured snaps sizes and padding to; the static constructor sets it
        /// to 0.00025.
        /// </summary>
        public static float MinimumStep;
        /// <summary>
        /// These three are read from GameContext.GetCurrent() every time an instance is built, so a
        /// current context must exist before any element is created.
        /// </summary>
        protected ControllerManager theme = GameContext.GetCurrent().GetWorldState();
        protected IGameHost renderer = GameContext.GetCurrent().GetScreenManager();
        /// <summary>
        /// Reciprocal of the viewport height at construction; a height of 720 gives about 0.00139.
        /// </summary>
        protected float pixelStep = 1f / GameContext.GetCurrent().GetViewManager().ViewportHeight;
        public StackPanel.ContainerCallback Trigger;
        public Align Alignment = Align.Left | Align.CenterV;
        public AxisMatch Orientation = AxisMatch.Horizontal;
        public bool EnableNavigation;
        public Action<GameTime, Controller, bool> UpdateCallback;
        private Action changeHandler;
        public Vector4 Padding = Vector4.Zero;
        public Vector4 Margin = Vector4.Zero;
        public float MinWidth = 0f;
        public float MinHeight = 0f;
        public Color Color;
        public Color EnabledColor;
        public string SameWidthId;
        public string FormId;
        /// <summary>
        /// Alignment slack written by the Arrange methods. As with Padding and Margin, X and Z are
        /// the horizontal sides and Y and W the vertical ones.
        /// </summary>
        public Vector4 Spacing = Vector4.Zero;
        /// <summary>
        /// Inner size from Measure, excluding padding, margin and spacing. It is only meaningful
        /// while IsArranged is true.
        /// </summary>
        public Vector2 ArrangedSize = Vector2.Zero;
        public bool IsArranged = false;
        public ContainerBase Parent;
        public bool IsDirty = false;
        public StackPanel OwnerNode;
        
        protected LayoutElement() { }
        
        public abstract void Draw(OverlayRenderer q, GameTime r, Vector2 s, float t);
        public abstract Vector2 Measure(LayoutContext q);
        
        /// <summary>
        /// Maps markup property names to setters on UiParser, so parsed attributes land in the
        /// public fields below.
        /// </summary>
        static LayoutElement()
        {
            MinimumStep = 0.00025f;
            UiParser.RegisterProperty("Padding", (q, r) =>
            {
                q.Padding = (Vector4) r;
                // Breaks into an attached debugger when the padding vector's length exceeds 1.
                if (q.Padding.Length() > 1f && Debugger.IsAttached)
                    Debugger.Break();
            }, UiParser.PropertyType.Vector4);
            UiParser.RegisterProperty("Margin", (q, r) => q.Margin = (Vector4) r, UiParser.PropertyType.Vector4);
            UiParser.RegisterProperty("MinWidth", (q, r) => q.MinWidth = (float) r, UiParser.PropertyType.Float);
            UiParser.RegisterProperty("MinHeight", (q, r) => q.MinHeight = (float) r, UiParser.PropertyType.Float);
            UiParser.RegisterProperty("Align", (q, r) => Enum.TryParse<Align>((string) r, out q.Alignment), UiParser.PropertyType.Enum);
            UiParser.RegisterProperty("AxisMatch", (q, r) => Enum.TryParse<AxisMatch>((string) r, out q.Orientation), UiParser.PropertyType.Enum);
            UiParser.RegisterProperty("Color", (q, r) => q.Color = (Color) r, UiParser.PropertyType.Color);
            UiParser.RegisterProperty("EnabledColor", (q, r) => q.EnabledColor = (Color) r, UiParser.PropertyType.Color);
            UiParser.RegisterProperty("SameWidthId", (q, r) => q.SameWidthId = (string) r, UiParser.PropertyType.String);
            UiParser.RegisterProperty("FormId", (q, r) => q.FormId = (string) r, UiParser.PropertyType.String);
            UiParser.RegisterProperty("EnableNavigation", (q, r) => q.EnableNavigation = (bool) r, UiParser.PropertyType.Bool);
            UiParser.RegisterProperty("HasFocus", (q, r) => q.IsDirty = (bool) r, UiParser.PropertyType.Bool);
            UiParser.RegisterProperty("OnChange", (q, r) => q.Trigger = (StackPanel.ContainerCallback) r, UiParser.PropertyType.Event);
        }

        /// <summary>
        /// Full outer width. For example, padding 0.01 per side, margin 0.005 per side, no spacing
        /// and width 0.1 give 0.13.
        /// </summary>
        public float GetHorizontalSpace()
        {
            return Padding.X + Padding.Z + Margin.X + Margin.Z + Spacing.X + Spacing.Z + ArrangedSize.X;
        }

        public float GetVerticalSpace()
        {
            return Padding.Y + Padding.W + Margin.Y + Margin.W + Spacing.Y + Spacing.W + ArrangedSize.Y;
        }
        
        public Action GetChangeHandler()
        {
            return changeHandler;
        }

        public void SetChangeHandler(Action q)
        {
            changeHandler = q;
        }

        /// <summary>
        /// Measures if needed, then reports the outer size rather than the inner size that
        /// EnsureMeasured returns.
        /// </summary>
        public Vector2 MeasureSize(LayoutContext q)
        {
            EnsureMeasured(q);
            return new Vector2(GetHorizontalSpace(), GetVerticalSpace());
        }
        
        public virtual string BuildMarkup(string q = "", string r = "div", string s = "")
        {
            return "";
        }

        public Vector2 EnsureMeasured(LayoutContext q)
        {
            if (!IsArranged)
            {
                // The flag is set before Measure because ArrangeHorizontal and ArrangeVertical
                // return early on an unarranged element, so the minimum-size steps below would do
                // nothing otherwise.
                IsArranged = true;
                ArrangedSize = Measure(q);
                // ArrangeHorizontal treats MinWidth as an outer width. With width 0.1, no padding
                // or margin and MinWidth 0.2, a horizontally matched element grows to 0.2; any
                // other element keeps its width and gets 0.1 of spacing.
                if (ArrangedSize.X < MinWidth)
                    ArrangeHorizontal(MinWidth);
                if (ArrangedSize.Y < MinHeight)
                    ArrangeVertical(MinHeight);
                
                // Snaps the size toward zero to a multiple of MinimumStep, e.g. 0.1003 becomes
                // 0.10025, so aligned elements land on the same grid. The step count is rounded to
                // three decimals first: the float step is a hair over 0.00025, so a value on the
                // grid such as 0.01 counts a hair under 40 steps and would otherwise lose one.
                ArrangedSize.X = MathF.Truncate(MathF.Round(ArrangedSize.X / MinimumStep, 3)) * MinimumStep;
                ArrangedSize.Y = MathF.Truncate(MathF.Round(ArrangedSize.Y / MinimumStep, 3)) * MinimumStep;

                // Padding is snapped the same way so content width stays on the step grid, and
                // padding already on it keeps its value pass after pass.
                Padding.X = MathF.Truncate(MathF.Round(Padding.X / MinimumStep, 3)) * MinimumStep;
                Padding.Y = MathF.Truncate(MathF.Round(Padding.Y / MinimumStep, 3)) * MinimumStep;
                Padding.Z = MathF.Truncate(MathF.Round(Padding.Z / MinimumStep, 3)) * MinimumStep;
                Padding.W = MathF.Truncate(MathF.Round(Padding.W / MinimumStep, 3)) * MinimumStep;
            
                // LayoutContext is a struct, but its group list is a reference, so registering
                // through this copy updates the caller's groups too.
                if (SameWidthId != null)
                    q.AddToAlignGroup(SameWidthId, this);
            }

            return ArrangedSize;
        }
        
        /// <summary>
        /// Passes IsDirty to the callback. The base never reports a change; overrides may return
        /// true.
        /// </summary>
        public virtual bool Update(GameTime q, Controller r)
        {
            UpdateCallback?.Invoke(q, r, IsDirty);
            return false;
        }

        /// <summary>
        /// Clears this element's flag and marks its owner. The flag then moves up: it lands on the
        /// nearest parent with navigation enabled or, when there is no parent, on the element where
        /// the climb stops. Intermediate ancestors have their own flags cleared as the call
        /// recurses.
        /// </summary>
        public void MarkDirty()
        {
            IsDirty = false;
            if (OwnerNode != null)
                OwnerNode.IsDirty = true;

            if (Parent == null)
            {
                IsDirty = true;
                return;
            }

            if (Parent.EnableNavigation)
                Parent.IsDirty = true;
            else
                Parent.MarkDirty();
        }

        /// <summary>
        /// The argument is the outer width on offer. The method returns false when the element is
        /// unarranged or the room is not larger by more than 1e-6, and true otherwise.
        /// </summary>
        public virtual bool ArrangeHorizontal(float q)
        {
            if (!IsArranged)
                return false;

            // Spacing counts in GetHorizontalSpace, so old slack is dropped first. Otherwise a
            // second call with the same width would see the earlier slack as used space and find
            // no room.
            Spacing.X = Spacing.Z = 0;

            q -= GetHorizontalSpace();
            
            if (q <= 1e-06)
                return false;
            
            // Stretching wins over alignment, and Left is checked before Right and CenterH. With
            // 0.1 of extra room and CenterH, Spacing.X and Spacing.Z each become 0.05.
            if (Orientation.HasFlag(AxisMatch.Horizontal))
                ArrangedSize.X += q;
            else if (Alignment.HasFlag(Align.Left))
                Spacing.Z = q;
            else if (Alignment.HasFlag(Align.Right))
                Spacing.X = q;
            else if (Alignment.HasFlag(Align.CenterH))
                Spacing.X = Spacing.Z = q / 2;
            
            return true;
        }
        
        public virtual void ArrangeVertical(float q)
        {
            if (!IsArranged)
            {
                return;
            }

            // Vertical spacing is cleared for the same reason as horizontal, and as there no extra
            // height leaves the element unchanged.
            Spacing.Y = Spacing.W = 0;

            q = q - GetVerticalSpace();

            if (q <= 1e-06)
                return;

            // Mirrors the horizontal case: Up puts the slack in W, Down puts it in Y, and CenterV
            // splits it evenly.
            if (Orientation.HasFlag(AxisMatch.Vertical))
                ArrangedSize.Y += q;
            else if (Alignment.HasFlag(Align.Up))
                Spacing.W = q;
            else if (Alignment.HasFlag(Align.Down))
                Spacing.Y = q;
            else if (Alignment.HasFlag(Align.CenterV))
                Spacing.W = Spacing.Y = q / 2;
        }

        /// <summary>
        /// Forces a new measure of this element and passes the reset to Parent, so enclosing
        /// containers are invalidated too.
        /// </summary>
        public virtual void Reset()
        {
            Spacing = Vector4.Zero;
            IsArranged = false;
            ArrangedSize = Vector2.Zero;
            Parent?.Reset();
        }
        
        public void ResetTree()
        {
            // Walks this element and its descendants with an explicit stack and clears them
            // directly. Unlike Reset, it does not reach up to Parent.
            Stack<LayoutElement> s = new Stack<LayoutElement>();
            s.Push(this);
            while (s.Count > 0)
            {
                LayoutElement q = s.Pop();
                // Unarranged leaves are skipped; containers are walked even when unarranged, as
                // Reset clears IsArranged only up the ancestor chain and their children may still be
                // arranged.
                if (q.IsArranged || q is ContainerBase)
                {
                    q.Spacing = Vector4.Zero;
                    
                    q.IsArranged = false;
                    q.ArrangedSize = Vector2.Zero;

                    if (q is ContainerBase container)
                    {
                        foreach (LayoutElement r in container.elements)
                            s.Push(r);
                    }
                }
            }
        }

        /// <summary>
        /// Climbs from the owning StackPanel along OwnerNode until it finds a node with no Parent,
        /// then marks that node dirty.
        /// </summary>
        public void MarkRootDirty()
        {
            StackPanel q = OwnerNode;
            while (q.Parent != null)
                q = q.OwnerNode;
            
            q.IsDirty = true;
        }
        
        public virtual string GetLabel()
        {
            return null;
        }

        public virtual void SetLabel(string q) { }

        /// <summary>
        /// Navigable elements accept navigation by marking themselves dirty and returning true; all
        /// others decline.
        /// </summary>
        public virtual bool TryNavigate()
        {
            if (EnableNavigation)
            {
                IsDirty = true;
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// The constructor creates the group list. A default-constructed context has a null list,
        /// so AddToAlignGroup and CollectAlignGroups need one made with the constructor.
        /// </summary>
        public struct LayoutContext
        {
            public Vector2 AvailableSize;
            private List<AlignGroup> alignGroups;
            public Controller Input;
            
            public LayoutContext(Vector2 q)
            {
                AvailableSize = q;
                alignGroups = new List<AlignGroup>();
                Input = null;
            }

            /// <summary>
            /// Width inside the margins, excluding spacing; this is the width a same-width group
            /// equalizes.
            /// </summary>
            private static float GetContentWidth(LayoutElement q)
            {
                return q.ArrangedSize.X + q.Padding.X + q.Padding.Z;
            }

            /// <summary>
            /// Joins the element to its group and equalizes widths in both directions: a narrower
            /// newcomer is stretched to the group width, and a wider one raises the group width and
            /// re-stretches every earlier member.
            /// </summary>
            internal void AddToAlignGroup(string q, LayoutElement r)
            {
                float num = GetContentWidth(r);
                for (int index = 0; index < alignGroups.Count; ++index)
                {
                    AlignGroup current = alignGroups[index];
                    if (current.GroupId == q)
                    {
                        // Orientation is forced to Horizontal for the call so the element
                        // stretches instead of gaining spacing. The target adds the margins back
                        // because ArrangeHorizontal subtracts them. For example, group 0.2,
                        // content 0.15 and margins 0.01 each give a target of 0.22 and 0.05 of
                        // extra width, so the content reaches 0.2.
                        if (current.GroupWidth - 1e-05f > num)
                        {
                            AxisMatch orientation = r.Orientation;
                            r.Orientation |= AxisMatch.Horizontal;
                            r.ArrangeHorizontal(current.GroupWidth + r.Margin.X + r.Margin.Z);
                            r.Orientation = orientation;
                        }
                        else if (current.GroupWidth + 1e-05f < num)
                        {
                            // Differences within 1e-05 skip both branches, so near-equal widths do
                            // not cause repeated re-arranging.
                            current.GroupWidth = num;
                            foreach (LayoutElement member in current.Members)
                            {
                                AxisMatch orientation = member.Orientation;
                                member.Orientation |= AxisMatch.Horizontal;
                                member.ArrangeHorizontal(current.GroupWidth + member.Margin.X + member.Margin.Z);
                                member.Orientation = orientation;
                                // Members changed width after their parents were measured, so
                                // those parents must measure again.
                                member.Parent?.Reset();
                            }
                        }

                        current.Members.Add(r);
                        // AlignGroup is a struct and current is a copy, so without this write-back
                        // the new GroupWidth would be lost.
                        alignGroups[index] = current;
                        return;
                    }
                }

                // An unknown id starts a group whose width is this element's content width.
                alignGroups.Add(new AlignGroup()
                {
                    Members = new List<LayoutElement>()
                    {
                        r
                    }
                    , GroupId = q, GroupWidth = num
                });
            }

            /// <summary>
            /// Rebuilds the groups before a pass by clearing them and walking every container below
            /// the given panel.
            /// </summary>
            internal void CollectAlignGroups(StackPanel q)
            {
                Stack<ContainerBase> stack = new Stack<ContainerBase>();
                stack.Push((ContainerBase) q);
                List<LayoutElement> elementList = new List<LayoutElement>();
                List<string> stringList = new List<string>();
                alignGroups.Clear();
                while (stack.Count > 0)
                {
                    foreach (LayoutElement element in stack.Pop().elements)
                    {
                        if (element.SameWidthId != null)
                        {
                            if (!element.IsArranged)
                                stringList.Add(element.SameWidthId);
                            else
                                elementList.Add(element);
                        }

                        if (ObjectLookup.TryCast<ContainerBase, LayoutElement>(element, out ContainerBase container))
                            stack.Push(container);
                    }
                }

                // Arranged elements never register again, because EnsureMeasured only registers
                // while measuring. When a group has any unarranged member, its arranged members
                // are reset so the whole group registers afresh and agrees on one width.
                if (stringList.Count <= 0)
                    return;
                foreach (LayoutElement element in elementList)
                {
                    if (stringList.Contains(element.SameWidthId))
                        element.Reset();
                }
            }

            /// <summary>
            /// GroupWidth is the shared content width, arranged width plus horizontal padding, that
            /// members are stretched to.
            /// </summary>
            private struct AlignGroup
            {
                public string GroupId;
                public List<LayoutElement> Members;
                public float GroupWidth;
            }
        }
    }
}
