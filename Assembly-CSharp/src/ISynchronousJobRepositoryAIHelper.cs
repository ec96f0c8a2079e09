/*
 * AI helper service that collects synchronous jobs and reports whether it holds none.
 */
using Cyrotor.Unity.Framework;

public interface ISynchronousJobRepositoryAIHelper : IService
{
    bool IsEmpty { get; }

    void RegisterSynchronousJob(SynchronousJob job);
}
