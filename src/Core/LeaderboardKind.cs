using ms = global::System;

namespace Core
{
    /// <summary>
    /// Values are fixed from 0 to 10.
    /// </summary>
    public enum LeaderboardKind : int
    {
        Distance = 0,
        Time = 1,
        Score = 2,
        Stations = 3,
        Bolts = 4,
        Wagons = 5,
        Daily = 6,
        Weekly = 7,
        Versus = 8,
        Quick = 9,
        Endless = 10,
    }
}
