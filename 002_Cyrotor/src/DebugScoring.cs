/*
 * Holds a tree of AI scoring data for debug display: a scoring has sub-scorings, and each
 * sub-scoring has named instructions with values. The foldout flags keep the expand or collapse
 * state of the UI.
 */
using System.Collections.Generic;

public class DebugScoring
{
  /// <summary>
  /// One named part of a scoring, recording the utility before and after its instructions are
  /// applied.
  /// </summary>
  public class SubScoring
  {
    public SubScoring(string name, float utilityBefore)
      : this()
    {
      Name = name;
      UtilityBefore = utilityBefore;
    }

    /// <summary>
    /// Both public constructors chain here, so ScoringInstructions is never null after
    /// construction.
    /// </summary>
    private SubScoring()
    {
      ScoringInstructions = new List<ScoringInstruction>();
      // GlobalBoost keeps -2 until a caller sets it.
      GlobalBoost = -2;
    }

    public string Name { get; set; }

    public float UtilityBefore { get; set; }

    public float UtilityAfter { get; set; }

    public float GlobalBoost { get; set; }

    public List<ScoringInstruction> ScoringInstructions { get; set; }

    public bool ScoringInstructionFoldout { get; set; }
  }

  public class ScoringInstruction
  {
    public ScoringInstruction()
    {
    }

    public ScoringInstruction(string name, float value)
    {
      Name = name;
      Value = value;
    }

    public string Name { get; set; }

    public float Value { get; set; }
  }

  public DebugScoring(string scoringName)
    : this()
  {
    ScoringName = scoringName;
  }

  /// <summary>
  /// SubScorings is created here, so the public constructor also yields an empty, non-null list.
  /// </summary>
  private DebugScoring()
  {
    SubScorings = new List<SubScoring>();
  }

  public string ScoringName { get; set; }

  public float FinalUtility { get; set; }

  public List<SubScoring> SubScorings { get; set; }

  public bool SubScoringFoldout { get; set; }
}
