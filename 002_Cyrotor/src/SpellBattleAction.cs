/*
 * XML-loaded entry of a spell that names a battle action through a reference, gates it with
 * prerequisites checked against the owning empire's simulation object, and describes its visual
 * effect. SpellDefinition filters its entries through CheckPrerequisites and looks up the
 * referenced battle action.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class SpellBattleAction
{
    public SpellBattleAction()
    { }

    [XmlIgnore]
    public virtual StaticString Name { get; protected set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName { get { return this.Name; } set { this.Name = value; } }

    [XmlElement(Type=typeof(InterpreterPrerequisite), ElementName="InterpreterPrerequisite")]
    [XmlElement(Type=typeof(PathPrerequisite), ElementName="PathPrerequisite")]
    [XmlElement(Type=typeof(TechnologyPrerequisite), ElementName="TechnologyPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement("BattleActionUserDefinitionReference")]
    public XmlNamedReference BattleActionUserDefinitionReference { get; set; }

    [XmlElement(Type = typeof(SpellVisualEffect), ElementName = "SpellVisualEffect")]
    public SpellVisualEffect VisualEffect { get; set; }

    /// <summary>
    /// Null or empty prerequisites return true even for a null empire. Otherwise a missing empire
    /// or simulation object returns false, and each prerequisite must pass, stopping at the first
    /// failure.
    /// </summary>
    public bool CheckPrerequisites(Empire ownerEmpire)
    {
        if (this.Prerequisites == null || this.Prerequisites.Length == 0)
        {
            return true;
        }

        if (ownerEmpire == null || ownerEmpire.SimulationObject == null)
        {
            return false;
        }

        for (int index = 0; index < this.Prerequisites.Length; ++index)
        {
            if (!this.Prerequisites[index].Check(ownerEmpire.SimulationObject))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Visual data for the spell: a duration read from an attribute and two asset path strings read
    /// from elements.
    /// </summary>
    public class SpellVisualEffect
    {
        public SpellVisualEffect() { }

        [XmlAttribute]
        public float Duration { get; set; }

        [XmlElement("InvocationCenterAssetPath")]
        public string InvocationCenterAssetPath { get; set; }

        [XmlElement("InvocationAssetPath")]
        public string InvocationAssetPath { get; set; }
    }
}
