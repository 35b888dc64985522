/*
 * Unit design database: it exposes read-only collections of database-compatible designs,
 * user-defined designs and available body definitions, and checks whether a body or a design is
 * valid. It enumerates the available, compatible, user-defined, outdated and registered designs.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public interface IUnitDesignDatabase
{
  ReadOnlyCollection<UnitDesign> DatabaseCompatibleUnitDesigns { get; }

  ReadOnlyCollection<UnitDesign> UserDefinedUnitDesigns { get; }

  ReadOnlyCollection<UnitBodyDefinition> AvailableUnitBodyDefinitions { get; }

  bool CheckWhetherUnitBodyDefinitionIsValid(UnitBodyDefinition unitDesign);

  bool CheckWhetherUnitDesignIsValid(UnitDesign unitDesign);

  IEnumerable<UnitBodyDefinition> GetAvailableUnitBodyDefinitionsAsEnumerable();

  IEnumerable<UnitDesign> GetAvailableUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetDatabaseCompatibleUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetUserDefinedUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetOutdatedUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetRegisteredUnitDesignsAsEnumerable();

  /// <summary>
  /// Designs can be looked up by model, by model and revision, or by name. Each lookup searches
  /// outdated designs only when searchAlsoInOutdated is true, and the default is false.
  /// </summary>
  bool TryGetValue(uint model, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);

  bool TryGetValue(uint model, uint modelRevision, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);

  bool TryGetValue(StaticString unitDesignName, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);
}
