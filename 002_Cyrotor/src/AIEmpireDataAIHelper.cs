/*
 * Collects per-empire AI data and a table of named statistics that count units lost or wounded,
 * filled from game events. Initialize builds one AIEmpireData per game empire, registers the
 * helper as a service and subscribes to the event service; Release unsubscribes.
 * EventService_EventRaise sends bailiff reports, units killed in action and army hits to the
 * Process_ methods, and each of those adds into the stats table through RegisterStat. The table is
 * saved and loaded as XML and can be drawn as a grid by DisplayStats. Initialize must run before
 * anything else, since the empire array is created there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.WorldGenerator.Generator;
using Cyrotor.Xml;
using UnityEngine;

public class AIEmpireDataAIHelper : AIHelper, IAIEmpireDataAIHelper, IService
{
	/// <summary>
	/// Reads the version before the base reads, and loads the Stats block only for version 2 or
	/// later; older data adds nothing. A Statistic whose value count differs from the current
	/// empire count is skipped whole, so a save made with 4 empires loads no stats into a game with
	/// 5.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		base.ReadXml(reader);
		if (version >= 2)
		{
			int statCount = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("Stats");
			for (int i = 0; i < statCount; i++)
			{
				string statName = reader.GetAttribute("Name");
				int valueCount = reader.GetAttribute<int>("Count");
				if (valueCount != this.empireInfos.Length)
				{
					reader.Skip("Statistic");
				}
				else
				{
					float[] values = new float[this.empireInfos.Length];
					reader.ReadStartElement("Statistic");
					for (int j = 0; j < this.empireInfos.Length; j++)
					{
						values[j] = reader.ReadElementString<float>("Value");
					}
					reader.ReadEndElement();
					// Dictionary.Add throws if the same stat name appears twice in the data or is
					// already in the table.
					this.stats.Add(statName, values);
				}
			}
			reader.ReadEndElement();
		}
	}

	/// <summary>
	/// Writes version 2 and, for each stat, its name, its value count and one Value element per
	/// empire index in order, which is the layout ReadXml expects.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteVersionAttribute(2);
		writer.WriteStartElement("Stats");
		writer.WriteAttributeString<int>("Count", this.stats.Count);
		foreach (KeyValuePair<StaticString, float[]> keyValuePair in this.stats)
		{
			writer.WriteStartElement("Statistic");
			writer.WriteAttributeString<StaticString>("Name", keyValuePair.Key);
			writer.WriteAttributeString<int>("Count", keyValuePair.Value.Length);
			for (int i = 0; i < keyValuePair.Value.Length; i++)
			{
				writer.WriteElementString<float>("Value", keyValuePair.Value[i]);
			}
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Creates a zeroed row sized to the empire count the first time a name is seen, even when the
	/// index is out of range, then adds value to that empire's cell. With 4 empires,
	/// RegisterStat(1, name, 3) gives [0,3,0,0], and a later RegisterStat(1, name, 2) gives
	/// [0,5,0,0].
	/// </summary>
	public void RegisterStat(int empireIndex, StaticString statName, float value)
	{
		if (!this.stats.ContainsKey(statName))
		{
			this.stats.Add(statName, new float[this.empireInfos.Length]);
		}
		if (empireIndex < 0 || empireIndex >= this.empireInfos.Length)
		{
			return;
		}
		this.stats[statName][empireIndex] += value;
	}

	/// <summary>
	/// Draws with Unity's immediate-mode GUILayout, so it only works inside a GUI pass: a header
	/// row, then one row per stat name.
	/// </summary>
	public void DisplayStats()
	{
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		this.DisplayHeader();
		foreach (StaticString statName in this.stats.Keys)
		{
			this.DisplayLine(statName);
		}
		GUILayout.EndVertical();
	}

	private void DisplayHeader()
	{
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("Stat name", new GUILayoutOption[]
		{
			GUILayout.Width(this.statNameWidth)
		});
		// One column per empire, labelled by its position in the empire array.
		for (int i = 0; i < this.empireInfos.Length; i++)
		{
			GUILayout.Label("Emp." + i, new GUILayoutOption[]
			{
				GUILayout.Width(this.statValueWidth)
			});
		}
		GUILayout.EndHorizontal();
	}

	private void DisplayLine(StaticString statName)
	{
		float[] values;
		if (!this.stats.TryGetValue(statName, out values))
		{
			return;
		}
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label(statName, new GUILayoutOption[]
		{
			GUILayout.Width(this.statNameWidth)
		});
		for (int i = 0; i < values.Length; i++)
		{
			GUILayout.Label(values[i].ToString("F"), new GUILayoutOption[]
			{
				GUILayout.Width(this.statValueWidth)
			});
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Each handled event type is tested separately; events of any other type are ignored.
	/// </summary>
	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		EventBailiffReport eventBailiffReport = e.RaisedEvent as EventBailiffReport;
		if (eventBailiffReport != null)
		{
			this.Process_EventBailiffReport(eventBailiffReport);
		}
		EventUnitsKilledInAction eventUnitsKilledInAction = e.RaisedEvent as EventUnitsKilledInAction;
		if (eventUnitsKilledInAction != null)
		{
			this.Process_EventUnitsKilledInAction(eventUnitsKilledInAction);
		}
		EventArmyHit eventArmyHit = e.RaisedEvent as EventArmyHit;
		if (eventArmyHit != null)
		{
			this.Process_EventArmyHit(eventArmyHit);
		}
	}

	private void Process_EventBailiffReport(EventBailiffReport baliffReport)
	{
		for (int i = 0; i < baliffReport.AuctionInstructions.Count; i++)
		{
			// Only unit auction instructions count as units lost to the bailiff.
			if (baliffReport.AuctionInstructions[i].Priority == AuctionInstruction.AuctionType.Unit)
			{
				this.RegisterStat(baliffReport.Empire.Index, "UnitDestroyedByBailiff", baliffReport.AuctionInstructions[i].Quantity);
			}
		}
	}

	/// <summary>
	/// Credits the kills to the empire of the first enemy contender found against the losing
	/// empire; with no such contender nothing is recorded. The stat name depends on the losing
	/// empire's type, and a later matching check replaces an earlier one; if none matches, the name
	/// stays empty and only the suffix remains.
	/// </summary>
	private void Process_EventUnitsKilledInAction(EventUnitsKilledInAction unitKilledByEncounter)
	{
		Encounter encounter = unitKilledByEncounter.Encounter;
		Contender firstEnemyContenderFromEmpire = encounter.GetFirstEnemyContenderFromEmpire(unitKilledByEncounter.Empire as Empire);
		if (firstEnemyContenderFromEmpire == null)
		{
			return;
		}
		string statName = string.Empty;
		if (unitKilledByEncounter.Empire is MinorEmpire)
		{
			statName = "UnitDestroyByMinorEmpire";
		}
		if (unitKilledByEncounter.Empire is LesserEmpire)
		{
			statName = "UnitDestroyByLesserEmpire";
		}
		if (unitKilledByEncounter.Empire is MajorEmpire)
		{
			statName = "UnitDestroyedByMajorEmpire";
		}
		if (unitKilledByEncounter.Empire is NavalEmpire)
		{
			statName = "UnitDestroyedByNavalEmpire";
		}
		// Units tagged as seafaring are counted apart from the rest. For example, 3 seafaring and
		// 2 land units lost by a MajorEmpire add 3 to UnitDestroyedByMajorEmpire_sail and 2 to
		// UnitDestroyedByMajorEmpire_land.
		int seafaringUnitCount = 0;
		int landUnitCount = 0;
		for (int i = 0; i < unitKilledByEncounter.UnitsKilledInAction.Count; i++)
		{
			if (unitKilledByEncounter.UnitsKilledInAction[i].SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
			{
				seafaringUnitCount++;
			}
			else
			{
				landUnitCount++;
			}
		}
		if (seafaringUnitCount > 0)
		{
			this.RegisterStat(firstEnemyContenderFromEmpire.Empire.Index, statName + "_sail", seafaringUnitCount);
		}
		if (landUnitCount > 0)
		{
			this.RegisterStat(firstEnemyContenderFromEmpire.Empire.Index, statName + "_land", landUnitCount);
		}
	}

	/// <summary>
	/// TryGet only checks that the hit empire's index is in range. Losses are the unit count before
	/// the hit minus the count after: 8 before and 5 after records 3 under the destroyed stat for
	/// that hit type.
	/// </summary>
	private void Process_EventArmyHit(EventArmyHit armyHit)
	{
		AIEmpireData empireData;
		if (!this.TryGet(armyHit.Empire.Index, out empireData))
		{
			return;
		}
		int destroyedUnitCount = armyHit.ArmyInfo.ArmyUnitCountBeforeHit - armyHit.ArmyInfo.ArmyUnitCount;
		if (destroyedUnitCount > 0)
		{
			switch (armyHit.ArmyInfo.Hit)
			{
			case ArmyHitInfo.HitType.Retaliate:
				this.RegisterStat(armyHit.Empire.Index, "UnitDestroyedByRetaliate", destroyedUnitCount);
				return;
			case ArmyHitInfo.HitType.Weather:
				this.RegisterStat(armyHit.Empire.Index, "UnitDestroyedByWeather", destroyedUnitCount);
				return;
			case ArmyHitInfo.HitType.Drown:
				this.RegisterStat(armyHit.Empire.Index, "UnitDestroyedByDrowning", destroyedUnitCount);
				return;
			default:
				Diagnostics.LogError("Invalid hit info for stats...");
				return;
			}
		}
		else
		{
			// With no loss, the surviving unit count is recorded under the matching wound stat
			// instead; an unknown hit type only logs an error.
			switch (armyHit.ArmyInfo.Hit)
			{
			case ArmyHitInfo.HitType.Retaliate:
				this.RegisterStat(armyHit.Empire.Index, "UnitWoundByRetaliate", armyHit.ArmyInfo.ArmyUnitCount);
				return;
			case ArmyHitInfo.HitType.Weather:
				this.RegisterStat(armyHit.Empire.Index, "UnitWoundByWeather", armyHit.ArmyInfo.ArmyUnitCount);
				return;
			case ArmyHitInfo.HitType.Drown:
				this.RegisterStat(armyHit.Empire.Index, "UnitWoundByDrowning", armyHit.ArmyInfo.ArmyUnitCount);
				return;
			}
			Diagnostics.LogError("Invalid hit info for stats...");
			return;
		}
	}

	/// <summary>
	/// Yields the base initialization first, then builds one AIEmpireData per entry of game.Empires
	/// at the same position and initializes each one before the service is registered and events
	/// are subscribed.
	/// </summary>
	public override IEnumerator Initialize(IServiceContainer serviceContainer, global::Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.empireInfos = new AIEmpireData[game.Empires.Length];
		for (int index = 0; index < this.empireInfos.Length; index++)
		{
			this.empireInfos[index] = new AIEmpireData(game.Empires[index]);
			this.empireInfos[index].Initialize();
		}
		serviceContainer.AddService<IAIEmpireDataAIHelper>(this);
		this.eventService = Services.GetService<IEventService>();
		this.eventService.EventRaise += new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
		yield break;
	}

	public override void Release()
	{
		base.Release();
		// Unsubscribes only when Initialize subscribed, and clears the reference so a second
		// Release does nothing.
		if (this.eventService != null)
		{
			this.eventService.EventRaise -= new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
			this.eventService = null;
		}
	}

	/// <summary>
	/// Updates each empire's data on every AI thread run, after the base work.
	/// </summary>
	public override void RunAIThread()
	{
		base.RunAIThread();
		for (int i = 0; i < this.empireInfos.Length; i++)
		{
			this.empireInfos[i].Update();
		}
	}

	/// <summary>
	/// Gives false and null for an index outside the empire array.
	/// </summary>
	public bool TryGet(int empireIndex, out AIEmpireData empireInfo)
	{
		empireInfo = null;
		if (empireIndex >= 0 && empireIndex < this.empireInfos.Length)
		{
			empireInfo = this.empireInfos[empireIndex];
			return true;
		}
		return false;
	}

	/// <summary>
	/// One entry per game empire; null until Initialize runs.
	/// </summary>
	private AIEmpireData[] empireInfos;

	private IEventService eventService;

	/// <summary>
	/// Maps a stat name to one value per empire index, and each row is as long as empireInfos.
	/// </summary>
	private Dictionary<StaticString, float[]> stats = new Dictionary<StaticString, float[]>();

	/// <summary>
	/// Column widths for the stats grid.
	/// </summary>
	private int statNameWidth = 200;

	private int statValueWidth = 40;
}
