namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Gives the services that were registered under a type, or null when none was.
    /// </summary>
    public interface IServiceProvider
    {
        T GetService<T>() where T : class, IService;
    }
}
