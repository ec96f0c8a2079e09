/*
 * Splits a console line into a slash-prefixed name and its arguments, then finds a registered
 * command by name, ignoring case. It runs the command only when the build's accessibility is no
 * greater than the command's. Every outcome, including an unknown or closed command, is logged and
 * raised through Output. BindServices publishes the manager as ICommandService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The command service. A command runs only in builds whose accessibility is at most the command's
    /// (Application.Version); an unknown or closed command is reported, not run.
    /// </summary>
    public class CommandManager : Manager, ICommandService
    {
        private readonly List<Command> commands = new List<Command>();

        public event EventHandler<CommandOutputEventArgs> Output;

        public IEnumerable<Command> Commands
        {
            get { return this.commands; }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ICommandService>(this);
        }

        public void RegisterCommand(Command command)
        {
            this.commands.Add(command);
        }

        public bool Execute(string text)
        {
            // Null text reads as empty, and runs of spaces give no empty words, so "/Give  gold"
            // yields ["/Give", "gold"].
            string[] words = (text ?? string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // False means the text is not a command. True means it was handled, even when reported
            // as unknown or closed.
            if (words.Length == 0 || !words[0].StartsWith("/", StringComparison.Ordinal))
            {
                return false;
            }

            // The leading slash is part of the match, so a Name without it never matches. With
            // duplicate names, the first registered wins.
            Command command = this.commands.FirstOrDefault(match => string.Equals(match.Name, words[0], StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                this.OnOutput(string.Format("Unknown command '{0}'.", words[0]));
            }
            else if (Application.Version.Accessibility > command.Accessibility)
            {
                this.OnOutput(string.Format("The command '{0}' is not open in this build ({1}).", command.Name, Application.Version.Accessibility));
            }
            else
            {
                // A null result prints as an empty line.
                this.OnOutput(command.Action(words.Skip(1).ToArray()) ?? string.Empty);
            }

            return true;
        }

        private void OnOutput(string output)
        {
            Diagnostics.Diagnostics.Log("[Command] {0}", output);
            if (this.Output != null)
            {
                this.Output(this, new CommandOutputEventArgs(output));
            }
        }
    }
}
