using System;
using System.IO;
using EnvDTE;
using HostStandIn;

namespace AddinHost
{
    /// <summary>
    /// Does SSMS's part for the SSMS 2005/2008 add-in: creates its start class, connects it as SSMS
    /// does at startup, opens the .sql file given to it as the query document, runs the named
    /// commands through the add-in's Exec, and keeps the windows open until the main one is closed.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length > 0 && (args[0] == "-h" || args[0] == "--help"))
            {
                Console.WriteLine("usage: AddinHost [script.sql] [command ...]   e.g. AddinHost a.sql Reports.RunAll");
                return 0;
            }
            using (Host host = new Host())
            {
                AddIn addIn = host.Connect(new SqlCodeGuard.Addin2005.Connect());
                int next = 0;
                if (args.Length > 0 && File.Exists(args[0]))
                {
                    host.OpenFile(args[next++]);
                }
                for (; next < args.Length; next++)
                {
                    // A command is named in full or by its part after the add-in's name.
                    string name = args[next].StartsWith(addIn.ProgID + ".") ? args[next] : addIn.ProgID + "." + args[next];
                    Console.WriteLine("{0}: {1}", name, host.RunCommand(name) ? "handled" : "not handled");
                }
                host.Run();
            }
            return 0;
        }
    }
}
