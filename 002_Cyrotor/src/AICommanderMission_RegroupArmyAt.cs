using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// One of the missions of a regroup commander (AICommander_RegroupArmies): the units it was given
/// from one garrison are brought together in one army (the garrison itself when it is one of the
/// empire's armies, else a new army made of them beside the garrison). The army of the master
/// mission (the strongest) goes to the commander's final position and waits there; the others
/// join it. The mission is done once the master army holds every unit of the commander.
/// </summary>
public class AICommanderMission_RegroupArmyAt : AICommanderMission, IXmlSerializable
{
	private bool transferOrderPending;

	public AICommanderMission_RegroupArmyAt()
	{
		this.SourceGuid = GameEntityGUID.Zero;
		this.UnitGuids = new GameEntityGUID[0];
	}

	/// <summary>
	/// The garrison (army, city, camp...) the units come from.
	/// </summary>
	public GameEntityGUID SourceGuid { get; set; }

	public GameEntityGUID[] UnitGuids { get; set; }

	public override WorldPosition TargetPosition
	{
		get
		{
			AICommander_RegroupArmies commander = base.Commander as AICommander_RegroupArmies;
			return (commander != null) ? commander.FinalPosition : WorldPosition.Invalid;
		}
	}

	public override WorldPosition GetTargetPositionForTheArmy()
	{
		return this.TargetPosition;
	}

	/// <summary>
	/// The military power of the units still alive.
	/// </summary>
	public float GetUnitsToRegroupMilitaryPower()
	{
		float militaryPower = 0f;
		foreach (Unit unit in this.GetUnits())
		{
			militaryPower += unit.GetPropertyValue(SimulationProperties.MilitaryPower);
		}
		return militaryPower;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.SourceGuid = reader.GetAttribute<ulong>("SourceGuid");
		int count = reader.GetAttribute<int>("UnitCount");
		base.ReadXml(reader);
		this.UnitGuids = new GameEntityGUID[count];
		if (count > 0)
		{
			reader.ReadStartElement("Units");
			for (int index = 0; index < count; index++)
			{
				this.UnitGuids[index] = reader.ReadElementString<ulong>("Unit");
			}
			reader.ReadEndElement("Units");
		}
		else if (reader.IsStartElement("Units"))
		{
			reader.Skip();
		}
	}

	/// <summary>
	/// The GUID of the garrison, then the GUIDs of the units taken from it.
	/// </summary>
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.SourceGuid = (GameEntityGUID)parameters[0];
		this.UnitGuids = (GameEntityGUID[])parameters[1];
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("SourceGuid", (ulong)this.SourceGuid);
		writer.WriteAttributeString<int>("UnitCount", this.UnitGuids.Length);
		base.WriteXml(writer);
		writer.WriteStartElement("Units");
		for (int index = 0; index < this.UnitGuids.Length; index++)
		{
			writer.WriteElementString<ulong>("Unit", (ulong)this.UnitGuids[index]);
		}
		writer.WriteEndElement();
	}

	protected override bool IsMissionCompleted()
	{
		AICommander_RegroupArmies commander = base.Commander as AICommander_RegroupArmies;
		return commander != null && commander.MasterMission == this && commander.MissionHasAllUnits(this);
	}

	/// <summary>
	/// The master army waits at the final position (army mission RegroupArmyAt, given the
	/// position); the others join it (army mission JoinArmy, given the master army's GUID).
	/// </summary>
	protected override bool TryComputeArmyMissionParameter()
	{
		AICommander_RegroupArmies commander = base.Commander as AICommander_RegroupArmies;
		if (commander == null)
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		this.ArmyMissionParameters.Clear();
		AICommanderMission_RegroupArmyAt masterMission = commander.MasterMission;
		List<object> parameters = new List<object>();
		if (masterMission == null || masterMission == this || !masterMission.AIDataArmyGUID.IsValid)
		{
			if (!commander.FinalPosition.IsValid)
			{
				return false;
			}
			parameters.Add(commander.FinalPosition);
			return base.TryCreateArmyMission("RegroupArmyAt", parameters);
		}
		parameters.Add(masterMission.AIDataArmyGUID);
		return base.TryCreateArmyMission("JoinArmy", parameters);
	}

	/// <summary>
	/// The units' army: the garrison itself when it is an army of the empire; else, once, the
	/// units are moved out of the garrison into a new army beside it (the army is taken when the
	/// order is processed).
	/// </summary>
	protected override bool TryGetArmyData()
	{
		if (base.AIDataArmyGUID.IsValid && base.TryGetArmyData())
		{
			return true;
		}
		base.AIDataArmyGUID = GameEntityGUID.Zero;
		IGameEntity source = this.GetGameEntity(this.SourceGuid);
		Army army = source as Army;
		if (army != null && army.Empire == base.Commander.Empire)
		{
			base.AIDataArmyGUID = army.GUID;
			return base.TryGetArmyData();
		}
		IGarrisonWithPosition garrison = source as IGarrisonWithPosition;
		if (garrison == null || this.transferOrderPending)
		{
			return false;
		}
		GameEntityGUID[] unitGuids = this.GetUnits().Select((Unit unit) => unit.GUID).ToArray();
		List<WorldPosition> positions = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(garrison);
		if (unitGuids.Length == 0 || positions == null || positions.Count == 0)
		{
			return false;
		}
		OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(base.Commander.Empire.Index, this.SourceGuid, unitGuids, positions[0], StaticString.Empty, false);
		Ticket ticket;
		this.transferOrderPending = true;
		base.Commander.Empire.PlayerControllers.AI.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderTransferGarrisonToNewArmy_TicketRaised));
		return false;
	}

	private IGameEntity GetGameEntity(GameEntityGUID guid)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService repository = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		IGameEntity gameEntity;
		if (repository == null || !guid.IsValid || !repository.TryGetValue(guid, out gameEntity))
		{
			return null;
		}
		return gameEntity;
	}

	private IEnumerable<Unit> GetUnits()
	{
		for (int index = 0; index < this.UnitGuids.Length; index++)
		{
			Unit unit = this.GetGameEntity(this.UnitGuids[index]) as Unit;
			if (unit != null)
			{
				yield return unit;
			}
		}
	}

	/// <summary>
	/// The new army of the units becomes the units' source: the mission takes it on its next tick.
	/// </summary>
	private void OrderTransferGarrisonToNewArmy_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		this.transferOrderPending = false;
		OrderTransferGarrisonToNewArmy order = e.Order as OrderTransferGarrisonToNewArmy;
		if (e.Result == PostOrderResponse.Processed && order != null && order.ArmyGuid.IsValid)
		{
			this.SourceGuid = order.ArmyGuid;
			base.State = TickableState.NeedTick;
		}
	}
}
