using System.Collections.Generic;

/// <summary>
/// Helper class linking a Contender to its related WorldBattleUnits.
/// </summary>
public class WorldContender
{
    /// <summary>
	/// The Contender linked to this class.
    /// </summary>
    public Contender Contender
    {
        get;
        private set;
    }

    /// <summary>
	/// The WorldBattleUnits linked to the Contender linked to this class.
    /// </summary>
    public List<WorldBattleUnit> WorldBattleUnits
    {
        get;
        set;
    }

    /// <summary>
    /// The list is kept by reference, so changes made by the caller show here as well.
    /// </summary>
    public WorldContender(Contender contender, List<WorldBattleUnit> worldBattleUnits)
    {
        this.Contender = contender;
        this.WorldBattleUnits = worldBattleUnits;
    }

    /// <summary>
    /// The finalizer only clears the contender reference and releases nothing else.
    /// </summary>
    ~WorldContender()
    {
        this.Contender = null;
    }
}
