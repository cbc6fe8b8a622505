/*
 * Mutable pair of server and database names; the protected constructor lets subclasses start with
 * both null.
 */
using ZalriLio.Shared.Utils.SmartAssembly;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	public class DatabaseName : IName
	{
		public string Server
		{
			[DoNotCaptureVariables]
			get;
			[DoNotCaptureVariables]
			set;
		}

		public string Database
		{
			[DoNotCaptureVariables]
			get;
			[DoNotCaptureVariables]
			set;
		}

		protected DatabaseName()
		{
		}

		public DatabaseName(string server, string database)
		{
			Server = server;
			Database = database;
		}
	}
}
