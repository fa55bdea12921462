// A plain stand-in for the game's web API: `dotnet run --project stubs/Server` serves it on
// http://localhost:8080/v3 (loopback only) until stopped.
using System;

namespace ServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (var server = WebServer.Start(port))
            {
                Console.WriteLine("Web API stand-in listening on " + server.Url + "/v3 (Ctrl+C stops it)");
                server.WaitForShutdown();
            }
        }
    }
}
