/*
 * Base for per-region navy commanders holding region data, owner and neighbouring commanders;
 * Initialize gives NeighbouringCommanders a fresh empty list.
 */
using System.Collections.Generic;

public abstract class BaseNavyCommander
{
	public BaseNavyRegionData RegionData { get; set; }

	public List<BaseNavyCommander> NeighbouringCommanders { get; set; }

	public Empire Owner { get; set; }

	public virtual void Initialize()
	{
		this.NeighbouringCommanders = new List<BaseNavyCommander>();
	}

	public abstract void GenerateNavyTasks();

	public virtual void Release()
	{
	}
}
