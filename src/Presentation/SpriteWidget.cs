/*
 * Draws a UI tree at a screen point, usually projected each frame from a scene node plus an
 * offset. The widget destroys itself when that node is removed or when the tree reports IsDirty
 * after an update. Content is wrapped in a root panel that is measured and arranged against the
 * viewport on demand. Draw suspends the caller's sprite batch around the tree's own overlay pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Presentation {
    public class SpriteWidget : Scripting.Context, Rendering.IEventListener, Layout.IMovement, Scripting.IUpdatable, Support.IUpdatable {
        public SceneNode Anchor;
        public Vector3 AnchorOffset;
        public Vector2 ScreenPosition;
        public bool CenterOnSelect;
        private bool followAnchor;
        private Effects.StackPanel root;
        public Callbacks.Controller InputState;
        private Vector2 centerOffset;

        public SpriteWidget(Statistics.LayoutElement content, bool followAnchor = true) :
            base(Scripting.Switch.Off) {
            this.followAnchor = followAnchor;
            this.root = new Effects.StackPanel();
            this.root.Padding = Vector4.Zero;
            this.root.Margin = Vector4.Zero;
            this.root.Orientation = GameEngine.AxisMatch.Horizontal | GameEngine.AxisMatch.Vertical;
            this.root.Alignment = GameEngine.Align.Left | GameEngine.Align.Up;
            // The root is its own navigation owner.
            this.root.OwnerNode = this.root;
            this.root.AddChild(content);
        }

        public Scripting.Layer Layer() {
            return Scripting.Layer.Middle;
        }

        public virtual void Draw(Interop2.FrameContext context) {
            if (context.Handled) {
                return;
            }
            Support.BlueprintRenderer renderer = context.Input2;
            if (!this.root.IsArranged) {
                this.EnsureArranged();
            }
            Contracts.OverlayRenderer overlay = renderer.Batcher;
            // The shared batch is ended first and restarted afterwards with deferred alpha
            // blending, so the tree's overlay pass does not run inside it.
            overlay.GetSpriteBatch().End();
            this.DrawTree(context.Input2, context.Time);
            overlay.GetSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        }

        public void DrawTree(Support.BlueprintRenderer renderer, GameTime gameTime) {
            Contracts.OverlayRenderer overlay = renderer.Batcher;
            overlay.DrawOverlayTarget(null, null);
            if (this.followAnchor) {
                // Anchor must be set whenever followAnchor is true.
                this.ScreenPosition = overlay.ProjectToScreenScaled(this.Anchor.WorldPosition + this.AnchorOffset);
            }
            this.root.Draw(overlay, gameTime, this.ScreenPosition + this.centerOffset, 1f);
            overlay.EndBatch();
        }

        private void EnsureArranged() {
            Support.BlueprintRenderer view = Protocols.GameContext.GetCurrent().GetViewManager();
            // The layout space is 1/Scale high and as wide as the viewport aspect ratio times that
            // height. For example, 1920 × 1080 at Scale 1 gives about 1.78 × 1.
            float width = (float)view.ViewportWidth / view.ViewportHeight;
            float scale = Protocols.GameContext.GetCurrent().GetViewManager().Batcher.Scale;
            float height = 1f / scale;
            width *= height;
            // Measuring and arranging repeat until the root reports itself arranged.
            while (!this.root.IsArranged) {
                this.root.EnsureMeasured(new Statistics.LayoutElement.LayoutContext(new Vector2(width, height)));
                if (this.CenterOnSelect) {
                    // With CenterOnSelect, the root is shifted back by half its size so it is
                    // centred on ScreenPosition.
                    this.centerOffset = -this.root.ArrangedSize / 2f;
                }
                this.root.ArrangeHorizontal(width);
                this.root.ArrangeVertical(height);
            }
        }

        public virtual void Apply(Statistics.UpdateContext context) {
            this.Update(context.Time);
        }

        public void Update(GameTime gameTime) {
            // A removed anchor destroys the widget; a null anchor does not.
            if (this.Anchor?.Removed ?? false) {
                this.Destroy(false);
            }
            this.EnsureArranged();
            this.root.Update(gameTime, this.InputState);
            // If input leaves the tree with IsDirty set, the widget is also destroyed.
            if (this.root.IsDirty) {
                this.Destroy(false);
            }
        }

        public void Update() {
            this.root.Reset();
        }
    }
}
