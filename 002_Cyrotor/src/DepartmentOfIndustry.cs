using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department that builds: it holds one construction queue for each of the empire's
/// builders (cities, fortresses...), tells which constructible elements the empire may build, and
/// keeps the wonders of the world the empire can no longer build because one exists.
/// ConstructibleElement, the base of everything that can be built, is nested in it (the global
/// name ConstructibleElement stands for it).
/// </summary>
public partial class DepartmentOfIndustry : Agency, IXmlSerializable
{
	private readonly Dictionary<ulong, ConstructionQueue> constructionQueues = new Dictionary<ulong, ConstructionQueue>();

	public DepartmentOfIndustry(global::Empire empire) : base(empire)
	{
		this.ConstructibleElementDatabase = new DepartmentOfIndustry.AvailableConstructibleElementDatabase(this);
		this.ForbiddenConstructiblesUniqueInWorld = new Dictionary<StaticString, int>();
		this.NotifyFirstColossus = true;
	}

	/// <summary>
	/// The constructible elements, filtered by what the empire may build now.
	/// </summary>
	public IConstructibleElementDatabase ConstructibleElementDatabase { get; private set; }

	/// <summary>
	/// Elements of which a single one may exist in the world and that another empire already
	/// built, with the index of that empire.
	/// </summary>
	public Dictionary<StaticString, int> ForbiddenConstructiblesUniqueInWorld { get; private set; }

	/// <summary>
	/// True until the empire is told once about its first colossus.
	/// </summary>
	public bool NotifyFirstColossus { get; set; }

	/// <summary>
	/// The wonders of the world, one for each technology era (index: era number minus one).
	/// </summary>
	public ConstructibleElement[] OrderedWonders { get; private set; }

	public void AddQueueTo(City city)
	{
		this.AddQueueTo<City>(city);
	}

