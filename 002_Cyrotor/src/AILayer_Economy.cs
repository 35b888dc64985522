/*
 * Tracks how much of each strategic resource (plus Orb) the AI empire has already committed to the
 * pending construction, unit and booster requests on its blackboard, and marks requests it cannot
 * afford. Stock and promise arrays are loaded once, refilled from the treasury at the start of
 * each evaluate and execute pass, then drawn down message by message in descending interest order,
 * so earlier messages get first claim. The evaluate pass reports shortfalls to the trade layer.
 * The execute pass assigns empire-level requests to cities with spare production and flags
 * unaffordable ones as missing resources. It also pushes population-ratio boosts into research
 * weighting.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.AI;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game.Reporting;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Diagnostics.TagAttribute ( "AI" )]
public class AILayer_Economy : AILayer, IXmlSerializable
{
	#region Fields

	/// <summary>
	/// Slot in resourceNames that stands for the generic "AffinityStrategic" cost name; reset to -1
	/// on each refresh and set only when the empire can use an affinity resource, so otherwise such
	/// costs match no slot and are ignored.
	/// </summary>
	private int affinityStrategicResourceIndex;
	private IAIDataRepositoryAIHelper aiDataRepositoryHelper;
	private DepartmentOfDefense departmentOfDefense;
	private DepartmentOfIndustry departmentOfIndustry;
	private DepartmentOfTheInterior departmentOfTheInterior;
	private DepartmentOfTheTreasury departmentOfTheTreasury;
	private IEntityInfoAIHelper entityInfoAIHelper;
	private IGameEntityRepositoryService gameEntityRepositoryService;
	/// <summary>
	/// Indexed in parallel with resourceNames; holds treasury stock minus what earlier messages in
	/// the current pass have claimed, never going below zero.
	/// </summary>
	private float [ ] resourceStockByName;
	/// <summary>
	/// Sum of instant costs reserved in the current pass, per resource slot; unlike the stock, it
	/// keeps growing past what the treasury holds.
	/// </summary>
	private float [ ] resourcePromisedByName;
	private Cyrotor.StaticString [ ] resourceNames;
	private List<EvaluableMessage> evaluableMessages = new List<EvaluableMessage> ( );
	/// <summary>
	/// Production still uncommitted per city during one execute pass, keyed by city GUID; cleared
	/// at the start of each pass.
	/// </summary>
	private Dictionary<GameEntityGUID, float> usedCities = new Dictionary<GameEntityGUID, float> ( );

	#endregion

	#region Constructors

	public AILayer_Economy ( )
		: base ( )
	{
	}

	#endregion

	#region Properties

	/// <summary>
	/// Set to 1 at initialization; no other assignment to it appears in this class.
	/// </summary>
	public float GlobalEconomicStressPondered { get; private set; }

	/// <summary>
	/// Refreshed each execute pass from the strategy layer's "MilitaryNeed" agent value and used to
	/// boost message interest when choosing cities.
	/// </summary>
	public float GlobalMilitaryStressPondered { get; private set; }

	#endregion

	#region Methods

	public override void ReadXml ( XmlReader reader )
	{
		base.ReadXml ( reader );
	}

	public override void WriteXml ( XmlWriter writer )
	{
		base.WriteXml ( writer );
	}

	/// <summary>
	/// Walks the interest-sorted message list and, for each pending message, reserves its costs and
	/// forwards any shortfall to the trade layer's resource need. Because the list is sorted high
	/// to low, the first pending message under 0.4 interest ends the scan: all later ones are lower
	/// too.
	/// </summary>
	private void CheckAgainstMissingResources ( )
	{
		List<MissingResource> resources = new List<MissingResource> ( );
		Cyrotor.StaticString elementIdentifier;
		for (int i = 0; i < this.evaluableMessages.Count; i++)
		{
			EvaluableMessage evaluableMessage = this.evaluableMessages [ i ];
			if (evaluableMessage.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending)
			{
				resources.Clear ( );
				if (( float ) evaluableMessage.Interest < 0.4f)
					break;

				ComputeMissingResourceFromMessageType ( evaluableMessage, out elementIdentifier, ref resources );

				if (resources.Count > 0)
					AILayer_Trade.UpdateResourceNeed ( 1.0f, evaluableMessage.Interest, resources, elementIdentifier, this.AIEntity.AIPlayer.Blackboard );
			}
		}
	}

	/// <summary>
	/// Works out which element a message wants to build and reserves its costs through
	/// UpdateStockAndMissingResources, appending shortfalls to missingsResources. Retrofits and
	/// unit designs found in the design database are costed directly and return early; every other
	/// case, including a unit design absent from the database, falls through to a lookup of
	/// elementIdentifier in the constructible database. Each call consumes stock, so calling it
	/// twice for one message charges it twice.
	/// </summary>
	private void ComputeMissingResourceFromMessageType ( EvaluableMessage evaluableMessage, out Cyrotor.StaticString elementIdentifier, ref List<MissingResource> missingsResources )
	{
		elementIdentifier = ( Cyrotor.StaticString ) string.Empty;

		if (evaluableMessage is EvaluableMessage_RetrofitUnit)
		{
			EvaluableMessage_RetrofitUnit message = evaluableMessage as EvaluableMessage_RetrofitUnit;

			AIData_Unit aiDataUnit;
			if (this.aiDataRepositoryHelper.TryGetAIData ( message.ElementGuid, out aiDataUnit ))
			{
				elementIdentifier = aiDataUnit.Unit.UnitDesign.Name;
				this.UpdateStockAndMissingResources ( aiDataUnit.RetrofitData.RetrofitCosts, null, ref missingsResources );
				return;
			}
		}
		else if (evaluableMessage is EvaluableMessage_BuildingProduction)
		{
			EvaluableMessage_BuildingProduction message = evaluableMessage as EvaluableMessage_BuildingProduction;
			elementIdentifier = message.ConstructibleElementName;
		}
		else if ( evaluableMessage is EvaluableMessageWithUnitDesign)
		{
			EvaluableMessageWithUnitDesign message = evaluableMessage as EvaluableMessageWithUnitDesign;

			if (message != null && message.UnitDesign != null)
			{
				elementIdentifier = message.UnitDesign.Name;
				UnitDesign unitDesign;
				if (this.departmentOfDefense.UnitDesignDatabase.TryGetValue ( message.UnitDesign.Model, out unitDesign, false ))
				{
					elementIdentifier = unitDesign.Name;
					this.UpdateStockAndMissingResources ( unitDesign.Costs, unitDesign, ref missingsResources );
					return;
				}
			}
		}
		else if ( evaluableMessage is EvaluableMessage_CityBooster)
		{
			EvaluableMessage_CityBooster message = evaluableMessage as EvaluableMessage_CityBooster;
			elementIdentifier = message.BoosterDefinitionGeneratorName;
		}
		else if (evaluableMessage is EvaluableMessage_AffinityStrategicBoosterNeed)
		{
			EvaluableMessage_AffinityStrategicBoosterNeed message = evaluableMessage as EvaluableMessage_AffinityStrategicBoosterNeed;
			elementIdentifier = message.BoosterDefinition.Name;
		}
		else if ( evaluableMessage is EvaluableMessage_Wonder)
		{
			EvaluableMessage_Wonder message = evaluableMessage as EvaluableMessage_Wonder;
			elementIdentifier = message.ConstructibleElementName;
		}
		else if (evaluableMessage is EvaluableMessage_GolemCamp)
		{
			EvaluableMessage_GolemCamp message = evaluableMessage as EvaluableMessage_GolemCamp;
			elementIdentifier = message.ConstructibleElementName;
		}
		
		// An unrecognised message type, or a retrofit whose AI data is missing, leaves the
		// identifier empty, so nothing is reserved.
		if(!Cyrotor.StaticString.IsNullOrEmpty ( elementIdentifier ))
		{
			DepartmentOfIndustry.ConstructibleElement constructibleElement = null;
			if ( this.departmentOfIndustry.ConstructibleElementDatabase.TryGetValue ( elementIdentifier, out constructibleElement ))
			{
				this.UpdateStockAndMissingResources ( constructibleElement.Costs, constructibleElement, ref missingsResources );
			}
		}
	}

	/// <summary>
	/// Maps a cost's resource name to its slot, or -1 when it is not tracked; such costs are
	/// skipped by the callers.
	/// </summary>
	private int GetResourceIndex ( Cyrotor.StaticString resourceName )
	{
		if (resourceName == "AffinityStrategic")
			return this.affinityStrategicResourceIndex;

		for (int i = 0; i < this.resourceNames.Length; i++)
		{
			if ( this.resourceNames [ i ] == resourceName )
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Only instant costs are counted. Example: stock 10 and cost 15 records a missing 5 of an
	/// asked 15, drops the stock to 0 and adds 15 to the promise, so the next message needing that
	/// resource finds nothing left and misses its full cost.
	/// </summary>
	private void UpdateStockAndMissingResources ( IConstructionCost [ ] costs, ConstructibleElement constructibleElement, ref List<MissingResource> missingsResources )
	{
		if (costs == null)
			return;

		for (int j = 0; j < costs.Length; j++)
		{
			IConstructionCost cost = costs [ j ];
			if ( costs [ j ] == null )
				continue;

			if ( !costs [ j ].Instant )
				continue;

			int resourceIndex = GetResourceIndex ( cost.ResourceName );

			if (resourceIndex >= 0)
			{
				float stock = this.resourceStockByName [ resourceIndex ];
				float costValue = 0.0f;
				// Retrofits pass no element, so they use the raw cost value instead of the
				// bonus-adjusted production cost.
				if (constructibleElement != null)
				{
					costValue = DepartmentOfTheTreasury.GetProductionCostWithBonus ( this.AIEntity.Empire.SimulationObject, constructibleElement, cost, false );
				}
				else
				{
					costValue = cost.GetValue ( this.AIEntity.Empire.SimulationObject );
				}

				if (this.resourceStockByName [ resourceIndex ] < costValue)
					missingsResources.Add ( new MissingResource ( ) { ResourceName = this.resourceNames [ resourceIndex ], MissingResourceValue = ( costValue - stock ), AskedResourceValue = costValue } );

				this.resourceStockByName [ resourceIndex ] = Mathf.Max ( 0.0f, this.resourceStockByName [ resourceIndex ] - costValue );
				this.resourcePromisedByName [ resourceIndex ] += costValue;
			}
		}
	}

	public override System.Collections.IEnumerator Initialize ( AIEntity aiEntity )
	{
		yield return base.Initialize ( aiEntity );
		this.GlobalEconomicStressPondered = 1.0f;
		this.GlobalMilitaryStressPondered = 1.0f;
		Diagnostics.Assert ( this.AIEntity.Empire != null );

		this.departmentOfTheInterior = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior> ( );
		Diagnostics.Assert ( this.departmentOfTheInterior != null );

		this.departmentOfTheTreasury = this.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury> ( );
		Diagnostics.Assert ( this.departmentOfTheTreasury != null );

		this.departmentOfIndustry = this.AIEntity.Empire.GetAgency<DepartmentOfIndustry> ( );
		Diagnostics.Assert ( this.departmentOfIndustry != null );

		this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense> ( );
		Diagnostics.Assert ( this.departmentOfDefense != null );

		Diagnostics.Assert ( AIScheduler.Services != null );
		this.entityInfoAIHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper> ( );
		Diagnostics.Assert ( this.entityInfoAIHelper != null );

		this.aiDataRepositoryHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper> ( );

		var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService> ( );
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService> ( );
		

		// The fifth argument names the CreateLocalNeeds pass registered just below, tying the
		// message-parsing pass to it.
		this.AIEntity.RegisterPass (
			AIEntity.Passes.CreateLocalNeeds.ToString ( ),
			"AILayer_Economy_CreateLocalNeeds_ParseEvaluableMessage",
			this.CreateLocalNeeds_ParseEvaluableMessage,
			this,
			"AILayer_Economy_CreateLocalNeedsPass" );

		this.AIEntity.RegisterPass (
			AIEntity.Passes.CreateLocalNeeds.ToString ( ),
			"AILayer_Economy_CreateLocalNeedsPass",
			this.CreateLocalNeeds,
			this );

		this.AIEntity.RegisterPass (
			AIEntity.Passes.EvaluateNeeds.ToString ( ),
			"AILayer_Economy_EvaluateNeedsPass",
			this.EvaluateNeeds,
			this );

		this.AIEntity.RegisterPass (
			AIEntity.Passes.ExecuteNeeds.ToString ( ),
			"AILayer_Economy_ExecuteNeeds_ParseEvaluableMessages",
			this.ExecuteNeeds_ParseEvaluableMessage,
			this );
	}

	public override bool IsActive ( )
	{
		return ( this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI );
	}

	/// <summary>
	/// Builds the tracked resource list from every strategic resource definition plus Orb and sizes
	/// both per-resource arrays to match; this must run before any pass, since the refresh and
	/// reservation code indexes these arrays.
	/// </summary>
	public override IEnumerator Load ( )
	{
		yield return base.Load ( );
		List<Cyrotor.StaticString> resourceNames = new List<Cyrotor.StaticString> ( );

		IDatabase<ResourceDefinition> resourceDefinitionDatabase = Databases.GetDatabase<ResourceDefinition> ( false );

		foreach (ResourceDefinition resourceDefinition in resourceDefinitionDatabase)
		{
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
				resourceNames.Add ( resourceDefinition.Name );
		}

		resourceNames.Add ( DepartmentOfTheTreasury.Resources.Orb );
		this.resourceNames = resourceNames.ToArray ( );
		this.resourceStockByName = new float [ this.resourceNames.Length ];
		this.resourcePromisedByName = new float [ this.resourceNames.Length ];
	}

	/// <summary>
	/// Leaves empty arrays rather than null so later index lookups return -1 instead of throwing.
	/// </summary>
	public override void Release ( )
	{
		base.Release ( );
		this.departmentOfTheInterior = null;
		this.departmentOfTheTreasury = null;
		this.departmentOfIndustry = null;
		this.departmentOfDefense = null;
		this.entityInfoAIHelper = null;
		this.aiDataRepositoryHelper = null;
		this.gameEntityRepositoryService = null;
		this.resourceNames = new Cyrotor.StaticString [ 0 ];
		this.resourceStockByName = new float[0];
		this.resourcePromisedByName = new float [ 0 ];
	}

	/// <summary>
	/// Treasury stock minus what this pass has promised, which can be negative: stock 20 with 25
	/// promised returns -5. Untracked resources return the raw treasury stock.
	/// </summary>
	public float GetAvailableResourceStock ( Cyrotor.StaticString resourceName )
	{
		float availableStock;
		if (!this.departmentOfTheTreasury.TryGetResourceStockValue ( this.AIEntity.Empire, resourceName, out availableStock, false ))
		{
			availableStock = 0.0f;
		}
		int resourceIndex = this.GetResourceIndex ( resourceName );
		if (resourceIndex >= 0)
		{
			availableStock -= this.resourcePromisedByName [ resourceIndex ];
		}
		return availableStock;
	}

	public float GetOverallResourceNeed ( Cyrotor.StaticString resourceName )
	{
		int resourceIndex = this.GetResourceIndex ( resourceName );
		if (resourceIndex >= 0)
		{
			return this.resourcePromisedByName [ resourceIndex ];
		}
		return 0.0f;
	}

	protected override void CreateLocalNeeds ( Cyrotor.StaticString context, Cyrotor.StaticString pass )
	{
		base.CreateLocalNeeds ( context, pass );

		this.GenerateBoostFromCities ( );
	}

	/// <summary>
	/// Gathers empire and city messages into one list sorted by descending interest, refreshes
	/// stocks so promises start at zero, then reserves costs and reports shortfalls.
	/// </summary>
	protected override void EvaluateNeeds ( Cyrotor.StaticString context, Cyrotor.StaticString pass )
	{
		base.EvaluateNeeds ( context, pass );

		this.evaluableMessages.Clear ( );
		this.evaluableMessages.AddRange ( this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage> ( BlackboardLayerID.Empire ) );
		this.evaluableMessages.AddRange ( this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage> ( BlackboardLayerID.City ) );
		this.evaluableMessages.Sort ( delegate ( EvaluableMessage left, EvaluableMessage right )
		{
			return -1 * left.Interest.CompareTo ( right.Interest );
		} );

		//Refresh Stocks and Promises
		this.GatherCurrentTreasuryResources ( );

		this.CheckAgainstMissingResources ( );
	}
	
	/// <summary>
	/// Prepares messages for the new turn: validated and missing-resource messages go back to their
	/// initial state so they are evaluated again, and messages being obtained are resolved against
	/// the entity repository. Bribe and village action messages are left untouched.
	/// </summary>
	private void CreateLocalNeeds_ParseEvaluableMessage ( Cyrotor.StaticString context, Cyrotor.StaticString pass )
	{
		List<EvaluableMessage> evaluableMessages = new List<EvaluableMessage> ( );
		evaluableMessages.AddRange ( this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage> ( BlackboardLayerID.City ) );
		evaluableMessages.AddRange ( this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage> ( BlackboardLayerID.Empire ) );

		for (int i = 0; i < evaluableMessages.Count; i++)
		{
			EvaluableMessage evaluableMessage = evaluableMessages [ i ];

			if ((evaluableMessage is EvaluableMessage_Bribe) || 
					(evaluableMessage is EvaluableMessage_VillageAction))
				continue;

			if ((evaluableMessage.EvaluationState == EvaluableMessage.EvaluableMessageState.Validate) || 
					(evaluableMessage.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending_MissingResource))
				evaluableMessage.ResetState ( );

			// A missing entity with a valid GUID counts as a failure; an entity still found as a
			// Construction is still in progress, and any other entity means the goal was reached.
			if (evaluableMessage.EvaluationState == EvaluableMessage.EvaluableMessageState.Obtaining)
			{
				IGameEntity gameEntity;
				if ( !this.gameEntityRepositoryService.TryGetValue ( evaluableMessage.ElementGuid, out gameEntity ))
				{
					if (evaluableMessage.ElementGuid.IsValid)
						evaluableMessage.SetFailedToObtain ( );
					continue;
				}

				if (gameEntity is Construction)
					continue;

				evaluableMessage.SetObtained ( );
			}
		}
	}
	
	/// <summary>
	/// Restarts reservations from the live treasury, discarding those made during evaluation.
	/// Empire messages are parsed before city messages, so city requests only see stock left after
	/// empire requests have claimed theirs.
	/// </summary>
	private void ExecuteNeeds_ParseEvaluableMessage (Cyrotor.StaticString context, Cyrotor.StaticString pass)
	{
		this.usedCities.Clear ( );

		this.GatherCurrentTreasuryResources ( );

		AILayer_Strategy layerStrategy = this.AIEntity.GetLayer<AILayer_Strategy> ( );

		this.GlobalMilitaryStressPondered = layerStrategy.StrategicNetwork.GetAgentValue ( "MilitaryNeed" );

		this.ParseEmpireEvaluableMessage ( );
		this.ParseCitiesEvaluableMessage ( );
	}

	/// <summary>
	/// Reloads each tracked stock from the treasury, with 0 when a value is unavailable, clears all
	/// promises and finds the affinity resource's slot if the empire can use one.
	/// </summary>
	private void GatherCurrentTreasuryResources ( )
	{
		this.affinityStrategicResourceIndex = -1;

		ResourceDefinition affinityStrategicResource = null;

		if (DepartmentOfTheInterior.CanUseAffinityStrategicResource ( this.AIEntity.Empire ))
			affinityStrategicResource = this.departmentOfTheTreasury.GetAffinityStrategicResource ( );
	
		for (int i = 0; i < this.resourceNames.Length; i++)
		{
			float stock;
			if (!this.departmentOfTheTreasury.TryGetResourceStockValue ( this.AIEntity.Empire, this.resourceNames [ i ], out stock, false ))
			{
				stock = 0f;
			}

			if ((affinityStrategicResource != null) && (this.resourceNames [ i ] == affinityStrategicResource.Name))
			{
				this.affinityStrategicResourceIndex = i;
			}

			this.resourceStockByName [ i ] = stock;
			this.resourcePromisedByName [ i ] = 0f;
		}
	}

	/// <summary>
	/// Reserves costs for pending city messages in descending interest order and flags each one
	/// that cannot be fully paid; a flagged message's costs stay reserved, reducing what later
	/// messages can claim.
	/// </summary>
	private void ParseCitiesEvaluableMessage ( )
	{
		this.evaluableMessages.Clear ( );
		this.evaluableMessages.AddRange ( this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage> ( BlackboardLayerID.City ) );

		this.evaluableMessages.Sort ( delegate ( EvaluableMessage left, EvaluableMessage right )
		{
			return -1 * left.Interest.CompareTo ( right.Interest );
		} );

		Cyrotor.StaticString resourceName;
		List<MissingResource> resources = new List<MissingResource> ( );
		for (int i = 0; i < this.evaluableMessages.Count; i++)
		{
			EvaluableMessage evaluableMessage = this.evaluableMessages [ i ];
			if (evaluableMessage.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending)
			{
				resources.Clear ( );
				this.ComputeMissingResourceFromMessageType ( this.evaluableMessages [ i ], out resourceName, ref resources );

				if (resources.Count > 0)
				{
					evaluableMessages [ i ].SetMissingResource ( );
					continue;
				}
			}
		}
	}

	/// <summary>
	/// Assigns each pending empire message to at most one city. Production evaluations are tried
	/// best score first, shorter duration breaking ties, and only those tagged "Production" are
	/// considered.
	/// </summary>
	private void ParseEmpireEvaluableMessage ( )
	{
		this.evaluableMessages.Clear ( );
		this.evaluableMessages.AddRange ( this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage> ( BlackboardLayerID.Empire ) );

		this.evaluableMessages.Sort ( delegate ( EvaluableMessage left, EvaluableMessage right )
		{
			return -1 * left.Interest.CompareTo ( right.Interest );
		} );

		Cyrotor.StaticString resourceName;
		ProductionEvaluation selectedBestProduction;
		List<MissingResource> resources = new List<MissingResource> ( );
		for (int i = 0; i < this.evaluableMessages.Count; i++)
		{
			EvaluableMessage evaluableMessage = evaluableMessages [ i ];
			if (evaluableMessage.EvaluationState != EvaluableMessage.EvaluableMessageState.Pending)
				continue;

			evaluableMessage.ProductionEvaluations.Sort ( delegate ( ProductionEvaluation left, ProductionEvaluation right )
			{
				int comparison = -1 * left.ProductionFinalScore.CompareTo ( right.ProductionFinalScore );
				if (comparison == 0)
				{
					comparison = left.ProductionDurationInTurn.CompareTo ( right.ProductionDurationInTurn );
				}
				return comparison;
			} );

			float interest = Boost ( evaluableMessage.Interest, this.GlobalMilitaryStressPondered - 0.5f );

			for (int j = 0; j < evaluableMessage.ProductionEvaluations.Count; j++)
			{
				selectedBestProduction = evaluableMessage.ProductionEvaluations[j];
				if (( selectedBestProduction != null ) && (selectedBestProduction.LayerTag == "Production"))
				{
					// A city whose economic stress exceeds the stress-boosted interest is too
					// strained for this request.
					float cityEconomicalStress = selectedBestProduction.CityEconomicalStress;
					float boostedInterest = Boost ( evaluableMessage.Interest, this.GlobalMilitaryStressPondered - 0.5f );
					if (cityEconomicalStress > boostedInterest)
					{
						continue;
					}
					if (!selectedBestProduction.CityGuid.IsValid)
						continue;

					if (!this.gameEntityRepositoryService.Contains(selectedBestProduction.CityGuid))
						continue;

					float productionAmount = 0f;

					City city = this.gameEntityRepositoryService [ selectedBestProduction.CityGuid ] as City;
					if (city == null)
						continue;

					// A city's budget is its stored production plus net production per turn,
					// computed once per pass and then reduced as messages are validated there.
					// Example: 30 stored plus 20 net gives 50; a cost of 40 leaves 10, which still
					// admits another request, and a cost of 15 there leaves -5 so the city is
					// skipped afterwards.
					if (this.usedCities.ContainsKey(city.GUID))
					{
						productionAmount = this.usedCities [ city.GUID ];
					}
					else
					{
						if (!this.departmentOfTheTreasury.TryGetResourceStockValue ( city, DepartmentOfTheTreasury.Resources.Production, out productionAmount, false ))
						{
							productionAmount = 0f;
						}

						productionAmount += city.GetPropertyValue(SimulationProperties.NetCityProduction);
						this.usedCities.Add(city.GUID, productionAmount);
					}

					if (productionAmount <= 0f)
						continue;

					resources.Clear ( );
					// Resources are reserved only once a viable city is found. A shortfall flags
					// the message and ends the inner loop, so the costs are charged only once.
					this.ComputeMissingResourceFromMessageType ( evaluableMessages [ i ], out resourceName, ref resources );

					if (resources.Count > 0)
					{
						evaluableMessages [ i ].SetMissingResource ( );
						break;
					}

					evaluableMessage.ValidateProductionEvaluation ( selectedBestProduction );
					productionAmount -= evaluableMessages [ i ].ProductionEvaluations [ j ].ProductionCost;
					this.usedCities [ city.GUID ] = productionAmount;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Feeds the research layer a boost per population class equal to 0.2 times that class's share
	/// of all workers. Example: 6 and 4 workers in two cities with 3 in one class gives 0.3, so a
	/// boost of 0.06. Division by zero is avoided by treating zero workers as one. Modifier names
	/// are indexed in parallel with PopulationResource.
	/// </summary>
	private void GenerateBoostFromCities ( )
	{
		float totalWorkingCityPopulation = 0f;
		float[] cityPopulationClass = new float[AILayer_Population.PopulationResource.Length];
		for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
		{
			float cityPopulation = this.departmentOfTheInterior.Cities [ i ].GetPropertyValue ( SimulationProperties.Workers );
			totalWorkingCityPopulation += cityPopulation;

			for (int j = 0; j < AILayer_Population.PopulationResource.Length; j++)
			{
				cityPopulationClass [ j ] += this.departmentOfTheInterior.Cities [ i ].GetPropertyValue ( AILayer_Population.PopulationResource [ j ] );
			}
		}

		if (totalWorkingCityPopulation == 0)
			totalWorkingCityPopulation = 1;

		AILayer_Research layerResearch = this.AIEntity.GetLayer < AILayer_Research > ( );
		Cyrotor.StaticString contextGroupName = layerResearch.GetResearchContextGroupName ( );

		for (int j = 0; j < AILayer_Population.PopulationResource.Length; j++)
		{
			cityPopulationClass [ j ] = cityPopulationClass [ j ] / totalWorkingCityPopulation;

			this.AIEntity.Context.RegisterBoost (
				contextGroupName,
				"PopulationRatio",
				AILayer_Research.AmasResearchWeightsModifierNames [ j ],
				cityPopulationClass [ j ] * 0.2f );
		}
	}

	#endregion
}
