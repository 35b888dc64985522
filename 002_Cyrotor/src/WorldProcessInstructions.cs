/*
 * Instructions that move an army along a world path and then act once it stops: attack, colonize,
 * run a named army action, merge into another entity, or resettle. Each class extends
 * ArmyGoToInstruction and overrides its OnStopMoving callback, and the attack and merge variants
 * also override OnStartMoving. Those two post a lock order on the target when movement starts on
 * the final leg and a matching unlock order after the stop handling. Targets are stored as GUIDs
 * so they go through XML save and load, and the entity itself is resolved lazily from the game's
 * entity repository. Except for the execute variant, which runs its action directly, each result
 * is an order posted through the empire's server player controller.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Moves the army toward a target entity and, once stopped with the target reachable, posts an
/// attack order on it.
/// </summary>
public class ArmyGoToAndAttackInstruction : ArmyGoToInstruction, Cyrotor.Xml.Serialization.IXmlSerializable
{
	public ArmyGoToAndAttackInstruction(GameEntityGUID armyGuid, GameEntityGUID attackTargetGuid) : base(armyGuid)
	{
		this.AttackTargetGUID = attackTargetGuid;
	}

	protected ArmyGoToAndAttackInstruction()
	{
	}

	/// <summary>
	/// Reads the base instruction state first and then the target GUID element, the same order
	/// WriteXml writes them; changing one side without the other breaks loading of saved
	/// instructions.
	/// </summary>
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		this.AttackTargetGUID = reader.ReadElementString<ulong>("AttackTargetGuid");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<ulong>("AttackTargetGuid", this.AttackTargetGUID);
	}

	public GameEntityGUID AttackTargetGUID { get; private set; }

	/// <summary>
	/// Resolves AttackTargetGUID through the entity repository on first use and caches the entity;
	/// when the GUID is not found it returns null and looks up again on the next access.
	/// </summary>
	protected IGameEntityWithWorldPosition AttackTarget
	{
		get
		{
			if (this.attackTarget == null)
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
				Cyrotor.Diagnostics.Assert(gameService != null);
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				Cyrotor.Diagnostics.Assert(gameEntityRepositoryService != null);
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(this.AttackTargetGUID, out gameEntity))
				{
					Cyrotor.Diagnostics.Assert(gameEntity is IGameEntityWithWorldPosition);
					this.attackTarget = (gameEntity as IGameEntityWithWorldPosition);
				}
			}
			return this.attackTarget;
		}
	}

	/// <summary>
	/// Posts a lock on the target only when movement begins on the final leg of the path; the lock
	/// is released in OnStopMoving.
	/// </summary>
	protected override void OnStartMoving()
	{
		base.OnStartMoving();
		if (this.WorldPath == null)
		{
			Cyrotor.Diagnostics.LogError("The ArmyGoToAndAttackInstruction WorldPath is null.");
			this.Cancel(false);
			return;
		}
		// With several control points the path has intermediate stops, and no lock is posted on
		// this start.
		if (this.WorldPath.ControlPoints.Length > 1)
		{
			return;
		}
		// A single control point must be the path's last index to count as the final leg: for a
		// path of Length 5, a control point of 4 goes on to the lock and 2 returns. An empty
		// ControlPoints array also goes on to the lock.
		if (this.WorldPath.ControlPoints.Length == 1)
		{
			if (this.WorldPath.ControlPoints[0] != this.WorldPath.Length - 1)
			{
				return;
			}
		}
		if (this.AttackTarget != null)
		{
			if (this.AttackTargetGUID == GameEntityGUID.Zero || this.AttackTarget.GUID == GameEntityGUID.Zero)
			{
				this.Cancel(false);
			}
			// When the target is an army, the lock is skipped if that army has no empire, or if
			// its empire's transport agency holds a pending go-to instruction for it that is
			// currently moving.
			Army army = (this.AttackTarget is Army) ? (this.AttackTarget as Army) : null;
			if (army != null)
			{
				if (army.Empire != null)
				{
					DepartmentOfTransportation agency = army.Empire.GetAgency<DepartmentOfTransportation>();
					if (agency != null)
					{
						ArmyGoToInstruction armyGoToInstruction = agency.ArmiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == army.GUID);
						if (armyGoToInstruction != null && armyGoToInstruction.IsMoving)
						{
							return;
						}
					}
				}
				else
				{
					return;
				}
			}
			Cyrotor.Diagnostics.Log("ArmyGoToAndAttackInstruction: lock target {0}.", new object[]
			{
				this.AttackTarget.GUID
			});
			// The lock order carries true here; OnStopMoving posts the same order with false,
			// guided by attackTargetLocked.
			OrderLockTarget order = new OrderLockTarget(this.Empire.Index, this.ArmyGUID, this.AttackTargetGUID, true);
			Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
			this.Empire.PlayerControllers.Server.PostOrder(order);
			this.attackTargetLocked = true;
		}
	}

	/// <summary>
	/// On stopping, posts an attack if the target can be reached from the army's current position,
	/// then releases any lock posted in OnStartMoving.
	/// </summary>
	protected override void OnStopMoving()
	{
		base.OnStopMoving();
		if (this.AttackTarget != null && this.Army != null)
		{
			if (this.Army.SimulationObject != null)
			{
				bool canAttackTarget = true;
				// An army target can be attacked only when both armies are naval or both are not;
				// other entity kinds pass this check unfiltered.
				if (this.AttackTarget is Army)
				{
					Army army = this.AttackTarget as Army;
					canAttackTarget = (this.Army.IsNaval == army.IsNaval);
				}
				if (canAttackTarget)
				{
					Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
					IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
					Cyrotor.Diagnostics.Assert(pathfindingService != null);
					PathfindingContext pathfindingContext = this.Army.GenerateContext();
					pathfindingContext.Goal = this.AttackTarget.WorldPosition;
					// The cost check ignores armies, other empires' districts, diplomacy, fog of
					// war, points of interest and sieges, so none of those block it; an infinite
					// transition cost means the step cannot be made and no attack is posted.
					PathfindingFlags flags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges;
					float transitionCost = pathfindingService.GetTransitionCost(this.Army.WorldPosition, this.AttackTarget.WorldPosition, pathfindingContext, flags, null);
					if (!float.IsInfinity(transitionCost))
					{
						Cyrotor.Diagnostics.Log("ArmyGoToAndAttackInstruction: Attack target: {0}", new object[]
						{
							this.AttackTargetGUID
						});
						OrderAttack order = new OrderAttack(this.Empire.Index, this.ArmyGUID, this.AttackTargetGUID);
						Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
						this.Empire.PlayerControllers.Server.PostOrder(order);
					}
				}
			}
			// The unlock runs whether or not an attack was posted, and clearing the flag keeps a
			// second stop from posting a second unlock.
			if (this.attackTargetLocked && this.Empire != null)
			{
				Cyrotor.Diagnostics.Log("ArmyGoToAndAttackInstruction: Unlock target {0}.", new object[]
				{
					this.AttackTargetGUID
				});
				OrderLockTarget unlockOrder = new OrderLockTarget(this.Empire.Index, this.ArmyGUID, this.AttackTargetGUID, false);
				Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
				this.Empire.PlayerControllers.Server.PostOrder(unlockOrder);
				this.attackTargetLocked = false;
			}
		}
	}

	/// <summary>
	/// Set when a lock order has been posted and cleared after the unlock, so each lock is released
	/// at most once.
	/// </summary>
	private bool attackTargetLocked;

	private IGameEntityWithWorldPosition attackTarget;
}

/// <summary>
/// Moves the army to a destination and, after a completed move, posts a colonize order carrying the
/// named army action.
/// </summary>
public class ArmyGoToAndColonizeInstruction : ArmyGoToInstruction, Cyrotor.Xml.Serialization.IXmlSerializable
{
	public ArmyGoToAndColonizeInstruction(Army army, Cyrotor.StaticString armyActionName) : base(army.GUID)
	{
		this.ArmyActionName = armyActionName;
	}

	protected ArmyGoToAndColonizeInstruction()
	{
	}

	/// <summary>
	/// Reads ArmyActionName after the base state, mirroring the order WriteXml uses.
	/// </summary>
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		this.ArmyActionName = reader.ReadElementString("ArmyAction");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<Cyrotor.StaticString>("ArmyAction", this.ArmyActionName);
	}

	public Cyrotor.StaticString ArmyActionName { get; set; }

	/// <summary>
	/// Nothing is posted when the move was cancelled, when the army is locked, or when it stopped
	/// short of WorldPath.Destination; the army is re-read from the repository by its GUID for
	/// these checks.
	/// </summary>
	protected override void OnStopMoving()
	{
		base.OnStopMoving();
		if (base.IsMoveCancelled)
		{
			return;
		}
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Cyrotor.Diagnostics.Assert(gameService != null);
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		Cyrotor.Diagnostics.Assert(gameEntityRepositoryService != null);
		IGameEntity gameEntity;
		if (gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity))
		{
			Army army = gameEntity as Army;
			Cyrotor.Diagnostics.Assert(gameEntity != null);
			if (army.IsLocked)
			{
				Cyrotor.Diagnostics.Log("Colonization request has been canceled because the unit is locked.");
				return;
			}
			if (army.WorldPosition == this.WorldPath.Destination)
			{
				OrderColonize order = new OrderColonize(this.Empire.Index, this.ArmyGUID, this.ArmyActionName);
				Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
				this.Empire.PlayerControllers.Server.PostOrder(order);
			}
		}
		else
		{
			Cyrotor.Diagnostics.LogError("Failed to retrieve the game entity (army) (guid: {0}) from the repository.", new object[]
			{
				this.ArmyGUID
			});
		}
	}
}

/// <summary>
/// Moves the army to the destination and then runs an ArmyAction looked up by name, executing it
/// directly instead of posting a dedicated order.
/// </summary>
public class ArmyGoToAndExecuteInstruction : ArmyGoToInstruction, Cyrotor.Xml.Serialization.IXmlSerializable
{
	public ArmyGoToAndExecuteInstruction(GameEntityGUID armyGuid, Cyrotor.StaticString armyActionName, GameEntityGUID targetGuid) : base(armyGuid)
	{
		this.ActionTargetGUID = targetGuid;
		this.ArmyActionName = armyActionName;
	}

	protected ArmyGoToAndExecuteInstruction()
	{
	}

	/// <summary>
	/// Reads the base state and then ActionTargetGUID, the order WriteXml writes them in.
	/// </summary>
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		this.ActionTargetGUID = reader.ReadElementString<ulong>("ActionTargetGuid");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<ulong>("ActionTargetGuid", this.ActionTargetGUID);
	}

	public Cyrotor.StaticString ArmyActionName { get; set; }

	public GameEntityGUID ActionTargetGUID { get; private set; }

	/// <summary>
	/// Same lazy, cached repository lookup as the other instructions' target properties, keyed by
	/// ActionTargetGUID; null while the entity cannot be found.
	/// </summary>
	protected IGameEntityWithWorldPosition ActionTarget
	{
		get
		{
			if (this.actionTarget == null)
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
				Cyrotor.Diagnostics.Assert(gameService != null);
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				Cyrotor.Diagnostics.Assert(gameEntityRepositoryService != null);
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(this.ActionTargetGUID, out gameEntity))
				{
					Cyrotor.Diagnostics.Assert(gameEntity is IGameEntityWithWorldPosition);
					this.actionTarget = (gameEntity as IGameEntityWithWorldPosition);
				}
			}
			return this.actionTarget;
		}
	}

	/// <summary>
	/// Acts only if the army stopped exactly on the path's destination and the action name resolves
	/// in the ArmyAction database; Army.OnMoveStop is called before CanExecute is checked.
	/// </summary>
	protected override void OnStopMoving()
	{
		base.OnStopMoving();
		if (this.Army.WorldPosition == this.WorldPath.Destination)
		{
			Cyrotor.Unity.Framework.IDatabase<ArmyAction> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ArmyAction>(false);
			if (database != null && this.ArmyActionName != null)
			{
				ArmyAction armyAction = database.GetValue(this.ArmyActionName);
				if (armyAction != null)
				{
					this.Army.OnMoveStop();
					List<Cyrotor.StaticString> failureFlags = new List<Cyrotor.StaticString>();
					// With a valid target GUID the target entity is the single argument to both
					// CanExecute and Execute; otherwise both get an empty argument array.
					// failureFlags collects the reasons CanExecute reports.
					if (this.ActionTargetGUID.IsValid)
					{
						if (armyAction.CanExecute(this.Army, ref failureFlags, new object[]
						{
							this.ActionTarget
						}))
						{
							// The cached field is read here; it was filled by the ActionTarget
							// getter evaluated in the CanExecute call just above.
							armyAction.Execute(this.Army, this.Empire.PlayerControllers.Server, new object[]
							{
								this.actionTarget
							});
						}
					}
					else if (armyAction.CanExecute(this.Army, ref failureFlags, new object[0]))
					{
						armyAction.Execute(this.Army, this.Empire.PlayerControllers.Server, new object[0]);
					}
				}
			}
		}
	}

	private IGameEntityWithWorldPosition actionTarget;
}

/// <summary>
/// Moves the army toward another entity and, on arrival, transfers all of its units into it.
/// </summary>
public class ArmyGoToAndMergeInstruction : ArmyGoToInstruction, Cyrotor.Xml.Serialization.IXmlSerializable
{
	public ArmyGoToAndMergeInstruction(GameEntityGUID armyGuid, GameEntityGUID mergeTargetGuid) : base(armyGuid)
	{
		this.MergeTargetGUID = mergeTargetGuid;
	}

	protected ArmyGoToAndMergeInstruction()
	{
	}

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		this.MergeTargetGUID = reader.ReadElementString<ulong>("MergeTargetGuid");
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<ulong>("MergeTargetGuid", this.MergeTargetGUID);
	}

	public GameEntityGUID MergeTargetGUID { get; private set; }

	protected IGameEntityWithWorldPosition MergeTarget
	{
		get
		{
			if (this.mergeTarget == null)
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
				Cyrotor.Diagnostics.Assert(gameService != null);
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				Cyrotor.Diagnostics.Assert(gameEntityRepositoryService != null);
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(this.MergeTargetGUID, out gameEntity))
				{
					Cyrotor.Diagnostics.Assert(gameEntity is IGameEntityWithWorldPosition);
					this.mergeTarget = (gameEntity as IGameEntityWithWorldPosition);
				}
			}
			return this.mergeTarget;
		}
	}

	/// <summary>
	/// Same final-leg rule and lock logic as the attack instruction: the lock is posted only when
	/// ControlPoints is empty or its single entry is the last path index, and skipped when the
	/// target army has no empire or is itself moving under a pending go-to.
	/// </summary>
	protected override void OnStartMoving()
	{
		base.OnStartMoving();
		if (this.WorldPath == null)
		{
			Cyrotor.Diagnostics.LogError("The ArmyGoToAndMergeInstruction WorldPath is null.");
			this.Cancel(false);
			return;
		}
		if (this.WorldPath.ControlPoints.Length > 1)
		{
			return;
		}
		if (this.WorldPath.ControlPoints.Length == 1)
		{
			if (this.WorldPath.ControlPoints[0] != this.WorldPath.Length - 1)
			{
				return;
			}
		}
		if (this.MergeTarget != null)
		{
			if (this.MergeTargetGUID == GameEntityGUID.Zero)
			{
				this.Cancel(false);
			}
			Army army = (this.MergeTarget is Army) ? (this.MergeTarget as Army) : null;
			if (army != null)
			{
				if (army.Empire != null)
				{
					DepartmentOfTransportation agency = army.Empire.GetAgency<DepartmentOfTransportation>();
					if (agency != null)
					{
						ArmyGoToInstruction armyGoToInstruction = agency.ArmiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == army.GUID);
						if (armyGoToInstruction != null && armyGoToInstruction.IsMoving)
						{
							return;
						}
					}
				}
				else
				{
					return;
				}
			}
			OrderLockTarget order = new OrderLockTarget(this.Empire.Index, this.ArmyGUID, this.MergeTargetGUID, true);
			Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
			this.Empire.PlayerControllers.Server.PostOrder(order);
			this.mergeTargetLocked = true;
		}
	}

	/// <summary>
	/// If the merge target can be reached from the current position under the same pathfinding
	/// flags as the attack check, posts OrderTransferUnits; the lock is released afterwards either
	/// way.
	/// </summary>
	protected override void OnStopMoving()
	{
		base.OnStopMoving();
		if (this.MergeTarget != null && this.Army != null)
		{
			if (this.Army.SimulationObject != null)
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
				IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
				Cyrotor.Diagnostics.Assert(pathfindingService != null);
				PathfindingContext pathfindingContext = this.Army.GenerateContext();
				pathfindingContext.Goal = this.MergeTarget.WorldPosition;
				PathfindingFlags flags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges;
				float transitionCost = pathfindingService.GetTransitionCost(this.Army.WorldPosition, this.MergeTarget.WorldPosition, pathfindingContext, flags, null);
				if (!float.IsInfinity(transitionCost))
				{
					// The GUID array is built from the army's units at stop time, so it lists
					// every unit the army holds when it arrives.
					OrderTransferUnits order = new OrderTransferUnits(this.Empire.Index, this.ArmyGUID, this.MergeTargetGUID, (from unit in this.Army.Units
					select unit.GUID).ToArray<GameEntityGUID>(), false);
					Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
					this.Empire.PlayerControllers.Server.PostOrder(order);
				}
			}
			if (this.mergeTargetLocked && this.Empire != null)
			{
				OrderLockTarget unlockOrder = new OrderLockTarget(this.Empire.Index, this.ArmyGUID, this.MergeTargetGUID, false);
				Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
				this.Empire.PlayerControllers.Server.PostOrder(unlockOrder);
				this.mergeTargetLocked = false;
			}
		}
	}

	private bool mergeTargetLocked;

	private IGameEntityWithWorldPosition mergeTarget;
}

/// <summary>
/// Resettle counterpart of the colonize instruction: same cancel, lock and destination checks,
/// posting OrderResettle instead.
/// </summary>
public class ArmyGoToAndResettleInstruction : ArmyGoToInstruction
{
	public ArmyGoToAndResettleInstruction(Army army, Cyrotor.StaticString armyActionName) : base(army.GUID)
	{
		this.ArmyActionName = armyActionName;
	}

	protected ArmyGoToAndResettleInstruction()
	{
	}

	public Cyrotor.StaticString ArmyActionName { get; set; }

	protected override void OnStopMoving()
	{
		base.OnStopMoving();
		if (base.IsMoveCancelled)
		{
			return;
		}
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Cyrotor.Diagnostics.Assert(gameService != null);
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		Cyrotor.Diagnostics.Assert(gameEntityRepositoryService != null);
		IGameEntity gameEntity;
		if (gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity))
		{
			Army army = gameEntity as Army;
			Cyrotor.Diagnostics.Assert(gameEntity != null);
			if (army.IsLocked)
			{
				Cyrotor.Diagnostics.Log("Resettlement request has been canceled because the unit is locked.");
				return;
			}
			if (army.WorldPosition == this.WorldPath.Destination)
			{
				OrderResettle order = new OrderResettle(this.Empire.Index, this.ArmyGUID, this.ArmyActionName);
				Cyrotor.Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
				this.Empire.PlayerControllers.Server.PostOrder(order);
			}
		}
		else
		{
			Cyrotor.Diagnostics.LogError("Failed to retrieve the game entity (army) (guid: {0}) from the repository.", new object[]
			{
				this.ArmyGUID
			});
		}
	}
}