	/// <summary>
	/// Gives the builder its construction queue (once).
	/// </summary>
	public void AddQueueTo<T>(T gameEntity) where T : IGameEntity
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		if (!this.constructionQueues.ContainsKey((ulong)gameEntity.GUID))
		{
			this.constructionQueues.Add((ulong)gameEntity.GUID, new ConstructionQueue());
		}
	}

	public void RemoveQueueFrom(Fortress fortress)
	{
		this.RemoveQueueFrom<Fortress>(fortress);
	}

	public void RemoveQueueFrom<T>(T gameEntity) where T : IGameEntity
	{
		if (gameEntity != null)
		{
			this.constructionQueues.Remove((ulong)gameEntity.GUID);
		}
	}

	public ConstructionQueue GetConstructionQueue(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			return null;
		}
		return this.GetConstructionQueue(gameEntity.GUID);
	}

	public ConstructionQueue GetConstructionQueue(GameEntityGUID guid)
	{
		ConstructionQueue constructionQueue;
		if (this.constructionQueues.TryGetValue((ulong)guid, out constructionQueue))
		{
			return constructionQueue;
		}
		return null;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.NotifyFirstColossus = reader.GetAttribute<bool>("NotifyFirstColossus");
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ConstructionQueues");
		this.constructionQueues.Clear();
		for (int index = 0; index < count; index++)
		{
			ulong guid = reader.GetAttribute<ulong>("GUID");
			ConstructionQueue constructionQueue = new ConstructionQueue();
			reader.ReadElementSerializable<ConstructionQueue>(ref constructionQueue);
			this.constructionQueues[guid] = constructionQueue;
		}
		reader.ReadEndElement("ConstructionQueues");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ForbiddenConstructiblesUniqueInWorld");
		this.ForbiddenConstructiblesUniqueInWorld.Clear();
		for (int index = 0; index < count; index++)
		{
			StaticString name = reader.GetAttribute("Name");
			this.ForbiddenConstructiblesUniqueInWorld[name] = reader.ReadElementString<int>("EmpireIndex");
		}
		reader.ReadEndElement("ForbiddenConstructiblesUniqueInWorld");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<bool>("NotifyFirstColossus", this.NotifyFirstColossus);
		base.WriteXml(writer);
		writer.WriteStartElement("ConstructionQueues");
		writer.WriteAttributeString<int>("Count", this.constructionQueues.Count);
		foreach (KeyValuePair<ulong, ConstructionQueue> pair in this.constructionQueues)
		{
			writer.WriteStartElement("ConstructionQueue");
			writer.WriteAttributeString<ulong>("GUID", pair.Key);
			pair.Value.WriteXml(writer);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteStartElement("ForbiddenConstructiblesUniqueInWorld");
		writer.WriteAttributeString<int>("Count", this.ForbiddenConstructiblesUniqueInWorld.Count);
		foreach (KeyValuePair<StaticString, int> pair in this.ForbiddenConstructiblesUniqueInWorld)
		{
			writer.WriteStartElement("EmpireIndex");
			writer.WriteAttributeString("Name", (string)pair.Key);
			writer.WriteString(pair.Value.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	protected override System.Collections.IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			this.GameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		}
		List<ConstructibleElement> wonders = new List<ConstructibleElement>();
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
		if (database != null)
		{
			foreach (ConstructibleElement constructibleElement in database)
			{
				DistrictImprovementDefinition districtImprovement = constructibleElement as DistrictImprovementDefinition;
				if (districtImprovement != null && districtImprovement.SubCategory == DistrictImprovementDefinition.WonderSubCategory && !(districtImprovement is FreeDistrictImprovementDefinition))
				{
					wonders.Add(districtImprovement);
				}
			}
		}
		this.OrderedWonders = wonders.ToArray();
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeConstructionProgress", this.GameClientState_Turn_End_ComputeConstructionProgress);
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.constructionQueues.Clear();
		this.OrderedWonders = null;
		this.GameEntityRepositoryService = null;
	}

	/// <summary>
	/// The constructible elements of the database, and the empire's available unit designs, that the
	/// empire may build: those of the asked categories (all when none is asked) whose prerequisites
	/// flagged Discard pass, and that are not a unique wonder already built by another empire.
	/// </summary>
	private class AvailableConstructibleElementDatabase : IConstructibleElementDatabase
	{
		private readonly DepartmentOfIndustry departmentOfIndustry;

		public AvailableConstructibleElementDatabase(DepartmentOfIndustry departmentOfIndustry)
		{
			this.departmentOfIndustry = departmentOfIndustry;
		}

		public ConstructibleElement[] GetAvailableConstructibleElements(params StaticString[] categories)
		{
			return this.GetAvailableConstructibleElementsAsEnumerable(categories).ToArray<ConstructibleElement>();
		}

		public void FillAvailableConstructibleElements(ref List<ConstructibleElement> list, params StaticString[] categories)
		{
			if (list == null)
			{
				list = new List<ConstructibleElement>();
			}
			list.AddRange(this.GetAvailableConstructibleElementsAsEnumerable(categories));
		}

		public void GetAvailableConstructibleElements(StaticString[] categories, out ConstructibleElement[][] collections)
		{
			collections = new ConstructibleElement[categories.Length][];
			for (int index = 0; index < categories.Length; index++)
			{
				collections[index] = this.GetAvailableConstructibleElements(new StaticString[] { categories[index] });
			}
		}

		public IEnumerable<ConstructibleElement> GetAvailableConstructibleElementsAsEnumerable(params StaticString[] categories)
		{
			IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
			if (database == null)
			{
				yield break;
			}
			// The empire's unit designs are built too: its department of defense holds them.
			IUnitDesignDatabase unitDesignDatabase = this.departmentOfIndustry.Empire.GetAgency<DepartmentOfDefense>();
			foreach (ConstructibleElement constructibleElement in database.Concat(unitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().Cast<ConstructibleElement>()))
			{
				if (categories != null && categories.Length > 0 && !categories.Contains(constructibleElement.Category))
				{
					continue;
				}
				if (this.IsAvailable(constructibleElement))
				{
					yield return constructibleElement;
				}
			}
		}

		public bool TryGetValue(StaticString constructibleElementName, out ConstructibleElement constructibleElement)
		{
			constructibleElement = null;
			IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
			if (database == null || !database.TryGetValue(constructibleElementName, out constructibleElement))
			{
				return false;
			}
			if (!this.IsAvailable(constructibleElement))
			{
				constructibleElement = null;
				return false;
			}
			return true;
		}

		private bool IsAvailable(ConstructibleElement constructibleElement)
		{
			if (this.departmentOfIndustry.ForbiddenConstructiblesUniqueInWorld.ContainsKey(constructibleElement.Name))
			{
				return false;
			}
			List<StaticString> failureFlags = new List<StaticString>();
			DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.departmentOfIndustry.Empire, constructibleElement, ref failureFlags, ConstructionFlags.Discard);
			return !failureFlags.Contains(ConstructionFlags.Discard);
		}
	}
}
