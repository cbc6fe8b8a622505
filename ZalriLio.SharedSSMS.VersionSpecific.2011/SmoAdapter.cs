/*
 * Public ISmoAdapter entry point that builds a SmoAdapterShared around the 2012-and-later scripter
 * once, at construction, and forwards each ScriptAsAlter call to it unchanged.
 */
using Microsoft.SqlServer.Management.Smo;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.VersionSpecific.Smo;
using SqlConnection = System.Data.SqlClient.SqlConnection;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public class SmoAdapter : ISmoAdapter
    {
        /// <summary>
        /// Set only in the constructor, and it does all the work for this class.
        /// </summary>
        private readonly ISmoAdapter m_SmoAdapter;

        public SmoAdapter()
        {
            var smoScripter = new SmoScripter2012AndLater();
            m_SmoAdapter = new SmoAdapterShared(smoScripter);
        }

        public string ScriptAsAlter(SqlConnection openSqlConnection, string databaseName, string schemaName, string scriptableObjectName)
        {
            return m_SmoAdapter.ScriptAsAlter(openSqlConnection, databaseName, schemaName, scriptableObjectName);
        }

    }
}
