using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Runs the console's commands ("/Name arguments") and reports what they print.
    /// </summary>
    public interface ICommandService
    {
        event EventHandler<CommandOutputEventArgs> Output;

        IEnumerable<Command> Commands { get; }

        /// <summary>
        /// Runs the command the text names; false when the text is no command (it does not start with '/').
        /// </summary>
        bool Execute(string text);
    }
}
