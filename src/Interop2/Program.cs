/*
 * Entry point. It sets a graphics environment variable, makes sure GameApp.FileStorage exists, and
 * flips AllowTelemetry while the first screen is chosen if cheat.txt contains a marker string.
 * Then it creates and runs the GameApp.
 */
using Presentation;
using Protocols;
using Statistics;
using Support;
using System;
using System.Linq;

namespace Interop2
{
    public class Program
    {
        public static void Main(string[] args, bool option)
        {
            Environment.SetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI", "1");
            if (GameApp.FileStorage == null)
                GameApp.FileStorage = new CloudStorage();

            bool CheatEnabled = false;
            // .Result blocks until each asynchronous storage call completes.
            if (GameApp.FileStorage.Exists("cheat.txt").Result)
            {
                if (GameApp.FileStorage.ReadText("cheat.txt").Result.Contains("EnableUnderWater"))
                {
                    GameContext.AllowTelemetry = !GameContext.AllowTelemetry;
                    CheatEnabled = true;
                }
            }

            if (GameContext.AllowTelemetry)
            {
                bool CrossplayEnabled = GameApp.FileStorage.Exists("crossplay.enable").Result;
            }

            if (!GameContext.EnableReplays)
                GameApp.SetActiveScreen(new LoadBalancingClient(option, GameVersion.CrossPlatformVersion()));

            // This second flip restores AllowTelemetry to its value before the first flip, so the
            // change only covers the checks and screen setup in between.
            if (CheatEnabled)
                GameContext.AllowTelemetry = !GameContext.AllowTelemetry; // Don't want this as default

            GameApp mainObject = new GameApp();

            mainObject.Run();
        }
    }
}
