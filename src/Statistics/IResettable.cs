using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// The result reports how the reset went.
    /// </summary>
    public interface IResettable
    {
        Boolean Reset();
    }
}
