using System;

namespace Cyrotor.Diagnostics
{
    /// <summary>
    /// Names a diagnostics channel that a class belongs to (e.g. "View", "Game"); a class may carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TagAttribute : Attribute
    {
        public TagAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
