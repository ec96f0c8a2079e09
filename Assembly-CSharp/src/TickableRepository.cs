using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// The AI's repository of tickables (AI players, commander missions, the synchronous jobs), ticked by the server's
/// main turn state: each Tick ticks every registered tickable whose state is not NoTick, in registration order.
/// </summary>
public class TickableRepository : AIHelper, ITickableRepositoryAIHelper
{
	private readonly List<ITickable> tickables = new List<ITickable>();

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.tickables.Clear();
		serviceContainer.AddService<ITickableRepositoryAIHelper>(this);
	}

	public void Register(ITickable tickable)
	{
		if (!this.tickables.Contains(tickable))
		{
			this.tickables.Add(tickable);
		}
	}

	public override void Release()
	{
		this.tickables.Clear();
		base.Release();
	}

	/// <summary>
	/// Ticks the tickables that need it; one that registers or unregisters during the tick is taken into account
	/// from the next tick on.
	/// </summary>
	public void Tick()
	{
		ITickable[] current = this.tickables.ToArray();
		for (int index = 0; index < current.Length; index++)
		{
			if (current[index].State != TickableState.NoTick && this.tickables.Contains(current[index]))
			{
				current[index].Tick();
			}
		}
	}

	public void Unregister(ITickable tickable)
	{
		this.tickables.Remove(tickable);
	}
}
