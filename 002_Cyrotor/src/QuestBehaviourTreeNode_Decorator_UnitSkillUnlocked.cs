using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Xml.Serialization;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The state machine listens a <see cref="EventUnitSkillUnlocked"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_UnitSkillUnlocked : QuestBehaviourTreeNode_Decorator<EventUnitSkillUnlocked>
{
    /// <summary>
    /// The empty name, level -1 and GUID 0 are "unset" markers; Initialize fills each unset field
    /// from its quest variable.
    /// </summary>
    public QuestBehaviourTreeNode_Decorator_UnitSkillUnlocked()
    {
        SkillName = string.Empty;
        SkillLevel = -1;
        TargetUnitGUID = 0UL;
    }

    /// <summary>
    /// Gets or sets the optional target skill name variable name.
    /// </summary>
    [XmlAttribute("SkillNameVarName")]
    public string SkillNameVarName { get; set; }

    /// <summary>
    /// Gets or sets the optional target skill level variable name.
    /// </summary>
    [XmlAttribute("SkillLevelVarName")]
    public string SkillLevelVarName { get; set; }

    /// <summary>
    /// Gets or sets the optional target unit variable name.
    /// </summary>
    [XmlAttribute("TargetUnitVarName")]
    public string TargetUnitVarName { get; set; }

    /// <summary>
    /// Gets or sets the optional target skill name.
    /// </summary>
    [XmlElement]
    public string SkillName { get; set; }

    /// <summary>
    /// Gets or sets the optional target skill level.
    /// </summary>
    [XmlElement]
    public int SkillLevel { get; set; }

    /// <summary>
    /// Gets or sets the optional target unit's guid.
    /// </summary>
    [XmlElement]
    public ulong TargetUnitGUID { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventUnitSkillUnlocked e, params object[] parameters)
    {
        // The skill name and the unit must both match the event. Any other unlock keeps the
        // objective running.
        if (string.IsNullOrEmpty(this.SkillName) == false && (StaticString)this.SkillName == e.UnitSkillName && (GameEntityGUID)this.TargetUnitGUID == e.UnitGuid)
        {
            // A level of -1 means "first unlock": only a change away from level 0 counts.
            if (this.SkillLevel == -1)
            {
                // Unlocked?
                if (e.OldUnitSkillLevel == 0)
                {
                    return State.Success;
                }
            }
            else if (e.OldUnitSkillLevel < this.SkillLevel && e.NewUnitSkillLevel >= this.SkillLevel)
            {
                return State.Success;
            }
        }

        return State.Running;
    }

    /// <summary>
    /// A field is read from its quest variable only while it still holds its constructor default. A
    /// missing, null or wrong-typed variable logs an error and fails initialization.
    /// </summary>
    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Retrieve the forced skil name from quest variable
        if (string.IsNullOrEmpty(this.SkillName))
        {
            IDroppable value;
            if (questBehaviour.TryGetQuestVariableValueByName(SkillNameVarName, out value))
            {
                // A variable of another droppable type casts to null and is rejected like an empty
                // name.
                DroppableString stringDroppable = value as DroppableString;
                if (stringDroppable == null || string.IsNullOrEmpty(stringDroppable.Value))
                {
                    Diagnostics.LogError("Skill name is null or empty, quest variable (varname: '{0}')", this.SkillNameVarName);
                    return false;
                }

                this.SkillName = stringDroppable.Value;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", this.SkillNameVarName);
                return false;
            }
        }

        // Retrieve the new skill level from quest variable
        if (this.SkillLevel == -1)
        {
            IDroppable value;
            if (questBehaviour.TryGetQuestVariableValueByName(SkillLevelVarName, out value))
            {
                // Only an integer droppable is accepted for the level.
                DroppableInteger unitSkillLevelDroppable = value as DroppableInteger;
                if (unitSkillLevelDroppable == null)
                {
                    Diagnostics.LogError("Skill name is null or empty, quest variable (varname: '{0}')", this.SkillLevelVarName);
                    return false;
                }

                // Stored one below the variable's value: a variable of 3 gives SkillLevel 2. A
                // variable of 0 gives -1, which Execute treats as a plain unlock.
                this.SkillLevel = unitSkillLevelDroppable.Value - 1;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", SkillLevelVarName);
                return false;
            }
        }

        // Retrieve the target unit from quest variable
        if ((GameEntityGUID)this.TargetUnitGUID == GameEntityGUID.Zero)
        {
            Unit unit;
            if (questBehaviour.TryGetQuestVariableValueByName(TargetUnitVarName, out unit))
            {
                // A variable that exists but holds no unit still fails.
                if (unit == null)
                {
                    Diagnostics.LogError("Target (varname: '{0}') is null", TargetUnitVarName);
                    return false;
                }

                if (unit.GUID.IsValid == false)
                {
                    Diagnostics.LogError("Target's GUID (varname: '{0}') isn't valid", TargetUnitVarName);
                    return false;
                }

                // Kept as the ulong form, the type the serialized property holds.
                this.TargetUnitGUID = (ulong)unit.GUID;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", TargetUnitVarName);
                return false;
            }
        }

        return base.Initialize(questBehaviour);
    }
}
