/*
 * Declares the contract for turning one SMO object into a collection of script lines.
 */
using System.Collections.Specialized;
using Microsoft.SqlServer.Management.Smo;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public interface ISmoScripter
    {
        StringCollection Script(SqlSmoObject toScript);
    }
}
