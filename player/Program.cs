// The console player: `dotnet run --project player -- [data folder]`, then commands on standard input.
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The conditional binds looser than ??, so the order is: the first argument, else
            // GAME_DATA_DIR, else "data".
            string data = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "data";
            Host.Boot(data);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    if (!Commands.Run(line, Console.Out))
                        return 0;
                }
                catch (Exception e)
                {
                    // Methods invoked by reflection, as Commands.Click invokes them, wrap their
                    // exceptions, so the inner message is printed instead.
                    Console.Out.WriteLine("error: " + (e is System.Reflection.TargetInvocationException ? e.InnerException : e).Message);
                }
            }
            // End of input without a quit command still quits the application.
            Application.Quit();
            return 0;
        }
    }
}
