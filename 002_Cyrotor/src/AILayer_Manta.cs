/*
 * Splits the land continents into zones of neighbouring land regions, decides how many solitary
 * manta armies the empire wants, posts or refreshes blackboard requests to build them, and gives
 * each such army a commander and a zone. Initialize fetches services, registers the two passes
 * only when a content check succeeds, builds the zones, and then loads personality values and the
 * count curve. RefreshObjectives gathers the manta armies, compares them with the wanted count,
 * and picks a design. UpdateActiveMantaArmies then rescores the zones and reassigns armies until
 * nothing changes. Zones, with their region indices and army GUIDs, are saved through WriteXml and
 * ReadXml, and Load then binds the surviving commanders back to the restored zones.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.UserInputSystem;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_Manta", new object[0])]
public class AILayer_Manta : AILayerCommanderController
{
	/// <summary>
	/// Only Explore is passed to ChangeMantaMission in this file.
	/// </summary>
	public enum MantaMission
	{
		Explore,
        Resource
	}

	public const string LayerRegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_Manta";
	/// <summary>
	/// Holds a single solitary tag, used both to fetch unit designs and to filter blackboard
	/// construction messages.
	/// </summary>
	private Tags solitaryTags;
	private DepartmentOfDefense departmentOfDefense;
	private DepartmentOfTheTreasury departmentOfTheTreasury;
	private IAIDataRepositoryAIHelper aiDataRepositoryHelper;
	private IAIUnitDesignDataRepository unitDesignDataRepository;
	private IWorldAtlasAIHelper worldAtlasAIHelper;
	private IEndTurnService endTurnService;
	private IWorldPositionningService worldPositionningService;
	private Cyrotor.Unity.Framework.AnimationCurve maxMantaCountCurve;
	/// <summary>
	/// Sorted by UpdateZones with the highest score first, and each zone holds at most one army at
	/// a time.
	/// </summary>
	private List<MantaZone> mantaZones;
	private int limitRegionPerZone;
	/// <summary>
	/// Region indices already claimed or visited while building zones, including non-land ones, so
	/// no region is examined twice.
	/// </summary>
	private List<int> usedRegion;
	private List<AIData_Army> mantaArmies;
	/// <summary>
	/// Scratch list refilled on every refresh with the live solitary construction messages that can
	/// be reused.
	/// </summary>
	private List<EvaluableMessage_SolitaryUnit> mantaConstructionMessages;
	private List<AIUnitDesignData> mantaUnitDesignData;
	private List<MissingResource> missingResources;
	/// <summary>
	/// The constructor values are only defaults, because Initialize overwrites fields with this
	/// attribute through LoadFieldAndPropertyValues.
	/// </summary>
	[InfluencedByPersonality]
	private float maxMantaCount;
	[InfluencedByPersonality]
	private float maxMantaTurnCount;
	[InfluencedByPersonality]
	private string maxMantaCountCurveName;
	public AILayer_Manta()
		: base("Manta")
	{
		this.mantaZones = new List<MantaZone>();
		this.limitRegionPerZone = 5;
		this.usedRegion = new List<int>();
		this.mantaArmies = new List<AIData_Army>();
		this.mantaConstructionMessages = new List<EvaluableMessage_SolitaryUnit>();
		this.mantaUnitDesignData = new List<AIUnitDesignData>();
		this.missingResources = new List<MissingResource>();
		this.maxMantaCount = 5f;
		this.maxMantaTurnCount = 300f;
		this.maxMantaCountCurveName = string.Empty;
	}

	/// <summary>
	/// Mirrors WriteXml and needs aiDataRepositoryHelper and worldAtlasAIHelper to be assigned
	/// already. Each zone's attributes are read before ReadStartElement moves the reader into the
	/// element, and a zone gets an army only when the repository resolves its GUID.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int zoneCount = reader.GetAttribute<int>("ZoneCount");
		reader.ReadStartElement("MantaZones");
		this.mantaZones.Clear();
		for (int i = 0; i < zoneCount; i++)
		{
			MantaZone mantaZone = new MantaZone(this.AIEntity.Empire);
			// WriteXml writes ArmyGuid only for zones that hold an army, so the default of 0
			// covers zones saved without one.
			GameEntityGUID armyGuid = (GameEntityGUID)reader.GetAttribute<ulong>("ArmyGuid", 0uL);
			AIData_Army army = null;
			if (this.aiDataRepositoryHelper.TryGetAIData<AIData_Army>(armyGuid, out army))
			{
				mantaZone.AssignArmy(army);
			}
			int regionCount = reader.GetAttribute<int>("RegionCount");
			reader.ReadStartElement("MantaZone");
			for (int j = 0; j < regionCount; j++)
			{
				int index = reader.ReadElementString<int>("RegionIndex");
				mantaZone.AddRegion(this.worldAtlasAIHelper.GetRegionData(this.AIEntity.Empire.Index, index));
			}
			this.mantaZones.Add(mantaZone);
			reader.ReadEndElement();
		}
		reader.ReadEndElement();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("MantaZones");
		writer.WriteAttributeString<int>("ZoneCount", this.mantaZones.Count);
		for (int i = 0; i < this.mantaZones.Count; i++)
		{
			writer.WriteStartElement("MantaZone");
			writer.WriteAttributeString<int>("RegionCount", this.mantaZones[i].Regions.Count);
			if (this.mantaZones[i].Manta != null && this.mantaZones[i].Manta.Army != null)
			{
				writer.WriteAttributeString<ulong>("ArmyGuid", (ulong)this.mantaZones[i].Manta.Army.GUID);
			}
			for (int j = 0; j < this.mantaZones[i].Regions.Count; j++)
			{
				writer.WriteElementString<int>("RegionIndex", this.mantaZones[i].Regions[j].RegionIndex);
			}
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// On each continent that is neither ocean nor wasteland, the regions are walked in RegionList
	/// order, and each unclaimed land region seeds the current zone, which then grows through
	/// borders. The current zone is reset only per continent and replaced only when full, so a zone
	/// that ran out of neighbours below the limit also takes the next seed. With a limit of 5, a
	/// seed that can reach only 3 regions is topped up by the next unclaimed land region.
	/// </summary>
	private void InitializeZone()
	{
		List<int> seededRegionIndices = new List<int>();
		List<AIRegionData> regionsToSort = new List<AIRegionData>();
		for (int i = 0; i < this.worldPositionningService.World.Continents.Length; i++)
		{
			Continent continent = this.worldPositionningService.World.Continents[i];
			if (!continent.IsOcean && !continent.IsWasteland)
			{
				this.FillRegionToSort(continent, ref regionsToSort);
				MantaZone mantaZone = null;
				for (int j = 0; j < regionsToSort.Count; j++)
				{
					AIRegionData regionData = regionsToSort[j];
					if (!seededRegionIndices.Contains(regionData.RegionIndex) && !this.usedRegion.Contains(regionData.RegionIndex))
					{
						seededRegionIndices.Add(regionData.RegionIndex);
						// Non-land regions are marked used here too, so later passes skip them
						// without looking them up again.
						this.usedRegion.Add(regionData.RegionIndex);
						if (regionData.Region.IsLand)
						{
							if (mantaZone == null || mantaZone.Regions.Count >= this.limitRegionPerZone)
							{
								mantaZone = new MantaZone(this.AIEntity.Empire);
								this.mantaZones.Add(mantaZone);
							}
							mantaZone.AddRegion(regionData);
							int nextRegionToGrow = 0;
							// Ends when the zone is full or when every region in it has had its
							// borders scanned, because GrowZone advances the index only after a
							// full scan.
							while (nextRegionToGrow < mantaZone.Regions.Count)
							{
								if (mantaZone.Regions.Count >= this.limitRegionPerZone)
								{
									break;
								}
								this.GrowZone(mantaZone, ref nextRegionToGrow);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Claims every unseen neighbour in usedRegion but adds only land regions. An early return when
	/// the zone fills leaves the index unchanged, and the caller's limit check then stops the loop.
	/// Because the index advances only after all borders are checked, zones grow breadth-first from
	/// the seed.
	/// </summary>
	private void GrowZone(MantaZone mantaZone, ref int nextRegionToGrow)
	{
		AIRegionData grownRegionData = mantaZone.Regions[nextRegionToGrow];
		for (int i = 0; i < grownRegionData.Region.Borders.Length; i++)
		{
			int neighbourRegionIndex = grownRegionData.Region.Borders[i].NeighbourRegionIndex;
			if (!this.usedRegion.Contains(neighbourRegionIndex))
			{
				this.usedRegion.Add(neighbourRegionIndex);
				AIRegionData regionData = this.worldAtlasAIHelper.GetRegionData(this.AIEntity.Empire.Index, neighbourRegionIndex);
				if (regionData.Region.IsLand)
				{
					mantaZone.AddRegion(regionData);
					if (mantaZone.Regions.Count >= this.limitRegionPerZone)
					{
						return;
					}
				}
			}
		}
		nextRegionToGrow++;
	}

    /// <summary>
    /// Frees zones whose army has lost its game entity or its commander, so UpdateActiveMantaArmies
    /// never looks for a missing holder commander. It then rescores every zone and sorts them.
    /// </summary>
    private void UpdateZones()
    {
        int zoneIndex;

        for (zoneIndex = 0; zoneIndex < this.mantaZones.Count; zoneIndex++)
		{
			if (this.mantaZones[zoneIndex].Manta != null && (this.mantaZones[zoneIndex].Manta.GameEntity == null || this.GetMantaCommander(this.mantaZones[zoneIndex].Manta) == null))
			{
				this.mantaZones[zoneIndex].AssignArmy(null);
			}
			this.mantaZones[zoneIndex].UpdateScore();
		}

        // The comparison is negated, so the highest score comes first, and on equal adjusted
        // scores GoThroughZone keeps the earlier zone.
        this.mantaZones.Sort((left, right) => { return -1 * left.MantaZoneScore.CompareTo(right.MantaZoneScore); });
    }

    /// <summary>
    /// Clears and refills the list passed in, so one list can be reused for each continent. The
    /// list keeps RegionList order, and nothing here sorts it.
    /// </summary>
    private void FillRegionToSort(Continent continent, ref List<AIRegionData> regionToSort)
	{
		regionToSort.Clear();
		for (int i = 0; i < continent.RegionList.Length; i++)
		{
			AIRegionData regionData = this.worldAtlasAIHelper.GetRegionData(this.AIEntity.Empire.Index, continent.RegionList[i]);
            regionToSort.Add(regionData);
		}
	}

	public override bool IsActive()
	{
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	/// <summary>
	/// The curve lookup must follow LoadFieldAndPropertyValues, because the curve name is one of
	/// the personality-loaded fields.
	/// </summary>
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
		this.departmentOfTheTreasury = this.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.aiDataRepositoryHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		this.unitDesignDataRepository = AIScheduler.Services.GetService<IAIUnitDesignDataRepository>();
		this.worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		this.solitaryTags = new Tags();
		this.solitaryTags.AddTag(DownloadableContent9.TagSolitary);
		IGameService gameService = Services.GetService<IGameService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.endTurnService = Services.GetService<IEndTurnService>();
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		// If this check fails, the objectives and needs passes are never registered. Zones are
		// still built, but no mantas are requested or assigned.
		if (downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName))
		{
			this.AIEntity.RegisterPass(AIEntity.Passes.RefreshObjectives.ToString(), "AILayer_Manta_RefreshObjectives", new AIEntity.AIAction(this.RefreshObjectives), this, new StaticString[0]);
			this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Manta_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
		}
		this.InitializeZone();
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.AIEntity.Empire, this);
		IDatabase<Cyrotor.Unity.Framework.AnimationCurve> database = Databases.GetDatabase<Cyrotor.Unity.Framework.AnimationCurve>(false);
		if (!string.IsNullOrEmpty(this.maxMantaCountCurveName))
		{
			this.maxMantaCountCurve = database.GetValue(this.maxMantaCountCurveName);
		}
		yield break;
	}

	/// <summary>
	/// Keeps a commander only when its forced army is the army of a restored zone, binding the
	/// commander to that zone, and removes every other commander. It then frees zones whose army
	/// has no commander, and base.Load runs last.
	/// </summary>
	public override IEnumerator Load()
	{
		// Walking backwards keeps the indices still to be visited stable if RemoveCommander
		// shrinks the list.
		for (int i = this.aiCommanders.Count - 1; i >= 0; i--)
		{
			if (this.aiCommanders[i].ForceArmyGUID.IsValid)
			{
				MantaZone mantaZone = this.mantaZones.Find((MantaZone match) => match.Manta != null && match.Manta.Army.GUID == this.aiCommanders[i].ForceArmyGUID);
				if (!(mantaZone == null))
				{
					(this.aiCommanders[i] as AICommander_Manta).MantaZone = mantaZone;
					continue;
				}
			}
			this.RemoveCommander(this.aiCommanders[i]);
		}
		for (int i = 0; i < this.mantaZones.Count; i++)
		{
			if (this.mantaZones[i].Manta != null && this.GetMantaCommander(this.mantaZones[i].Manta) == null)
			{
				this.mantaZones[i].AssignArmy(null);
			}
		}
        yield return base.Load();
	}

	/// <summary>
	/// Clears the zone, army and message lists so that a later Initialize or ReadXml starts from
	/// empty zones.
	/// </summary>
	public override void Release()
	{
		base.Release();
		this.departmentOfDefense = null;
		this.departmentOfTheTreasury = null;
		this.aiDataRepositoryHelper = null;
		this.unitDesignDataRepository = null;
		this.worldAtlasAIHelper = null;
		this.solitaryTags = null;
		this.worldPositionningService = null;
		this.endTurnService = null;
		this.mantaArmies.Clear();
		this.mantaZones.Clear();
		this.mantaConstructionMessages.Clear();
	}

	/// <summary>
	/// UpdateActiveMantaArmies runs even when no construction is needed, so zone assignment is
	/// refreshed on every pass. Reused messages beyond the number needed stay on the blackboard
	/// without a refresh.
	/// </summary>
	protected override void RefreshObjectives(StaticString context, StaticString pass)
	{
		base.RefreshObjectives(context, pass);
		this.mantaConstructionMessages.Clear();
		this.GatherMantaArmies();
		float wantedMantaCount = this.ComputeWantedMantaNumber();
		if (this.mantaArmies.Count < wantedMantaCount)
		{
			UnitDesign bestMantaUnitDesign = this.GetBestMantaUnitDesign();
			if (bestMantaUnitDesign != null)
			{
				// Takes every solitary-unit message except canceled and failed ones, and the
				// RemoveAll below then drops those whose design lacks the solitary tag.
				this.mantaConstructionMessages.AddRange(this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_SolitaryUnit>(BlackboardLayerID.Empire, (EvaluableMessage_SolitaryUnit match) => match.State != BlackboardMessage.StateValue.Message_Canceled && !(match.State == BlackboardMessage.StateValue.Message_Failed)));
				this.mantaConstructionMessages.RemoveAll(delegate(EvaluableMessage_SolitaryUnit match)
				{
					return !match.UnitDesign.Tags.Contains(this.solitaryTags);
				});
				float globalPriority = this.GlobalMantaConstructionPriority();
				float localPriority = this.LocalMantaConstructionPriority();
				EvaluableMessage_SolitaryUnit constructionMessage = null;
				// The int index is compared with a float, so the loop runs from the army count up
				// to ceil(wantedMantaCount). For example, wantedMantaCount 2.5 with one army runs it twice. Live messages are
				// reused first, and new ones are posted only when those run out.
				for (int i = this.mantaArmies.Count; i < wantedMantaCount; i++)
				{
					if (this.mantaConstructionMessages.Count > 0)
					{
						constructionMessage = this.mantaConstructionMessages[0];
						this.mantaConstructionMessages.RemoveAt(0);
					}
					else
					{
						// New messages start with zero heuristics, and their priorities are set by
						// the Refresh call below.
						constructionMessage = new EvaluableMessage_SolitaryUnit(new HeuristicValue(0f), new HeuristicValue(0f), bestMantaUnitDesign, -1, 1, AILayer_AccountManager.MilitaryAccountName);
						this.AIEntity.AIPlayer.Blackboard.AddMessage(constructionMessage);
					}
					constructionMessage.Refresh(globalPriority, localPriority);
				}
			}
		}
		this.UpdateActiveMantaArmies();
	}

	/// <summary>
	/// Rebuilds the list from every army of the department and keeps those whose AI data exists and
	/// is flagged IsManta.
	/// </summary>
	private void GatherMantaArmies()
	{
		this.mantaArmies.Clear();
		for (int i = 0; i < this.departmentOfDefense.Armies.Count; i++)
		{
			AIData_Army armyData = this.aiDataRepositoryHelper.GetAIData<AIData_Army>(this.departmentOfDefense.Armies[i].GUID);
			if (armyData != null && armyData.IsManta)
			{
				this.mantaArmies.Add(armyData);
			}
		}
	}

	private float ComputeWantedMantaNumber()
	{
		float wantedCount = 0f;
		if (this.maxMantaCountCurve != null)
		{
			// The divisor is a float, so the turn ratio is not truncated to an integer.
			wantedCount = this.maxMantaCountCurve.Evaluate(this.endTurnService.Turn / this.maxMantaTurnCount);
		}
		// Without a curve, wantedCount stays 0 and Mathf.Max raises it to 1. With a curve value of 0.6 and
		// maxMantaCount 5, the result is 3.
		wantedCount *= this.maxMantaCount;
		return Mathf.Max(wantedCount, 1f);
	}

	/// <summary>
	/// A fixed global priority, passed to every construction message on Refresh.
	/// </summary>
	private float GlobalMantaConstructionPriority()
	{
		return 1f;
	}

	/// <summary>
	/// A fixed local priority, passed alongside the global one.
	/// </summary>
	private float LocalMantaConstructionPriority()
	{
		return 0.8f;
	}

	/// <summary>
	/// The first pass walks backwards so that RemoveAt does not skip entries. It drops designs that
	/// are hidden, not tagged as manta units, or too short of resources, while designs missing from
	/// the database stay listed and are skipped later. The second pass keeps the highest military
	/// power above zero, so it can still return null.
	/// </summary>
	private UnitDesign GetBestMantaUnitDesign()
	{
		this.mantaUnitDesignData.Clear();
		this.unitDesignDataRepository.FillUnitDesignByTags(this.AIEntity.Empire.Index, ref this.mantaUnitDesignData, this.solitaryTags);
		UnitDesign unitDesign = null;
		for (int i = this.mantaUnitDesignData.Count - 1; i >= 0; i--)
		{
			if (this.departmentOfDefense.UnitDesignDatabase.TryGetValue(this.mantaUnitDesignData[i].UnitDesignModel, out unitDesign, false))
			{
				if (unitDesign.Hidden)
				{
					this.mantaUnitDesignData.RemoveAt(i);
				}
				else if (!unitDesign.CheckAgainstTag(DownloadableContent13.UnitTypeManta))
				{
					this.mantaUnitDesignData.RemoveAt(i);
				}
				else
				{
					this.missingResources = this.departmentOfTheTreasury.GetConstructibleMissingRessources(this.AIEntity.Empire, unitDesign);
					if (this.missingResources != null && this.missingResources.Count > 0)
					{
						float missingResourceRatio = 0f;
						for (int j = 0; j < this.missingResources.Count; j++)
						{
							// Sums each missing resource's missing share of what is asked. For
							// example, 30 missing out of 100 asked gives 0.3 for that resource.
							missingResourceRatio += this.missingResources[j].MissingResourceValue / this.missingResources[j].AskedResourceValue;
						}
						float instantCostCount = 0f;
						for (int k = 0; k < unitDesign.Costs.Length; k++)
						{
							if (unitDesign.Costs[k].Instant)
							{
								instantCostCount += 1f;
							}
						}
						// Averages over the design's instant costs, so 0.3 with two instant costs
						// gives 0.15, which is under the 0.4 cut-off, and the design is kept.
						missingResourceRatio /= instantCostCount;
						if (missingResourceRatio >= 0.4f)
						{
							this.mantaUnitDesignData.RemoveAt(i);
						}
					}
				}
			}
		}
		if (this.mantaUnitDesignData.Count == 0)
		{
			return null;
		}
		float bestScore = 0f;
		UnitDesign bestUnitDesign = null;
		for (int l = 0; l < this.mantaUnitDesignData.Count; l++)
		{
			if (this.departmentOfDefense.UnitDesignDatabase.TryGetValue(this.mantaUnitDesignData[l].UnitDesignModel, out unitDesign, false))
			{
				float score = this.ComputeMantaDesignScore(this.mantaUnitDesignData[l], unitDesign);
				if (score > bestScore)
				{
					bestScore = score;
					bestUnitDesign = unitDesign;
				}
			}
		}
		return bestUnitDesign;
	}

	/// <summary>
	/// The score is only the military power of the design's simulation object.
	/// </summary>
	private float ComputeMantaDesignScore(AIUnitDesignData unitDesignData, UnitDesign unitDesign)
	{
		return unitDesign.GetSimulationObject().GetPropertyValue(SimulationProperties.MilitaryPower);
	}

	/// <summary>
	/// Each army gets a commander, created if missing, and is offered its best zone. On a change,
	/// the target zone's previous holder is sent exploring with no zone, the army's old zone is
	/// released, and the new zone is assigned. Displacing a holder changes which zone that army
	/// prefers, so the whole pass repeats until no assignment changes.
	/// </summary>
	private void UpdateActiveMantaArmies()
	{
		this.UpdateZones();

        bool assignmentChanged = true;
        while (assignmentChanged)
        {
            assignmentChanged = false;
            for (int i = 0; i < this.mantaArmies.Count; i++)
            {
                AICommander_Manta mantaCommander = this.GetMantaCommander(this.mantaArmies[i]);
                if (mantaCommander == null)
                {
                    mantaCommander = new AICommander_Manta();
                    mantaCommander.ForceArmyGUID = this.mantaArmies[i].GameEntity.GUID;
                    mantaCommander.Empire = this.AIEntity.Empire;
                    mantaCommander.AIPlayer = this.AIEntity.AIPlayer;
                    this.AddCommander(mantaCommander);
                }
                MantaZone mantaZone;
                this.GoThroughZone(this.mantaArmies[i], out mantaZone);
                if (mantaZone != mantaCommander.MantaZone)
                {
                    assignmentChanged = true;
                    if (mantaZone != null && mantaZone.Manta != null)
                    {
                        AICommander_Manta zoneHolderCommander = this.GetMantaCommander(mantaZone.Manta);
                        // The holder always has a commander here, because UpdateZones freed zones
                        // whose army had none.
                        zoneHolderCommander.ChangeMantaMission(AILayer_Manta.MantaMission.Explore, null);
                    }
                    if (mantaCommander.MantaZone != null)
                    {
                        mantaCommander.MantaZone.AssignArmy(null);
                    }
                    mantaCommander.ChangeMantaMission(AILayer_Manta.MantaMission.Explore, mantaZone);
                    // Reads the zone as ChangeMantaMission left it, so the zone is assigned only
                    // if the commander actually took it.
                    if (mantaCommander.MantaZone != null)
                    {
                        mantaCommander.MantaZone.AssignArmy(this.mantaArmies[i]);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Finds a commander by linear search on the forced army GUID. It returns null when the army
	/// has no game entity, when nothing matches, or when the match is not an AICommander_Manta.
	/// </summary>
	private AICommander_Manta GetMantaCommander(AIData_Army mantaArmy)
	{
		if (mantaArmy.GameEntity == null)
		{
			return null;
		}
		for (int i = 0; i < this.aiCommanders.Count; i++)
		{
			if (this.aiCommanders[i].ForceArmyGUID == mantaArmy.GameEntity.GUID)
			{
				return this.aiCommanders[i] as AICommander_Manta;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks the zone with the highest score after adjusting it for distance and holder. The zone
	/// score is divided by one plus the distance to the nearest region barycenter measured in
	/// moves, so a score of 10, a distance of 6 and a movement of 3 give 10 / 3, about 3.33. The
	/// result then gets a positive boost if this army already holds the zone and a negative one if
	/// another army does. A zone is picked only with a score above zero, otherwise nextZone stays
	/// null.
	/// </summary>
	private void GoThroughZone(AIData_Army army, out MantaZone nextZone)
	{
		nextZone = null;
		float maximumMovement = army.Army.GetPropertyValue(SimulationProperties.MaximumMovement);
		float bestScore = 0f;
		for (int i = 0; i < this.mantaZones.Count; i++)
		{
			float zoneScore = this.mantaZones[i].MantaZoneScore;
			float nearestDistance = 0f;
			for (int j = 0; j < this.mantaZones[i].Regions.Count; j++)
			{
				float distance = this.worldPositionningService.GetDistance(army.Army.WorldPosition, this.mantaZones[i].Regions[j].Region.Barycenter);
				// The first region always sets the starting distance, and a zone with no regions
				// keeps a distance of 0 and therefore no penalty.
				if (j == 0 || distance < nearestDistance)
				{
					nearestDistance = distance;
				}
			}
			zoneScore /= 1f + nearestDistance / maximumMovement;
			if (this.mantaZones[i].Manta != null)
			{
				if (this.mantaZones[i].Manta == army)
				{
					zoneScore = AILayer.Boost(zoneScore, 0.3f);
				}
				else
				{
					zoneScore = AILayer.Boost(zoneScore, -0.2f);
				}
			}
			if (bestScore < zoneScore)
			{
				bestScore = zoneScore;
				nextZone = this.mantaZones[i];
			}
		}
	}
}
