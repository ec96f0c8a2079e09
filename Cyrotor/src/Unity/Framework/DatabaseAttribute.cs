using System;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Marks a member that holds a database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DatabaseAttribute : Attribute
    {
    }
}
