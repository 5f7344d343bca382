/*
 * Arranges a panel of two children. Along the stacking axis, child 1 keeps its own size and child
 * 0 takes whatever is left. Across the stacking axis, both children are stretched to the inner
 * size only when AxisMatchChildren is set, which the UI parser can assign by name. Both arrange
 * methods and Reset index children 0 and 1 directly, so the panel needs at least two children.
 */
using GameEngine;
using Profiles;
using Protocols;
using Statistics;
using Effects;

namespace Components {
    internal class ToggleChildrenNode : StackPanel {
        public bool AxisMatchChildren;

        static ToggleChildrenNode() {
            UiParser.RegisterProperty("AxisMatchChildren", (element, value) => (element as ToggleChildrenNode).AxisMatchChildren = (bool)value, UiParser.PropertyType.Bool);
        }

        public ToggleChildrenNode() {
            this.Orientation = AxisMatch.Horizontal | AxisMatch.Vertical;
            this.Orientation2 = Stacking.Horizontal;
        }

        public override bool ArrangeHorizontal(float width) {
            if (this.Orientation2 == Stacking.Horizontal) {
                if (base.ArrangeHorizontal(width)) {
                    // Removes the part of this node's horizontal space that lies outside its
                    // arranged size, then child 1's width. For example, width 1.0 with 0.1 outside
                    // and child 1 at 0.3 leaves 0.6 for child 0.
                    width -= ((LayoutElement)this).GetHorizontalSpace() - this.ArrangedSize.X;
                    width -= ((ContainerBase)this).elements[1].GetHorizontalSpace();
                    ((ContainerBase)this).elements[0].ArrangeHorizontal(width);
                    return true;
                }
            }
            else if (this.AxisMatchChildren && base.ArrangeHorizontal(width)) {
                width -= ((LayoutElement)this).GetHorizontalSpace() - this.ArrangedSize.X;
                ((ContainerBase)this).elements[1].ArrangeHorizontal(width);
                ((ContainerBase)this).elements[0].ArrangeHorizontal(width);
                return true;
            }
            return false;
        }

        public override void ArrangeVertical(float height) {
            // Mirrors ArrangeHorizontal on the vertical axis.
            if (this.Orientation2 == Stacking.Vertical) {
                base.ArrangeVertical(height);
                height -= ((LayoutElement)this).GetVerticalSpace() - this.ArrangedSize.Y;
                height -= ((ContainerBase)this).elements[1].GetVerticalSpace();
                ((ContainerBase)this).elements[0].ArrangeVertical(height);
                return;
            }
            if (this.AxisMatchChildren) {
                base.ArrangeVertical(height);
                height -= ((LayoutElement)this).GetVerticalSpace() - this.ArrangedSize.Y;
                ((ContainerBase)this).elements[1].ArrangeVertical(height);
                ((ContainerBase)this).elements[0].ArrangeVertical(height);
            }
        }

        public override void Reset() {
            // Only an arranged panel is reset, and its two children are reset with it.
            if (this.IsArranged) {
                base.Reset();
                ((ContainerBase)this).elements[1].Reset();
                ((ContainerBase)this).elements[0].Reset();
            }
        }
    }
}
