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
}
