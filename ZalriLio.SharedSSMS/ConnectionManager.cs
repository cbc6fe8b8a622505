using System;
using EnvDTE80;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS
{
	/// <summary>
	/// Provides methods for creating and manipulating SQL Server connections.
	/// </summary>
	public class ConnectionManager : VersionSpecificClass<IConnectionManager>
	{
		/// <summary>
		/// A private constructor means this class is only used through its static members.
		/// </summary>
		private ConnectionManager()
		{
		}

		/// <summary>
		/// Returns the connection properties of the focused object, or the invalid connection (
		/// <see cref="ConnectionProperties.InvalidConnection" />) if the focused object
		/// is invalid or is not connected to a SQL server.
		/// </summary>
		/// <param name="application">
		/// The <see cref="DTE2" /> hosting the focused object.
		/// </param>
		/// <remarks>
		/// The focused object is the object that last had keyboard focus.  While environment windows and multiple selection are active, their first-selected or
		/// topmost child item (respectively) are used.
		/// </remarks>
		/// <returns>An <see cref="IConnectionProperties" /> representing the connection properties of the focused object.</returns>
		public static IConnectionProperties FocusedObjectConnectionProperties(DTE2 application)
		{
			// Every member forwards to the factory-created implementation, which is built on first
			// use.
			return Implementation.FocusedObjectConnectionProperties(application);
		}

		// Internal, as this is orthogonal to the IConnectionProperties()
		// when selected from userselection.

		/// <summary>
		/// Gets the Guid of the default server type.
		/// This is a guid that is suitable for the object explorer, and is not a protocol guid.
		/// </summary>
		internal static Guid DefaultServerTypeGuid
		{
			get { return Implementation.DefaultServerTypeGuid; }
		}

		/// <summary>
		/// Displays an SQL Server connect dialog.
		/// </summary>
		/// <param name="parent">Parent window for modal behaviour.  May be null.</param>
		/// <param name="connectionProperties">The selected connection properties on successful return, otherwise undefined.</param>
		/// <param name="server">The initial server name to select, or the empty string or null to use default behaviour.</param>
		/// <param name="database">The initial database name to select.  Currently ignored.</param>
		/// <returns>
		/// False if dialog was cancelled by the user.
		/// </returns>
		public static bool ShowConnectionDialog(System.Windows.Forms.IWin32Window parent, out IConnectionProperties connectionProperties, string server, string database)
		{
			// On a false return, connectionProperties must not be relied on.
			return Implementation.GetConnectionFromUser(parent, out connectionProperties, server, database);
		}
	}
}
