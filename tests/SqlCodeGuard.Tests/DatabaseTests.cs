/*
 * Runs the analyser against a SQL Server that StandInServer serves from script files.
 * StandInDatabase is an xUnit class fixture, so one server and folder serve every test in
 * DatabaseTests. They are stopped and deleted once, when the class is done. Analyser returns a
 * CodeGuardAnalyser pointed at that server with the fixture's login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqlCodeGuard.Core;
using SqlCodeGuardAPI;
using SqlServerStandIn;
using Xunit;

namespace SqlCodeGuard.Tests
{
    /// <summary>
    /// A SQL Server stand-in serving a small database of procedures, a view, tables and an object
    /// that does not parse.
    /// </summary>
    public class StandInDatabase : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly StandInServer Server;

        /// <summary>
        /// Kept as a constant so the definition read back from the server can be compared with it
        /// character for character.
        /// </summary>
        public const string AddOrder =
            "CREATE PROCEDURE dbo.AddOrder @id int\nAS\nBEGIN\n\tINSERT INTO dbo.Orders (OrderId) VALUES (@id)\n\tEXEC dbo.Purge\nEND";

        public StandInDatabase()
        {
            Directory.CreateDirectory(Folder);
            // The four files hold six objects in all: tables Orders and Log, procedures AddOrder,
            // Purge and Broken, and view AllOrders. Broken's body does not parse.
            File.WriteAllText(Path.Combine(Folder, "a.sql"), "CREATE TABLE dbo.Orders (OrderId int)\nGO\nCREATE TABLE dbo.Log (Id int)\nGO\n" + AddOrder);
            File.WriteAllText(Path.Combine(Folder, "b.sql"), "CREATE PROCEDURE dbo.Purge\nAS\n\tDELETE FROM dbo.Log\n\tUPDATE Archive.dbo.Log SET Id = 0");
            File.WriteAllText(Path.Combine(Folder, "c.sql"), "CREATE VIEW dbo.AllOrders\nAS\nSELECT OrderId FROM dbo.Orders");
            File.WriteAllText(Path.Combine(Folder, "d.sql"), "CREATE PROCEDURE dbo.Broken\nAS\n\tSELECT FROM WHERE");
            Server = new StandInServer(Folder, "Shop", "u", "p", 0);
            Server.Start();
        }

        public string DataSource
        {
            // Host and port in the "host,port" form, using the port the server reports after
            // starting.
            get { return "127.0.0.1," + Server.Port; }
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Folder, true);
        }
    }

    public class DatabaseTests : IClassFixture<StandInDatabase>
    {
        private readonly StandInDatabase database;

        public DatabaseTests(StandInDatabase database)
        {
            this.database = database;
        }

        private CodeGuardAnalyser Analyser()
        {
            var analyser = new CodeGuardAnalyser();
            analyser.Database.ServerName = database.DataSource;
            analyser.Database.UserName = "u";
            analyser.Database.UserPassword = "p";
            return analyser;
        }

        [Fact]
        public void Api_AnalysesTheDatabase()
        {
            var api = new API();
            var read = new List<string>();
            bool complete = false;
            api.OnReadObject = (obj, total, current) => read.Add(obj.ObjectName);
            api.OnAnalyseComplete = delegate { complete = true; };

            // The calls run in order: Connect, then LoadObjects, then Execute. OnReadObject fires
            // once per loaded object, and OnAnalyseComplete fires once at the end.
            api.Connect(database.DataSource, "Shop", "u", "p");
            api.LoadObjects();
            api.Execute();

            Assert.Equal(6, api.DatabaseObjectCoount);
            Assert.Equal(6, read.Count);
            Assert.True(complete);
            // Both lookups show that object names are matched without regard to case.
            Assert.Equal(StandInDatabase.AddOrder, api.GetObjectDefinition("SHOP.dbo.AddOrder"));
            Assert.Equal("StoredProcedure", api.GetObject("shop.dbo.addorder").ObjectType);
            Assert.True(api.GetObject("Shop.dbo.Broken").HaveUnparsed);
            // Purge deletes and updates without a WHERE, giving BP017 and BP018, and Broken gives
            // CGUNP. The lines are sorted so the order of analysis does not matter.
            Assert.Equal(new[] { "Shop.dbo.Broken CGUNP", "Shop.dbo.Purge BP017", "Shop.dbo.Purge BP018" },
                api.FoundIssues().Select(i => i.DatabaseObjectName + " " + i.ErrorCode).OrderBy(s => s));
        }

        [Fact]
        public void OpenObjectWithDependences_DatabaseThatCannotBeOpened_GivesNull()
        {
            // A database that does not exist on the server gives null rather than an exception.
            Assert.Null(Analyser().OpenObjectWithDependences("NoSuchDatabase", null, null));
        }
    }
}
