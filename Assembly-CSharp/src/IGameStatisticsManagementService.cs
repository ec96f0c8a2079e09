/*
 * Statistics service holding a current snapshot and taking named ones.
 */
using Cyrotor.Unity.Framework;

public interface IGameStatisticsManagementService : IService
{
    Snapshot Snapshot { get; }

    Snapshot TakeSnapshot(string name);
}
