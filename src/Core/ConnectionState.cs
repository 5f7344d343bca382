/*
 * Seven connection states with explicit values from Disconnected at 0 to Failed at 6. Disconnected
 * is what a default value holds.
 */
using ms = global::System;

namespace Core
{
    public enum ConnectionState : int
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Authenticating = 3,
        Ready = 4,
        Disconnecting = 5,
        Failed = 6,
    }
}
