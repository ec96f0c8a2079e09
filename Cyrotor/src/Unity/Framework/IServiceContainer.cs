namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A service provider that services can be registered into, each under the type it is given for.
    /// </summary>
    public interface IServiceContainer : IServiceProvider
    {
        void AddService<T>(T service) where T : IService;
    }
}
