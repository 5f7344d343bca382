using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    /// <summary>
    /// Rendering lifecycle: Load, then per-frame Update and Draw, then Unload.
    /// </summary>
    public interface IRenderable
    {
        void Load(Support.BlueprintRenderer scene);
        /// <summary>
        /// Update and Draw each come in two overloads, one taking a scene and one a world.
        /// </summary>
        void Update(Support.BlueprintRenderer scene, p.GameTime gameTime);
        void Draw(Support.BlueprintRenderer scene, p.GameTime gameTime);
        void DrawOverlay(Support.BlueprintRenderer scene, p.GameTime gameTime);
        /// <summary>
        /// Prepare receives the viewport and a scale factor.
        /// </summary>
        void Prepare(Shared.Viewport viewport, Single scale);
        void Update(Contracts.World world, p.GameTime gameTime);
        void Draw(Contracts.World world, p.GameTime gameTime);
        void Unload(Support.BlueprintRenderer scene);
        Single GetDepth();
    }
}
