/*
 * Holds the AI's bookkeeping for one unit design, keyed by the model number given to the
 * constructor. It keeps old and new scoring snapshots, pattern affinities, empire-wide counts and
 * ratios, and a list of evaluation records. A private boost feeds ScoreModifier, which callers
 * read as a multiplier.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision.Diagnostics;
using Cyrotor.Unity.Simulation.Advanced;
using System.Collections.Generic;

public class AIUnitDesignData
{
	/// <summary>
	/// Starts at 0, so ScoreModifier is 1 until ChangeScoreModifier or ResetScoreModifier runs.
	/// </summary>
	private float scoreBoost;

	/// <summary>
	/// One scoring snapshot: an overall score plus parallel per-slot arrays of item names and
	/// scores, both null until assigned.
	/// </summary>
	public class UnitDesignScoring
	{
		public float GlobalScore { get; set; }

		public string[] ItemNamePerSlot { get; set; }

		public float[] ItemScorePerSlot { get; set; }
	}

	public AIUnitDesignData.UnitDesignScoring OldUnitDesignScoring { get; set; }

	public AIUnitDesignData.UnitDesignScoring NewUnitDesignScoring { get; set; }

	public StaticString CurrentUnitPattern { get; set; }

	public float CurrentUnitPatternAffinity { get; set; }

	public List<DecisionMakerEvaluationData<AIItemData, InterpreterContext>> DecisionMakerEvaluationDataHistoric { get; set; }

	public StaticString BodyName { get; set; }

	public float EmpireBodyCount { get; set; }

	public float EmpireBodyRatio { get; set; }

	public float EmpireCostRatio { get; set; }

	public float EmpireUnitCount { get; set; }

	public float EmpireWideRatio { get; set; }

	public int LastRevision { get; private set; }

	/// <summary>
	/// Adds the boost to one, so after ResetScoreModifier the boost of 0.5 gives 1.5.
	/// </summary>
	public float ScoreModifier
	{
		get
		{
			return 1f + this.scoreBoost;
		}
	}

	public Tags Tags { get; set; }

	public uint UnitDesignModel { get; set; }

	public DecisionResult[] UnitPatternAffinities { get; set; }

	public AIUnitDesignData(uint model)
	{
		this.UnitDesignModel = model;
		// The capacity of 5 only presizes the list and does not cap how many records it holds.
		this.DecisionMakerEvaluationDataHistoric = new List<DecisionMakerEvaluationData<AIItemData, InterpreterContext>>(5);
		this.OldUnitDesignScoring = new AIUnitDesignData.UnitDesignScoring();
		this.NewUnitDesignScoring = new AIUnitDesignData.UnitDesignScoring();
	}

	public void ChangeScoreModifier(float modifier)
	{
		this.scoreBoost = AILayer.Boost(this.scoreBoost, modifier);
	}

	public void ResetScoreModifier()
	{
		this.scoreBoost = 0.5f;
	}
}
