using System;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// Helpers about objects.
    /// </summary>
    public static class ObjectExtension
    {
        /// <summary>
        /// Marks a struct whose fields a dump of the object that holds it lists one by one.
        /// </summary>
        [AttributeUsage(AttributeTargets.Struct)]
        public class DumpableStructAttribute : Attribute
        {
        }
    }
}
