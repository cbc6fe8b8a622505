/*
 * Holds one database connection and one object on it: server, database, user name and password or
 * trusted login, schema and object name, with a method to copy all of them from another instance.
 */
namespace SqlCodeGuard.Addin
{
    public class ConnectionInfo
    {
        /// <summary>
        /// Соединение ssms
        /// </summary>
        public string ServerName;
        public string DatabaseName;
        public string UserName;
        public string UserPassword;
        public bool UseTrusted;
        public string Schema;
        public string ObjectName;

        /// <summary>
        /// Copies every field from info by plain assignment; a null info throws
        /// NullReferenceException before any field changes.
        /// </summary>
        public void Assign(ConnectionInfo info)
        {
            ServerName = info.ServerName;
            DatabaseName = info.DatabaseName;
            UserName = info.UserName;
            UserPassword = info.UserPassword;
            UseTrusted = info.UseTrusted;
            Schema = info.Schema;
            ObjectName = info.ObjectName;
        }
    }

}
