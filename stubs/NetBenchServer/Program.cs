// Stand-in for the game's NetBench server program: NetBenchServer PORT ADMINPASSWORD, listening on 127.0.0.1.
using System;
using System.Threading;

namespace NetBenchServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: NetBenchServer PORT [ADMINPASSWORD]");
                return 2;
            }
            Server server = new Server(port, args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("NetBench server listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
