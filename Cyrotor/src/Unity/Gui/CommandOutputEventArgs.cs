using System;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A line printed by a command.
    /// </summary>
    public class CommandOutputEventArgs : EventArgs
    {
        public CommandOutputEventArgs(string output)
        {
            this.Output = output;
        }

        public string Output { get; private set; }
    }
}
