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

/// <summary>
/// Keeps one AIEmpireData per empire, plus per-empire stat totals keyed by stat name, with each row
/// sized to the empire count.
/// </summary>
public class AIEmpireDataAIHelper : AIHelper, IAIEmpireDataAIHelper, IService
{
	public override void ReadXml(XmlReader reader)
	{
		// The version is read from this element before the base class reads it. Saves below
		// version 2 carry no stats and leave the table empty.
		int num = reader.ReadVersionAttribute();
		base.ReadXml(reader);
		if (num >= 2)
		{
			int attribute = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("Stats");
			for (int i = 0; i < attribute; i++)
			{
				string attribute2 = reader.GetAttribute("Name");
				int attribute3 = reader.GetAttribute<int>("Count");
				// Initialize must have run so empireInfos is set. A row saved for a different
				// empire count is skipped whole rather than misaligned.
				if (attribute3 != this.empireInfos.Length)
				{
					reader.Skip("Statistic");
				}
				else
				{
					float[] array = new float[this.empireInfos.Length];
					reader.ReadStartElement("Statistic");
					for (int j = 0; j < this.empireInfos.Length; j++)
					{
						array[j] = reader.ReadElementString<float>("Value");
					}
					reader.ReadEndElement();
					// Add throws on a duplicate name, so the table is expected to be empty when
					// loading.
					this.stats.Add(attribute2, array);
				}
			}
			reader.ReadEndElement();
		}
	}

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
	/// Values accumulate rather than replace. The row is created before the range check, so a bad
	/// index still adds an all-zero row but changes no value.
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
			GUILayout.Width((float)this.statNameWidth)
		});
		for (int i = 0; i < this.empireInfos.Length; i++)
		{
			GUILayout.Label("Emp." + i, new GUILayoutOption[]
			{
				GUILayout.Width((float)this.statValueWidth)
			});
		}
		GUILayout.EndHorizontal();
	}

	private void DisplayLine(StaticString statName)
	{
		float[] array;
		if (!this.stats.TryGetValue(statName, out array))
		{
			return;
		}
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label(statName, new GUILayoutOption[]
		{
			GUILayout.Width((float)this.statNameWidth)
		});
		for (int i = 0; i < array.Length; i++)
		{
			GUILayout.Label(array[i].ToString("F"), new GUILayoutOption[]
			{
				GUILayout.Width((float)this.statValueWidth)
			});
		}
		GUILayout.EndHorizontal();
	}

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
				this.RegisterStat(baliffReport.Empire.Index, "UnitDestroyedByBailiff", (float)baliffReport.AuctionInstructions[i].Quantity);
			}
		}
	}

	private void Process_EventUnitsKilledInAction(EventUnitsKilledInAction unitKilledByEncounter)
	{
		Encounter encounter = unitKilledByEncounter.Encounter;
		// Losses are credited to the first enemy contender's empire, not the losing one. With no
		// enemy, nothing is recorded.
		Contender firstEnemyContenderFromEmpire = encounter.GetFirstEnemyContenderFromEmpire(unitKilledByEncounter.Empire as Empire);
		if (firstEnemyContenderFromEmpire == null)
		{
			return;
		}
		string text = string.Empty;
		// The stat name reflects the kind of empire that lost the units. If several checks match,
		// the later one wins.
		if (unitKilledByEncounter.Empire is MinorEmpire)
		{
			text = "UnitDestroyByMinorEmpire";
		}
		if (unitKilledByEncounter.Empire is LesserEmpire)
		{
			text = "UnitDestroyByLesserEmpire";
		}
		if (unitKilledByEncounter.Empire is MajorEmpire)
		{
			text = "UnitDestroyedByMajorEmpire";
		}
		if (unitKilledByEncounter.Empire is NavalEmpire)
		{
			text = "UnitDestroyedByNavalEmpire";
		}
		int num = 0;
		int num2 = 0;
		// Seafaring units go to the "_sail" stat and all others to "_land". Empty tallies are not
		// recorded.
		for (int i = 0; i < unitKilledByEncounter.UnitsKilledInAction.Count; i++)
		{
			if (unitKilledByEncounter.UnitsKilledInAction[i].SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
			{
				num++;
			}
			else
			{
				num2++;
			}
		}
		if (num > 0)
		{
			this.RegisterStat(firstEnemyContenderFromEmpire.Empire.Index, text + "_sail", (float)num);
		}
		if (num2 > 0)
		{
			this.RegisterStat(firstEnemyContenderFromEmpire.Empire.Index, text + "_land", (float)num2);
		}
	}

	private void Process_EventArmyHit(EventArmyHit armyHit)
	{
		AIEmpireData aiempireData;
		if (!this.TryGet(armyHit.Empire.Index, out aiempireData))
		{
			return;
		}
		// For example, 5 units before the hit and 3 after gives 2 destroyed.
		int num = armyHit.ArmyInfo.ArmyUnitCountBeforeHit - armyHit.ArmyInfo.ArmyUnitCount;
		if (num > 0)
		{
			switch (armyHit.ArmyInfo.Hit)
			{
			case ArmyHitInfo.HitType.Retaliate:
				this.RegisterStat(armyHit.Empire.Index, "UnitDestroyedByRetaliate", (float)num);
				return;
			case ArmyHitInfo.HitType.Weather:
				this.RegisterStat(armyHit.Empire.Index, "UnitDestroyedByWeather", (float)num);
				return;
			case ArmyHitInfo.HitType.Drown:
				this.RegisterStat(armyHit.Empire.Index, "UnitDestroyedByDrowning", (float)num);
				return;
			default:
				Diagnostics.LogError("Invalid hit info for stats...");
				return;
			}
		}
		else
		{
			// When nothing died, every remaining unit counts as wounded, so 5 before and 5 after
			// adds 5.
			switch (armyHit.ArmyInfo.Hit)
			{
			case ArmyHitInfo.HitType.Retaliate:
				this.RegisterStat(armyHit.Empire.Index, "UnitWoundByRetaliate", (float)armyHit.ArmyInfo.ArmyUnitCount);
				return;
			case ArmyHitInfo.HitType.Weather:
				this.RegisterStat(armyHit.Empire.Index, "UnitWoundByWeather", (float)armyHit.ArmyInfo.ArmyUnitCount);
				return;
			case ArmyHitInfo.HitType.Drown:
				this.RegisterStat(armyHit.Empire.Index, "UnitWoundByDrowning", (float)armyHit.ArmyInfo.ArmyUnitCount);
				return;
			}
			Diagnostics.LogError("Invalid hit info for stats...");
			return;
		}
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, global::Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		// There is one entry per game empire in the same order, so empire indexes map directly
		// onto this array and onto the stat rows.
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
		if (this.eventService != null)
		{
			// A fresh delegate for the same method and target removes the earlier subscription.
			this.eventService.EventRaise -= new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
			this.eventService = null;
		}
	}

	public override void RunAIThread()
	{
		base.RunAIThread();
		for (int i = 0; i < this.empireInfos.Length; i++)
		{
			this.empireInfos[i].Update();
		}
	}

	/// <summary>
	/// Returns false and a null entry for an index outside the empire range.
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

	private AIEmpireData[] empireInfos;

	private IEventService eventService;

	private Dictionary<StaticString, float[]> stats = new Dictionary<StaticString, float[]>();

	private int statNameWidth = 200;

	private int statValueWidth = 40;
}
