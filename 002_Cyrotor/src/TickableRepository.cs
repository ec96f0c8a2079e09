/// <summary>
/// Declaration only, for the AI issue: the AI's repository of tickables, ticked by the server's main turn state.
/// </summary>
public abstract class TickableRepository : ITickableRepositoryAIHelper
{
	public abstract void Register(ITickable tickable);

	public abstract void Tick();

	public abstract void Unregister(ITickable tickable);
}
