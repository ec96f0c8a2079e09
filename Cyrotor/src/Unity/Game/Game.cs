using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// The framework base of the game's Game: the service container of the game's ancillaries.
    /// </summary>
    public class Game : IGame, IServiceContainer
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// The time of the game in seconds, shared by every timed movement.
        /// </summary>
        public static double Time
        {
            get
            {
                return UnityEngine.Time.time;
            }
        }

        public IServiceContainer Services
        {
            get
            {
                return this;
            }
        }

        public void AddService<T>(T service) where T : IService
        {
            this.services[typeof(T)] = service;
            Diagnostics.Diagnostics.Log("[Game] {0} is given by {1}.", typeof(T).FullName, service.GetType().Name);
        }

        public T GetService<T>() where T : class, IService
        {
            object service;
            this.services.TryGetValue(typeof(T), out service);
            return service as T;
        }

        /// <summary>
        /// Forgets the services of the game once it is released.
        /// </summary>
        protected void ClearServices()
        {
            this.services.Clear();
        }
    }
}
