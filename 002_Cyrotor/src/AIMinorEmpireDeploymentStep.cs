/*
 * Holds the runtime copy of one deployment step: the rule values copied from a
 * DeploymentStepDefinition plus one concrete StartTurn, saved and loaded as a versioned list of
 * attributes.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AIMinorEmpireDeploymentStep : IXmlSerializable
{
    /// <summary>
    /// Copies the definition's rules, leaving out its fortress fields and its start-turn range;
    /// StartTurn stays 0 until the caller sets it, as AILayer_Roaming does.
    /// </summary>
    public AIMinorEmpireDeploymentStep(DeploymentStepDefinition definition)
    {
        this.Name = definition.Name;
        this.ArmySpawnAllowed = definition.ArmySpawnAllowed;
        this.ArmyAttackAllowed = definition.ArmyAttackAllowed;
        this.ArmyStayInRegion = definition.ArmyStayInRegion;
        this.CityAttackAllowed = definition.CityAttackAllowed;
        this.CitySiegeAllowed = definition.CitySiegeAllowed;
        this.CitySiegeDuration = definition.CitySiegeDuration;
        this.MaxArmyPerVillage = definition.MaxArmyPerVillage;
        this.MaxSpawnedArmyPerTurn = definition.MaxSpawnedArmyPerTurn;
        this.MaxRoamingArmySize = definition.MaxRoamingArmySize;
        this.VillageAttackAllowed = definition.VillageAttackAllowed;
    }

    public bool ArmyAttackAllowed { get; private set; }

    public bool ArmySpawnAllowed { get; private set; }

    public bool ArmyStayInRegion { get; private set; }

    public bool CityAttackAllowed { get; private set; }

    public bool CitySiegeAllowed { get; private set; }

    public int CitySiegeDuration { get; private set; }

    public float MaxArmyPerVillage { get; private set; }

    /// <summary>
    /// MaxRoamingArmySize and StartTurn have public setters; the other rules change only through
    /// the constructor or ReadXml.
    /// </summary>
    public int MaxRoamingArmySize { get; set; }

    public int MaxSpawnedArmyPerTurn { get; private set; }

    public StaticString Name { get; private set; }

    public int StartTurn { get; set; }

    public bool VillageAttackAllowed { get; private set; }

    public void ReadXml(XmlReader reader)
    {
        // The saved version decides which attributes exist: fields added in versions 2 to 5 are
        // read only from saves that are new enough, and otherwise keep the value the object
        // already has. Example: a version 3 save restores ArmyStayInRegion, but it does not touch
        // MaxSpawnedArmyPerTurn or VillageAttackAllowed.
        int version = reader.ReadVersionAttribute();

        this.Name = reader.GetAttribute<string>("Name");

        if (version >= 3)
        {
            this.ArmyStayInRegion = reader.GetAttribute<bool>("ArmyStayInRegion");
        }

        this.ArmySpawnAllowed = reader.GetAttribute<bool>("ArmySpawnAllowed");

        if (version >= 2)
        {
            this.ArmyAttackAllowed = reader.GetAttribute<bool>("ArmyAttackAllowed");
        }

        this.CityAttackAllowed = reader.GetAttribute<bool>("CityAttackAllowed");
        this.CitySiegeAllowed = reader.GetAttribute<bool>("CitySiegeAllowed");
        this.CitySiegeDuration = reader.GetAttribute<int>("CitySiegeDuration");
        this.MaxArmyPerVillage = reader.GetAttribute<float>("MaxArmyPerVillage");

        if (version >= 4)
        {
            this.MaxSpawnedArmyPerTurn = reader.GetAttribute<int>("MaxSpawnedArmyPerTurn");
        }
        if (version >= 5)
        {
            this.VillageAttackAllowed = reader.GetAttribute<bool>("VillageAttackAllowed");
        }

        this.MaxRoamingArmySize = reader.GetAttribute<int>("MaxRoamingArmySize");
        this.StartTurn = reader.GetAttribute<int>("StartTurn");
        // Every value sits in attributes, so they are all read before ReadStartElement moves past
        // the start tag.
        reader.ReadStartElement();
    }

    public void WriteXml(XmlWriter writer)
    {
        // Always writes version 5, so every check below passes and all attributes are written; the
        // checks keep the attribute order matching ReadXml.
        int version = writer.WriteVersionAttribute(5);

        writer.WriteAttributeString<string>("Name", (string)this.Name);

        if (version >= 3)
        {
            writer.WriteAttributeString("ArmyStayInRegion", this.ArmyStayInRegion);
        }

        writer.WriteAttributeString("ArmySpawnAllowed", this.ArmySpawnAllowed);

        if (version >= 2)
        {
            writer.WriteAttributeString("ArmyAttackAllowed", this.ArmyAttackAllowed);
        }

        writer.WriteAttributeString("CityAttackAllowed", this.CityAttackAllowed);
        writer.WriteAttributeString("CitySiegeAllowed", this.CitySiegeAllowed);
        writer.WriteAttributeString("CitySiegeDuration", this.CitySiegeDuration);
        writer.WriteAttributeString("MaxArmyPerVillage", this.MaxArmyPerVillage);

        if (version >= 4)
        {
            writer.WriteAttributeString("MaxSpawnedArmyPerTurn", this.MaxSpawnedArmyPerTurn);
        }
        if (version >= 5)
        {
            writer.WriteAttributeString("VillageAttackAllowed", this.VillageAttackAllowed);
        }

        writer.WriteAttributeString("MaxRoamingArmySize", this.MaxRoamingArmySize);
        writer.WriteAttributeString("StartTurn", this.StartTurn);
    }
}
