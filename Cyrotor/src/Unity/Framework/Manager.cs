using System;
using System.Collections;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// An application manager: one engine object each, made by the bootloader, which runs BindServices
    /// to let it wait for the services it needs and register the ones it gives. Releasing runs when
    /// the manager is destroyed.
    /// </summary>
    public abstract class Manager : UnityEngine.MonoBehaviour
    {
        public ManagerError LastError { get; private set; }

        public virtual IEnumerator BindServices()
        {
            this.SetLastError(ManagerError.None, "Binding services...");
            yield break;
        }

        /// <summary>
        /// Waits until a service of the type is registered, then hands it to the callback.
        /// </summary>
        protected IEnumerator BindService<T>(Action<T> callback) where T : class
        {
            T service = Services.GetService<T>();
            if (service == null)
            {
                this.SetLastError(this.LastError, string.Format("Waiting for {0}...", typeof(T).Name));
                while ((service = Services.GetService<T>()) == null)
                {
                    yield return null;
                }
            }

            callback(service);
        }

        protected internal void SetLastError(ManagerError error, string message)
        {
            this.LastError = error;
            if (error == ManagerError.None)
            {
                Diagnostics.Diagnostics.Log("[{0}] {1}", this.GetType().Name, message);
            }
            else
            {
                Diagnostics.Diagnostics.LogError("[{0}] {1}: {2}", this.GetType().Name, error, message);
            }
        }

        protected virtual void Releasing()
        {
            Diagnostics.Diagnostics.Log("[{0}] Released.", this.GetType().Name);
        }

        protected virtual void OnDestroy()
        {
            this.Releasing();
        }
    }
}
