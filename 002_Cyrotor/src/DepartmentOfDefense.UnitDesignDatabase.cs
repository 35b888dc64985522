using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The department of defense's unit-design database: the unit bodies the empire may build on,
/// and its unit designs, each under a model number (a new revision of a model outdates the older
/// ones). Available designs are offered to the player, outdated ones are only kept for the units
/// built on them, hidden ones (heroes, mercenaries, designs of units received) are not offered.
/// </summary>
public partial class DepartmentOfDefense
{
	private readonly List<UnitBodyDefinition> availableUnitBodyDefinitions = new List<UnitBodyDefinition>();

	private readonly List<UnitDesign> availableUnitDesigns = new List<UnitDesign>();

	private readonly List<UnitDesign> hiddenUnitDesigns = new List<UnitDesign>();

	private readonly List<UnitDesign> outdatedUnitDesigns = new List<UnitDesign>();

	private CollectionChangeEventHandler armiesCollectionChange;

	private uint nextAvailableUnitDesignModelId = 1u;

	public event CollectionChangeEventHandler ArmiesCollectionChange
	{
		add
		{
			this.armiesCollectionChange += value;
		}
		remove
		{
			this.armiesCollectionChange -= value;
		}
	}

	private EventHandler<ArmyObjectiveUpdatedEventArgs> objectiveUpdateChange;

	/// <summary>
	/// Raised when an army of the empire gets a new quest objective (OrderUpdateArmyObjective).
	/// </summary>
	public event EventHandler<ArmyObjectiveUpdatedEventArgs> ObjectiveUpdateChange
	{
		add
		{
			this.objectiveUpdateChange += value;
		}
		remove
		{
			this.objectiveUpdateChange -= value;
		}
	}

	/// <summary>
	/// Raised when a unit design enters the empire's database or moves in it (made available,
	/// hidden, or outdated by a newer revision of its model).
	/// </summary>
	public event EventHandler<UnitDesignDatabaseChangeEventArgs> UnitDesignDatabaseChanged;

	ReadOnlyCollection<UnitBodyDefinition> IUnitDesignDatabase.AvailableUnitBodyDefinitions
	{
		get
		{
			return this.availableUnitBodyDefinitions.AsReadOnly();
		}
	}

	/// <summary>
	/// The available designs that are the database's own (not made by the player).
	/// </summary>
	ReadOnlyCollection<UnitDesign> IUnitDesignDatabase.DatabaseCompatibleUnitDesigns
	{
		get
		{
			return this.availableUnitDesigns.Where(this.IsDatabaseCompatible).ToList().AsReadOnly();
		}
	}

	/// <summary>
	/// The available designs the player made.
	/// </summary>
	ReadOnlyCollection<UnitDesign> IUnitDesignDatabase.UserDefinedUnitDesigns
	{
		get
		{
			return this.availableUnitDesigns.Where((UnitDesign unitDesign) => !this.IsDatabaseCompatible(unitDesign)).ToList().AsReadOnly();
		}
	}

	public IUnitDesignDatabase UnitDesignDatabase
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Which unit bodies the empire may use: those whose prerequisites hold for it.
	/// </summary>
	private Func<UnitBodyDefinition, bool> isUnitBodyDefinitionValid
	{
		get
		{
			return (UnitBodyDefinition unitBodyDefinition) => ((IUnitDesignDatabase)this).CheckWhetherUnitBodyDefinitionIsValid(unitBodyDefinition);
		}
	}

	private IDatabase<UnitBodyDefinition> unitBodyDefinitionDatabase
	{
		get
		{
			return Databases.GetDatabase<UnitBodyDefinition>(false);
		}
	}

	private IDatabase<UnitDesign> unitDesignDatabase
	{
		get
		{
			return Databases.GetDatabase<UnitDesign>(false);
		}
	}

