/*
 * Delegate that receives a sequence of scene objects.
 */
using ms = global::System;

namespace Statistics
{
    public delegate void StatisticsBatchHandler(ms.Collections.Generic.IEnumerable<Components.SceneObject> components);
}
