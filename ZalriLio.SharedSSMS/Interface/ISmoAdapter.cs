using System.Data.SqlClient;

namespace ZalriLio.SharedSSMS.Interface
{
    public interface ISmoAdapter
    {
        /// <summary>
        /// Scripts the named object of the database as ALTER, over a connection that is already
        /// open.
        /// </summary>
        string ScriptAsAlter(SqlConnection openSqlConnection, string databaseName, string schemaName, string scriptableObjectName);
    }
}