	bool IUnitDesignDatabase.CheckWhetherUnitBodyDefinitionIsValid(UnitBodyDefinition unitBodyDefinition)
	{
		if (unitBodyDefinition == null)
		{
			return false;
		}
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, unitBodyDefinition, ConstructionFlags.Prerequisite);
	}

	/// <summary>
	/// A design is valid for the empire when it has a body the empire may use and its equipment
	/// fits that body's slots.
	/// </summary>
	bool IUnitDesignDatabase.CheckWhetherUnitDesignIsValid(UnitDesign unitDesign)
	{
		if (unitDesign == null || unitDesign.UnitBodyDefinition == null)
		{
			return false;
		}
		if (!((IUnitDesignDatabase)this).CheckWhetherUnitBodyDefinitionIsValid(unitDesign.UnitBodyDefinition))
		{
			return false;
		}
		return unitDesign.UnitEquipmentSet == null || this.CheckWhetherUnitDesignMatchUnitBodyEquipmentSet(unitDesign);
	}

	IEnumerable<UnitBodyDefinition> IUnitDesignDatabase.GetAvailableUnitBodyDefinitionsAsEnumerable()
	{
		return this.availableUnitBodyDefinitions;
	}

	IEnumerable<UnitDesign> IUnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable()
	{
		return this.availableUnitDesigns;
	}

	IEnumerable<UnitDesign> IUnitDesignDatabase.GetDatabaseCompatibleUnitDesignsAsEnumerable()
	{
		return this.availableUnitDesigns.Where(this.IsDatabaseCompatible);
	}

	IEnumerable<UnitDesign> IUnitDesignDatabase.GetOutdatedUnitDesignsAsEnumerable()
	{
		return this.outdatedUnitDesigns;
	}

	/// <summary>
	/// Every design the empire knows: available, outdated and hidden.
	/// </summary>
	IEnumerable<UnitDesign> IUnitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable()
	{
		return this.availableUnitDesigns.Concat(this.outdatedUnitDesigns).Concat(this.hiddenUnitDesigns);
	}

	IEnumerable<UnitDesign> IUnitDesignDatabase.GetUserDefinedUnitDesignsAsEnumerable()
	{
		return this.availableUnitDesigns.Where((UnitDesign unitDesign) => !this.IsDatabaseCompatible(unitDesign));
	}

	/// <summary>
	/// The latest revision of the model among the available and hidden designs (and the outdated
	/// ones when asked).
	/// </summary>
	/// <summary>
	/// The design of the model given that is closest to the current one: the latest revision
	/// still in use, or else the latest outdated one (for what was saved on an older revision);
	/// null when the database knows no design of that model.
	/// </summary>
	public static UnitDesign GetClosestUnitDesign(IUnitDesignDatabase unitDesignDatabase, uint model)
	{
		if (unitDesignDatabase == null)
		{
			return null;
		}
		UnitDesign unitDesign;
		if (unitDesignDatabase.TryGetValue(model, out unitDesign, false) || unitDesignDatabase.TryGetValue(model, out unitDesign, true))
		{
			return unitDesign;
		}
		return null;
	}

	bool IUnitDesignDatabase.TryGetValue(uint model, out UnitDesign unitDesign, bool searchAlsoInOutdated)
	{
		unitDesign = this.Search(searchAlsoInOutdated).Where((UnitDesign match) => match.Model == model).OrderByDescending((UnitDesign match) => match.ModelRevision).FirstOrDefault();
		return unitDesign != null;
	}

	bool IUnitDesignDatabase.TryGetValue(uint model, uint modelRevision, out UnitDesign unitDesign, bool searchAlsoInOutdated)
	{
		unitDesign = this.Search(searchAlsoInOutdated).FirstOrDefault((UnitDesign match) => match.Model == model && match.ModelRevision == modelRevision);
		return unitDesign != null;
	}

	bool IUnitDesignDatabase.TryGetValue(StaticString unitDesignName, out UnitDesign unitDesign, bool searchAlsoInOutdated)
	{
		unitDesign = this.Search(searchAlsoInOutdated).FirstOrDefault((UnitDesign match) => match.Name == unitDesignName);
		return unitDesign != null;
	}

	/// <summary>
	/// Registers the design under the model given, in the state given. An available design
	/// outdates the available designs of the same model with a lower revision; the model numbers
	/// handed out next stay above every model registered.
	/// </summary>
	private UnitDesign AddUnitDesign(UnitDesign unitDesign, uint model, DepartmentOfDefense.UnitDesignState state)
	{
		if (unitDesign == null)
		{
			throw new ArgumentNullException("unitDesign");
		}
		unitDesign.Model = model;
		if (model >= this.nextAvailableUnitDesignModelId && model != uint.MaxValue)
		{
			this.nextAvailableUnitDesignModelId = model + 1u;
		}
		this.availableUnitDesigns.Remove(unitDesign);
		this.outdatedUnitDesigns.Remove(unitDesign);
		this.hiddenUnitDesigns.Remove(unitDesign);
		switch (state)
		{
		case DepartmentOfDefense.UnitDesignState.Available:
		{
			List<UnitDesign> outdated = this.availableUnitDesigns.Where((UnitDesign match) => match.Model == model && match.ModelRevision < unitDesign.ModelRevision).ToList();
			foreach (UnitDesign older in outdated)
			{
				this.availableUnitDesigns.Remove(older);
				this.outdatedUnitDesigns.Add(older);
				this.OnUnitDesignDatabaseChanged(older, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.MoveToObsolet);
			}
			this.availableUnitDesigns.Add(unitDesign);
			this.OnUnitDesignDatabaseChanged(unitDesign, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.MoveToAvailable);
			break;
		}
		case DepartmentOfDefense.UnitDesignState.Outdated:
			this.outdatedUnitDesigns.Add(unitDesign);
			this.OnUnitDesignDatabaseChanged(unitDesign, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.MoveToObsolet);
			break;
		default:
			this.hiddenUnitDesigns.Add(unitDesign);
			this.OnUnitDesignDatabaseChanged(unitDesign, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.MoveToHidden);
			break;
		}
		return unitDesign;
	}

	private void OnUnitDesignDatabaseChanged(UnitDesign unitDesign, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction action)
	{
		if (this.UnitDesignDatabaseChanged != null)
		{
			this.UnitDesignDatabaseChanged(this, new UnitDesignDatabaseChangeEventArgs(base.Empire.Index, unitDesign, action));
		}
	}

	private void AddUnitBodyDefinition(UnitBodyDefinition unitBodyDefinition)
	{
		if (unitBodyDefinition != null && !this.availableUnitBodyDefinitions.Contains(unitBodyDefinition))
		{
			this.availableUnitBodyDefinitions.Add(unitBodyDefinition);
		}
	}

	/// <summary>
	/// Whether the design is one of the database's own: the database holds a design of that
	/// name.
	/// </summary>
	private bool IsDatabaseCompatible(UnitDesign unitDesign)
	{
		UnitDesign databaseUnitDesign;
		return this.unitDesignDatabase != null && this.unitDesignDatabase.TryGetValue(unitDesign.Name, out databaseUnitDesign);
	}

	private IEnumerable<UnitDesign> Search(bool searchAlsoInOutdated)
	{
		IEnumerable<UnitDesign> designs = this.availableUnitDesigns.Concat(this.hiddenUnitDesigns);
		if (searchAlsoInOutdated)
		{
			designs = designs.Concat(this.outdatedUnitDesigns);
		}
		return designs;
	}
}
