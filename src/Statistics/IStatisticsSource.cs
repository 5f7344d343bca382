/*
 * Gives the parent scene object.
 */
using ms = global::System;

namespace Statistics
{
    internal interface IStatisticsSource
    {
        Components.SceneObject GetParent();
    }
}
