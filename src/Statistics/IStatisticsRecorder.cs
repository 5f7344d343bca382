/*
 * Checks whether a scene object can be recorded, and records it.
 */
using System;
using ms = global::System;

namespace Statistics
{
    public interface IStatisticsRecorder
    {
        Boolean CanRecord(Components.SceneObject component);
        void Record(Components.SceneObject component);
    }
}
