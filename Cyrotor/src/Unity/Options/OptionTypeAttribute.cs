using System;

namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// Marks a settings service's property as an option of the options screen: its title (localized as
    /// %Option&lt;Title&gt;Title), its place (Priority, ascending) and whether a change waits for the confirmation
    /// (Latent) or applies at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public abstract class OptionTypeAttribute : Attribute
    {
        protected OptionTypeAttribute(string title)
        {
            this.Title = title;
        }

        public string Title { get; private set; }

        public int Priority { get; set; }

        public bool Latent { get; set; }
    }
}
