/*
 * A disposable session with a Present method taking two GameTime values.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Presentation
{
    public interface IPresentationPass : Scripting.ISession, ms.IDisposable
    {
        void Present(p.GameTime gameTime, p.GameTime elapsedTime);
    }
}
