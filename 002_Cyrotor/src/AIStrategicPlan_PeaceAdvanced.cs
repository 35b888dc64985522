/*
 * A compound peace plan that holds one sub-state out of PrepareWar, ScienceFocus, DiplomacyFocus
 * and EconomicFocus, picked by the best average score in the strategy layer's FocusAIData. It
 * leaves for Expand when peaceful expansion is possible and no war is wanted, or for War when at
 * war. Inside, a challenger replaces the current focus at once if it scores more than double.
 * Otherwise it must stay best for a cooldown counted per validity check. The tracked challenger
 * and the remaining cooldown are saved and loaded as XML attributes.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using UnityEngine;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "PeaceAdvanced")]
public sealed class AIStrategicPlan_PeaceAdvanced : AIStrategicPlan_StateCompound
{
    public const string PlanName = "PeaceAdvanced";
    /// <summary>
    /// Checks left before lastBestFocus may replace the current focus; it is reset to
    /// maxBestFocusCooldown whenever a new challenger appears.
    /// </summary>
    private float currentBestFocusCooldown;
    [InfluencedByPersonality]
    private float maxBestFocusCooldown = 5f;
    private StaticString lastBestFocus = StaticString.Empty;

    // Methods
    public AIStrategicPlan_PeaceAdvanced()
    {
    }
    
    // Properties
    public override StaticString Name
    {
        get { return PlanName; }
    }
    
    // Methods
    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        // This runs before the war check, so a state that is at war, can expand peacefully and
        // wants no war goes to Expand first.
        if (layerStrategy.CanExpandWithoutWar() && !layerStrategy.WantWarWithSomeone())
        {
            nextStateName = AIStrategicPlan_Expand.PlanName;
            return true;
        }
        if (layerStrategy.IsAtWar())
        {
            nextStateName = AIStrategicPlan_War.PlanName;
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }
    
    public override void Begin()
    {
        // Runs only when no sub-state is set; if FocusAIData yields no best name, CurrentState
        // stays null before base.Begin runs.
        if (CurrentState == null)
        {
            StaticString bestScoring = StaticString.Empty;
            layerStrategy.FocusAIData.GetBestAverageValue(null, ref bestScoring);
            if (!StaticString.IsNullOrEmpty(bestScoring))
            {
                IAIStateMachine_State<AIStrategicPlanDefinition> state = FindStateByName(bestScoring);
                CurrentState = state;
            }
        }
        base.Begin();
    }
    
    public override void ReadXml(XmlReader reader)
    {
        this.lastBestFocus = reader.GetAttribute("LastBestFocus");
        this.currentBestFocusCooldown = reader.GetAttribute<float>("BestFocusCooldown");
        base.ReadXml(reader);
    }
    
    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<StaticString>("LastBestFocus", this.lastBestFocus);
        writer.WriteAttributeString<float>("BestFocusCooldown", this.currentBestFocusCooldown);
        base.WriteXml(writer);
    }
    
    protected override void FillStateList()
    {
        RegisterState(new AIStrategicPlan_PrepareWar());
        RegisterState(new AIStrategicPlan_ScienceFocus());
        RegisterState(new AIStrategicPlan_DiplomacyFocus());
        RegisterState(new AIStrategicPlan_EconomicFocus());
    }
    
    protected override void VerifyCurrentStateValidity()
    {
        StaticString newState = StaticString.Empty;
        float currentStateScoring = 0f;
        if (CurrentState != null)
        {
            currentStateScoring = layerStrategy.FocusAIData.GetAverageValue(CurrentState.Name);
        }
        float bestScoring = 0f;
        StaticString bestState = string.Empty;
        bestScoring = layerStrategy.FocusAIData.GetBestAverageValue(null, ref bestState);
        if (CurrentState == null)
        {
            newState = bestState;
        }
        else if (!StaticString.IsNullOrEmpty(bestState) && (CurrentState.Name != bestState))
        {
            // Example: a best of 10 against a current 4 switches at once because 10 > 8; a best of
            // 7 against a current 4 goes through the cooldown.
            if (bestScoring > (2f * currentStateScoring))
            {
                newState = bestState;
            }
            else if (this.lastBestFocus == bestState)
            {
                // Same challenger as last time: with the default of 5, the switch happens on the
                // fifth check after the challenger was first seen.
                this.currentBestFocusCooldown--;
                if (this.currentBestFocusCooldown <= 0f)
                {
                    newState = bestState;
                }
            }
            else
            {
                this.currentBestFocusCooldown = this.maxBestFocusCooldown;
                this.lastBestFocus = bestState;
            }
        }
        if (!StaticString.IsNullOrEmpty(newState) && ((CurrentState == null) || (CurrentState.Name != newState)))
        {
            IAIStateMachine_State<AIStrategicPlanDefinition> state = FindStateByName(newState);
            CurrentState = state;
        }
    }
}
