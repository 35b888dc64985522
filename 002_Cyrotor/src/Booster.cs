using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A booster at work: made from its definition for the empire that set it off, on its target (the
/// empire, a city, a hero...), named after its definition, for a number of turns (its remaining
/// time is a simulation property, counted down each turn; a booster of no duration lasts until it
/// is removed).
/// </summary>
public class Booster : SimulationObjectWrapper, IGameEntity, IDescriptorEffectProvider
{
	private readonly GameEntityGUID guid;

	public Booster(GameEntityGUID guid, BoosterDefinition boosterDefinition, SimulationObjectWrapper context, int instigatorEmpireIndex, int duration) : base(Booster.GetName(boosterDefinition))
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		this.guid = guid;
		this.BoosterDefinition = boosterDefinition;
		this.Context = context;
		this.InstigatorEmpireIndex = instigatorEmpireIndex;
		this.Duration = duration;
		this.TurnWhenStarted = -1;
		base.SetPropertyBaseValue(SimulationProperties.RemainingTime, duration);
	}

	public GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	public BoosterDefinition BoosterDefinition { get; private set; }

	/// <summary>
	/// A booster shows the effects of its definition.
	/// </summary>
	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get
		{
			return this.BoosterDefinition.DefaultClass;
		}
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return ((IDescriptorEffectProvider)this.BoosterDefinition).GetDescriptors();
	}

	/// <summary>
	/// What the booster works on.
	/// </summary>
	public SimulationObjectWrapper Context { get; private set; }

	/// <summary>
	/// The GUID of the target, when it is a game entity.
	/// </summary>
	public GameEntityGUID TargetGUID
	{
		get
		{
			IGameEntity gameEntity = this.Context as IGameEntity;
			return (gameEntity != null) ? gameEntity.GUID : GameEntityGUID.Zero;
		}
	}

	public int InstigatorEmpireIndex { get; private set; }

	/// <summary>
	/// The turns the booster lasts; zero or less for a booster that lasts until it is removed.
	/// </summary>
	public int Duration { get; private set; }

	public int TurnWhenStarted { get; private set; }

	public int RemainingTime
	{
		get
		{
			return (int)Math.Ceiling((double)base.GetPropertyValue(SimulationProperties.RemainingTime));
		}
	}

	public bool IsActive
	{
		get
		{
			return this.TurnWhenStarted >= 0;
		}
	}

	/// <summary>
	/// The booster has run its time.
	/// </summary>
	public bool HasEnded
	{
		get
		{
			return this.Duration > 0 && this.IsActive && this.RemainingTime <= 0;
		}
	}

	/// <summary>
	/// Puts the booster to work on its target, from the turn given.
	/// </summary>
	public void Activate(int turn)
	{
		if (this.IsActive)
		{
			return;
		}
		this.TurnWhenStarted = turn;
		this.Context.AddChild(this);
		this.Context.Refresh(false);
	}

	/// <summary>
	/// Counts a turn down; true when the booster has then ended.
	/// </summary>
	public bool EndTurn()
	{
		if (!this.IsActive || this.Duration <= 0)
		{
			return false;
		}
		base.SetPropertyBaseValue(SimulationProperties.RemainingTime, Math.Max(0f, base.GetPropertyValue(SimulationProperties.RemainingTime) - 1f));
		base.Refresh(false);
		return this.HasEnded;
	}

	/// <summary>
	/// Takes the booster off its target.
	/// </summary>
	public void Deactivate()
	{
		if (!this.IsActive)
		{
			return;
		}
		this.Context.RemoveChild(this);
		this.Context.Refresh(false);
		this.TurnWhenStarted = -1;
	}

	/// <summary>
	/// Whether the effect of a booster applies to the empire: every prerequisite of the effect
	/// holds on the empire (an effect without prerequisites always applies).
	/// </summary>
	public static bool CheckPrerequisites(BoosterEffect boosterEffect, Empire empire)
	{
		if (boosterEffect == null || boosterEffect.Prerequisites == null || boosterEffect.Prerequisites.Length == 0)
		{
			return boosterEffect != null;
		}
		if (empire == null)
		{
			return false;
		}
		for (int index = 0; index < boosterEffect.Prerequisites.Length; index++)
		{
			if (!boosterEffect.Prerequisites[index].Check(empire.SimulationObject))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Whether the empire may set off a booster of this definition: the definition's prerequisites
	/// hold on the empire (its costs are checked apart).
	/// </summary>
	public static bool CanActivate(BoosterDefinition boosterDefinition, Empire empire)
	{
		if (boosterDefinition == null || empire == null)
		{
			return false;
		}
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, boosterDefinition, new string[]
		{
			ConstructionFlags.Prerequisite
		});
	}

	private static StaticString GetName(BoosterDefinition boosterDefinition)
	{
		if (boosterDefinition == null)
		{
			throw new ArgumentNullException("boosterDefinition");
		}
		return boosterDefinition.Name;
	}
}
