namespace SqlCodeGuard.Addin
{
    /// <summary>
    /// Connection details for a server; UseTrusted chooses between Windows authentication and the
    /// stored user name and password.
    /// </summary>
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
    }

}
