/*
 * A tree node that lists its children and reads or sets its parent. Given a step context, it
 * answers availability, a mode and a spawn request.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    public interface ISceneNode
    {
        Effects.CountdownSnapshot<Int32, Single, Single> CreateSpawnRequest(StepContext key);
        RenderMode Resolve(StepContext key);
        ms.Collections.Generic.IEnumerable<ISceneNode> GetChildren();
        /// <summary>
        /// Parent is overloaded: called with no argument it reads the parent, and with one argument
        /// it sets it.
        /// </summary>
        ISceneNode Parent();
        void Parent(ISceneNode parent);
        Boolean IsAvailable(StepContext key);
    }
}
