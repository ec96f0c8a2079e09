using System.Collections;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A helper behaviour that a service container (e.g. a game, a world view technique) ignites:
    /// BindServices waits for the services it needs in the container and registers its own. The
    /// ignition holds when the last error it reported is Error.ErrorCode.None.
    /// </summary>
    public class Ancillary : Behaviour
    {
        private int lastError;

        public bool HasBeenIgnited { get; private set; }

        public virtual IEnumerator Ignite(IServiceContainer serviceContainer)
        {
            this.lastError = Error.ErrorCode.None;
            yield return this.BindServices(serviceContainer);
            this.HasBeenIgnited = this.lastError == Error.ErrorCode.None;
        }

        public virtual IEnumerator BindServices(IServiceContainer serviceContainer)
        {
            yield break;
        }

        public void Release()
        {
            this.Releasing();
            this.HasBeenIgnited = false;
        }

        /// <summary>
        /// Waits until the provider holds a service of the type, then hands it to the callback if any.
        /// </summary>
        protected IEnumerator BindService<T>(IServiceProvider serviceProvider, System.Action<T> callback = null) where T : class, IService
        {
            T service;
            while ((service = serviceProvider.GetService<T>()) == null)
            {
                yield return null;
            }

            if (callback != null)
            {
                callback(service);
            }
        }

        protected void SetLastError(int errorCode, string message)
        {
            this.lastError = errorCode;
            if (errorCode == Error.ErrorCode.None)
            {
                Diagnostics.Diagnostics.Log("[{0}] {1}", this.GetType().Name, message);
            }
            else
            {
                Diagnostics.Diagnostics.LogError("[{0}] Error {1}: {2}", this.GetType().Name, errorCode, message);
            }
        }

        protected virtual void Releasing()
        {
        }
    }
}
