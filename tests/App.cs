// Test helper: a fresh application on a new data folder, driven by the player's own commands.
using System;
using System.IO;
using Player;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class App
    {
        // Boots the game on a new, empty data folder (its own cloud store) and returns the folder.
        public static string Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Boot(dir);
            return dir;
        }

        public static void Boot(string dir)
        {
            Parse.ParseClient.StorePath = Path.Combine(dir, "..", Path.GetFileName(dir) + "-cloud.json");
            Host.Boot(dir);
        }

        // Runs player commands; returns what they printed.
        public static string Run(params string[] lines)
        {
            var output = new StringWriter();
            foreach (string line in lines)
                Commands.Run(line, output);
            return output.ToString();
        }

        public static string Screen() { return string.Join("\n", Commands.Screen()); }
    }
}
