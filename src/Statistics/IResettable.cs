using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// Whether the object can still be used (a track piece that is not disabled, iron that is not
    /// used up); pings snap only to such objects.
    /// </summary>
    public interface IResettable
    {
        Boolean IsEnabled();
    }
}
