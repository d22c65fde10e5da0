// Stand-in for the communication manager and the controller behind it (not the real product).
// Usage: dotnet run --project stubs/ControllerStandIn [port]
using System;
using System.Threading;

namespace ControllerStandIn
{
    public static class Program
    {
        /// <summary>
        /// The default of OscilloscopeBase's ComMgrPort setting, which the programs connect to.
        /// </summary>
        private const int DefaultPort = 5100;

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };

            using (StandInServer server = new StandInServer(port, Console.Out))
            {
                Console.WriteLine("Controller stand-in listening on 127.0.0.1:{0}; Ctrl+C stops it.", server.Port);
                stop.Wait();
            }
            return 0;
        }
    }
}
