/*
 * COM-visible add-in entry point that installs this assembly's DTEHelper into the base class's
 * static dtehelper field.
 */
using System.Runtime.InteropServices;

namespace SqlCodeGuard.Addin2005
{
	[Guid("DB27324D-95EC-3EBF-B997-F6C59DB1BB4C")]
	[ComVisible(true)]
	public class Connect : SqlCodeGuard.Addin.Connect
	{
		public Connect()
		{
			SqlCodeGuard.Addin.Connect.dtehelper = new DTEHelper();
		}
	}
}
