using System;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Marks a member that holds an application service (one of Services).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ServiceAttribute : Attribute
    {
    }
}
