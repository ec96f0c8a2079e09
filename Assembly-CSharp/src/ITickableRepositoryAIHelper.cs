/*
 * AI helper service that registers and unregisters ITickable objects.
 */
using Cyrotor.Unity.Framework;

public interface ITickableRepositoryAIHelper : IService
{
    void Register(ITickable tickable);

    void Unregister(ITickable tickable);
}
