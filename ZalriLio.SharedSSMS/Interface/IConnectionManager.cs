/*
 * Declares how a DTE2 host yields connections: the focused object's connection, a default server
 * type GUID, and a user-chosen connection.
 */
using System;
using System.Windows.Forms;
using EnvDTE80;

namespace ZalriLio.SharedSSMS.Interface
{
    public interface IConnectionManager
    {
	    IConnectionProperties FocusedObjectConnectionProperties(DTE2 application);
	    Guid DefaultServerTypeGuid { get; }
        bool GetConnectionFromUser(IWin32Window parent, out IConnectionProperties connection, string server, string database);
    }
}
