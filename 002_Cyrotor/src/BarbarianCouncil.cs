using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The council of a minor empire's villages: the villages it holds, which of them are pacified
/// or destroyed, and what the roaming armies it raises are made of (its up-to-date unit design,
/// at the level the world has reached) and where they appear (around an active village).
/// </summary>
public class BarbarianCouncil : Agency, IXmlSerializable
{
	/// <summary>
	/// The type of the points of interest that are villages.
	/// </summary>
	public static readonly StaticString VillageType = new StaticString("Village");

	private readonly List<Village> villages = new List<Village>();

	public BarbarianCouncil(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// Raised when a village turns against its minor empire.
	/// </summary>
	public event EventHandler<VillageDissentEventArgs> OnVillageDissent;

	/// <summary>
	/// True when the council has villages and every one of them is pacified.
	/// </summary>
	public bool HasAllVillagesBeenPacified
	{
		get
		{
			return this.villages.Count > 0 && this.villages.All((Village village) => village.HasBeenPacified);
		}
	}

	public bool HasAtLeastOneVillagePacified
	{
		get
		{
			return this.villages.Any((Village village) => village.HasBeenPacified);
		}
	}

	/// <summary>
	/// True while a village still stands and is neither pacified nor converted: it raises armies.
	/// </summary>
	public bool IsAnyVillageActive
	{
		get
		{
			return this.villages.Any((Village village) => !this.IsVillageDestroyed(village) && !village.HasBeenPacified && !village.HasBeenConverted);
		}
	}

	/// <summary>
	/// The villages of the minor empire, filled when the world's villages are created.
	/// </summary>
	public List<Village> Villages
	{
		get
		{
			return this.villages;
		}
	}

	/// <summary>
	/// The level of the units the council raises: one for each technology era the most advanced
	/// major empire went past.
	/// </summary>
	public int GetCurrentUnitLevel()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService == null) ? null : (gameService.Game as Game);
		int era = 1;
		if (game != null && game.Empires != null)
		{
			foreach (global::Empire empire in game.Empires.OfType<MajorEmpire>())
			{
				DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
				if (departmentOfScience != null)
				{
					era = Math.Max(era, departmentOfScience.CurrentTechnologyEraNumber);
				}
			}
		}
		return era - 1;
	}

	/// <summary>
	/// A tile next to the village where a new army may stand (on land, passable, with no army);
	/// WorldPosition.Invalid when there is none.
	/// </summary>
	public WorldPosition GetRandomValidArmyPosition(Village village)
	{
		if (village == null || !village.WorldPosition.IsValid)
		{
			return WorldPosition.Invalid;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return WorldPosition.Invalid;
		}
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		if (worldPositionningService == null)
		{
			return WorldPosition.Invalid;
		}
		List<WorldPosition> candidates = new List<WorldPosition>();
		foreach (WorldPosition neighbour in WorldPosition.GetDirectNeighbourTiles(village.WorldPosition))
		{
			if (!neighbour.IsValid || worldPositionningService.IsWaterTile(neighbour) || worldPositionningService.GetArmyAtPosition(neighbour) != null)
			{
				continue;
			}
			if (pathfindingService != null && !pathfindingService.IsTileStopableAndPassable(neighbour, PathfindingMovementCapacity.Ground, PathfindingFlags.None))
			{
				continue;
			}
			candidates.Add(neighbour);
		}
		if (candidates.Count == 0)
		{
			return WorldPosition.Invalid;
		}
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// The name of the latest design the minor empire may build units of (not a hero's).
	/// </summary>
	public StaticString GetUpToDateDesignName()
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return StaticString.Empty;
		}
		UnitDesign unitDesign = departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().Where((UnitDesign design) => !(design is UnitProfile)).OrderByDescending((UnitDesign design) => design.ModelRevision).FirstOrDefault();
		return (unitDesign == null) ? StaticString.Empty : unitDesign.Name;
	}

	/// <summary>
	/// The village of the council standing at the position; null when there is none.
	/// </summary>
	public Village GetVillageAt(WorldPosition worldPosition)
	{
		return this.villages.FirstOrDefault((Village village) => village.WorldPosition == worldPosition);
	}

	/// <summary>
	/// A village is destroyed once its building is gone from its point of interest.
	/// </summary>
	public bool IsVillageDestroyed(Village village)
	{
		if (village == null)
		{
			throw new ArgumentNullException("village");
		}
		return village.PointOfInterest == null || village.PointOfInterest.PointOfInterestImprovement == null;
	}

	public int NumberOfDestroyedVillages()
	{
		return this.villages.Count(this.IsVillageDestroyed);
	}

	/// <summary>
	/// Marks the village as dissented and tells it (OnVillageDissent).
	/// </summary>
	internal void DissentVillage(Village village)
	{
		if (village == null || !this.villages.Contains(village))
		{
			return;
		}
		if (village.PointOfInterest != null && village.PointOfInterest.SimulationObject != null)
		{
			village.PointOfInterest.SimulationObject.Tags.AddTag(Village.DissentedVillage);
		}
		if (this.OnVillageDissent != null)
		{
			this.OnVillageDissent(this, new VillageDissentEventArgs(village));
		}
	}

	/// <summary>
	/// Once the game is there, the council holds the villages of its minor empire's region: one for
	/// each point of interest of the type Village, standing with the improvement of its template
	/// (the point of interest improvement that the empire may build on it).
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		MinorEmpire minorEmpire = base.Empire as MinorEmpire;
		if (minorEmpire == null || minorEmpire.Region == null || minorEmpire.Region.PointOfInterests == null)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = ((Game)game).Services.GetService<IGameEntityRepositoryService>();
		DepartmentOfIndustry departmentOfIndustry = base.Empire.GetAgency<DepartmentOfIndustry>();
		ConstructibleElement[] improvements = departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(PointOfInterestImprovementDefinition.ReadOnlyCategory);
		// The villages of a save were read in the order of their points of interest.
		List<Village> loadedVillages = new List<Village>(this.villages);
		this.villages.Clear();
		foreach (PointOfInterest pointOfInterest in minorEmpire.Region.PointOfInterests)
		{
			if (pointOfInterest.Type != BarbarianCouncil.VillageType)
			{
				continue;
			}
			Village village = (this.villages.Count < loadedVillages.Count) ? loadedVillages[this.villages.Count] : new Village(gameEntityRepositoryService.GenerateGUID());
			village.Empire = minorEmpire;
			village.Region = minorEmpire.Region;
			village.PointOfInterest = pointOfInterest;
			PointOfInterestImprovementDefinition improvement = improvements.OfType<PointOfInterestImprovementDefinition>().FirstOrDefault((PointOfInterestImprovementDefinition match) => match.PointOfInterestTemplateName == pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName);
			pointOfInterest.SwapPointOfInterestImprovement(improvement, minorEmpire);
			village.AddChild(pointOfInterest);
			minorEmpire.AddChild(village);
			village.Refresh(false);
			gameEntityRepositoryService.Register(village);
			this.villages.Add(village);
		}
	}

	/// <summary>
	/// Reads back the villages that WriteXml wrote (with their garrisons); OnLoadGame sets them on
	/// their points of interest.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Villages");
		for (int index = 0; index < count; index++)
		{
			Village village = new Village((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			village.Empire = base.Empire as global::Empire;
			reader.ReadElementSerializable<Village>(ref village);
			this.villages.Add(village);
		}
		reader.ReadEndElement("Villages");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Villages");
		writer.WriteAttributeString<int>("Count", this.villages.Count);
		for (int index = 0; index < this.villages.Count; index++)
		{
			IXmlSerializable village = this.villages[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref village);
		}
		writer.WriteEndElement();
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.villages.Clear();
	}
}
