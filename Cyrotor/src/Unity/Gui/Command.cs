using System;
using Cyrotor.Unity.Runtime;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A console command: its name ("/Name"), the builds it is open in (accessibility at most
    /// Accessibility) and what it does with its arguments, returning the line it prints.
    /// </summary>
    public class Command
    {
        public Command(string name, Accessibility accessibility, Func<string[], string> action)
        {
            this.Name = name;
            this.Accessibility = accessibility;
            this.Action = action;
        }

        public string Name { get; private set; }

        public Accessibility Accessibility { get; private set; }

        public Func<string[], string> Action { get; private set; }
    }
}
