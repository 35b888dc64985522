using Cyrotor;

/// <summary>
/// The empire of the lesser faction (the wildlings): it plays no part in scores, diplomacy or
/// victory, and its name is its faction's.
/// </summary>
public class LesserEmpire : Empire
{
	public LesserEmpire(StaticString name, Faction faction, int colorIndex)
		: base(name, faction, colorIndex)
	{
	}

	protected LesserEmpire()
	{
	}

	public override int Bits
	{
		get
		{
			return 0;
		}
	}

	public override string LocalizedName
	{
		get
		{
			if (this.Faction == null)
			{
				throw new System.NullReferenceException("Faction must be set before getting the lesser empire's localized name.");
			}

			return this.Faction.LocalizedName;
		}
	}

	/// <summary>
	/// The wildlings' armies, which the wildlings manager spawns and the mirages follow.
	/// </summary>
	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		base.AddAgency(new DepartmentOfDefense(this));
	}
}
