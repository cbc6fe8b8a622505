/*
 * Registers a named add-in command with Visual Studio's automation model and puts a button for it
 * at the top of the Tools menu, returning the command so the caller can keep it.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace SqlCodeGuard.Addin.VS2010
{
    public partial class Connect
    {
        /// <summary>
        /// Adds a named command of this add-in and places it on the Tools menu.
        /// </summary>
        private Command AddCommand(string name, string caption, string tooltip)
        {
            // AddNamedCommand2 takes the context array by ref, so it must be a variable; an empty
            // array gives the command no UI contexts.
            object[] contextGuids = new object[] { };
            Command command = ((Commands2)_dte.Commands).AddNamedCommand2(_addInInstance, name, caption, tooltip, true, 59, ref contextGuids,
                (int)(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled),
                (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
            CommandBar menuBar = ((CommandBars)_dte.CommandBars)["MenuBar"];
            // Position 1 makes the button the first entry of the Tools popup.
            command.AddControl(((CommandBarPopup)menuBar.Controls["Tools"]).CommandBar, 1);
            return command;
        }
    }
}
