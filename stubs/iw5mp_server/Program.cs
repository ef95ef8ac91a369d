// Stand-in for the game's dedicated server iw5mp_server.exe, which can't be had here: it only
// prints the command line it got and whether the cfg it is told to exec is in main\, then ends.
using System;
using System.IO;

namespace iw5mp_server
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("iw5mp_server stand-in started with: " + string.Join(" ", args));
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] != "+exec")
                    continue;
                string config = Path.Combine(Environment.CurrentDirectory, "main", args[i + 1]);
                Console.WriteLine("exec " + args[i + 1] + ": " + (File.Exists(config) ? "found" : "missing") + " in main");
            }
            return 0;
        }
    }
}
