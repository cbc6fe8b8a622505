using System;
using System.Windows.Forms;
using EnvDTE80;
using ZalriLio.SIPFrameworkShared;

namespace SqlCodeGuard.Ecosystem
{	
	///<summary>
	///	Represents a menu item in the SSMS Object Explorer context menu.
	///</summary>
	public class Menu: ActionSimpleOeMenuItemBase
	{
		private readonly string _label;
		private readonly string _command;
        private readonly Extension _ext;

        public Menu(string label, string command, Extension extension)
		{
			_label = label;
			_command = command;
            _ext = extension;
        }

        /// <summary>
        /// Applies to every node, so the item appears for any Object Explorer selection.
        /// </summary>
        public override bool AppliesTo(ObjectExplorerNodeDescriptorBase oeNode)
		{
			return true;
		}

		public override string ItemText
		{
			get { return _label; }
		}

		/// <summary>
		/// What happens when you click on this item
		/// </summary>
		public override void OnAction(ObjectExplorerNodeDescriptorBase node)
		{
        // The clicked node is not passed on. The connection is read later from the node cached by
        // Extension.OnNodeChanged.
        _ext.RunCommand(_command);
		}
	}
}
