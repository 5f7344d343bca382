using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    /// <summary>
    /// Exposes a read-only IsEnabled flag.
    /// </summary>
    public interface IHasEnabledState
    {
        Boolean IsEnabled { get; }
    }
}
