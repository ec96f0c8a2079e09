using System;

namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// Marks an option that can be changed only while its service allows it: the service's bool property
    /// Can&lt;PropertyName&gt; says so (the option is free while the service has no such property).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class OptionTypeConstrainedAttribute : Attribute
    {
    }
}
