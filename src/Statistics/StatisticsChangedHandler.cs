/*
 * Delegate given a sync record and a changed flag.
 */
using System;
using ms = global::System;

namespace Statistics
{
    public delegate void StatisticsChangedHandler(SyncRecord entry, Boolean changed);
}
