/*
 * Carries the command that ran and the non-empty text it returned, for handlers of the command
 * Output event.
 */
namespace Cyrotor.Unity.Framework
{
    using System;

    public class CommandOutputEventArgs : System.EventArgs
    {
        public Command Command { get; private set; }
        public string Output { get; private set; }

        public CommandOutputEventArgs(Command command, string output)
        {
            this.Command = command;
            this.Output = output;
        }
    }
}
