/*
 * Walks the command-line arguments left to right. Each option acts on one shared API instance, and
 * every other argument is read as a script file path. Options take effect as they are met, so
 * settings loaded by --settings apply only to the files and databases that come after it.
 */
using System;
using System.IO;
using SqlCodeGuardAPI;

/// <summary>
/// Uses the public API on the .sql files named on the command line and prints each issue and the
/// script's complexity. Options: --settings FILE loads a settings file, --select opens the
/// select-issues dialog first, --database SERVER DATABASE USER PASSWORD analyses a database.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        var api = new API();
        // Options that take values advance the loop index inside the switch, so their values are
        // never read as file names.
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--settings":
                    api.LoadSettings(args[++i]);
                    break;
                case "--database":
                    // Server, database, user and password are the next four arguments, and the
                    // index then skips past them.
                    PrintDatabase(api, args[i + 1], args[i + 2], args[i + 3], args[i + 4]);
                    i += 4;
                    break;
                case "--select":
                    Console.WriteLine("Dialog: {0}", api.SelectIssues("API example", true) ? "OK" : "Cancel");
                    break;
                default:
                    // Any argument that is not a recognised option is read as a file path,
                    // including a misspelt option.
                    PrintScript(api, args[i]);
                    break;
            }
        }
        return 0;
    }

    private static void PrintDatabase(API api, string server, string database, string user, string password)
    {
        // The order is Connect, then LoadObjects, then Execute, and the counts and lists printed
        // below are read after Execute.
        api.Connect(server, database, user, password);
        api.LoadObjects();
        api.Execute();
        Console.WriteLine("{0}: {1} objects, {2} issues", database, api.DatabaseObjectCoount, api.FoundIssuesCount);
        foreach (DatabaseObject obj in api.DatabaseObjects())
            Console.WriteLine("  {0} {1}{2}", obj.ObjectType, obj.ObjectName, obj.HaveUnparsed ? " (did not parse in full)" : string.Empty);
        foreach (Issue issue in api.FoundIssues())
            Console.WriteLine("  {0} {1} ({2},{3}) {4}", issue.DatabaseObjectName, issue.ErrorCode, issue.Line, issue.Column, issue.ErrorMessage);
    }

    private static void PrintScript(API api, string file)
    {
        string script = File.ReadAllText(file);
        // GetIssues sets this flag and GetComplexity overwrites it, so only the second result is
        // printed.
        bool unparsed;
        Console.WriteLine("{0}:", file);
        foreach (Issue issue in api.GetIssues(script, out unparsed))
            Console.WriteLine("  {0} ({1},{2}) {3}: {4}", issue.ErrorCode, issue.Line, issue.Column, issue.ErrorText, issue.ErrorMessage);
        double complexity;
        int statements;
        api.GetComplexity(script, out unparsed, out complexity, out statements);
        Console.WriteLine("  complexity {0}, statements {1}{2}", complexity, statements, unparsed ? ", did not parse in full" : string.Empty);
    }
}
