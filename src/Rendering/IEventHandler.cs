using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Handles an entity event.
    /// </summary>
    public interface IEventHandler
    {
        void Handle(Interop2.EntityEvent entityEvent);
    }
}
