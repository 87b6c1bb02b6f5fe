// Stand-in for the game's server: the console program, serving until it is killed or stdin closes.
using System;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServerOptions options;
            try
            {
                options = ServerOptions.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: " + ServerOptions.Usage);
                return 2;
            }
            options.Log = Console.Out;
            using (Server server = new Server(options))
            {
                server.Start();
                Console.WriteLine("Game server stand-in on " + server.Address);
                while (Console.In.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
