/*
 * Adds a validity check and connection building to any IConnectionProperties; SqlConnection is
 * built from ConnectionString, which maps each property onto SqlConnectionStringBuilder.
 */
using System.Data.SqlClient;
using ZalriLio.Shared.Utils.SmartAssembly;

// ReSharper disable CheckNamespace
namespace ZalriLio.SharedSSMS.Interface
// ReSharper restore CheckNamespace
{
	public static class IConnectionPropertiesExtensionMethods
	{
		[DoNotCaptureVariables]
		public static bool IsValid(this IConnectionProperties connectionProperties)
		{
			// Only null is rejected, so empty server or database names still count as valid.
			return (connectionProperties.ServerName != null) && (connectionProperties.DatabaseName != null);
		}

		[DoNotCaptureVariables]
		public static string ConnectionString(this IConnectionProperties connectionProperties)
		{
			// Null user name, password and application name are set as empty strings; server and
			// database names are passed on unchanged.
			var cs = new SqlConnectionStringBuilder
			{
				DataSource = connectionProperties.ServerName,
				InitialCatalog = connectionProperties.DatabaseName,
				IntegratedSecurity = connectionProperties.IntegratedSecurity,
				UserID = connectionProperties.UserName ?? string.Empty,
				Password = connectionProperties.Password ?? string.Empty,
				ApplicationName = connectionProperties.ApplicationName ?? string.Empty,
			};

			return cs.ConnectionString;
		}

		[DoNotCaptureVariables]
		public static SqlConnection SqlConnection(this IConnectionProperties connectionProperties)
		{
			// The connection is returned unopened, and the caller owns and disposes it.
			return new SqlConnection(ConnectionString(connectionProperties));
		}
	}
}
