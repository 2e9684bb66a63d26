// Part of the stand-in of the bookstore server: its command line.
//   --port N              serve on 127.0.0.1:N (0 or none: a free port) until killed
//   --write-samples DIR   write the four sample books the app ships, and their covers
using System;
using System.Threading;

namespace BookServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--write-samples")
            {
                Catalog.WriteSamples(args[1]);
                return 0;
            }
            Server server = new Server(args.Length == 2 && args[0] == "--port" ? int.Parse(args[1]) : 0);
            server.Log = Console.WriteLine;
            server.Start();
            Console.WriteLine("BookServer listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
