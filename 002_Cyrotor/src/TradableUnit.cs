/*
 * Describes a traded unit: its design barcode, the unit entity's GUID, its level and last known
 * origin, which both serializers append after the base Tradable data. Static helpers price a unit
 * from its design price scaled by level, then through the category definition and sales taxes.
 * TryAllocateTo hands the unit to an empire: it resolves design and unit from the trade management
 * service, registers the design with the empire, and places the unit in a garrison chosen from the
 * parameters. TryGetReferenceName uses the same barcode lookup to build a display name.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class TradableUnit : Tradable, IXmlSerializable, ITradableWithOrigin
{
    public TradableUnit()
    {
        LastKnownOrigin = TradableOrigin.Undefined;
    }

    public static StaticString ReadOnlyCategory = new StaticString("TradableUnit");

    /// <summary>
    /// Tag placed on designs and units handed over by TryAllocateTo, and the tag the design lookup
    /// there matches on.
    /// </summary>
    public static StaticString ReadOnlyMercenary = new StaticString("Mercenary");

    public static StaticString ReadOnlyNeutral = new StaticString("TradableUnitNeutral");

    public static StaticString ReadOnlyNeutralSeafaring = new StaticString("TradableUnitNeutralSeafaring");

    /// <summary>
    /// ReadOnlyHeroCategory and ReadOnlyHero hold the same string, so they compare equal.
    /// </summary>
    public static StaticString ReadOnlyHeroCategory = new StaticString("TradableHero");

    public static StaticString ReadOnlyHero = new StaticString("TradableHero");

    public static StaticString ReadOnlyHeroExclusive = new StaticString("TradableHeroExclusive");

    /// <summary>
    /// Must read in exactly the order Serialize writes: base data, barcode, GUID, origin, level, or
    /// every later field is misread.
    /// </summary>
    public override void Deserialize(System.IO.BinaryReader reader)
    {
        base.Deserialize(reader);
        this.Barcode = reader.ReadUInt64();
        this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        // Origin is stored as a single signed byte, so TradableOrigin values must fit in -128 to
        // 127.
        this.LastKnownOrigin = (TradableOrigin)reader.ReadSByte();
        this.Level = reader.ReadInt16();
    }

    public override void Serialize(System.IO.BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.Barcode);
        writer.Write((ulong)this.GameEntityGUID);
        writer.Write((sbyte)this.LastKnownOrigin);
        writer.Write(this.Level);
    }

    /// <summary>
    /// The XML order (GUID, barcode, level, origin) differs from the binary order; each reader must
    /// mirror its own writer, and the origin element is named Origin rather than after the
    /// property.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        this.GameEntityGUID = (GameEntityGUID)reader.ReadElementString<ulong>("GameEntityGUID");
        this.Barcode = reader.ReadElementString<ulong>("Barcode");
        this.Level = reader.ReadElementString<short>("Level");
        this.LastKnownOrigin = (TradableOrigin)reader.ReadElementString<sbyte>("Origin");
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<ulong>("GameEntityGUID", (ulong)this.GameEntityGUID);
        writer.WriteElementString<ulong>("Barcode", this.Barcode);
        writer.WriteElementString<short>("Level", this.Level);
        writer.WriteElementString<sbyte>("Origin", (sbyte)this.LastKnownOrigin);
    }

    public ulong Barcode { get; set; }

    public GameEntityGUID GameEntityGUID { get; set; }

    public TradableOrigin LastKnownOrigin { get; set; }

    public short Level { get; set; }

    /// <summary>
    /// Heroes are priced from the TradableHero category, other units from TradableUnit; if the
    /// database lacks that category the result is 0. Quantity multiplies the per-unit price before
    /// taxes are applied with the transaction type and empire.
    /// </summary>
    public static float GetPriceWithSalesTaxes(Unit unit, TradableTransactionType transactionType, Empire empire, float quantity = 1f)
    {
        IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
        Diagnostics.Assert(database != null);
        StaticString readOnlyCategory = TradableUnit.ReadOnlyCategory;
        UnitProfile unitProfile = unit.UnitDesign as UnitProfile;
        if (unitProfile != null && unitProfile.IsHero)
        {
            readOnlyCategory = TradableHero.ReadOnlyCategory;
        }
        TradableCategoryDefinition definition;
        if (database.TryGetValue(readOnlyCategory, out definition))
        {
            float value = TradableUnit.GetValue(unit);
            float unitPrice = Tradable.GetUnitPrice(definition, value);
            return Tradable.ApplySalesTaxes(unitPrice * quantity, transactionType, empire);
        }
        return 0f;
    }

    public static float GetValue(Unit unit)
    {
        float unitValue = 0f;
        float unitPrice = 0f;
        // If no design price is found the value stays 0 at every level.
        if (UnitDesign.TryGetUnitPrice(unit.UnitDesign, out unitPrice))
        {
            unitValue += unitPrice;
        }
        // Linear level scaling: with a design price of 100, level 3 and a UnitLevelMultiplier of
        // 0.1, the value is 100 × (1 + 0.3) = 130.
        unitValue *= 1f + unit.Level * Tradable.UnitLevelMultiplier;
        return unitValue;
    }

    /// <summary>
    /// Returns true only when the unit ends up in a garrison and registered. It returns false when
    /// the empire lacks an interior department, the game or trade service is missing, the design or
    /// unit cannot be retrieved, no garrison results, or the entity repository is missing.
    /// </summary>
    public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
    {
        if (empire == null)
        {
            throw new NullReferenceException("empire");
        }
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        if (departmentOfTheInterior != null)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService != null && gameService.Game != null)
            {
                ITradeManagementService tradeManagementService = gameService.Game.Services.GetService<ITradeManagementService>();
                if (tradeManagementService == null)
                {
                    return false;
                }
                UnitDesign unitDesign = null;
                DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null)
                {
                    // Reuses a design this empire already holds with the same barcode and the
                    // Mercenary tag, so a repeat purchase of that design skips registration below.
                    unitDesign = (from iterator in departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable()
                    where iterator.Barcode == this.Barcode && iterator.Tags.Contains(ReadOnlyMercenary)
                    select iterator).FirstOrDefault<UnitDesign>();
                }
                if (unitDesign == null)
                {
                    // Otherwise the trade service's design is registered as hidden, then given the
                    // traded barcode and the Mercenary tag, which is what the query above matches
                    // on.
                    tradeManagementService.TryRetrieveUnitDesign(this.Barcode, out unitDesign);
                    if (unitDesign != null)
                    {
                        unitDesign = departmentOfDefense.RegisterUnitDesign(unitDesign, DepartmentOfDefense.UnitDesignState.Hidden);
                        unitDesign.Barcode = this.Barcode;
                        unitDesign.Tags.AddTag(ReadOnlyMercenary);
                    }
                }
                Unit unit;
                if (unitDesign != null && tradeManagementService.TryRetrieveUnit(this.GameEntityGUID, out unit))
                {
                    Diagnostics.Assert(unit.UnitDesign.Barcode == unitDesign.Barcode);
                    // The unit is switched to the empire's registered copy of its design; the
                    // assert expects both to share a barcode.
                    unit.UnitDesign = unitDesign;
                    unit.SimulationObject.Tags.AddTag(ReadOnlyMercenary);
                    // The default destination is the main city; a first parameter, when given,
                    // replaces it and must be a garrison.
                    IGarrison garrison = departmentOfTheInterior.MainCity;
                    if (parameters != null && 0 < parameters.Length)
                    {
                        garrison = (parameters[0] as IGarrison);
                        Diagnostics.Assert(garrison != null);
                    }
                    Army army = null;
                    // A solitary design with a position and GUID in parameters 1 and 2 gets a new
                    // army there instead; on unfrozen water the unit is embarked and the army set
                    // to sail.
                    if (unitDesign.Tags.Contains(DownloadableContent9.TagSolitary) && 2 < parameters.Length)
                    {
                        WorldPosition worldPosition = (WorldPosition)parameters[1];
                        GameEntityGUID gameEntityGUID = (GameEntityGUID)parameters[2];
                        if (worldPosition.IsValid && gameEntityGUID.IsValid && departmentOfDefense.CreateArmy(gameEntityGUID, null, worldPosition, out army, false, true))
                        {
                            garrison = army;
                            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                            if (worldPositionningService != null && worldPositionningService.IsWaterTile(army.WorldPosition) && !worldPositionningService.IsFrozenWaterTile(army.WorldPosition))
                            {
                                unit.SwitchToEmbarkedUnit(true);
                                army.SetSails();
                            }
                        }
                    }
                    // A seafaring design with a valid GUID gets a new army at the position; with
                    // an invalid GUID it joins the army already at that position, and if that
                    // lookup gives null nothing is added and false is returned.
                    if (unitDesign.UnitBodyDefinition.Tags.Contains(DownloadableContent16.TagSeafaring))
                    {
                        if (2 < parameters.Length)
                        {
                            WorldPosition worldPosition = (WorldPosition)parameters[1];
                            GameEntityGUID gameEntityGUID = (GameEntityGUID)parameters[2];
                            if (worldPosition.IsValid)
                            {
                                if (gameEntityGUID.IsValid)
                                {
                                    if (departmentOfDefense.CreateArmy(gameEntityGUID, null, worldPosition, out army, false, true))
                                    {
                                        garrison = army;
                                    }
                                }
                                else
                                {
                                    IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                                    garrison = worldPositionningService.GetArmyAtPosition(worldPosition);
                                }
                            }
                        }
                    }
                    else if (garrison is Fortress)
                    {
                        unit.SwitchToEmbarkedUnit(true);
                    }
                    if (garrison != null)
                    {
                        garrison.AddUnit(unit);
                        unit.Refresh(true);
                        unit.UpdateExperienceReward(empire);
                        unit.UpdateShiftingForm();
                        if (army != null)
                        {
                            army.ClientLocalizedName = departmentOfDefense.GenerateArmyClientLocalizedName(army);
                        }
                        // Receiving a land unit that is neither seafaring nor a Settler sets
                        // LandUnitBuildOrPurchased on the defense department.
                        if (!unitDesign.UnitBodyDefinition.Tags.Contains(DownloadableContent16.TagSeafaring) && !unitDesign.UnitBodyDefinition.Tags.Contains("Settler") && departmentOfDefense != null)
                        {
                            departmentOfDefense.LandUnitBuildOrPurchased = true;
                        }
                        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
                        if (gameEntityRepositoryService != null)
                        {
                            gameEntityRepositoryService.Register(unit);
                            // Only an army created in this call is registered and set to sail; a
                            // city, fortress or existing army is not registered again.
                            if (garrison is Army && garrison == army)
                            {
                                gameEntityRepositoryService.Register(garrison);
                                army.SetSails();
                            }
                            SimulationObjectWrapper simulationObjectWrapper = garrison as SimulationObjectWrapper;
                            if (simulationObjectWrapper != null)
                            {
                                simulationObjectWrapper.Refresh(false);
                            }
                            return true;
                        }
                        // Without the entity repository the unit is taken back out of the
                        // garrison, so a false result leaves no unregistered unit inside it.
                        garrison.RemoveUnit(unit);
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Name order: the design's raw Name when the GUI has an element under that name, otherwise its
    /// LocalizedName, and for a UnitProfile always the profile's LocalizedName. Returns false when
    /// no design is found or the chosen name is empty.
    /// </summary>
    public override bool TryGetReferenceName(Empire empire, out string referenceName)
    {
        referenceName = string.Empty;
        UnitDesign unitDesign;
        if (this.TryGetUnitDesign(empire, out unitDesign))
        {
            referenceName = unitDesign.Name;
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            GuiElement guiElement;
            if (!guiPanelHelper.TryGetGuiElement(unitDesign.Name, out guiElement))
            {
                referenceName = unitDesign.LocalizedName;
            }
            UnitProfile unitProfile = unitDesign as UnitProfile;
            if (unitProfile != null)
            {
                referenceName = unitProfile.LocalizedName;
            }
        }
        return referenceName != string.Empty;
    }

    /// <summary>
    /// Prefers the trade service's design for the barcode, then falls back to any design this
    /// empire registered with that barcode, from the registered list rather than the available one
    /// and without checking the Mercenary tag.
    /// </summary>
    private bool TryGetUnitDesign(Empire empire, out UnitDesign unitDesign)
    {
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null && gameService.Game != null)
        {
            ITradeManagementService tradeManagementService = gameService.Game.Services.GetService<ITradeManagementService>();
            if (tradeManagementService != null && tradeManagementService.TryRetrieveUnitDesign(this.Barcode, out unitDesign))
            {
                return true;
            }
            DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
            if (departmentOfDefense != null)
            {
                unitDesign = (from iterator in departmentOfDefense.UnitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable()
                where iterator.Barcode == this.Barcode
                select iterator).FirstOrDefault<UnitDesign>();
                if (unitDesign != null)
                {
                    return true;
                }
            }
        }
        unitDesign = null;
        return false;
    }
}
