// Stand-in for the registration portal: serves it on http://127.0.0.1:PORT/ (--port, default 5080).
using System;
using System.Threading;

namespace PortalServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            int portIdx = Array.IndexOf(args, "--port");
            if (portIdx >= 0 && portIdx + 1 < args.Length)
            {
                port = int.Parse(args[portIdx + 1]);
            }

            var portal = new Portal(port);
            portal.Start();
            Console.WriteLine($"Registration portal stand-in listening on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
