/*
 * Builds StackPanel trees fluently. Static factories wrap a new panel of a chosen kind. Each
 * WithStyle overload adds an element as a child of that panel, copies only the style arguments
 * that were given, and returns the builder for chaining. Type-specific overloads reuse the
 * LayoutElement overload for the shared fields, then set their own extras or subscribe callbacks.
 * The finished panel comes back through Node, GetNode or an implicit conversion.
 */
using System;
using System.Collections.Generic;
using GameEngine;
using Statistics;
using Profiles;
using Interop2;
using Effects;
using Components;
using Microsoft.Xna.Framework;

namespace Protocols {
    internal class NodeBuilder {
        /// <summary>
        /// The panel being built; each With call adds to it.
        /// </summary>
        public StackPanel Node;

        /// <summary>
        /// Wraps a MaxLayoutNode, whose children are sized to the widest cell per column across its
        /// sibling rows.
        /// </summary>
        public static NodeBuilder MaxLayout() {
            return new NodeBuilder(new MaxLayoutNode());
        }

        private NodeBuilder(StackPanel node) {
            this.Node = node;
        }

        public static NodeBuilder Create() {
            return new NodeBuilder(new StackPanel());
        }

        /// <summary>
        /// Creates a plain panel and sets only the fields whose arguments are non-null; stacking
        /// maps to Orientation2.
        /// </summary>
        public static NodeBuilder CreateStyled(Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default, Stacking? stacking = default, float? maxSize = default) {
            StackPanel panel = new StackPanel();
            AssignIfSet(padding, padding.GetValueOrDefault(), ref panel.Padding);
            AssignIfSet(margin, margin.GetValueOrDefault(), ref panel.Margin);
            AssignIfSet(color, color.GetValueOrDefault(), ref panel.Color);
            AssignIfSet(enabledColor, enabledColor.GetValueOrDefault(), ref panel.EnabledColor);
            AssignIfSet(isDirty, isDirty.GetValueOrDefault(), ref panel.IsDirty);
            AssignIfSet(enableNavigation, enableNavigation.GetValueOrDefault(), ref panel.EnableNavigation);
            AssignIfSet(alignment, alignment.GetValueOrDefault(), ref panel.Alignment);
            AssignIfSet(orientation, orientation.GetValueOrDefault(), ref panel.Orientation);
            AssignIfSet(stacking, stacking.GetValueOrDefault(), ref panel.Orientation2);
            AssignIfSet(maxSize, maxSize.GetValueOrDefault(), ref panel.MaxSize);
            return new NodeBuilder(panel);
        }

        /// <summary>
        /// The element is added before its style is applied, and each null argument leaves that
        /// field at its current value.
        /// </summary>
        public NodeBuilder WithStyle(LayoutElement element, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default) {
            this.Node.AddChild(element);
            AssignIfSet(padding, padding.GetValueOrDefault(), ref element.Padding);
            AssignIfSet(margin, margin.GetValueOrDefault(), ref element.Margin);
            AssignIfSet(color, color.GetValueOrDefault(), ref element.Color);
            AssignIfSet(enabledColor, enabledColor.GetValueOrDefault(), ref element.EnabledColor);
            AssignIfSet(isDirty, isDirty.GetValueOrDefault(), ref element.IsDirty);
            AssignIfSet(enableNavigation, enableNavigation.GetValueOrDefault(), ref element.EnableNavigation);
            AssignIfSet(alignment, alignment.GetValueOrDefault(), ref element.Alignment);
            AssignIfSet(orientation, orientation.GetValueOrDefault(), ref element.Orientation);
            return this;
        }

        /// <summary>
        /// Adds the children in enumeration order without changing their style.
        /// </summary>
        public NodeBuilder WithChildren(IEnumerable<LayoutElement> children) {
            foreach (LayoutElement child in children) {
                this.Node.AddChild(child);
            }
            return this;
        }

        /// <summary>
        /// Lets a builder be passed wherever a StackPanel is expected; the conversion yields Node.
        /// </summary>
        public static implicit operator StackPanel(NodeBuilder builder) {
            return builder.Node;
        }

