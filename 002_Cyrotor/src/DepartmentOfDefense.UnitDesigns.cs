using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The department of defense's dummy units, that give a unit design the simulation values of a
/// unit of the empire.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// The garrison that holds the dummy units: a child of the empire's simulation object, so that
	/// the empire's modifiers reach the units, that forwards none of the units' modifiers.
	/// </summary>
	private SimulationObjectWrapper temporaryGarrison;

	/// <summary>
	/// Gives the unit the design: the design's descriptors replace the unit's, then the items of
	/// the design's equipment are added; the unit is at full health afterwards.
	/// </summary>
	public static void ApplyUnitDesignToUnit(Unit unit, UnitDesign unitDesign)
	{
		if (unit == null || unitDesign == null)
		{
			return;
		}
		unit.UnitDesign = unitDesign;
		unit.SimulationObject.RemoveAllDescriptors();
		foreach (SimulationDescriptor descriptor in unitDesign.GetDescriptors())
		{
			if (descriptor != null)
			{
				unit.AddDescriptor(descriptor, true);
			}
		}
		DepartmentOfDefense.ApplyEquipmentSet(unit);
		unit.Refresh(true);
		unit.SetPropertyBaseValue(SimulationProperties.Health, unit.GetPropertyValue(SimulationProperties.MaximumHealth));
		unit.Refresh(true);
	}

	/// <summary>
	/// A unit of no design, tagged Temporary, in the department's temporary garrison; it is
	/// registered nowhere. DisposeDummyUnit takes it back.
	/// </summary>
	public Unit CreateDummyUnitInTemporaryGarrison()
	{
		if (this.temporaryGarrison == null)
		{
			this.temporaryGarrison = new SimulationObjectWrapper("DepartmentOfDefense.TemporaryGarrison");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("ClassArmy");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("Garrison");
			this.temporaryGarrison.SimulationObject.ModifierForward = ModifierForwardType.Disabled;
			base.Empire.AddChild(this.temporaryGarrison);
		}
		Unit unit = new Unit(GameEntityGUID.Zero);
		unit.SimulationObject.Tags.AddTag(DepartmentOfDefense.TagTemporary);
		this.temporaryGarrison.AddChild(unit);
		return unit;
	}

	/// <summary>
	/// Takes a unit made by CreateDummyUnitInTemporaryGarrison out of the temporary garrison and
	/// disposes of it.
	/// </summary>
	public void DisposeDummyUnit(Unit unit)
	{
		if (unit == null)
		{
			return;
		}
		if (this.temporaryGarrison != null)
		{
			this.temporaryGarrison.RemoveChild(unit);
		}
		unit.Dispose();
	}
}
