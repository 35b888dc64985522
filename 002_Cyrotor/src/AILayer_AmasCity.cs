/*
 * Turns the city's AMAS agents into a worker split and production weights on each AmasUpdate pass,
 * and publishes them in a blackboard message tied to the city. Initialize registers that pass,
 * sizes the work arrays from the static name lists, hooks the administration speciality event and
 * creates the message. Load and that event then apply the current speciality's agent modifiers to
 * the city group. The message ID is saved, and AmasUpdate recreates the message if the ID no
 * longer resolves.
 */
using System;
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

using UnityEngine;
using Agent = Cyrotor.Unity.AI.Amas.Agent;

public class AILayer_AmasCity : AILayer, IXmlSerializable
{
	#region Static Fields

	/// <summary>
	/// The highest criticity among these agents gives the city's economic stress.
	/// </summary>
	public static StaticString[] EconomicStressAgentNames = {"PopulationReferenceTurnCount", "IndustryReferenceTurnCount", };
    /// <summary>
    /// Listed in the same order as populationRepartition and idealPopulationRepartition.
    /// </summary>
    public static StaticString[] PopulationAgentNames = { "FoodPopulation", "IndustryPopulation", "SciencePopulation", "DustPopulation", "CityPointPopulation" };
	/// <summary>
	/// AmasUpdate indexes this list in parallel with PopulationAgentNames, so both lists must keep
	/// the same length, five each.
	/// </summary>
	public static StaticString[] ProductionAgentNames = { "PopulationReferenceTurnCount", "IndustryReferenceTurnCount", "NetCityResearch", "NetCityMoney", "NetCityEmpirePoint" };

	#endregion

	#region Fields

	private AIEntity_City aiEntityCity;
	
	private AILayer_ResourceAmas aiLayerResourceAmas;
	
	/// <summary>
	/// For each population agent, its worker count scaled from the agent values, still fractional.
	/// </summary>
	private float[] idealPopulationRepartition;
	
	/// <summary>
	/// Whole workers per population agent after flooring and handing out the remainder. The
	/// blackboard message holds a reference to this same array.
	/// </summary>
	private float[] populationRepartition;

	/// <summary>
	/// For each production agent, a weight in [0,1]. The message also holds a reference to this
	/// array.
	/// </summary>
	private float[] productionWeight;

	#endregion
	
	#region Public Properties

	public ulong AmasCityDataMessageID { get; private set; }

	protected Empire Empire
	{
		get
		{
			if (this.AIEntity == null)
			{
				return null;
			}

			return this.AIEntity.Empire;
		}
	}

	#endregion
    