        /// <summary>
        /// Boxing a Nullable with no value gives null, so target is written only when the caller
        /// passed a value; value carries the unwrapped form. For example, a null padding leaves
        /// Padding untouched, while a padding of Vector4.Zero overwrites it.
        /// </summary>
        protected static void AssignIfSet<TValue, TNullable>(TNullable source, TValue value, ref TValue target) {
            if ((object)source != null) {
                target = value;
            }
        }

        public StackPanel GetNode() {
            return this.Node;
        }

        /// <summary>
        /// Wraps a ToggleChildrenNode, which needs two children added before it is arranged.
        /// </summary>
        public static NodeBuilder CreateToggle() {
            return new NodeBuilder(new ToggleChildrenNode());
        }

        public NodeBuilder WithStyle(MenuPrompt prompt, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default, Action<MenuPrompt> onOpened = null, Action<MenuPrompt> onCancelled = null, Action<MenuPrompt> onConfirmed = null) {
            // The cast picks the LayoutElement overload; without it, this call would resolve to
            // this same overload and recurse.
            this.WithStyle((LayoutElement)prompt, padding, margin, color, enabledColor, isDirty, enableNavigation, alignment, orientation);
            // Each call adds the handlers again, so styling the same prompt twice subscribes
            // twice.
            if (onOpened != null) {
                prompt.Opened += onOpened;
            }
            if (onCancelled != null) {
                prompt.Cancelled += onCancelled;
            }
            if (onConfirmed != null) {
                prompt.Confirmed += onConfirmed;
            }
            return this;
        }

        public NodeBuilder WithStyle(StackPanel panel, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default, Stacking? stacking = default, float? maxSize = default, float? minHeight = default, float? minWidth = default) {
            this.WithStyle((LayoutElement)panel, padding, margin, color, enabledColor, isDirty, enableNavigation, alignment, orientation);
            // Panel-only settings are applied after the shared ones, each only when its argument
            // has a value.
            if (stacking.HasValue) {
                panel.Orientation2 = stacking.Value;
            }
            if (maxSize.HasValue) {
                panel.MaxSize = maxSize.Value;
            }
            if (minHeight.HasValue) {
                panel.MinHeight = minHeight.Value;
            }
            if (minWidth.HasValue) {
                panel.MinWidth = minWidth.Value;
            }
            return this;
        }

        public NodeBuilder WithStyle(NumberSlider slider, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default, Action<int> onValueChanged = null) {
            this.WithStyle((LayoutElement)slider, padding, margin, color, enabledColor, isDirty, enableNavigation, alignment, orientation);
            if (onValueChanged != null) {
                // Adds the handler on each call, in the same way as the prompt overload.
                slider.ValueChanged += onValueChanged;
            }
            return this;
        }

        public NodeBuilder WithStyle(TextLabel label, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default, bool? autoWidth = default, float? fontScale = default, bool measure = false) {
            this.WithStyle((LayoutElement)label, padding, margin, color, enabledColor, isDirty, enableNavigation, alignment, orientation);
            if (autoWidth.HasValue) {
                label.AutoWidth = autoWidth.Value;
            }
            if (fontScale.HasValue) {
                label.FontScale = fontScale.Value;
            }
            // With measure set, GetHorizontalSpace is called once here and its result is
            // discarded.
            if (measure) {
                label.GetHorizontalSpace();
            }
            return this;
        }

        public NodeBuilder WithStyle(ImageElement image, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default) {
            // Image elements take only the shared style fields.
            this.WithStyle((LayoutElement)image, padding, margin, color, enabledColor, isDirty, enableNavigation, alignment, orientation);
            return this;
        }

        public NodeBuilder WithStyle(RichText text, Vector4? padding = default, Vector4? margin = default, Color? color = default, Color? enabledColor = default, bool? isDirty = default(bool?), bool? enableNavigation = default, Align? alignment = default, AxisMatch? orientation = default, bool? active = default, float? scale = default) {
            this.WithStyle((LayoutElement)text, padding, margin, color, enabledColor, isDirty, enableNavigation, alignment, orientation);
            // For rich text, the active argument sets AutoWidth and scale sets FontScale.
            if (active.HasValue) {
                text.AutoWidth = active.Value;
            }
            if (scale.HasValue) {
                text.FontScale = scale.Value;
            }
            return this;
        }
    }
}
