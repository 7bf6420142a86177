// Stand-in for the game server: serves GameServer on 127.0.0.1 at the port given on the command line
// (default 5080, where src/Resources/Settings.json points) until the process is killed.
using System;
using System.Threading;

namespace Server
{
    static class Program
    {
        static void Main(string[] args)
        {
            using GameServer server = GameServer.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
            Console.WriteLine("Game server stand-in on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
