namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Marks a type as a service that a service registry or container can hold.
    /// </summary>
    public interface IService
    {
    }
}
