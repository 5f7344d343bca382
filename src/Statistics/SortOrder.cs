/*
 * Four values counting from None at 0 to ReplayClosed at 3.
 */
using ms = global::System;

namespace Statistics
{
    public enum SortOrder : int
    {
        None,
        Ascending,
        Descending,
        ReplayClosed,
    }
}
