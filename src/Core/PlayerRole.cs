/*
 * Thirteen roles with explicit values from 0 to 12. None is 0, so an unset role reads as None.
 */
using ms = global::System;

namespace Core
{
    public enum PlayerRole : int
    {
        None = 0,
        Host = 1,
        Client = 2,
        Spectator = 3,
        Driver = 4,
        Builder = 5,
        Miner = 6,
        Lumberjack = 7,
        Carrier = 8,
        Engineer = 9,
        Scout = 10,
        Helper = 11,
        Bot = 12,
    }
}
