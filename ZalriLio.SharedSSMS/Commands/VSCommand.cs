/*
 * Adapts an ICommand to the QueryStatus and Execute calls of an EnvDTE command, passing every call
 * into the ICommand through the supplied error handler. QueryStatus either maps the command's
 * status flags to DTE status bits or returns its caption, and Execute runs the command.
 */
using System;
using EnvDTE;
using ZalriLio.SharedSSMS.QueryWindowContextMenu;

namespace ZalriLio.SharedSSMS.Commands
{
    internal class VSCommand
    {
        private readonly ICommand m_Command;
        /// <summary>
        /// Receives each ICommand call wrapped as an action; if it suppresses an exception, the
        /// default value set before the call is used.
        /// </summary>
        private readonly Action<Action> m_ErrorHandler;

        public VSCommand(ICommand command, Action<Action> errorHandler)
        {
            m_Command = command;
            m_ErrorHandler = errorHandler;
        }

        public ICommand PromptCommand
        {
            get { return m_Command; }
        }

        public Command DteCommand { get; set; }

        public void QueryStatus(vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref Object CommandText)
        {
            // Any other text request leaves StatusOption and CommandText unchanged.
            switch (NeededText)
            {
                case vsCommandStatusTextWanted.vsCommandStatusTextWantedNone:
                    {
                        var status = CommandStatus.None;
                        // If the handler suppresses a failure, status stays None, which reports
                        // the command as supported, not enabled and invisible.
                        m_ErrorHandler.Invoke(() => status = PromptCommand.Status);

                        StatusOption = vsCommandStatus.vsCommandStatusSupported;

                        if ((status & CommandStatus.Enabled) != 0)
                            StatusOption |= vsCommandStatus.vsCommandStatusEnabled;

                        // The DTE has an invisible bit rather than a visible one, so the bit is
                        // set when Visible is missing; for example, Enabled|Visible maps to
                        // Supported|Enabled.
                        if ((status & CommandStatus.Visible) == 0)
                            StatusOption |= vsCommandStatus.vsCommandStatusInvisible;

                        if ((status & CommandStatus.Checked) != 0)
                            StatusOption |= vsCommandStatus.vsCommandStatusLatched;
                        return;
                    }
                case vsCommandStatusTextWanted.vsCommandStatusTextWantedName:
                    {
                        StatusOption = vsCommandStatus.vsCommandStatusSupported;
                        string value = null;
                        m_ErrorHandler.Invoke(() => value = PromptCommand.Caption);
                        // Stays null when the handler suppresses a failure in Caption.
                        CommandText = value;
                        return;
                    }
            }
        }

        public bool Execute(vsCommandExecOption execOption, Object parameter)
        {
            // Help requests report not handled without running the command.
            if (execOption == vsCommandExecOption.vsCommandExecOptionShowHelp)
                return false;

            m_ErrorHandler.Invoke(() => PromptCommand.Execute(parameter));

            // Returns true even when the error handler caught a failure from Execute.
            return true;
        }
    }
}
