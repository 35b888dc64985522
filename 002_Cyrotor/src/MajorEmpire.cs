using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// An empire played by a human or by the AI: it holds its players, its scores, the progress of its
/// victory conditions and the villages it has converted, and creates the full set of departments.
/// </summary>
public class MajorEmpire : Empire, IXmlSerializable
{
	/// <summary>
	/// The kind of the major empires, as the data's paths name it (".../EmpireTypeMajor/...").
	/// </summary>
	public static readonly StaticString EmpireTypeMajor = new StaticString("EmpireTypeMajor");

	private readonly List<Village> convertedVillages = new List<Village>();

	private readonly List<Player> players = new List<Player>();

	public MajorEmpire(StaticString name, Faction faction, int colorIndex) : base(name, faction, colorIndex)
	{
		this.GameScores = new GameScores();
		this.VictoryConditionStatuses = new Dictionary<StaticString, MajorEmpire.VictoryConditionStatus>();
	}

	protected MajorEmpire()
	{
		this.GameScores = new GameScores();
		this.VictoryConditionStatuses = new Dictionary<StaticString, MajorEmpire.VictoryConditionStatus>();
	}

	public event CollectionChangeEventHandler ConvertedVillagesCollectionChanged;

	/// <summary>
	/// Visibility bits of the empires whose lands this empire's armies are infiltrating.
	/// </summary>
	public int ArmiesInfiltrationBits { get; set; }

	public List<Village> ConvertedVillages
	{
		get
		{
			return this.convertedVillages;
		}
	}

	public GameScores GameScores { get; private set; }

	public bool IsEliminated
	{
		get
		{
			return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated);
		}
	}

	public List<Player> Players
	{
		get
		{
			return this.players;
		}
	}

	public Dictionary<StaticString, MajorEmpire.VictoryConditionStatus> VictoryConditionStatuses { get; private set; }

	public void AddConvertedVillage(Village village)
	{
		if (village == null || this.convertedVillages.Contains(village))
		{
			return;
		}
		this.convertedVillages.Add(village);
		this.OnConvertedVillagesCollectionChanged(CollectionChangeAction.Add, village);
	}

	public bool RemoveConvertedVillage(Village village)
	{
		if (!this.convertedVillages.Remove(village))
		{
			return false;
		}
		this.OnConvertedVillagesCollectionChanged(CollectionChangeAction.Remove, village);
		return true;
	}

	public void AddPlayer(Player player)
	{
		if (player != null && !this.players.Contains(player))
		{
			this.players.Add(player);
		}
	}

	public void RemovePlayer(Player player)
	{
		this.players.Remove(player);
	}

	protected override IEnumerator OnInitialize()
	{
		base.AddDescriptorFromDatabase(MajorEmpire.EmpireTypeMajor);
		yield return base.OnInitialize();
	}

	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		base.AddAgency(new DepartmentOfDefense(this));
		base.AddAgency(new DepartmentOfEducation(this));
		base.AddAgency(new DepartmentOfForeignAffairs(this));
		base.AddAgency(new DepartmentOfHealth(this));
		base.AddAgency(new DepartmentOfIndustry(this));
		base.AddAgency(new DepartmentOfIntelligence(this));
		base.AddAgency(new DepartmentOfInternalAffairs(this));
		base.AddAgency(new DepartmentOfPlanificationAndDevelopment(this));
		base.AddAgency(new DepartmentOfScience(this));
		base.AddAgency(new DepartmentOfTheInterior(this));
		base.AddAgency(new DepartmentOfTheTreasury(this));
		base.AddAgency(new DepartmentOfTransportation(this));
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.convertedVillages.Clear();
		this.players.Clear();
	}

	private void OnConvertedVillagesCollectionChanged(CollectionChangeAction action, Village village)
	{
		if (this.ConvertedVillagesCollectionChanged != null)
		{
			this.ConvertedVillagesCollectionChanged(this, new CollectionChangeEventArgs(action, village));
		}
	}

	/// <summary>
	/// Progress of the empire toward one victory condition: the values of the condition's
	/// progression variables, in the order the condition lists them.
	/// </summary>
	public class VictoryConditionStatus
	{
		public VictoryConditionStatus(int variableCount)
		{
			this.Variables = new float[variableCount];
		}

		public float[] Variables { get; private set; }
	}
}
