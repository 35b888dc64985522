/*
 * A garrison for minor-empire units whose identity is a game-entity GUID, which also forms its
 * name, and whose slot limit comes from a public field. The GUID is saved as an attribute before
 * the base garrison data and read back the same way.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// This garrison is used for Barbarians and Independent (minor empires)
/// </summary>
public class MinorEmpireGarrison : Garrison, IXmlSerializable
{
    private GameEntityGUID guid;

    public MinorEmpireGarrison(GameEntityGUID guid) : this("MinorEmpireGarrison#" + guid.ToString(), guid)
    {
    }

    /// <summary>
    /// Reported through MaximumUnitSlot; it starts at Int32.MaxValue, so no cap applies until a
    /// caller lowers it.
    /// </summary>
    public int MaximumNumberOfUnitsInGarrison = Int32.MaxValue;

    protected MinorEmpireGarrison(string name, GameEntityGUID guid)
        : base(name)
    {
        this.guid = guid;

        base.SetPropertyBaseValue(SimulationProperties.MaximumUnitSlotCount, 1000f);
    }

    public override void ReadXml(XmlReader reader)
    {
        this.guid = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<GameEntityGUID>("GUID", this.GUID);
        base.WriteXml(writer);
    }

    public override GameEntityGUID GUID
    {
        get { return guid; }
    }

    public override int MaximumUnitSlot
    {
        get { return MaximumNumberOfUnitsInGarrison; }
    }
}
