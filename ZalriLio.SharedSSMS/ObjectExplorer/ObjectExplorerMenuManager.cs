using System.Collections.Generic;
using ZalriLio.SharedSSMS.Menu;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	/// <summary>
	/// Static facade over the version-specific menu manager implementation.
	/// </summary>
	public class ObjectExplorerMenuManager : VersionSpecificClass<IObjectExplorerMenuManager>
	{
		private ObjectExplorerMenuManager()
		{
		}
		
		/// <summary>
		/// If SSMS is the container using this ObjectExplorerMenuManager, then the menuHandler must be an instance of ObjectExplorer.
        /// If some other app is using SharedSSMS (e.g. SQLPrompt) then the menuHandler must be an instance of ContextMenuService2.
        /// In all cases, it must be a singleton, since this method gets called frequently as the user selects different objects.
		/// </summary>
		public static void AddToMenuIfNeeded(object menuHandler)
		{
			Implementation.AddToMenuIfNeeded(menuHandler);
		}

		/// <summary>
		/// Exposes the implementation's list itself, so changes made through it are seen by the
		/// implementation.
		/// </summary>
		public static IList<ExplorerMenuItemBase> ExplorerMenuItems
		{
			get { return Implementation.ExplorerMenuItems; }
		}
	}
}
