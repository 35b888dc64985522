/*
 * Manages a minor empire's roaming commanders and the ordered list of deployment steps that sets
 * their rules over the course of the game. Initialize registers CreateLocalNeeds as a pass and
 * subscribes to army collection changes. Load builds the step list from the
 * DeploymentStepDefinition database when none was restored from XML, then selects the current
 * step. Each CreateLocalNeeds pass advances the step index by turn and pushes that step to every
 * AICommander_Roaming. GenerateNewCommander adds commanders until their count matches the army
 * count, and the removal handler drops the commander of an army that is gone. The step list and
 * the step index are saved and restored through XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AILayer_Roaming : AILayerCommanderController, IXmlSerializable
{
    public AILayer_Roaming()
        : base("AILayer_Roaming")
    {
    }

    /// <summary>
    /// Null when the list is empty or the index is out of range; GenerateNewCommander asserts that
    /// it is not null.
    /// </summary>
    public AIMinorEmpireDeploymentStep CurrentDeploymentStep
    {
        get
        {
            if ((this.deploymentSteps.Count == 0) || this.currentDeploymentStepIndex < 0 || this.currentDeploymentStepIndex >= this.deploymentSteps.Count)
            {
                return null;
            }

            return this.deploymentSteps[this.currentDeploymentStepIndex];
        }
    }

    public MinorEmpire MinorEmpire
    {
        get
        {
            return (this.AIEntity.Empire as MinorEmpire);
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        // The index attribute is read before base.ReadXml, the same order WriteXml writes it in.
        this.currentDeploymentStepIndex = reader.GetAttribute<int>("CurrentDeploymentStepIndex");
        base.ReadXml(reader);

        // Count is an attribute of the DeploymentSteps element, which WriteXml writes even with
        // zero steps; at zero, the element is skipped and the existing list is kept.
        int count = reader.GetAttribute<int>("Count");
        if (count > 0)
        {
            // A fresh list holds the restored steps with their saved start turns, so Load sees a
            // non-empty list and does not rebuild them.
            this.deploymentSteps = new List<AIMinorEmpireDeploymentStep>();

            reader.ReadStartElement("DeploymentSteps");

            try
            {
                for (int i = 0; i < count; i++)
                {
                    AIMinorEmpireDeploymentStep deploymentStep = reader.ReadElementSerializable<AIMinorEmpireDeploymentStep>();
                    this.deploymentSteps.Add(deploymentStep);
                }
            }
            catch
            {
                throw;
            }

            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("CurrentDeploymentStepIndex", this.currentDeploymentStepIndex);
        base.WriteXml(writer);

        writer.WriteStartElement("DeploymentSteps");

        // The count is written before the step elements so that ReadXml knows how many to read.
        writer.WriteAttributeString<int>("Count", (this.deploymentSteps != null) ? this.deploymentSteps.Count : 0);

        if (this.deploymentSteps != null)
        {
            for (int i = 0; i < this.deploymentSteps.Count; i++)
            {
                IXmlSerializable deploymentStep = this.deploymentSteps[i];
                writer.WriteElementSerializable<IXmlSerializable>(ref deploymentStep);
            }
        }

        writer.WriteEndElement();
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        this.AIEntity.RegisterPass(
            AIEntity.Passes.CreateLocalNeeds.ToString(),
            "AILayer_Roaming_CreateLocalNeedsPass",
            new AIEntity.AIAction(this.CreateLocalNeeds),
            this,
            new StaticString[0]);

        this.aiEntityMinorEmpire = aiEntity as AIEntity_MinorEmpire;
        this.defense = aiEntity.Empire.GetAgency<DepartmentOfDefense>();
        // Every commander begins on the first step, and ComputeCurrentDeploymentStep moves forward
        // from there.
        this.currentDeploymentStepIndex = 0;

        // Keeps the commander list in step with the armies: losing an army removes its commander.
        this.defense.ArmiesCollectionChange += new CollectionChangeEventHandler(this.Defense_ArmiesCollectionChange);
    }

    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    public override IEnumerator Load()
    {
        // Steps are generated only when none came from a save, so saved random start turns are
        // kept.
        if (this.deploymentSteps.Count == 0)
        {
            this.InitializeDeploymentSteps();
        }

        this.ComputeCurrentDeploymentStep();

        yield return base.Load();
    }

    public override void Release()
    {
        base.Release();

        this.aiEntityMinorEmpire = null;
        this.defense = null;
        this.deploymentSteps.Clear();
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        // The step is advanced before the base pass runs, so commanders work with this turn's
        // step.
        this.ComputeCurrentDeploymentStep();

        base.CreateLocalNeeds(context, pass);
    }

    protected override void GenerateNewCommander()
    {
        base.GenerateNewCommander();

        Diagnostics.Assert(AIScheduler.Services != null);
        IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        Diagnostics.Assert(worldAtlasAIHelper != null);

        Diagnostics.Assert(this.CurrentDeploymentStep != null, "Deployment step shouldn't be null!");

        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        Diagnostics.Assert(personalityAIHelper != null);

        // Example: with 5 armies and 3 commanders, 2 commanders are added, each given the current
        // step; a zero or negative difference adds none.
        int missingCommanderCount = this.defense.Armies.Count - this.aiCommanders.Count;
        for (int i = 0; i < missingCommanderCount; i++)
        {
            this.AddCommander(
                new AICommander_Roaming
                {
                    AIPlayer = this.AIEntity.AIPlayer,
                    Empire = this.AIEntity.Empire,
                    CurrentStep = this.CurrentDeploymentStep
                });
        }
    }

    protected override void RefreshCommanders(StaticString context, StaticString pass)
    {
        base.RefreshCommanders(context, pass);
    }

    private void ComputeCurrentDeploymentStep()
    {
        // The index only moves forward and stops at the last step or before the first later step
        // whose start turn is still ahead. Example: start turns 0, 10, 10 and 25 on turn 12 move
        // the index from 0 to 2. With an empty list, Count - 1 is -1 and the loop does not run.
        while (this.currentDeploymentStepIndex < (this.deploymentSteps.Count - 1) && this.aiEntityMinorEmpire.Turn >= this.deploymentSteps[this.currentDeploymentStepIndex + 1].StartTurn)
        {
            // Moves forward through every step whose start turn has been reached, so a missed
            // turn or steps sharing a start turn do not leave the index behind.
            this.currentDeploymentStepIndex++;
        }

        // Every roaming commander gets the same step object, so all of them follow the step the
        // layer is on.
        foreach (AICommander command in this.AICommanders)
        {
            if (command is AICommander_Roaming)
            {
                (command as AICommander_Roaming).CurrentStep = this.CurrentDeploymentStep;
            }
        }
    }

    private int ComputeDeploymentStepStartTurn(DeploymentStepDefinition deploymentStepDefinition)
    {
        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        Diagnostics.Assert(personalityAIHelper != null);

        // The personality helper may override the definition's bounds, and the start turn is then
        // drawn between them by the AI random helper.
        int minimumStartTurn = personalityAIHelper.GetValue<int>(this.MinorEmpire, "DeploymentStepDefinition/StartTurn", deploymentStepDefinition.MinimumStartTurn);
        int maximumStartTurn = personalityAIHelper.GetValue<int>(this.MinorEmpire, "DeploymentStepDefinition/StartTurn", deploymentStepDefinition.MaximumStartTurn);

        IRandomNumberGeneratorAIHelper randomNumberGeneratorAIHelper = AIScheduler.Services.GetService<IRandomNumberGeneratorAIHelper>();
        return randomNumberGeneratorAIHelper.Range(minimumStartTurn, maximumStartTurn);
    }

    private void Defense_ArmiesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Remove)
        {
            Army army = e.Element as Army;

            // Stops at the first commander whose forced army is the removed one, so each removal
            // event drops at most one commander.
            for (int i = this.AICommanders.Count - 1; i >= 0; i--)
            {
                if (this.AICommanders[i].ForceArmyGUID == army.GUID)
                {
                    this.RemoveCommander(this.AICommanders[i]);
                    break;
                }
            }
        }
    }

    private void InitializeDeploymentSteps()
    {
        IDatabase<DeploymentStepDefinition> database = Databases.GetDatabase<DeploymentStepDefinition>(false);
        Diagnostics.Assert(database != null);
        Diagnostics.Assert(this.deploymentSteps != null);

        this.deploymentSteps.Clear();

        foreach (DeploymentStepDefinition deploymentStepDefinition in database)
        {
            AIMinorEmpireDeploymentStep stepDef = new AIMinorEmpireDeploymentStep(deploymentStepDefinition);
            // Each step gets its own random start turn from its definition's range, drawn once
            // when it is created.
            stepDef.StartTurn = this.ComputeDeploymentStepStartTurn(deploymentStepDefinition);

            this.deploymentSteps.Add(stepDef);
        }

        // Sorting by start turn lets ComputeCurrentDeploymentStep advance by index alone; steps
        // with equal start turns may end up in any order, because List.Sort is not stable.
        this.deploymentSteps.Sort((left, right) => left.StartTurn.CompareTo(right.StartTurn));

        this.currentDeploymentStepIndex = 0;
    }

    private AIEntity_MinorEmpire aiEntityMinorEmpire;
    private int currentDeploymentStepIndex;
    /// <summary>
    /// Starts empty, which is how Load tells that no steps were restored from a save.
    /// </summary>
    private List<AIMinorEmpireDeploymentStep> deploymentSteps = new List<AIMinorEmpireDeploymentStep>();
    private DepartmentOfDefense defense;
}
