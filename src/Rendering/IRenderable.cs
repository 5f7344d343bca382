using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    /// <summary>
    /// Rendering lifecycle of one frame: OnBeginFrame, the scene passes, then the overlay passes.
    /// </summary>
    public interface IRenderable
    {
        void OnBeginFrame(Support.BlueprintRenderer renderer);
        /// <summary>
        /// ProcessDeferred, ApplyFinalizers and DrawOverlays take the renderer and the game time;
        /// RenderPostPass and RenderSprites take the overlay renderer.
        /// </summary>
        void ProcessDeferred(Support.BlueprintRenderer renderer, p.GameTime gameTime);
        void ApplyFinalizers(Support.BlueprintRenderer renderer, p.GameTime gameTime);
        void DrawOverlays(Support.BlueprintRenderer renderer, p.GameTime gameTime);
        /// <summary>
        /// UpdateHud receives the blueprint and an alpha factor.
        /// </summary>
        void UpdateHud(Effects.Blueprint blueprint, Single alpha);
        void RenderPostPass(Contracts.OverlayRenderer overlay, p.GameTime gameTime);
        void RenderSprites(Contracts.OverlayRenderer overlay, p.GameTime gameTime);
        void RenderScene(Support.BlueprintRenderer renderer);
        Single GetCameraZoom();
    }
}
