using System;
using Cyrotor;

/// <summary>
/// What the AI helpers know of one empire, refreshed at each AI run: how many standard military
/// units its armies hold, the military power of its land and naval armies, and how much of a
/// resource it can spend on each unit.
/// </summary>
public class AIEmpireData
{
	private DepartmentOfDefense departmentOfDefense;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public AIEmpireData(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		this.Empire = empire;
	}

	public Empire Empire { get; private set; }

	/// <summary>
	/// The military power of the armies that have no seafaring units.
	/// </summary>
	public float LandMilitaryPower { get; private set; }

	/// <summary>
	/// The standard units of the empire's armies, settlers left out.
	/// </summary>
	public int MilitaryStandardUnitCount { get; private set; }

	/// <summary>
	/// The military power of the armies that hold seafaring units.
	/// </summary>
	public float NavalMilitaryPower { get; private set; }

	/// <summary>
	/// The stock of the resource shared out over the empire's military units (and the next one): a
	/// stock of 30 with 2 units gives 10 a unit. 0 when the empire holds none.
	/// </summary>
	public float ComputeResourceAvailabilityForUnit(StaticString resourceName)
	{
		if (this.departmentOfTheTreasury == null || StaticString.IsNullOrEmpty(resourceName))
		{
			return 0f;
		}

		float stock;
		if (!this.departmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, resourceName, out stock, false) || stock <= 0f)
		{
			return 0f;
		}

		return stock / (this.MilitaryStandardUnitCount + 1);
	}

	public void Initialize()
	{
		this.departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
		this.departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.Update();
	}

	public void Release()
	{
		this.departmentOfDefense = null;
		this.departmentOfTheTreasury = null;
	}

	public void Update()
	{
		int unitCount = 0;
		float landMilitaryPower = 0f;
		float navalMilitaryPower = 0f;
		if (this.departmentOfDefense != null)
		{
			for (int index = 0; index < this.departmentOfDefense.Armies.Count; index++)
			{
				Army army = this.departmentOfDefense.Armies[index];
				if (army == null)
				{
					continue;
				}

				foreach (Unit unit in army.StandardUnits)
				{
					if (!unit.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
					{
						unitCount++;
					}
				}

				float militaryPower = army.GetPropertyValue(SimulationProperties.MilitaryPower);
				if (army.HasSeafaringUnits())
				{
					navalMilitaryPower += militaryPower;
				}
				else
				{
					landMilitaryPower += militaryPower;
				}
			}
		}

		this.MilitaryStandardUnitCount = unitCount;
		this.LandMilitaryPower = landMilitaryPower;
		this.NavalMilitaryPower = navalMilitaryPower;
	}
}
