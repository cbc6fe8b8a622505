using System;
using System.IO;
using EnvDTE;
using Extensibility;
using HostStandIn;
using Microsoft.SqlServer.Management.Common;
using ZalriLio.SIPFrameworkShared;

namespace AddinHost
{
    /// <summary>
    /// Does SSMS's part for the SSMS 2005/2008 add-in: creates its start class, connects it as SSMS
    /// does at startup, opens the .sql file given to it as the query document, runs the named
    /// commands through the add-in's Exec, and keeps the windows open until the main one is closed.
    /// With --vs2010 it does Visual Studio 2010's part for that add-in instead (connected after
    /// startup, the document in the project of --project, the error list); with --plugin the SSMS
    /// 2012+ plug-in host's part for the extension (commands by name, oe:ITEM an Object Explorer menu
    /// item of the node that --node reports). For the SSMS 2005/2008 add-in --node selects that
    /// database's Object Explorer node (and sets the editor's tab size option), which the Issues
    /// window's full and quick analysis and the Dependencies window's Analyze work on.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length > 0 && (args[0] == "-h" || args[0] == "--help"))
            {
                Console.WriteLine("usage: AddinHost [--vs2010 [--project FILE] | --plugin] [--node SERVER DATABASE USER PASSWORD] [script.sql] [command ...]");
                Console.WriteLine("   e.g. AddinHost a.sql Reports.RunAll;  AddinHost --vs2010 a.sql Analyze;  AddinHost --plugin a.sql switchtorun");
                return 0;
            }
            using (Host host = new Host())
            {
                int next = 0;
                string mode = args.Length > 0 && (args[0] == "--vs2010" || args[0] == "--plugin") ? args[next++] : null;
                string project = null;
                if (next + 1 < args.Length && args[next] == "--project")
                {
                    project = args[next + 1];
                    next += 2;
                }
                PluginHost plugin = null;
                string prefix = string.Empty;
                if (mode == "--plugin")
                {
                    plugin = new PluginHost(host, new SqlCodeGuard.Ecosystem.Extension());
                }
                else
                {
                    AddIn addIn = mode == "--vs2010"
                        ? host.Connect(new SqlCodeGuard.Addin.VS2010.Connect(), ext_ConnectMode.ext_cm_AfterStartup)
                        : host.Connect(new SqlCodeGuard.Addin2005.Connect());
                    prefix = addIn.ProgID + ".";
                }
                if (plugin != null && next + 4 < args.Length && args[next] == "--node")
                {
                    plugin.ReportNode(new ObjectExplorerDatabaseNodeDescriptor
                    {
                        Connection = new ObjectExplorerConnection { ServerName = args[next + 1], UserName = args[next + 3], Password = args[next + 4] },
                        DatabaseName = args[next + 2]
                    });
                    next += 5;
                    Console.WriteLine("Object Explorer menu: {0}", string.Join(", ", plugin.ObjectExplorerMenu()));
                }
                if (plugin == null && next + 4 < args.Length && args[next] == "--node")
                {
                    // 011's DTEHelper reads the selected node's connection and the tab size under its option names.
                    host.SelectObjectExplorerNode(new SqlConnectionInfo(args[next + 1], args[next + 3], args[next + 4]),
                        string.Format("Server[@Name='{0}']/Database[@Name='{1}']", args[next + 1], args[next + 2]));
                    host.SetProperty("EDITOR_PROPERTIES_CATEGORY", "EDITOR_PROPERTIES_PAGE", "TAB_SIZE_PROPERTY", (short)host.TabSize);
                    next += 5;
                }
                if (next < args.Length && File.Exists(args[next]))
                {
                    host.OpenFile(args[next++], project);
                }
                for (; next < args.Length; next++)
                {
                    if (plugin != null && args[next].StartsWith("oe:"))
                    {
                        plugin.ChooseObjectExplorerMenuItem(args[next].Substring(3));
                        Console.WriteLine("{0}: chosen", args[next]);
                        continue;
                    }
                    // A command is named in full or by its part after the add-in's name.
                    string name = args[next].StartsWith(prefix) ? args[next] : prefix + args[next];
                    Console.WriteLine("{0}: {1}", name, host.RunCommand(name) ? "handled" : "not handled");
                }
                foreach (string row in host.ErrorList)
                {
                    Console.WriteLine("Error list: {0}", row);
                }
                host.Run();
            }
            return 0;
        }
    }
}
