using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The application's service registry: each service is registered once under the type it is
    /// given for, and found under that exact type.
    /// </summary>
    public static class Services
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void AddService<T>(T service) where T : class
        {
            Services.services.Add(typeof(T), service);
            Diagnostics.Diagnostics.Log("[Services] {0} is given by {1}.", typeof(T).FullName, service.GetType().Name);
        }

        /// <summary>
        /// Registers the service under each interface of its type that is or derives from the given one
        /// (a framework interface and the game's extension of it).
        /// </summary>
        public static void AddServices(object service, Type baseInterface)
        {
            foreach (Type type in service.GetType().GetInterfaces())
            {
                if (baseInterface.IsAssignableFrom(type) && !Services.services.ContainsKey(type))
                {
                    Services.services.Add(type, service);
                    Diagnostics.Diagnostics.Log("[Services] {0} is given by {1}.", type.FullName, service.GetType().Name);
                }
            }
        }

        public static T GetService<T>() where T : class
        {
            object service;
            Services.services.TryGetValue(typeof(T), out service);
            return service as T;
        }

        public static IService GetService(Type type)
        {
            object service;
            Services.services.TryGetValue(type, out service);
            return service as IService;
        }

        /// <summary>
        /// Forgets every service; the registry lives as long as the bootloader.
        /// </summary>
        internal static void Clear()
        {
            Services.services.Clear();
        }
    }
}
