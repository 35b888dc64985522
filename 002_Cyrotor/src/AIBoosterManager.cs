/*
 * Base class for AI booster managers: Initialize binds an AI entity and caches two agencies of its
 * empire, while the other virtual hooks do nothing until overridden. Initialize must run first,
 * since Empire and both departments depend on the stored entity.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

public class AIBoosterManager
{
	public AIEntity AIEntity { get; private set; }

	public Empire Empire
	{
		get
		{
			if (this.AIEntity != null)
			{
				return this.AIEntity.Empire;
			}
			return null;
		}
	}

	protected DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment { get; private set; }

	protected DepartmentOfTheTreasury DepartmentOfTheTreasury { get; private set; }

	protected internal virtual void CreateLocals()
	{
	}

	protected internal virtual void Evaluate()
	{
	}

	protected internal virtual void Execute()
	{
	}

	protected internal virtual void Initialize(AIEntity aiEntity)
	{
		this.AIEntity = aiEntity;
		// A null entity makes Empire null, so this call throws.
		this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.DepartmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
	}

	protected internal virtual void Load()
	{
	}

	protected internal virtual void Release()
	{
		// After this, Empire returns null.
		this.AIEntity = null;
	}
}
