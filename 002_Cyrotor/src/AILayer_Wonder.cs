/*
 * Keeps a construction request on the empire blackboard for each one-per-world district
 * improvement whose prerequisites currently pass. Initialize collects the non-free one-per-world
 * improvements from the constructible database and reads global and local priorities from the
 * personality registry. It registers CreateLocalNeeds only when a particular downloadable content
 * is shared. Each pass skips wonders that the industry department lists as forbidden-unique or
 * that fail the prerequisite check, then finds or creates the matching EvaluableMessage_Wonder and
 * ticks it with the two priorities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class AILayer_Wonder : AILayer
{

    private DepartmentOfIndustry departmentOfIndustry;

    private List<DistrictImprovementDefinition> wonderImprovements = new List<DistrictImprovementDefinition>();

    /// <summary>
    /// Used as the fallback when the personality registry has no GlobalPriority key; LocalPriority
    /// works the same way with 0.5.
    /// </summary>
    private float globalPriorityFromXml = 0.6f;

    private float localPriorityFromXml = 0.5f;

    public AILayer_Wonder()
    {
    }

    /// <summary>
    /// Root for the registry keys, e.g. "AI/MajorEmpire/Wonder/GlobalPriority".
    /// </summary>
    private static string registryPath = "AI/MajorEmpire/Wonder";

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);
        this.departmentOfIndustry = base.AIEntity.Empire.GetAgency<DepartmentOfIndustry>();
        IDatabase<ConstructibleElement> constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
        foreach (ConstructibleElement constructibleElement in constructibleElementDatabase)
        {
            DistrictImprovementDefinition districtImprovement = constructibleElement as DistrictImprovementDefinition;
            if (districtImprovement != null)
            {
                // Free improvements are left out even when they are one-per-world.
                if (districtImprovement is FreeDistrictImprovementDefinition)
                {
                    continue;
                }
                if (districtImprovement.OnePerWorld)
                {
                    this.wonderImprovements.Add(districtImprovement);
                }
            }
        }
        IDownloadableContentService downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
        // Without this content, no pass is registered and the layer never creates or ticks wonder
        // messages.
        if (downloadableContentService.IsShared(DownloadableContent9.ReadOnlyName))
        {
            base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Wonder_CreateLocalNeeds", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
        }
        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        // The current field value is passed as the default, so a missing key keeps 0.6 (or 0.5 for
        // the local priority).
        this.globalPriorityFromXml = personalityAIHelper.GetRegistryValue<float>(base.AIEntity.Empire, string.Format("{0}/{1}", registryPath, "GlobalPriority"), this.globalPriorityFromXml);
        this.localPriorityFromXml = personalityAIHelper.GetRegistryValue<float>(base.AIEntity.Empire, string.Format("{0}/{1}", registryPath, "LocalPriority"), this.localPriorityFromXml);
        yield break;
    }

    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    public override void Release()
    {
        base.Release();
        this.departmentOfIndustry = null;
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);
        float globalPriority = this.globalPriorityFromXml;
        for (int index = 0; index < this.wonderImprovements.Count; index++)
        {
            // A wonder listed in the industry department's forbidden unique-in-world set is
            // skipped.
            if (this.wonderImprovements[index].OnePerWorld && this.departmentOfIndustry.ForbiddenConstructiblesUniqueInWorld.Keys.Contains(this.wonderImprovements[index].Name))
            {
                continue;
            }
            string[] construcionAIFlags = new string[]
            {
                ConstructionFlags.AIEconomicRatio
            };
            // The AIEconomicRatio flag is passed into the prerequisite check; a wonder that fails
            // it gets no message and no tick this pass.
            if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.AIEntity.Empire, this.wonderImprovements[index], construcionAIFlags))
            {
                continue;
            }
            float localPriority = this.localPriorityFromXml;
            // Looks the message up by constructible name, so each wonder keeps a single message
            // that persists across passes instead of getting a new one each turn.
            EvaluableMessage_Wonder evaluableMessage_Wonder = this.AIEntity.AIPlayer.Blackboard.FindFirst<EvaluableMessage_Wonder>(BlackboardLayerID.Empire, (EvaluableMessage_Wonder match) => match.ConstructibleElementName == this.wonderImprovements[index].Name);
            if (evaluableMessage_Wonder == null)
            {
                // A new request is created against the economy account and added to the blackboard
                // before the first tick.
                evaluableMessage_Wonder = new EvaluableMessage_Wonder(this.wonderImprovements[index].Name, 1, AILayer_AccountManager.EconomyAccountName);
                this.AIEntity.AIPlayer.Blackboard.AddMessage(evaluableMessage_Wonder);
            }
            evaluableMessage_Wonder.Tick(globalPriority, localPriority);
        }
    }
}
