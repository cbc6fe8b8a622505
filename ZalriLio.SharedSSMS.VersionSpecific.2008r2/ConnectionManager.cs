using System;
using System.Data;
using EnvDTE80;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.ConnectionDlg;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using SqlWorkbench.Interfaces.Connection;
using ZalriLio.Shared.Utils.SmartAssembly;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific {
	/// <summary>
	/// Constructs <see cref="IConnectionProperties"/> provides access to the current SSMS connection, and prompts the user to select a new connection.
	/// </summary>
	public class ConnectionManager : IConnectionManager {

		/// <summary>
		/// Backing fields let the DoNotCaptureVariables attribute be put on each accessor, so these
		/// values stay out of captured diagnostics; the password is the one that matters most.
		/// </summary>
		private string _ServerName;
		private string _DatabaseName;
		private string _UserName;
		private string _Password;

		/// <summary>
		/// The hostname of the database server
		/// </summary>
		public string ServerName {
			[DoNotCaptureVariables]
			get { return _ServerName; }
			[DoNotCaptureVariables]
			set { _ServerName = value; }
		}

		/// <summary>
		/// The name of the database. Can be empty string or null, if no database was specified.
		/// </summary>
		public string DatabaseName {
			[DoNotCaptureVariables]
			get { return _DatabaseName; }
			[DoNotCaptureVariables]
			set { _DatabaseName = value; }
		}

		/// <summary>
		/// Whether integrated security should be used
		/// </summary>
		public bool IntegratedSecurity { get; set; }

		/// <summary>
		/// Ignored if <see cref="IntegratedSecurity"/> is true, otherwise specifies the SQL user name
		/// </summary>
		public string UserName {
			[DoNotCaptureVariables]
			get { return _UserName; }
			[DoNotCaptureVariables]
			set { _UserName = value; }
		}

		/// <summary>
		/// Ignored if <see cref="IntegratedSecurity"/> is true, otherwise specifies the SQL user password
		/// </summary>
		public string Password {
			[DoNotCaptureVariables]
			get { return _Password; }
			[DoNotCaptureVariables]
			set { _Password = value; }
		}

		/// <summary>
		/// Name of the connected application
		/// </summary>
		public string ApplicationName { get; set; }

		/// <summary>
		/// <para>The GUID that defines the type of connection that will be made.</para>
		/// <para>Normally should be of type <c>SqlServerType</c>, so should be <c>Microsoft.SqlServer.Management.UI.ConnectionDlg.SqlServerType.ServerType</c></para>
		/// <para>Returned value is normally the the same as the <see cref="DefaultServerTypeGuid"/> value.</para>
		/// </summary>
		public Guid ServerType { get; set; }

		/// <summary>
		/// Maps SSMS connection info onto the add-in's own type. A missing "DATABASE" advanced
		/// option becomes an empty string, never null.
		/// </summary>
		[DoNotCaptureVariables]
		internal static IConnectionProperties ConvertConnectionProperties(UIConnectionInfo connectionProperties) {
			var consolidateConnectionProperties = new ConnectionProperties() {
				ApplicationName = connectionProperties.ApplicationName,
				DatabaseName = connectionProperties.AdvancedOptions["DATABASE"] ?? string.Empty,
				UserName = connectionProperties.UserName,
				Password = connectionProperties.Password,
				ServerName = connectionProperties.ServerName,
				ServerType = connectionProperties.ServerType,
			};
			// Only 0 (integrated) and 1 (SQL login) are mapped. Any other authentication type
			// throws rather than guessing a security mode.
			switch (connectionProperties.AuthenticationType) {
				case 0:
					consolidateConnectionProperties.IntegratedSecurity = true;
					break;
				case 1:
					consolidateConnectionProperties.IntegratedSecurity = false;
					break;
				default:
					throw new SsmsIntegrationException(string.Format("Unrecognised AuthenticationType encountered: {0}", connectionProperties.AuthenticationType));
			}
			return consolidateConnectionProperties;
		}

		/// <summary>
		/// Inverse of the overload above: IntegratedSecurity true gives AuthenticationType 0 and
		/// false gives 1, so a round trip keeps the mode.
		/// </summary>
		[DoNotCaptureVariables]
		internal static UIConnectionInfo ConvertConnectionProperties(IConnectionProperties connectionProperties) {
			var returnValue = new UIConnectionInfo {
				ServerName = connectionProperties.ServerName,
				AuthenticationType = connectionProperties.IntegratedSecurity ? 0 : 1,
				UserName = connectionProperties.UserName,
				Password = connectionProperties.Password,
				ServerType = connectionProperties.ServerType,
				ApplicationName = connectionProperties.ApplicationName
			};

			// Need to set the DB 'manually' as there wasn't a strongly typed way of setting it and ignoring the .Database.
			returnValue.AdvancedOptions["DATABASE"] = connectionProperties.DatabaseName;
			return returnValue;
		}

		/// <summary>
		/// The type is matched by its full name through reflection, so this compiles without
		/// referencing that type directly. Any other type yields false with null properties. A null
		/// connectionInfo throws on GetType.
		/// </summary>
		[DoNotCaptureVariables]
		internal static Boolean TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(object connectionInfo, out IConnectionProperties connectionProperties) {
			if (connectionInfo.GetType().FullName == "Microsoft.SqlServer.Management.Common.SqlConnectionInfoWithConnection") {
				connectionProperties = new ConnectionProperties {
					ApplicationName = connectionInfo.GetPropertyValue<object, string>("ApplicationName"),
					DatabaseName = connectionInfo.GetPropertyValue<object, string>("DatabaseName"),
					IntegratedSecurity = connectionInfo.GetPropertyValue<object, bool>("UseIntegratedSecurity"),
					Password = connectionInfo.GetPropertyValue<object, string>("Password"),
					ServerName = connectionInfo.GetPropertyValue<object, string>("ServerName"),
					ServerType = ServerTypeGuid(connectionInfo.GetPropertyValue<object, Microsoft.SqlServer.Management.Common.ConnectionType>("ServerType")),
					UserName = connectionInfo.GetPropertyValue<object, string>("UserName")
				};
				return true;
			}
			connectionProperties = null;
			return false;
		}

		/// <summary>
		/// Only the four listed connection types have a server type GUID; any other value throws
		/// ArgumentException.
		/// </summary>
		private static Guid ServerTypeGuid(Microsoft.SqlServer.Management.Common.ConnectionType connectionType) {
			switch(connectionType) {
				case Microsoft.SqlServer.Management.Common.ConnectionType.Sql:
					return SqlServerType.ServerType;

				case Microsoft.SqlServer.Management.Common.ConnectionType.SqlCE:
					return SqlServerCeType.ServerType;

				case Microsoft.SqlServer.Management.Common.ConnectionType.Olap:
					return OlapServerType.ServerType;

				case Microsoft.SqlServer.Management.Common.ConnectionType.ReportServer:
					return RSType.ServerType;

				default:
					throw new ArgumentException(string.Format("Unrecognised connection type {0}", connectionType), "connectionType");
			}
		}

		/// <summary>
		/// Returns the properties of the connection.
		/// </summary>
		public IConnectionProperties FocusedObjectConnectionProperties(DTE2 application) {
			// Reads the active window's connection and converts it, so an unrecognised
			// authentication type surfaces here as SsmsIntegrationException.
			return ConvertConnectionProperties(ActiveConnectionState(application).Connection);
		}

		/// <summary>
		/// GUID of the server type that SqlServer ConnectionDialog will request if nothing else is passed to it.
		/// </summary>
		public Guid DefaultServerTypeGuid {
			get { return SqlServerType.ServerType; }
		}

		/// <summary>
		/// Prompts the user to select connection parameters for SQL Server
		/// </summary>
		/// <param name="parent">Handle of the parent window</param>
		/// <param name="connProperties">New connection properties if the user accepted</param>
		/// <param name="server">The server name to connect to</param>
		/// <param name="database">The database name to connect to</param>
		/// <returns>true if the user accepted the new connection, otherwise false</returns>
		public bool GetConnectionFromUser(IWin32Window parent, out IConnectionProperties connProperties, string server, string database) {
			// Only the SQL Server server type is registered, so the dialog offers no other kind of
			// server.
			var oConnectionDialog = new ConnectionDialog();
			IServerType connectionType = new SqlServerType();
			oConnectionDialog.AddServer(connectionType);

			UIConnectionInfo ci = new UIConnectionInfo {
				ServerName = server,
				ServerType = connectionType.ServerType
			};
			ci.AdvancedOptions["DATABASE"] = database;

			//The connection info has to be pushed into the dialog once it is shown, see: http://support.microsoft.com/kb/837340
			oConnectionDialog.Shown += delegate(object sender, EventArgs args) {
				//Had to use reflection to call private methods to set the connection info to be used.

				try {
					// The dialog builds its own state when shown, so the prefilled info is pushed
					// into its private "ci" field and its one-time initialisation is rerun.
					// Failures are swallowed, and the dialog then opens without the prefilled
					// server.
					typeof(ConnectionDialog).GetField("ci",
											  System.Reflection.BindingFlags.Instance | //Get value from the instance instead of the class
											  System.Reflection.BindingFlags.NonPublic). //Get the value from the non-public field
						SetValue(sender, ci); //Set the value
					typeof(ConnectionDialog).GetMethod("DoOneTimeInitialization",
											   System.Reflection.BindingFlags.Instance | //call the method from the instance instead of the class
											   System.Reflection.BindingFlags.NonPublic). //call the method which isn't public
						Invoke(sender, null); //call it now
				} catch (Exception) {
				}
			};


			IDbConnection connectionProper;

			// The dialog validates by opening a connection; a non-null connection means the user
			// accepted and it connected.
			oConnectionDialog.ShowDialogValidateConnection(parent, ref ci, out connectionProper);

			if (connectionProper != null) {
				// Only the chosen settings are kept, so the test connection is closed straight
				// away.
				connectionProper.Close();
				connProperties = ConvertConnectionProperties(ci);
				return true;
			}
			connProperties = null;
			return false;
		}

		/// <summary>
		/// Falls back to the query-document lookup when the general active-view lookup throws.
		/// </summary>
		private static ISqlToolsWindowWithConnectionState ActiveConnectionState(DTE2 application) {
			try {
				return QueryWindowManager.ActiveDocumentView(application);
			} catch (Exception) {
				return QueryWindowManager.ActiveQueryDocumentView(application);
			}
		}

	}
}
