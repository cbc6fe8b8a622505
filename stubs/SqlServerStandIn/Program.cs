// Stand-in for SQL Server: the command line that starts it. It serves one database, read from a folder of CREATE
// scripts, to System.Data.SqlClient on a loopback port until Enter is pressed or the process is killed. It serves
// nothing more than StandInServer does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private const string Usage = "usage: SqlServerStandIn --folder DIR --database NAME --user USER --password PASSWORD [--port N] [--address A]";

        private static int Main(string[] args)
        {
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "--port", "0" }, { "--address", "127.0.0.1" } };
            for (int i = 0; i + 1 < args.Length; i += 2)
                settings[args[i]] = args[i + 1];
            int port;
            if (args.Length % 2 != 0 || !int.TryParse(settings["--port"], out port)
                || !settings.ContainsKey("--folder") || !settings.ContainsKey("--database") || !settings.ContainsKey("--user") || !settings.ContainsKey("--password"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (var server = new StandInServer(settings["--folder"], settings["--database"], settings["--user"], settings["--password"], port, settings["--address"]))
            {
                server.Start();
                Console.WriteLine("SqlServerStandIn serves database {0} ({1} objects from {2})", server.Database, server.ObjectCount, settings["--folder"]);
                Console.WriteLine("Listening on {0},{1}", settings["--address"], server.Port);
                Console.WriteLine("Press Enter to stop.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite); // no console input (started in the background): run until killed
            }
            return 0;
        }
    }
}
