using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace SqlCodeGuard.Addin
{
    public partial class Connect
    {
        /// <summary>
        /// Adds the add-in's named command (the host names it after the add-in: full class name plus
        /// name) and places a button for it at the top of the host's Tools menu.
        /// </summary>
        private Command AddCommand(string name, string caption, string tooltip)
        {
            object[] contextGuids = new object[] { };
            Commands2 commands = (Commands2)_applicationObject.Commands;
            Command command = commands.AddNamedCommand2(_addInInstance, name, caption, tooltip, true, 59, ref contextGuids,
                (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
            CommandBar toolsMenu = ((CommandBars)_applicationObject.CommandBars)["Tools"];
            command.AddControl(toolsMenu, 1);
            return command;
        }
    }
}
