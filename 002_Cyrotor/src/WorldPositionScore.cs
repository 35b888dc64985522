/*
 * Accumulates named scores and placement counters for one world position. The constructors create
 * one score entry per given name, or copy another instance's entries. Add sums another score into
 * this one, entry by entry, with an optional weight. ToString shows the position together with its
 * orientation counts.
 */
using Cyrotor;

public class WorldPositionScore
{
    public int NewDistrictNeighbourgNumber;
    public int PotentialLevelUpCount;
    public AIParameterDefinition[] Scores;
    public int SumOfNumberOfExtensionAround;
    public WorldPosition WorldPosition;
    public int SumOfLostTiles;
    public bool HasCostalTile;
    /// <summary>
    /// Has six slots. Within this file it is read only by ToString.
    /// </summary>
    public int[] CountByOrientation = new int[6];

    public WorldPositionScore()
    {
        // This constructor leaves Scores null, so it must be given an array before Add is called.
        this.WorldPosition = WorldPosition.Invalid;
        this.Scores = null;
        this.NewDistrictNeighbourgNumber = 0;
        this.PotentialLevelUpCount = 0;
        this.SumOfNumberOfExtensionAround = 0;
    }

    public WorldPositionScore(WorldPosition center, StaticString[] fims)
    {
        this.WorldPosition = center;
        // A null name array gives an empty Scores array instead of null, so Add becomes a no-op.
        this.Scores = new AIParameterDefinition[(fims == null) ? 0 : fims.Length];
        for (int i = 0; i < this.Scores.Length; i++)
        {
            this.Scores[i] = new AIParameterDefinition();
            this.Scores[i].Name = fims[i];
            this.Scores[i].Value = 0f;
        }
        this.NewDistrictNeighbourgNumber = 0;
        this.PotentialLevelUpCount = 0;
        this.SumOfNumberOfExtensionAround = 0;
    }

    public WorldPositionScore(WorldPositionScore clone)
    {
        this.WorldPosition = clone.WorldPosition;
        // Requires clone.Scores to be non-null. New entries are created so that a later Add on the
        // copy leaves the original's values unchanged.
        this.Scores = new AIParameterDefinition[clone.Scores.Length];
        for (int i = 0; i < this.Scores.Length; i++)
        {
            this.Scores[i] = new AIParameterDefinition();
            this.Scores[i].Name = clone.Scores[i].Name;
            this.Scores[i].Value = clone.Scores[i].Value;
        }
        this.NewDistrictNeighbourgNumber = clone.NewDistrictNeighbourgNumber;
        this.PotentialLevelUpCount = clone.PotentialLevelUpCount;
        this.SumOfNumberOfExtensionAround = clone.SumOfNumberOfExtensionAround;
        this.SumOfLostTiles = clone.SumOfLostTiles;
    }

    /// <summary>
    /// Entries are paired by index, not by name, so otherScore needs at least as many entries, in
    /// the same order. For example, with a value of 2, another value of 3 and a percent of 0.5, the
    /// entry becomes 2 + 1.5 = 3.5.
    /// </summary>
    public void Add(WorldPositionScore otherScore, float percent = 1f)
    {
        for (int i = 0; i < this.Scores.Length; i++)
        {
            // A missing entry is created with the other score's name and starts from 0 before the
            // weighted value is added.
            if (this.Scores[i] == null)
            {
                this.Scores[i] = new AIParameterDefinition();
                this.Scores[i].Name = otherScore.Scores[i].Name;
            }
            this.Scores[i].Value += otherScore.Scores[i].Value * percent;
        }
    }

    /// <summary>
    /// Each count is followed by ", ", including the last one, for example "[1, 0, 2, 0, 0, 0, ]".
    /// The position text is joined directly, with no separator.
    /// </summary>
    public override string ToString()
    {
        string text = string.Empty;
        for (int i = 0; i < this.CountByOrientation.Length; i++)
        {
            text += this.CountByOrientation[i].ToString() + ", ";
        }
        return this.WorldPosition.ToString() + "CountByOrientation: [" + text + "]";
    }
}
