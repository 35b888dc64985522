/*
 * Models a city's camp as a garrison that owns a list of districts, tracks its single camp-type
 * main district, and sums the districts' yields into its own simulation properties. AddDistrict
 * and RemoveDistrict keep four things in step: the list, the main district GUID, the exploitation
 * descriptor on each district and the Refreshed subscription. They then raise
 * CampDistrictCollectionChange. A district refresh calls RefreshCampSimulationProperties, which
 * rewrites the camp totals that the GetCamp...Points getters read. City and MainDistrict are
 * looked up by GUID in the game's entity repository on each access. Saving and loading write the
 * position, the city GUID and each district in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Stage = Cyrotor.Unity.Framework.Stage;

public class Camp : Garrison, IXmlSerializable, ILineOfSightEntity, IGarrison, IGarrisonWithPosition, IGameEntity, IGameEntityWithLineOfSight, IGameEntityWithWorldPosition, IWorldPositionable, ICategoryProvider, IDescriptorEffectProvider, IPropertyEffectFeatureProvider
{
	#region CampDistrictCollectionChangeEventHandler
	/// <summary>
	/// Subscribers get the camp as sender and a CollectionChangeEventArgs carrying Add or Remove
	/// and the district; the synchronized accessors serialize combining and removing on the backing
	/// delegate.
	/// </summary>
	public event CollectionChangeEventHandler CampDistrictCollectionChange
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.campDistrictCollectionChange = (CollectionChangeEventHandler)Delegate.Combine(this.campDistrictCollectionChange, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.campDistrictCollectionChange = (CollectionChangeEventHandler)Delegate.Remove(this.campDistrictCollectionChange, value);
		}
	}
	#endregion

	StaticString ICategoryProvider.Category
	{
		get
		{
			return Camp.ReadOnlyCategory;
		}
	}

	/// <summary>
	/// Borrows the owning city's infiltration bits, or 0 when the city cannot be resolved.
	/// </summary>
	int ILineOfSightEntity.EmpireInfiltrationBits
	{
		get
		{
			if (this.City == null)
			{
				return 0;
			}
			return this.City.EmpireInfiltrationBits;
		}
	}

	bool ILineOfSightEntity.IgnoreFog
	{
		get
		{
			return false;
		}
	}

	StaticString ICategoryProvider.SubCategory
	{
		get
		{
			return Camp.ReadOnlySubcategory;
		}
	}

	/// <summary>
	/// Lazily yields each descriptor held by the camp's simulation object, by index, except the one
	/// whose name equals DefaultClass (ClassCamp).
	/// </summary>
	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		for (int descriptorIndex = 0; descriptorIndex < base.SimulationObject.DescriptorHolders.Count; descriptorIndex++)
		{
			SimulationDescriptorHolder descriptorHolder = base.SimulationObject.DescriptorHolders[descriptorIndex];
			if (descriptorHolder.Descriptor.Name.Equals(this.DefaultClass))
			{
				continue;
			}
			yield return descriptorHolder.Descriptor;
		}
		yield break;
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	/// <summary>
	/// A new camp of the city, with no district yet.
	/// </summary>
	public Camp(GameEntityGUID guid, GameEntityGUID cityGUID) : base("Camp#" + guid)
	{
		this.guid = guid;
		this.CityGUID = cityGUID;
		this.districts = new List<District>();
		this.facilities = new List<PointOfInterest>();
		// The position stays invalid until the caller sets it or ReadXml reads it back.
		this.WorldPosition = WorldPosition.Invalid;
	}

	public override GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	/// <summary>
	/// Reads in the same order WriteXml writes: version and camp GUID attributes, base garrison
	/// data, row, column, city GUID, then a Districts element whose DistrictsCount attribute says
	/// how many district elements follow.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		this.guid = (GameEntityGUID)reader.GetAttribute<ulong>(Camp.SerializableNames.CampGUID);
		base.ReadXml(reader);
		short row = reader.ReadElementString<short>(Camp.SerializableNames.PositionRow);
		short column = reader.ReadElementString<short>(Camp.SerializableNames.PositionColumn);
		this.WorldPosition = new WorldPosition(row, column);

		this.CityGUID = (GameEntityGUID)reader.ReadElementString<ulong>(SerializableNames.CityGUID);

		int districtCount = reader.GetAttribute<int>(Camp.SerializableNames.DistrictsCount);
		reader.ReadStartElement(Camp.SerializableNames.Districts);
		// Existing entries are dropped first so that reading into a used camp does not append to
		// the districts already held.
		this.districts.Clear();
		for (int i = 0; i < districtCount; i++)
		{
			// The GUID attribute is read before the element is consumed, so the District is built
			// with its identity and then filled in place.
			ulong districtGUID = reader.GetAttribute<ulong>("GUID");
			District district = new District((GameEntityGUID)districtGUID);
			reader.ReadElementSerializable<District>(ref district);
			if (district != null)
			{
				// Going through AddDistrict rebuilds the main district GUID and the refresh
				// subscription, neither of which WriteXml writes for the camp.
				this.AddDistrict(district);
			}
		}
		reader.ReadEndElement(Camp.SerializableNames.Districts);
	}

	public override void WriteXml(XmlWriter writer)
	{
		// Writes format version 1. The count goes out as an attribute before any district so
		// ReadXml knows how many elements to read.
		int version = writer.WriteVersionAttribute(1);
		writer.WriteAttributeString<GameEntityGUID>(Camp.SerializableNames.CampGUID, this.GUID);
		base.WriteXml(writer);
		writer.WriteElementString<short>(Camp.SerializableNames.PositionRow, this.WorldPosition.Row);
		writer.WriteElementString<short>(Camp.SerializableNames.PositionColumn, this.WorldPosition.Column);

		writer.WriteElementString<GameEntityGUID>(SerializableNames.CityGUID, this.CityGUID);

		writer.WriteStartElement(Camp.SerializableNames.Districts);
		writer.WriteAttributeString(Camp.SerializableNames.DistrictsCount, this.districts.Count.ToString());

		for (int index = 0; index < this.districts.Count; index++)
		{
			IXmlSerializable xmlSerializable = this.districts[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref xmlSerializable);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Resolved through the game's entity repository on each access. It returns null when CityGUID
	/// is invalid, and otherwise whatever the lookup leaves in its out value.
	/// </summary>
	public City City
	{
		get
		{
			if (this.CityGUID.IsValid)
			{
				City result;
				IGameService gameService = Services.GetService<IGameService>();
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				gameEntityRepositoryService.TryGetValue<City>(this.CityGUID, out result);
				return result;
			}
			return null;
		}
	}

	public GameEntityGUID CityGUID { get; private set; }

	/// <summary>
	/// Set by AddDistrict for the first district of type Camp and reset to Zero when that district
	/// is removed.
	/// </summary>
	public GameEntityGUID DistrictGUID { get; private set; }

	public StaticString DefaultClass
	{
		get
		{
			return Camp.ClassCampDescriptor;
		}
	}

	public ReadOnlyCollection<District> Districts
	{
		get
		{
			return this.districts.AsReadOnly();
		}
	}

	/// <summary>
	/// When the field is null, the list is built from the point of interest at the camp's
	/// WorldPosition, if the positioning service and such a point exist; otherwise it stays empty.
	/// </summary>
	public List<PointOfInterest> Facilities
	{
		get
		{
			if (this.facilities == null)
			{
				this.facilities = new List<PointOfInterest>();
				IGameService gameService = Services.GetService<IGameService>();
				IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
				if (worldPositionningService != null)
				{
					PointOfInterest pointOfInterest = worldPositionningService.GetPointOfInterest(this.WorldPosition);
					if (pointOfInterest != null)
					{
						this.facilities.Add(pointOfInterest);
					}
				}
			}
			return this.facilities;
		}
	}

	public LineOfSightData LineOfSightData { get; set; }

	public bool LineOfSightActive { get; set; }

	public bool LineOfSightDirty { get; set; }

	/// <summary>
	/// Range values are simulation properties rounded with Mathf.RoundToInt, which sends halves to
	/// the even integer: 2.5 becomes 2 and 3.5 becomes 4.
	/// </summary>
	public int LineOfSightDetectionRange
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.DetectionRange));
		}
	}

	public int LineOfSightVisionRange
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionRange));
		}
	}

	public int LineOfSightVisionHeight
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionHeight));
		}
	}

	public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel
	{
		get
		{
			return VisibilityController.VisibilityAccessibility.Public;
		}
	}

	/// <summary>
	/// True when the camp's tile is one of the six distance-one neighbours of any city district
	/// that is not an Exploitation district.
	/// </summary>
	public bool IsAdjacentToCity
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			for (int i = 0; i < this.City.Districts.Count; i++)
			{
				District district = this.City.Districts[i];
				if (district.Type == DistrictType.Exploitation)
				{
					continue;
				}
				for (int j = 0; j < 6; j++)
				{
					WorldPosition neighbourTile = worldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)j, 1);
					if (neighbourTile == this.WorldPosition)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Looked up by DistrictGUID on each access, in the same way City is.
	/// </summary>
	public District MainDistrict
	{
		get
		{
			if (this.DistrictGUID.IsValid)
			{
				District result;
				IGameService gameService = Services.GetService<IGameService>();
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				gameEntityRepositoryService.TryGetValue<District>(this.DistrictGUID, out result);
				return result;
			}
			return null;
		}
	}

	public WorldPosition WorldPosition { get; set; }

	/// <summary>
	/// Null and already-present districts are ignored, so adding the same district twice has no
	/// further effect.
	/// </summary>
	public void AddDistrict(District district)
	{
		if (district == null || this.districts.Contains(district))
		{
			return;
		}
		this.districts.Add(district);
		// Only one Camp-type district may be main. A second one logs an error and returns after it
		// has been added to the list, but before the descriptor and refresh wiring below.
		if (district.Type == DistrictType.Camp)
		{
			if (this.DistrictGUID.IsValid)
			{
				Diagnostics.LogError("Camp#{0} already has a main district guid (#{1}).", new object[]
				{
					this.GUID,
					this.DistrictGUID
				});
				return;
			}
			this.DistrictGUID = district.GUID;
		}
		// The tag check keeps the exploitation descriptor from being added a second time; a
		// missing database entry only logs an error.
		if (!district.SimulationObject.Tags.Contains(Camp.CampExploitationDescriptor))
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			SimulationDescriptor descriptor = null;
			if (database.TryGetValue(Camp.CampExploitationDescriptor, out descriptor))
			{
				district.AddDescriptor(descriptor, false);
			}
			else
			{
				Diagnostics.LogError("Unable to retrieve the '{0}' simulation descriptor from the database.", new object[]
				{
					Camp.CampExploitationDescriptor
				});
			}
		}
		// Subscribing before the refresh lets any Refreshed raised by it reach
		// District_OnRefreshed and update the camp totals.
		district.Refreshed += this.District_OnRefreshed;
		district.Refresh(false);
		this.OnCampDistrictCollectionChange(CollectionChangeAction.Add, district);
	}

	/// <summary>
	/// Linear scan by GUID; ContainsPosition and GetDistrict scan the same list by position and
	/// stop at the first match.
	/// </summary>
	public bool ContainsDistrict(GameEntityGUID DistrictGUID)
	{
		for (int i = 0; i < this.districts.Count; i++)
		{
			if (this.districts[i].GUID == DistrictGUID)
			{
				return true;
			}
		}
		return false;
	}

	public bool ContainsPosition(WorldPosition WorldPosition)
	{
		for (int i = 0; i < this.districts.Count; i++)
		{
			if (this.districts[i].WorldPosition == WorldPosition)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// These getters return the sums last stored by RefreshCampSimulationProperties, as read
	/// through the camp's simulation.
	/// </summary>
	public float GetCampFoodPoints()
	{
		return this.GetPropertyValue(SimulationProperties.CampDistrictsFood);
	}

	public float GetCampIndustryPoints()
	{
		return this.GetPropertyValue(SimulationProperties.CampDistrictsIndustry);
	}

	public float GetCampSciencePoints()
	{
		return this.GetPropertyValue(SimulationProperties.CampDistrictsScience);
	}

	public float GetCampDustPoints()
	{
		return this.GetPropertyValue(SimulationProperties.CampDistrictsDust);
	}

	public float GetCampCityPointPoints()
	{
		return this.GetPropertyValue(SimulationProperties.CampDistrictsCityPoint);
	}

	public District GetDistrict(WorldPosition worldPosition)
	{
		for (int i = 0; i < this.districts.Count; i++)
		{
			if (this.districts[i].WorldPosition == worldPosition)
			{
				return this.districts[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Gives the localized camp title, then ': ' and the city's name when the city resolves, or the
	/// title alone otherwise. It falls back to the garrison Name when no localization service
	/// exists.
	/// </summary>
	public override string LocalizedName
	{
		get
		{
			ILocalizationService service = Services.GetService<ILocalizationService>();
			if (service != null)
			{
				if (this.City != null)
				{
					return service.Localize("%CampInfoTitle") + ": " + this.City.LocalizedName;
				}
				return service.Localize("%CampInfoTitle");
			}
			return base.Name;
		}
	}

	/// <summary>
	/// Undoes AddDistrict: it clears the main GUID for a Camp district, strips the exploitation
	/// descriptor, and unsubscribes before refreshing the district.
	/// </summary>
	public void RemoveDistrict(District district, bool disposeDistrict)
	{
		if (district == null || !this.districts.Contains(district))
		{
			return;
		}
		this.districts.Remove(district);
		if (district.Type == DistrictType.Camp)
		{
			this.DistrictGUID = GameEntityGUID.Zero;
		}
		if (district.SimulationObject.Tags.Contains(Camp.CampExploitationDescriptor))
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			SimulationDescriptor descriptor = null;
			if (database.TryGetValue(Camp.CampExploitationDescriptor, out descriptor))
			{
				district.RemoveDescriptor(descriptor);
			}
			else
			{
				Diagnostics.LogError("Unable to retrieve the '{0}' simulation descriptor from the database.", new object[]
				{
					Camp.CampExploitationDescriptor
				});
			}
		}
		district.Refreshed -= this.District_OnRefreshed;
		district.Refresh(false);
		// Called explicitly because the handler is already detached, so the camp totals drop the
		// removed district's yields.
		this.RefreshCampSimulationProperties();
		// Disposal happens before the event fires, so when disposeDistrict is true handlers
		// receive an already disposed district.
		if (disposeDistrict)
		{
			district.Dispose();
		}
		this.OnCampDistrictCollectionChange(CollectionChangeAction.Remove, district);
	}

	/// <summary>
	/// Picks a district that can be targeted. For each city-tile district it checks the six
	/// neighbouring land tiles; with an army, only tiles the army may stop on, ignoring fog and
	/// zone of control, count. It returns the camp district on such a tile if ground movement from
	/// it into the city tile is passable and the tile holds no army or only the given one.
	/// </summary>
	public District GetValidDistrictToTarget(Army army = null)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(worldPositionningService != null);
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(pathfindingService != null);
		for (int i = 0; i < this.districts.Count; i++)
		{
			District district = this.districts[i];
			if (District.IsACityTile(district))
			{
				for (int j = 0; j < 6; j++)
				{
					WorldPosition neighbourTile = worldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)j, 1);
					if (!worldPositionningService.IsWaterTile(neighbourTile))
					{
						if (army == null || pathfindingService.IsTileStopable(neighbourTile, army, PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl, null))
						{
							for (int k = 0; k < this.districts.Count; k++)
							{
								District neighbourDistrict = this.districts[k];
								if (neighbourDistrict.WorldPosition == neighbourTile)
								{
									if (pathfindingService.IsTransitionPassable(neighbourDistrict.WorldPosition, district.WorldPosition, PathfindingMovementCapacity.Ground, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnoreSieges))
									{
										Army armyAtPosition = worldPositionningService.GetArmyAtPosition(neighbourDistrict.WorldPosition);
										if (armyAtPosition == null || armyAtPosition == army)
										{
											return neighbourDistrict;
										}
									}
									// The inner scan stops at the first district on that
									// neighbouring tile, whether or not it qualified.
									break;
								}
							}
						}
					}
				}
			}
		}
		// When no neighbour qualifies, this falls back to the first district in the list.
		return this.districts[0];
	}

	/// <summary>
	/// Walks backwards because RemoveDistrict shrinks the list; each district is also disposed only
	/// when disposing is true.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		for (int i = this.districts.Count - 1; i >= 0; i--)
		{
			this.RemoveDistrict(this.districts[i], disposing);
		}
		this.districts.Clear();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Sums the five per-district yields over all districts and stores them as camp base values.
	/// For example, food values 2 and 3.5 give CampDistrictsFood 5.5. With no districts, all five
	/// totals become 0.
	/// </summary>
	private void RefreshCampSimulationProperties()
	{
		float foodPoints = 0f;
		float sciencePoints = 0f;
		float industryPoints = 0f;
		float dustPoints = 0f;
		float cityPoints = 0f;
		for (int i = 0; i < this.districts.Count; i++)
		{
			District district = this.districts[i];
			foodPoints += district.GetPropertyValue(SimulationProperties.DistrictFood);
			sciencePoints += district.GetPropertyValue(SimulationProperties.DistrictScience);
			industryPoints += district.GetPropertyValue(SimulationProperties.DistrictIndustry);
			dustPoints += district.GetPropertyValue(SimulationProperties.DistrictDust);
			cityPoints += district.GetPropertyValue(SimulationProperties.DistrictCityPoint);
		}
		base.SimulationObject.SetPropertyBaseValue(SimulationProperties.CampDistrictsFood, foodPoints);
		base.SimulationObject.SetPropertyBaseValue(SimulationProperties.CampDistrictsScience, sciencePoints);
		base.SimulationObject.SetPropertyBaseValue(SimulationProperties.CampDistrictsIndustry, industryPoints);
		base.SimulationObject.SetPropertyBaseValue(SimulationProperties.CampDistrictsDust, dustPoints);
		base.SimulationObject.SetPropertyBaseValue(SimulationProperties.CampDistrictsCityPoint, cityPoints);

		// The simulation object is refreshed before the camp so the camp's refresh runs after the
		// new base values are in place.
		base.SimulationObject.Refresh();
		this.Refresh(false);
	}

	private void OnCampDistrictCollectionChange(CollectionChangeAction action, object element)
	{
		if (this.campDistrictCollectionChange != null)
		{
			this.campDistrictCollectionChange(this, new CollectionChangeEventArgs(action, element));
		}
	}

	/// <summary>
	/// Any refresh of an attached district recomputes all five camp totals.
	/// </summary>
	private void District_OnRefreshed(object sender)
	{
		this.RefreshCampSimulationProperties();
	}

	/// <summary>
	/// AddDistrict puts this descriptor on districts and RemoveDistrict takes it off, both keyed by
	/// this name in the descriptor database.
	/// </summary>
	public static readonly StaticString CampExploitationDescriptor = new StaticString("DistrictProxyCampExploitation");

	public static readonly StaticString ClassCampDescriptor = new StaticString("ClassCamp");

	public static readonly StaticString ReadOnlyCategory = new StaticString("ConstructibleDistrict");

	public static readonly StaticString ReadOnlySubcategory = new StaticString("SubCategoryCamp");

	public static readonly StaticString ReadOnlyDescriptorType = new StaticString("DistrictType");

	public static readonly StaticString SimulationDescriptorDistricTypeCamp = new StaticString("DistrictTypeCamp");

	public static readonly StaticString Facility = new StaticString("CampFacility");

	private GameEntityGUID guid;

	private List<District> districts;

	private List<PointOfInterest> facilities;

	private CollectionChangeEventHandler campDistrictCollectionChange;


	/// <summary>
	/// Element and attribute names shared by ReadXml and WriteXml; both methods must use the same
	/// names for a save to load back.
	/// </summary>
	public static class SerializableNames
	{
		public static string CampGUID = "CampGUID";

		public static string CityGUID = "CityGUID";

		public static string DistrictElement = "DistrictElement";

		public static string Districts = "Districts";

		public static string DistrictsCount = "DistrictsCount";

		public static string PositionColumn = "PositionColumn";

		public static string PositionRow = "PositionRow";
	}
}
