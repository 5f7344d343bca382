/*
 * Converts itself to a Sender handle.
 */
using ms = global::System;

namespace Statistics
{
    public interface IStatisticsReportSource
    {
        Profiles.Sender ToHandle();
    }
}
