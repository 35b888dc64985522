/*
 * Runtime entry for one season effect. It wraps a SeasonEffectDefinition together with mutable
 * values for draws, base and current votes, per-empire displayed votes and the last candidate's
 * season index. None of these values are updated by this class itself.
 */
using Cyrotor.Unity.Simulation;

public class SeasonEffect
{
	public static readonly Cyrotor.StaticString ReadOnlyDefaultClass = "ClassSeason";

    public static readonly Cyrotor.StaticString WinterEffectImmunity = "WinterEffectImmunity";

    public static readonly Cyrotor.StaticString SeasonEffectMovement2 = "SeasonEffectMovement2";

	public int DrawCount
	{
		get;
		set;
	}

	public int BaseVotes
	{
		get;
		set;
	}

	public int VoteCount
	{
		get;
		set;
	}

	public int[] DisplayedVoteCountByEmpire
	{
		get;
		set;
	}

	public int SeasonIndexOfTheLastCandidate
	{
		get;
		set;
	}

	public SeasonEffectDefinition SeasonEffectDefinition
	{
		get;
		set;
	}

	public SeasonEffect(SeasonEffectDefinition seasonEffectDefinition)
	{
		this.SeasonEffectDefinition = seasonEffectDefinition;
		this.SeasonIndexOfTheLastCandidate = -9999;
	}

  /// <summary>
  /// Reads the definition's name, so a definition must have been passed to the constructor.
  /// </summary>
  public override string ToString()
  {
    return this.SeasonEffectDefinition.Name;
  }
}
