/*
 * Gathers a set of units into armies, grouping them by the garrison each unit currently sits in.
 * The commander is built with unit GUIDs and an optional request-message ID. Initialize fetches
 * the AI data repository, which Load then uses to sort units into unitsByGarrison and to pick
 * FinalPosition. PopulateMission turns each garrison group into one regroup mission and empties
 * the map. Priority comes from the request message on the blackboard, and Release clears the
 * shared state.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.AI;
using Cyrotor.AI.Blackboard;
using Cyrotor.AI.Decisions;
using Cyrotor.AI.Scheduling;
using Cyrotor.AI.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_RegroupArmies : AICommander, IXmlSerializable
{
	/// <summary>
	/// Destination of the regroup, set by Load from the request message or else the empire's main
	/// city; it stays WorldPosition.Invalid when neither exists.
	/// </summary>
	public WorldPosition FinalPosition
	{
		get;
		set;
	}
	/// <summary>
	/// Among missions not Cancelled, Fail or Interrupted, returns the one with the largest
	/// GetUnitsToRegroupMilitaryPower, keeping the earlier one on ties; for powers 10, 25, 25 the
	/// second mission wins, and with no active mission it returns null.
	/// </summary>
	public AICommanderMission_RegroupArmyAt MasterMission
	{
		get
		{
			AICommanderMission_RegroupArmyAt aICommanderMission_RegroupArmyAt = null;
			for (int i = 0; i < this.Missions.Count; i++)
			{
				AICommanderMission_RegroupArmyAt aICommanderMission_RegroupArmyAt2 = this.Missions[i] as AICommanderMission_RegroupArmyAt;
				if (aICommanderMission_RegroupArmyAt2.Completion != AICommanderMission.AICommanderMissionCompletion.Cancelled && aICommanderMission_RegroupArmyAt2.Completion != AICommanderMission.AICommanderMissionCompletion.Fail && aICommanderMission_RegroupArmyAt2.Completion != AICommanderMission.AICommanderMissionCompletion.Interrupted)
				{
					Diagnostics.Assert(aICommanderMission_RegroupArmyAt2 != null);
					if (aICommanderMission_RegroupArmyAt == null || aICommanderMission_RegroupArmyAt2.GetUnitsToRegroupMilitaryPower() > aICommanderMission_RegroupArmyAt.GetUnitsToRegroupMilitaryPower())
					{
						aICommanderMission_RegroupArmyAt = aICommanderMission_RegroupArmyAt2;
					}
				}
			}
			return aICommanderMission_RegroupArmyAt;
		}
	}
	/// <summary>
	/// Zero means no request message; Load then falls back to the main city, and PopulateMission
	/// and GetPriority skip the blackboard lookup.
	/// </summary>
	public ulong RequestUnitListMessageID
	{
		get;
		set;
	}
	public GameEntityGUID[] Units
	{
		get;
		set;
	}
	/// <summary>
	/// Filled by Load and consumed then cleared by PopulateMission, so it only holds groups still
	/// waiting for a mission.
	/// </summary>
	private Dictionary<IGarrison, AICommander_RegroupArmies.GarrisonInfos> unitsByGarrison = new Dictionary<IGarrison, AICommander_RegroupArmies.GarrisonInfos>();
	private IAIDataRepositoryAIHelper aiDataRepository;
	public AICommander_RegroupArmies() : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
	{
	}
	public AICommander_RegroupArmies(GameEntityGUID[] units, ulong requestId) : base(AICommanderMissionDefinition.AICommanderCategory.Regroup)
	{
		this.Units = units;
		this.RequestUnitListMessageID = requestId;
	}
	/// <summary>
	/// Reads in the same order WriteXml writes: the request ID attribute before the base data, then
	/// the Units element with its Count, then FinalPosition only if that element is present; with a
	/// Count of 0 the Units element is skipped instead of read.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		this.RequestUnitListMessageID = reader.GetAttribute<ulong>("RequestArmyMessageID");
		base.ReadXml(reader);
		int unitCount = reader.GetAttribute<int>("Count");
		this.Units = new GameEntityGUID[unitCount];
		if (unitCount > 0)
		{
			reader.ReadStartElement("Units");
			for (int i = 0; i < this.Units.Length; i++)
			{
				this.Units[i] = reader.ReadElementString<ulong>("Unit");
			}
			reader.ReadEndElement();
		}
		else
		{
			reader.Skip();
		}
		if (reader.IsStartElement("FinalPosition"))
		{
			this.FinalPosition = reader.ReadElementSerializable<WorldPosition>("FinalPosition");
		}
	}
	/// <summary>
	/// Always writes the Units element, even when empty, so ReadXml can take Count from it;
	/// attribute names must stay matched with ReadXml.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("RequestArmyMessageID", this.RequestUnitListMessageID);
		base.WriteXml(writer);
		writer.WriteStartElement("Units");
		writer.WriteAttributeString<int>("Count", this.Units.Length);
		for (int i = 0; i < this.Units.Length; i++)
		{
			writer.WriteElementString<ulong>("Unit", this.Units[i]);
		}
		writer.WriteEndElement();
		IXmlSerializable xmlSerializable = this.FinalPosition;
		writer.WriteElementSerializable<IXmlSerializable>("FinalPosition", ref xmlSerializable);
	}
	/// <summary>
	/// Every mission gets the request message's priority, or 0 when there is no ID or the message
	/// is no longer on the blackboard.
	/// </summary>
	public override float GetPriority(AICommanderMission mission)
	{
		if (this.RequestUnitListMessageID != 0uL)
		{
			RequestUnitListMessage requestUnitListMessage = this.AIPlayer.Blackboard.GetMessage(this.RequestUnitListMessageID) as RequestUnitListMessage;
			if (requestUnitListMessage != null)
			{
				return requestUnitListMessage.Priority;
			}
		}
		return 0f;
	}
	/// <summary>
	/// Must run before Load, and before MissionHasAllUnits reaches its repository lookup, because
	/// both read aiDataRepository.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
	}
	public override void Load()
	{
		base.Load();
		RequestUnitListMessage requestUnitListMessage = null;
		if (this.RequestUnitListMessageID != 0uL)
		{
			requestUnitListMessage = (this.AIPlayer.Blackboard.GetMessage(this.RequestUnitListMessageID) as RequestUnitListMessage);
			if (requestUnitListMessage == null)
			{
				// The request was withdrawn: nothing is grouped, so PopulateMission creates no
				// mission either.
				return;
			}
		}
		RequestGarrisonMessage requestGarrisonMessage = requestUnitListMessage as RequestGarrisonMessage;
		RequestGarrisonCampMessage requestGarrisonCampMessage = requestUnitListMessage as RequestGarrisonCampMessage;
		for (int i = 0; i < this.Units.Length; i++)
		{
			AIData_Unit aIData_Unit;
			if (this.aiDataRepository.TryGetAIData<AIData_Unit>(this.Units[i], out aIData_Unit))
			{
				Unit unit = aIData_Unit.Unit;
				if (unit == null || unit.Garrison == null)
				{
					Diagnostics.LogWarning(string.Format("[AICommander_RegroupArmies] Unit was not found, was it destroyed?", new object[0]));
				}
				else
				{
					// Units whose design is a UnitProfile are left out of every group.
					if (!(unit.UnitDesign is UnitProfile))
					{
						// Units already in the requested city or camp garrison stay where they are
						// and get no mission; only the request's FinalPosition is asserted.
						if (requestGarrisonMessage != null && unit.Garrison.GUID == requestGarrisonMessage.CityGuid)
						{
							WorldPosition finalPosition = requestGarrisonMessage.FinalPosition;
							Diagnostics.Assert(finalPosition.IsValid);
						}
						else if (requestGarrisonCampMessage != null && unit.Garrison.GUID == requestGarrisonCampMessage.CampGuid)
						{
							Diagnostics.Assert(requestGarrisonCampMessage.FinalPosition.IsValid);
						}
						else
						{
							// Creates the group on the first unit from a garrison; e.g. units A
							// and B in garrison G and C in H give two groups, {A, B} and {C}.
							if (!this.unitsByGarrison.ContainsKey(aIData_Unit.Unit.Garrison))
							{
								AICommander_RegroupArmies.GarrisonInfos value = new AICommander_RegroupArmies.GarrisonInfos();
								this.unitsByGarrison.Add(aIData_Unit.Unit.Garrison, value);
							}
							this.unitsByGarrison[aIData_Unit.Unit.Garrison].Units.Add(unit.GUID);
						}
					}
				}
			}
		}
		// Reset first so a reload without message or main city cannot keep a stale destination.
		this.FinalPosition = WorldPosition.Invalid;
		if (requestUnitListMessage != null)
		{
			this.FinalPosition = requestUnitListMessage.FinalPosition;
		}
		else if (this.Empire != null)
		{
			DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
			if (agency != null && agency.MainCity != null)
			{
				this.FinalPosition = agency.MainCity.WorldPosition;
			}
		}
	}
	/// <summary>
	/// True when the mission is the commander's only one; otherwise every GUID in Units must be
	/// among the army's StandardUnits, checked by a nested scan, so an empty Units array yields
	/// true once the army is found.
	/// </summary>
	public bool MissionHasAllUnits(AICommanderMission_RegroupArmyAt regroupMission)
	{
		if (regroupMission == null || !regroupMission.AIDataArmyGUID.IsValid)
		{
			return false;
		}
		if (this.Missions.Count == 1 && this.Missions[0] == regroupMission)
		{
			return true;
		}
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(regroupMission.AIDataArmyGUID);
		if (aIData == null || aIData.Army == null)
		{
			return false;
		}
		for (int i = 0; i < this.Units.Length; i++)
		{
			bool unitFound = false;
			for (int j = 0; j < aIData.Army.StandardUnits.Count; j++)
			{
				if (aIData.Army.StandardUnits[j].GUID == this.Units[i])
				{
					unitFound = true;
					break;
				}
			}
			if (!unitFound)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Runs once: any existing mission stops it, and each garrison group becomes one mission given
	/// the garrison GUID and its unit GUID array.
	/// </summary>
	public override void PopulateMission()
	{
		if (this.Missions.Count > 0)
		{
			return;
		}
		if (this.RequestUnitListMessageID != 0uL)
		{
			RequestUnitListMessage requestUnitListMessage = this.AIPlayer.Blackboard.GetMessage(this.RequestUnitListMessageID) as RequestUnitListMessage;
			if (requestUnitListMessage == null)
			{
				return;
			}
		}
		Tags tags = new Tags();
		tags.AddTag(this.Category.ToString());
		tags.AddTag("Armies");
		using (Dictionary<IGarrison, AICommander_RegroupArmies.GarrisonInfos>.Enumerator enumerator = this.unitsByGarrison.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<IGarrison, AICommander_RegroupArmies.GarrisonInfos> garrisonUnits = enumerator.Current;
				base.PopulationFirstMissionFromCategory(tags, new object[]
				{
					garrisonUnits.Key.GUID,
					garrisonUnits.Value.Units.ToArray()
				});
			}
		}
		// Cleared so the same groups are never turned into missions twice.
		this.unitsByGarrison.Clear();
	}
	/// <summary>
	/// After the base refresh, cancels every mission when the chosen master mission is not found in
	/// Missions.
	/// </summary>
	public override void RefreshMission()
	{
		base.RefreshMission();
		AICommanderMission masterMission = this.MasterMission;
		if (masterMission != null)
		{
			bool hasMasterMission = false;
			for (int i = 0; i < this.Missions.Count; i++)
			{
				if (this.Missions[i] == masterMission)
				{
					hasMasterMission = true;
					break;
				}
			}
			if (!hasMasterMission)
			{
				// Walks backward so the loop index stays valid even if CancelMission shrinks the
				// list.
				for (int j = this.Missions.Count - 1; j >= 0; j--)
				{
					this.CancelMission(this.Missions[j]);
				}
			}
		}
	}
	/// <summary>
	/// Resets the request ID, groups and repository reference before the base release.
	/// </summary>
	public override void Release()
	{
		this.RequestUnitListMessageID = 0uL;
		this.unitsByGarrison.Clear();
		this.aiDataRepository = null;
		base.Release();
	}
	/// <summary>
	/// Holds the GUIDs of the requested units found in one garrison.
	/// </summary>
	private class GarrisonInfos
	{
		public List<GameEntityGUID> Units
		{
			get;
			set;
		}
		public GarrisonInfos()
		{
			this.Units = new List<GameEntityGUID>();
		}
	}
}
