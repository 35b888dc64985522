using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The AI helper that ticks what registered with it (commander missions, AI players, the
/// communication helper...). The server's main turn state ticks it each frame while the AI runs:
/// every object that needs a tick is ticked, those with an optional tick only when asked. An object
/// registered or unregistered during a tick takes or leaves its place at the next one.
/// </summary>
public class TickableRepository : AIHelper, ITickableRepositoryAIHelper, IService
{
	private readonly List<ITickable> tickables = new List<ITickable>();

	private readonly List<ITickable> ticking = new List<ITickable>();

	/// <summary>
	/// How many objects are registered.
	/// </summary>
	public int Count
	{
		get
		{
			return this.tickables.Count;
		}
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		serviceContainer.AddService<ITickableRepositoryAIHelper>(this);
	}

	public void Register(ITickable tickable)
	{
		if (tickable != null && !this.tickables.Contains(tickable))
		{
			this.tickables.Add(tickable);
		}
	}

	public override void Release()
	{
		this.tickables.Clear();
		this.ticking.Clear();
		base.Release();
	}

	/// <summary>
	/// Ticks the registered objects that need it, in the order they registered; those whose tick is
	/// optional are ticked too when tickOptional is true.
	/// </summary>
	public void Tick(bool tickOptional)
	{
		this.ticking.Clear();
		this.ticking.AddRange(this.tickables);
		for (int index = 0; index < this.ticking.Count; index++)
		{
			ITickable tickable = this.ticking[index];
			if (!this.tickables.Contains(tickable))
			{
				continue;
			}

			if (tickable.State == TickableState.NeedTick || (tickOptional && tickable.State == TickableState.Optional))
			{
				tickable.Tick();
			}
		}

		this.ticking.Clear();
	}

	public void Unregister(ITickable tickable)
	{
		this.tickables.Remove(tickable);
	}
}
