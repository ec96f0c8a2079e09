using System;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Marks a member that holds a service of an ancillary container (e.g. a world view technique).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AncillaryAttribute : Attribute
    {
    }
}
