/*
 * Decides each turn whether the AI empire should start a round-up against spies in one of its
 * cities and how strongly research should favour anti-spy options. Personality registry values
 * supply two tuning factors and two formulas, which are tokenized once at initialization and run
 * per city with the city and its spy presence probability bound in a shared interpreter context.
 * The evaluate pass picks the city with the highest round-up desire and sets a research boost; the
 * execute pass turns a chosen city into a toggle order through a synchronous job. The passes are
 * registered only when the downloadable content checked in Initialize is shared.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.AI;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AILayer_EmpireAntiSpy : AILayer
{
	#region Fields

	private DepartmentOfTheInterior departmentOfTheInterior;
	private InterpreterContext interpreterContext;
	private object [ ] roundUpDesireFormulaTokens;
	private object [ ] antiSpyDesireFormulaTokens;

	#endregion

	#region Constructors

	public AILayer_EmpireAntiSpy ( )
	{
	}
	#endregion

	#region Properties

	public static Cyrotor.StaticString AntiSpyParameterModifier = new Cyrotor.StaticString ( "AIEmpireAntiSpy" );

	public float CarefulnessFactor
	{
		get;
		private set;
	}

	public float GlobalRoundUpDesire
	{
		get;
		private set;
	}

	public bool IsAtLeastOneCityRoundingUp
	{
		get;
		private set;
	}

	public float ThriftyFactor
	{
		get;
		private set;
	}

	public GameEntityGUID WantedRoundUpOnCityGUID
	{
		get;
		private set;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Both factors default to 0.25 when the personality registry has no value.
	/// </summary>
	public override System.Collections.IEnumerator Initialize ( AIEntity aiEntity )
	{
		yield return base.Initialize ( aiEntity );
		this.departmentOfTheInterior = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior> ( );

		IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper> ( );
		this.ThriftyFactor = personalityAIHelper.GetRegistryValue ( this.AIEntity.Empire, "AI/MajorEmpire/AIEntity_Empire/AILayer_EmpireAntiSpy/ThriftyFactor", 0.25f );
		this.CarefulnessFactor = personalityAIHelper.GetRegistryValue ( this.AIEntity.Empire, "AI/MajorEmpire/AIEntity_Empire/AILayer_EmpireAntiSpy/CarefulnessFactor", 0.25f );

		string roundUpDesireFormula = personalityAIHelper.GetRegistryValue<string> ( this.AIEntity.Empire, "AI/MajorEmpire/AIEntity_Empire/AILayer_EmpireAntiSpy/RoundUpDesireFormula", null );
		this.roundUpDesireFormulaTokens = Interpreter.InfixTransform ( roundUpDesireFormula );

		string antiSpyDesireFormula = personalityAIHelper.GetRegistryValue<string> ( this.AIEntity.Empire, "AI/MajorEmpire/AIEntity_Empire/AILayer_EmpireAntiSpy/ResearchAntiSpyDesireFormula", null );
		this.antiSpyDesireFormulaTokens = Interpreter.InfixTransform ( antiSpyDesireFormula );

		this.interpreterContext = new InterpreterContext ( null );

		var downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService> ( );
		if (downloadableContentService.IsShared ( DownloadableContent11.ReadOnlyName ))
		{
			this.AIEntity.RegisterPass (
				AIEntity.Passes.CreateLocalNeeds.ToString ( ),
				"AILayer_AntiSpy_CreateLocalNeeds",
				new AIEntity.AIAction ( this.CreateLocalNeeds ),
				this );

			this.AIEntity.RegisterPass (
				AIEntity.Passes.EvaluateNeeds.ToString ( ),
				"AILayer_AntiSpy_EvaluateNeeds",
				new AIEntity.AIAction ( this.EvaluateNeeds ),
				this );

			this.AIEntity.RegisterPass (
				AIEntity.Passes.ExecuteNeeds.ToString ( ),
				"AILayer_AntiSpy_ExecuteNeeds",
				new AIEntity.AIAction ( this.ExecuteNeeds ),
				this );
		}

		yield break;
	}

	public override bool IsActive ( )
	{
		return ( this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI );
	}

	/// <summary>
	/// Detaches the city last bound to the interpreter context so it is not held after release.
	/// </summary>
	public override void Release ( )
	{
		this.departmentOfTheInterior = null;
		this.interpreterContext.SimulationObject = null;
		base.Release ( );
	}

	protected override void CreateLocalNeeds ( Cyrotor.StaticString context, Cyrotor.StaticString pass )
	{
		base.CreateLocalNeeds ( context, pass );
	}

	/// <summary>
	/// The highest round-up desire must strictly exceed the running maximum, which starts at 0, so
	/// a city with zero or negative desire is never picked. When a formula does not return a float,
	/// round-up desire falls back to the spy presence probability and the research desire
	/// contribution to 0. Research desire is summed over cities and clamped to [0, 1] before being
	/// registered.
	/// </summary>
	protected override void EvaluateNeeds ( Cyrotor.StaticString context, Cyrotor.StaticString pass )
	{
		base.EvaluateNeeds ( context, pass );

		this.IsAtLeastOneCityRoundingUp = false;
		for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
		{
			this.IsAtLeastOneCityRoundingUp |= this.departmentOfTheInterior.Cities [ i ].IsRoundingUp;
		}

		this.interpreterContext.Register ( "ThriftyFactor", this.ThriftyFactor );
		this.interpreterContext.Register ( "CarefulnessFactor", this.CarefulnessFactor );

		int evaluatedCityCount = 0;
		this.GlobalRoundUpDesire = 0.0f;
		GameEntityGUID bestRoundUpCityGUID = GameEntityGUID.Zero;
		float researchAntiSpyDesire = 0f;
		foreach (CityAntiSpyMessage message in this.AIEntity.AIPlayer.Blackboard.GetMessages<CityAntiSpyMessage> ( BlackboardLayerID.City ))
		{
			this.interpreterContext.Register ( "SpyPresenceProbability", message.SpyPresenceProbability );

			City city = this.departmentOfTheInterior.GetCity ( message.CityGuid );
			this.interpreterContext.SimulationObject = city;

			float roundUpDesire = message.SpyPresenceProbability;
			object formulaResult = Interpreter.Execute ( this.roundUpDesireFormulaTokens, this.interpreterContext );
			if (formulaResult is float)
			{
				roundUpDesire = ( float ) formulaResult;
			}
			else
			{
				Diagnostics.LogError ( "Round up desire formula does not return a float value." );
			}

			if (roundUpDesire > this.GlobalRoundUpDesire)
			{
				bestRoundUpCityGUID = message.CityGuid;
				this.GlobalRoundUpDesire = roundUpDesire;
			}

			float cityResearchAntiSpyDesire = 0f;
			formulaResult = Interpreter.Execute ( this.antiSpyDesireFormulaTokens, this.interpreterContext );
			if (formulaResult is float)
			{
				cityResearchAntiSpyDesire = ( float ) formulaResult;
			}
			else
			{
				Diagnostics.LogError ( "Round up desire formula does not return a float value." );
			}

			researchAntiSpyDesire += cityResearchAntiSpyDesire;
			evaluatedCityCount++;
		}

		researchAntiSpyDesire = Mathf.Clamp01 ( researchAntiSpyDesire );
		AILayer_Research layerResearch = this.AIEntity.GetLayer<AILayer_Research> ( );
		Cyrotor.StaticString contextGroupName = layerResearch.GetResearchContextGroupName ( );

		this.AIEntity.Context.RegisterBoost ( contextGroupName,
												nameof ( AILayer_EmpireAntiSpy ),
												AILayer_EmpireAntiSpy.AntiSpyParameterModifier,
												researchAntiSpyDesire );

		this.WantedRoundUpOnCityGUID = GameEntityGUID.Zero;
		// A round-up is wanted only if none is already running and the best desire beats 1 minus
		// carefulness; with carefulness 0.25 the desire must exceed 0.75.
		if (!this.IsAtLeastOneCityRoundingUp && this.GlobalRoundUpDesire > ( 1.0f - this.CarefulnessFactor ))
		{
			this.WantedRoundUpOnCityGUID = bestRoundUpCityGUID;
		}
	}

	/// <summary>
	/// The order is posted from a synchronous job rather than directly from the pass.
	/// </summary>
	protected override void ExecuteNeeds ( Cyrotor.StaticString context, Cyrotor.StaticString pass )
	{
		base.ExecuteNeeds ( context, pass );

		if (this.WantedRoundUpOnCityGUID != GameEntityGUID.Zero)
		{
			var synchronousJobRepositoryHelper = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper> ( );

			synchronousJobRepositoryHelper.RegisterSynchronousJob ( this.SynchronousJob_OrderRoundUp );
		}
	}
	

	/// <summary>
	/// Sends a toggle for the chosen city; a city is chosen only when, at evaluation, no city was
	/// rounding up.
	/// </summary>
	private SynchronousJobState SynchronousJob_OrderRoundUp ( )
	{
		OrderToggleRoundUp order = new OrderToggleRoundUp ( this.AIEntity.Empire.Index, this.WantedRoundUpOnCityGUID, OrderToggleRoundUp.ToggleType.Toggle );
		this.AIEntity.Empire.PlayerControllers.AI.PostOrder ( order );
		return SynchronousJobState.Success;
	}

	#endregion
}
