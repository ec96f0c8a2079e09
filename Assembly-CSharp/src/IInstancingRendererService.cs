/*
 * Service whose one call returns the InstanciedMeshHolders object.
 */
using Cyrotor.Unity.Framework;

public interface IInstancingRendererService : IService
{
    InstanciedMeshHolders GetInstanciedMeshHolders();
}
