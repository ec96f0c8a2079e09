using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// The AI's repository of synchronous jobs: work that the AI layers queue to run on the server's main turn state.
/// It is a tickable of the tickable repository: each tick runs every job once and drops those that ended (Success or
/// Failure); the server's turn does not end while a job is left.
/// </summary>
public class SynchronousJobRepository : AIHelper, ISynchronousJobRepositoryAIHelper, ITickable
{
	private readonly List<SynchronousJob> jobs = new List<SynchronousJob>();

	private ITickableRepositoryAIHelper tickableRepository;

	public bool IsEmpty
	{
		get
		{
			return this.jobs.Count == 0;
		}
	}

	public TickableState State { get; set; }

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.jobs.Clear();
		this.State = TickableState.NoTick;
		this.tickableRepository = serviceContainer.GetService<ITickableRepositoryAIHelper>();
		this.tickableRepository.Register(this);
		serviceContainer.AddService<ISynchronousJobRepositoryAIHelper>(this);
	}

	public void RegisterSynchronousJob(SynchronousJob job)
	{
		this.jobs.Add(job);
		this.State = TickableState.NeedTick;
	}

	public override void Release()
	{
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
			this.tickableRepository = null;
		}
		this.jobs.Clear();
		base.Release();
	}

	public void Tick()
	{
		SynchronousJob[] current = this.jobs.ToArray();
		for (int index = 0; index < current.Length; index++)
		{
			if (current[index]() != SynchronousJobState.Running)
			{
				this.jobs.Remove(current[index]);
			}
		}
		this.State = (this.jobs.Count == 0) ? TickableState.NoTick : TickableState.NeedTick;
	}
}
