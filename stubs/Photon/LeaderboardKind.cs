// Stands in for the rooms client library's connection states (PhotonPeerTransport.GetState).
using ms = global::System;

namespace Core
{
    /// <summary>
    /// The rooms client's connection state (PhotonPeerTransport.GetState). Values are fixed from 0 to 10.
    /// </summary>
    public enum LeaderboardKind : int
    {
        Uninitialized = 0,
        PeerCreated = 1,
        ConnectingToNameServer = 2,
        ConnectedToNameServer = 3,
        Authenticating = 4,
        ConnectedToMaster = 5,
        Joining = 6,
        Joined = 7,
        Disconnecting = 8,
        DisconnectingFromGameServer = 9,
        Disconnected = 10,
    }
}
