using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The AI helper that runs, on the main thread, the jobs the AI registers while it plays its turn
/// (jobs that post orders and wait for them). It ticks with the tickable repository, which the
/// server's main turn state ticks each frame; each tick runs every job once, and a job leaves when
/// it no longer returns Running. The turn does not go on while a job is left (IsEmpty).
/// </summary>
public class SynchronousJobRepository : AIHelper, ISynchronousJobRepositoryAIHelper, ITickable, IService
{
	private readonly List<SynchronousJob> jobs = new List<SynchronousJob>();

	private readonly List<SynchronousJob> running = new List<SynchronousJob>();

	private ITickableRepositoryAIHelper tickableRepository;

	public SynchronousJobRepository()
	{
		this.State = TickableState.NoTick;
	}

	public bool IsEmpty
	{
		get
		{
			lock (this.jobs)
			{
				return this.jobs.Count == 0;
			}
		}
	}

	public TickableState State { get; set; }

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		yield return this.BindService<ITickableRepositoryAIHelper>(serviceContainer, delegate(ITickableRepositoryAIHelper service)
		{
			this.tickableRepository = service;
		});
		this.tickableRepository.Register(this);
		serviceContainer.AddService<ISynchronousJobRepositoryAIHelper>(this);
	}

	/// <summary>
	/// Adds the job to those run at the next tick.
	/// </summary>
	public void RegisterSynchronousJob(SynchronousJob job)
	{
		if (job == null)
		{
			return;
		}

		lock (this.jobs)
		{
			this.jobs.Add(job);
			this.State = TickableState.NeedTick;
		}
	}

	public override void Release()
	{
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
			this.tickableRepository = null;
		}

		lock (this.jobs)
		{
			this.jobs.Clear();
		}

		base.Release();
	}

	/// <summary>
	/// Runs each job once, in the order they came; a job that fails is logged and leaves as one
	/// that succeeds.
	/// </summary>
	public void Tick()
	{
		lock (this.jobs)
		{
			this.running.Clear();
			this.running.AddRange(this.jobs);
		}

		for (int index = 0; index < this.running.Count; index++)
		{
			SynchronousJob job = this.running[index];
			SynchronousJobState jobState = job();
			if (jobState == SynchronousJobState.Running)
			{
				continue;
			}

			if (jobState == SynchronousJobState.Failure)
			{
				Diagnostics.LogWarning("[AI] The synchronous job {0}.{1} failed.", (job.Target != null) ? job.Target.GetType().Name : string.Empty, job.Method.Name);
			}

			lock (this.jobs)
			{
				this.jobs.Remove(job);
			}
		}

		lock (this.jobs)
		{
			this.running.Clear();
			this.State = (this.jobs.Count > 0) ? TickableState.NeedTick : TickableState.NoTick;
		}
	}
}
