/*
 * Places its children evenly on a circle around the panel's centre and lets a controller stick
 * pick one by direction. Measure sizes the panel from Radius and the first child, and records the
 * offset that centres a child of that size on a point. Draw reuses that offset for every child,
 * snaps positions to pixelStep and highlights the selected child with a caption box. Update turns
 * the stick angle into the same index order Draw uses, debounces changes with selectDelay and
 * keeps the selection until releaseTimer runs out after the stick is let go.
 */
using System;
using GameEngine;
using Callbacks;
using Contracts;
using Protocols;
using Profiles;
using Statistics;
using Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Components {
    public class RadialLayoutNode : StackPanel {
        /// <summary>
        /// Distance from the panel centre to the point each child is centred on.
        /// </summary>
        public float Radius;
        /// <summary>
        /// Set in Measure to the negative of half the first child's size plus its left/top margin
        /// and padding. Every child is offset by it, so all are centred as if they were sized like
        /// the first.
        /// </summary>
        private Vector2 centerOffset;
        /// <summary>
        /// Restarted on every frame the stick is moved. Once it has expired with the stick at rest,
        /// Update clears the selection.
        /// </summary>
        private Countdown releaseTimer = new Countdown(0.5f, Priority.Low, null, false);
        /// <summary>
        /// Delay before a change of direction to a different index is committed.
        /// </summary>
        private Countdown selectDelay = new Countdown(0.05f, Priority.Low, null, false);
        /// <summary>
        /// Index the stick last pointed at, or -1 after a release. A release also stops
        /// selectDelay, so the next movement commits at once.
        /// </summary>
        private int pendingIndex = -1;

        public override Vector2 Measure(LayoutElement.LayoutContext context) {
            // With navigation enabled the panel owns its children's navigation; otherwise they
            // report to this panel's own owner.
            if (this.EnableNavigation) {
                foreach (LayoutElement child in ((ContainerBase)this).elements) {
                    child.OwnerNode = this;
                }
            }
            else {
                foreach (LayoutElement child in ((ContainerBase)this).elements) {
                    child.OwnerNode = this.OwnerNode;
                }
            }
            // An empty panel measures as zero and never reads a first child.
            if (((ContainerBase)this).elements.Count == 0) {
                return Vector2.Zero;
            }
            foreach (LayoutElement child in ((ContainerBase)this).elements) {
                child.EnsureMeasured(context);
            }
            LayoutElement first = ((ContainerBase)this).elements[0];
            this.centerOffset = -new Vector2(first.ArrangedSize.X / 2f + first.Margin.X + first.Padding.X,
                                     first.ArrangedSize.Y / 2f + first.Margin.Y + first.Padding.Y);
            // The size is 2 × Radius plus the first child's full space on each axis. For example,
            // Radius 0.2 with a child taking 0.1 × 0.05 gives 0.5 × 0.45.
            return new Vector2(2f * Radius + first.GetHorizontalSpace(), 2f * Radius + first.GetVerticalSpace());
        }

        public override void Draw(OverlayRenderer overlay, GameTime gameTime, Vector2 position, float alpha) {
            Vector2 center = position + this.ArrangedSize / 2f;
            // Angle between neighbouring children; with 4 children it is π/2.
            float step = (float)(Math.PI * 2.0 / ((ContainerBase)this).elements.Count);
            // The centre is snapped to the pixelStep grid so every child is placed from an aligned
            // point.
            center.X -= center.X % this.pixelStep;
            center.Y -= center.Y % this.pixelStep;
            for (int i = 0; i < ((ContainerBase)this).elements.Count; i++) {
                float cos = (float)Math.Cos(step * i);
                var        sin = (float)Math.Sin(step * i);
                // Child 0 sits straight above the centre and later children follow clockwise on
                // screen. With 4 children and Radius 1, the offsets are about (0,-1), (1,0), (0,1)
                // and (-1,0).
                var offset = new Vector2 { Y = -cos * Radius, X = sin * Radius };

                // C# remainder keeps the sign of the dividend, so this truncates the offset toward
                // zero on both sides of the centre.
                offset.X -= offset.X % this.pixelStep;
                offset.Y -= offset.Y % this.pixelStep;
                LayoutElement child = ((ContainerBase)this).elements[i];
                Vector2 childPosition = this.centerOffset + offset + center;
                childPosition.X += child.Margin.X + child.Spacing.X;
                childPosition.Y += child.Margin.Y + child.Spacing.Y;
                // Moves the position up to the next multiple of pixelStep. A value already on the
                // grid gains a full step.
                childPosition.X +=
                    this.pixelStep - childPosition.X % this.pixelStep;
                childPosition.Y +=
                    this.pixelStep - childPosition.Y % this.pixelStep;
                // Padding X and Z are added to the width, and Y and W to the height, so the
                // background covers the child and its padding.
                Vector2 backgroundSize = child.ArrangedSize +
                                  new Vector2(
                                              child.Padding.X + child.Padding.Z,
                                              child.Padding.Y + child.Padding.W);
                // The selected child is drawn in EnabledColor, and only while IsDirty is set;
                // otherwise every child uses Color.
                if (i == this.RawSelectedIndex && this.IsDirty) {
                    overlay.DrawScaledTexture(childPosition, backgroundSize, Vector2.Zero,
                        (child.EnabledColor * alpha)
                      );
                    // The cast is needed because TextLabelNode hides GetVerticalSpace with a
                    // version that returns its tooltip string. The selected child must therefore
                    // be a TextLabelNode, or this line throws.
                    string text = ((TextLabelNode)child).GetVerticalSpace();
                    if (text != null) {
                        // The caption sits above the centre. Its text is scaled to 0.001 of the
                        // panel height, and its box is grown by fixed padding around the measured
                        // text.
                        var labelPosition = center + new Vector2(0f, -0.18f);
                        SpriteFont spriteFont = this.renderer.Font();
                        float textScale = 0.001f * this.ArrangedSize.Y;
                        var                       textSize = LanguageExtensions.MeasureText(spriteFont, text) * textScale;
                        var boxPadding =
                            new Vector2(0.01f, 0.01f);
                        var boxExtra =
                            new Vector2(0.008f, 0.002f);
                        var boxSize = textSize + boxPadding + boxExtra;
                        var boxPosition = labelPosition - new Vector2(textSize.X / 2f, 0f) -
                                              boxPadding;
                        var arrowSize =
                            new Vector2(0.01f, 0.01f);
                        // The pointer is two mirrored triangles centred on the label at the box's
                        // bottom edge; the second triangle is shifted left by one arrow width.
                        var arrowPosition =
                            new Vector2(labelPosition.X, boxPosition.Y + boxSize.Y);
                        overlay.DrawScaledTexture(boxPosition, boxSize, Vector2.Zero,
                            (child.Color * alpha)
                          );
                        overlay.DrawTriangle(arrowPosition, arrowSize, Vector2.Zero,
                            (child.Color * alpha), OverlayRenderer.FlipMode.Horizontal);
                        overlay.DrawTriangle(arrowPosition, arrowSize, new Vector2(-arrowSize.X, 0f),
                            (child.Color * alpha), OverlayRenderer.FlipMode.None);
                        overlay.DrawStringAligned(text, labelPosition, Vector2.Zero, spriteFont, textScale, Axis.Option1);
                    }
                }
                else {
                    overlay.DrawScaledTexture(childPosition, backgroundSize, Vector2.Zero,
                        (child.Color * alpha)
                      );
                }
                // The child draws inside the background, past its left and top padding.
                childPosition.X += child.Padding.X;
                childPosition.Y += child.Padding.Y;
                child.Draw(overlay, gameTime, childPosition, alpha);
                if (this.Orientation2 == Stacking.Horizontal) {
                    position.X += child.GetHorizontalSpace();
                }
                else {
                    position.Y += child.GetVerticalSpace();
                }
            }
        }

        /// <summary>
        /// This panel does no arrange work. Children keep their measured sizes, and Draw positions
        /// them.
        /// </summary>
        public override bool ArrangeHorizontal(float width) {
            return false;
        }

        public override void ArrangeVertical(float height) { }

        public override bool Update(GameTime gameTime, Controller controller) {
            // Input is read only while IsDirty is set.
            if (!this.IsDirty) {
                return false;
            }
            ControllerState state = controller.GetState();
            // A stick deflection above 0.1 counts as aiming, and each such frame restarts
            // releaseTimer.
            if (state.IsMoving(0.1f)) {
                this.releaseTimer.Stop();
                this.releaseTimer.Start();
                Vector2 stick = state.GetStick();
                stick.Normalize();
                // Converts the direction to a fraction of a turn in [0, 1) that matches Draw's
                // order, then to an index. For example, with 4 children a stick of (1, 0) gives
                // atan2(-1, 0) = -π/2, which becomes 0.25 after the division, 1.0 after scaling,
                // and index 1.
                float angle = (float)Math.Atan2(-stick.X, stick.Y);
                angle /= -6.2831855f;
                if (angle < 0f) {
                    angle += 1f;
                }
                angle *= ((ContainerBase)this).elements.Count;
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even. The
                // modulo folds a result equal to the count back to 0: a fraction of 0.95 with 4
                // children gives 3.8, which rounds to 4 and becomes 0.
                int index = Convert.ToInt32(angle);
                index %= ((ContainerBase)this).elements.Count;
                // A new index restarts selectDelay. The same index keeps ticking it and commits
                // once it has expired or is not running.
                if (this.pendingIndex != index && this.pendingIndex != -1) {
                    this.pendingIndex = index;
                    this.selectDelay.Start();
                }
                else {
                    this.selectDelay.Update(gameTime);
                    if (this.selectDelay.IsExpired || !this.selectDelay.IsRunning) {
                        base.SelectedIndex = index;
                        this.pendingIndex = index;
                        this.UpdateCallback?.Invoke(gameTime, controller, true);
                    }
                }
                return true;
            }
            // After a release the selection is held until releaseTimer runs out. Then the
            // selection, the pending index and selectDelay are all cleared.
            if (this.releaseTimer.IsExpired || !this.releaseTimer.IsRunning) {
                this.pendingIndex = -1;
                base.SelectedIndex = -1;
                this.selectDelay.Stop();
                this.UpdateCallback?.Invoke(gameTime, controller, true);
                return false;
            }
            this.releaseTimer.Update(gameTime);
            this.UpdateCallback?.Invoke(gameTime, controller, true);
            return false;
        }
    }
}
