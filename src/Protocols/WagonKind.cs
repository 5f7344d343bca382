using System;
using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// What the player is doing, as shown in the platform presence; None is zero and is what a
    /// default value holds.
    /// </summary>
    public enum WagonKind : Int32
    {
        None,
        MainMenu,
        Lobby,
        LobbyPrivate,
        Endless2,
        Quick2,
        Versus,
        TimeAttack2,
    }
}