	#region Public Methods and Operators

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);

		this.aiEntityCity = aiEntity as AIEntity_City;
		AIEntity amasEntity = this.AIEntity.AIPlayer.GetEntity<AIEntity_Amas>();
		Diagnostics.Assert(amasEntity != null);
		this.aiLayerResourceAmas = amasEntity.GetLayer<AILayer_ResourceAmas>();
		Diagnostics.Assert(this.aiLayerResourceAmas != null);

		this.AIEntity.RegisterPass(AIEntity.Passes.AmasUpdate.ToString(), "LayerAmasCity_AmasUpdate", this.AmasUpdate, this);
		
		Diagnostics.Assert(AILayer_AmasCity.PopulationAgentNames != null);

		this.idealPopulationRepartition = new float[PopulationAgentNames.Length];
		this.populationRepartition = new float[PopulationAgentNames.Length];
		this.productionWeight = new float[ProductionAgentNames.Length];

        aiEntityCity.City.AdministrationSpecialityChange += City_AdministrationSpecialityChange;

        // ReadXml may overwrite this ID, and AmasUpdate creates a new message if the ID no longer
        // resolves.
        this.AmasCityDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(new AmasCityDataMessage(this.aiEntityCity.City.GUID));
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||. AI-controlled empires are always active; human-controlled
	/// ones are active only with a non-empty speciality whose current AI state is GUI-compliant.
	/// </summary>
	public override bool IsActive()
	{
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI || 
		       this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByHuman && !StaticString.IsNullOrEmpty(aiEntityCity.City.AdministrationSpeciality) && this.aiEntityCity.AICityState != null && this.aiEntityCity.AICityState.IsGuiCompliant;
	}

	public override IEnumerator Load()
	{
		yield return base.Load();

		this.UpdateAdministrationSpeciality();
	}

	public override void Release()
	{
		base.Release();

        // Unhooks the speciality event. AmasUpdate must not run after this, since the arrays and
        // references below are cleared.
        if (this.aiEntityCity != null && this.aiEntityCity.City != null)
            this.aiEntityCity.City.AdministrationSpecialityChange -= City_AdministrationSpecialityChange;

        this.idealPopulationRepartition = null;
        this.populationRepartition = null;
        this.productionWeight = null;

        this.aiEntityCity = null;
        this.aiLayerResourceAmas = null;
	}

	#region IXmlSerializable

	public override void ReadXml(XmlReader reader)
	{
		// Saves older than version 2 carry no message ID, so the current ID is kept for them.
		int version = reader.ReadVersionAttribute();
		if (version >= 2)
		{
			this.AmasCityDataMessageID = reader.GetAttribute<ulong>("AmasCityDataMessageID");
		}

		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		int v = writer.WriteVersionAttribute(2);
		if (v >= 2)
		{
			writer.WriteAttributeString("AmasCityDataMessageID", this.AmasCityDataMessageID);
		}

		base.WriteXml(writer);
	}

	#endregion

	#endregion
	
	#region Methods

	/// <summary>
	/// Splits the city's workers across population agents in proportion to their values, derives
	/// production weights, then writes both into the blackboard message. Without the city group,
	/// the split arrays keep their previous values.
	/// </summary>
	protected void AmasUpdate(StaticString context, StaticString pass)
	{
		Diagnostics.Assert(this.populationRepartition != null && this.populationRepartition.Length > 0);
		Diagnostics.Assert(this.idealPopulationRepartition != null && this.idealPopulationRepartition.Length > 0);
		Diagnostics.Assert(AILayer_AmasCity.PopulationAgentNames != null);

		City city = this.aiEntityCity.City;
		AgentGroup cityGroup = this.aiLayerResourceAmas.GetCityAgentGroup(city);
		float totalPopulation = this.aiEntityCity.City.GetPropertyValue(SimulationProperties.Workers);

        if (cityGroup != null)
		{
			float totalIdealPopulation = 0;

			for (int i = 0; i < PopulationAgentNames.Length; ++i)
			{
				StaticString agentName = PopulationAgentNames[i];
				SimulationNormalizedAgent idealPopulationAgent = cityGroup.GetAgent(agentName) as SimulationNormalizedAgent;
				if (idealPopulationAgent == null || !idealPopulationAgent.Enable)
				{
					this.populationRepartition[i] = 0;
					this.idealPopulationRepartition[i] = 0;
					continue;
				}

				this.idealPopulationRepartition[i] = idealPopulationAgent.Value;
				totalIdealPopulation += idealPopulationAgent.Value;
			}

			//// normaliser la population
			if (totalIdealPopulation == 0)
			{
				// A zero total is replaced by 1 to avoid dividing by zero; every scaled share then
				// comes out as 0.
				totalIdealPopulation = 1;
			}

            // Example: 7 workers and agent values 2,1,1,0,0 give a total of 4, scaled shares
            // 3.5,1.75,1.75,0,0 and floors 3,1,1,0,0.
            for (int i = 0; i < idealPopulationRepartition.Length; i++)
            {
                idealPopulationRepartition[i] = (idealPopulationRepartition[i] / totalIdealPopulation) * totalPopulation;
                populationRepartition[i] = (float)System.Math.Floor(idealPopulationRepartition[i]);
            }
		}
		else
		{
            LogError("Can't found agent group for city {0}.", city);
        }

        ////Distribution du restant de la population
        float[]  remainderArray = new float[populationRepartition.Length];

        // remainderArray keeps each agent's lost fraction, here .5,.75,.75,0,0, with 5 workers
        // used.
        int totalUsedPopulation = 0;
        for (int i = 0; i < populationRepartition.Length; i++)
        {
            remainderArray[i] = System.Math.Max(0, idealPopulationRepartition[i] - populationRepartition[i]);
            totalUsedPopulation = totalUsedPopulation + (int)populationRepartition[i];
        }

        // Workers left after flooring, truncated to an int: 7 - 5 = 2 in the example.
        int remainder = (int)System.Math.Max(0, totalPopulation - totalUsedPopulation);
        // Each pass gives one worker to the largest remaining fraction and marks it -1 so it is
        // never picked again; i caps the passes at the initial remainder. In the example index 1
        // and then index 2 get a worker, ties going to the lowest index, ending at 3,2,2,0,0.
        for (int i = remainder; remainder > 0 && i > 0; i--)
        {
            int indexMax = GetIndexMaxValue(remainderArray);
            if (indexMax >= 0 && remainderArray[indexMax] != 0)
            {
                populationRepartition[indexMax]++;
                remainderArray[indexMax] = -1;
                remainder--;
            }
        }

        ////Mise à jour de l'importance des ressources pour provoquer les modifications de poids nécessaire
        Diagnostics.Assert(AILayer_AmasCity.ProductionAgentNames != null);
		Diagnostics.Assert(this.productionWeight != null && this.productionWeight.Length > 0);

		var globalGroup = this.aiLayerResourceAmas.Amas;

		// Each production agent is looked up in the empire-wide group first, then in the city
		// group.
		if (globalGroup != null && cityGroup != null)
		{
			for (int i = 0; i < AILayer_AmasCity.ProductionAgentNames.Length; i++)
			{
				StaticString agentName = ProductionAgentNames[i];
				Agent agent = globalGroup.GetAgent(agentName) ?? cityGroup.GetAgent(agentName);
				if (agent == null || !agent.Enable)
				{
					this.productionWeight[i] = 0;
					continue;
				}

				// The boost is the worker share of the population agent at the same index. With
				// intensity 0.4 and 1.75 of 7 workers, the weight is Clamp01(0.4 + 0.25) = 0.65.
				float populationBoost = totalPopulation > 0 ? this.idealPopulationRepartition[i] / (float)totalPopulation : 0;
				this.productionWeight[i] = Mathf.Clamp01(agent.CriticityMax.Intensity + populationBoost);
			}
		}
		else
		{
            LogError("Can't found agent group for city {0} or agent group empire.", city);
        }

		// A lost message is recreated and its new ID kept. A message pointing at another city is
		// re-pointed at this one, with a warning.
		AmasCityDataMessage amasMessage = this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AmasCityDataMessageID) as AmasCityDataMessage;
		if (amasMessage == null)
		{
			amasMessage = new AmasCityDataMessage(city.GUID);
			this.AmasCityDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(amasMessage);
		}

		if (amasMessage.CityGuid != city.GUID)
		{
			amasMessage.CityGuid = city.GUID;

            AILayer.LogWarning("AmasCityDataMessage.CityGUID not valid");
        }

		// The arrays are assigned by reference, so the message sees whatever the next AmasUpdate
		// writes into them.
		amasMessage.TimeOut = 1;
		amasMessage.PopulationRepartitions = this.populationRepartition;
		amasMessage.ProductionWeights = this.productionWeight;
		amasMessage.EconomicStress = this.GetEconomicStress();
	}
    private void City_AdministrationSpecialityChange(object sender, EventArgs e)
    {
        UpdateAdministrationSpeciality();
    }

	/// <summary>
	/// The highest criticity among the stress agents, never below 0. Agents missing from the city
	/// group are skipped.
	/// </summary>
	private float GetEconomicStress()
	{
		float economicStress = 0f;
		AgentGroup amasCityAgentGroup = this.aiLayerResourceAmas.GetCityAgentGroup(this.aiEntityCity.City);
		if (amasCityAgentGroup == null)
		{
			return economicStress;
		}

		for (int i = 0; i < AILayer_AmasCity.EconomicStressAgentNames.Length; i++)
		{
			Agent agent = amasCityAgentGroup.GetAgent(EconomicStressAgentNames[i]);
			if (agent != null && economicStress < agent.CriticityMax.Intensity)
			{
				economicStress = agent.CriticityMax.Intensity;
			}
		}

		return economicStress;
	}

	/// <summary>
	/// Returns the first index holding the largest strictly positive value, or -1 when no entry is
	/// above 0. Entries at 0 or marked -1 are therefore never chosen.
	/// </summary>
	private int GetIndexMaxValue(float[] array)
	{
		int indexMax = -1;
		float max = 0f;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] > max)
			{
				max = array[i];
				indexMax = i;
			}
		}

		return indexMax;
	}

	/// <summary>
	/// Does nothing for an empty speciality or one absent from the state database. Otherwise it
	/// applies that state's agent modifiers to the city group, provided the state needs AMAS and
	/// the group exists.
	/// </summary>
	private void UpdateAdministrationSpeciality()
    {
		Diagnostics.Assert(this.aiEntityCity.AiCityStateDatabase != null);
		if (StaticString.IsNullOrEmpty(this.aiEntityCity.City.AdministrationSpeciality) || !this.aiEntityCity.AiCityStateDatabase.ContainsKey(this.aiEntityCity.City.AdministrationSpeciality))
		{
			return;
		}

		AICityState aiCityState = this.aiEntityCity.AiCityStateDatabase.GetValue(this.aiEntityCity.City.AdministrationSpeciality);
		Diagnostics.Assert(aiCityState != null);
		if (aiCityState.IsAmasRequired)
		{
			Diagnostics.Assert(this.aiLayerResourceAmas != null);
			City city = this.aiEntityCity.City;
			Diagnostics.Assert(city != null);
			AgentGroup cityGroup = this.aiLayerResourceAmas.GetCityAgentGroup(city);
			if (cityGroup != null)
			{
				this.aiLayerResourceAmas.ApplyAgentModifier(cityGroup, aiCityState.AgentModifiers);
			}
		}
	}

    #endregion
}
