// Stand-in for the product's servers: starts StandInServer (see Server.cs) until Enter is pressed.
// Usage: ServerStandIn [8085 [5222]]
using System;

namespace ServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            int xmppPort = args.Length > 1 ? int.Parse(args[1]) : 5222;
            using (var server = StandInServer.Start(port, xmppPort))
            {
                Console.WriteLine("Server stand-in on {0} (XMPP on 127.0.0.1:{1}); Enter stops it.", server.BaseUrl, server.XmppPort);
                Console.ReadLine();
            }
        }
    }
}
