/*
 * Holds the settings of one SQL Server connection as a mutable value. A new instance takes the
 * default server type from ConnectionManager, and the copy constructor copies every property from
 * another IConnectionProperties. Equality and hashing compare server, database and security mode,
 * and add user name and password only when integrated security is off.
 */
using ZalriLio.Shared.Utils.SmartAssembly;
using ZalriLio.SharedSSMS.Interface;
using System;

namespace ZalriLio.SharedSSMS
{
	public class ConnectionProperties : IConnectionProperties, IEquatable<IConnectionProperties>
	{
		public ConnectionProperties()
		{
			// ConnectionManager creates its version-specific implementation on first access, so
			// constructing an instance, including the static InvalidConnection below, can trigger
			// that creation.
			ServerType = ConnectionManager.DefaultServerTypeGuid;
		}

		[DoNotCaptureVariables]
		public ConnectionProperties(IConnectionProperties source)
		{
			ServerName      = source.ServerName;
			DatabaseName    = source.DatabaseName;
			IntegratedSecurity = source.IntegratedSecurity;
			UserName        = source.UserName;
			Password        = source.Password;
			ApplicationName = source.ApplicationName;
			ServerType = source.ServerType;
		}

		[DoNotCaptureVariables]
		public override int GetHashCode()
		{
			// Avoid use of Guid.GetHashCode(), as the current implementation can crash SSMS if called early in process initialization.
			if (IntegratedSecurity)
			{
				// With integrated security, user name and password are left out, as in Equals, so
				// entries that differ only in stored credentials hash alike. ServerType and
				// ApplicationName never affect the hash or equality.
				return (ServerName ?? string.Empty).GetHashCode() ^ (DatabaseName ?? string.Empty).GetHashCode() ^ IntegratedSecurity.GetHashCode();
			}

			return (ServerName ?? string.Empty).GetHashCode() ^ (DatabaseName ?? string.Empty).GetHashCode() ^ IntegratedSecurity.GetHashCode() ^ (UserName ?? string.Empty).GetHashCode() ^ (Password ?? string.Empty).GetHashCode();
		}

		public bool Equals(IConnectionProperties other)
		{
			// The values the hash code reads are compared; user and password only without
			// integrated security.
			return other != null && ServerName == other.ServerName && DatabaseName == other.DatabaseName && IntegratedSecurity == other.IntegratedSecurity
				&& (IntegratedSecurity || (UserName == other.UserName && Password == other.Password));
		}

		public string ServerName
		{
			[DoNotCaptureVariables]
			get;
			[DoNotCaptureVariables]
			set;
		}

		public string DatabaseName
		{
			[DoNotCaptureVariables]
			get;
			[DoNotCaptureVariables]
			set;
		}

		public bool IntegratedSecurity { get; set; }

		public string UserName
		{
			[DoNotCaptureVariables]
			get;
			[DoNotCaptureVariables]
			set;
		}

		public string Password
		{
			[DoNotCaptureVariables]
			get;
			[DoNotCaptureVariables]
			set;
		}

		public string ApplicationName { get; set; }
		public Guid ServerType { get; set; }

		[DoNotCaptureVariables]
		public override string ToString()
		{
			return String.Format("Server: {0} Database: {1} IntegratedSecurity: {2}", ServerName, DatabaseName, IntegratedSecurity);
		}

		/// <summary>
		/// Its ServerName and DatabaseName stay null, so IsValid returns false for it.
		/// </summary>
		public static readonly ConnectionProperties InvalidConnection = new ConnectionProperties();

	}
}
