/*
 * Two checks, accept and reject, each given a scene object and an integer.
 */
using System;
using ms = global::System;

namespace Statistics
{
    public interface IStatisticsFilter
    {
        Boolean Accepts(Components.SceneObject component, Int32 value);
        Boolean Rejects(Components.SceneObject component, Int32 value);
    }
}
