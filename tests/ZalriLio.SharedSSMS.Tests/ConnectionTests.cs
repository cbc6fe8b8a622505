/*
 * Checks the IConnectionProperties extension methods that decide validity and build a
 * SqlConnection or a connection string from the properties. The nested Connection class is a plain
 * property bag, and its Equals always returns false.
 */
using System;
using Xunit;
using ZalriLio.SharedSSMS.Interface;

namespace ZalriLio.SharedSSMS.Tests
{
    public class ConnectionTests
    {
        private class Connection : IConnectionProperties
        {
            public string ServerName { get; set; }
            public string DatabaseName { get; set; }
            public bool IntegratedSecurity { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string ApplicationName { get; set; }
            public Guid ServerType { get; set; }
            public bool Equals(IConnectionProperties other) { return false; }
        }

        [Fact]
        public void SqlConnection_IsMadeFromTheProperties_AndNeedsADatabaseToBeValid()
        {
            // Uses SQL login fields; IsValid is expected to be true while a database name is set.
            var connection = new Connection { ServerName = "srv", DatabaseName = "Shop", UserName = "sa2", Password = "secret", ApplicationName = "Tests" };

            Assert.True(connection.IsValid());
            using (var sql = connection.SqlConnection())
            {
                // The SqlConnection comes back unopened, with DataSource and Database taken from
                // ServerName and DatabaseName.
                Assert.Equal(new[] { "srv", "Shop", "Closed" }, new[] { sql.DataSource, sql.Database, sql.State.ToString() });
                // User ID, Password and Application Name are expected next to each other, in that
                // order, in the generated string.
                Assert.Contains("User ID=sa2;Password=secret;Application Name=Tests", sql.ConnectionString);
            }
            // Clearing only the database makes the connection invalid, so a server name alone is
            // not enough.
            connection.DatabaseName = null;
            Assert.False(connection.IsValid());

            // With IntegratedSecurity set and no user name or password, the string must carry
            // Integrated Security=True.
            var integrated = new Connection { ServerName = "srv", DatabaseName = "Shop", IntegratedSecurity = true };
            Assert.Contains("Integrated Security=True", integrated.ConnectionString());
        }
    }
}
