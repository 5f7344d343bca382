/*
 * A disposable session that renders into a render target, given a blueprint renderer and two
 * GameTime values.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Presentation
{
    public interface IRenderLayerPass : Scripting.ISession, ms.IDisposable
    {
        void Render(p.Graphics.RenderTarget2D target, Support.BlueprintRenderer scene, p.GameTime gameTime, p.GameTime elapsedTime);
    }
}
