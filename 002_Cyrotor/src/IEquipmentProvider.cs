/// <summary>
/// Gives read-only access to a UnitEquipmentSet held by the implementer.
/// </summary>
public interface IEquipmentProvider
{
    // Properties
    UnitEquipmentSet UnitEquipmentSet { get; }
}
