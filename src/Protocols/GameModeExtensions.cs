/*
 * Extension helpers on the game mode: a player-count check and a short display name.
 */
namespace Protocols
{
    internal static class GameModeExtensions
    {
        public static bool IsModeCountValid(this GameEngine.GameMode q, int r)
        {
            // QuickVS needs exactly 4 players and every other mode 2 to 4, so 3 is valid for Quick
            // but not for QuickVS.
            return q == GameEngine.GameMode.QuickVS
                ? r == 4
                : r >= 2 && r <= 4;
        }

        public static string GetModeDisplayName(this GameEngine.GameMode q)
        {
            switch (q)
            {
                case GameEngine.GameMode.QuickVS:
                    return "Versus";

                case GameEngine.GameMode.Quick:
                    return "Quick";

                case GameEngine.GameMode.EndlessRouge:
                    return "Endless";

                default:
                    // Any other mode falls back to its enum member name.
                    return q.ToString();
            }
        }
    }
}
