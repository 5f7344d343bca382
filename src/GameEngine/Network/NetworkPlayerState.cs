/*
 * Four player states counting up from Lobby at 0 to AfterGame at 3.
 */
namespace GameEngine.Network;

public enum NetworkPlayerState
{
    Lobby,
    Loaded,
    Ready,
    AfterGame
}
