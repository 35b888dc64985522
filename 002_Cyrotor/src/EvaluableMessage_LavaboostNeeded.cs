/*
 * Requests a booster definition with interest and a timeout of 1. Only the definition's name is
 * saved. On load it is resolved again through the booster database, and if that lookup fails the
 * message is cancelled. Refresh renews interest, replaces the definition and resets the timeout.
 */
using System;
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_LavaboostNeeded : EvaluableMessage
{
    /// <summary>
    /// Holds the resolved definition object, not just its name. It stays null when ReadXml fails to
    /// resolve the name.
    /// </summary>
    public BoosterDefinition BoosterDefinition { get; set; }

    /// <summary>
    /// This constructor uses the City layer, while the constructor with arguments uses the Empire
    /// layer.
    /// </summary>
    public EvaluableMessage_LavaboostNeeded() : base(BlackboardLayerID.City)
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        string attribute = reader.GetAttribute<string>("BoosterDefinitionName");
        // The base state is read before the lookup, so a cancelled message still carries its saved
        // base data.
        base.ReadXml(reader);
        IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
        BoosterDefinition boosterDefinition;
        // The three ways to fail are no database, an unknown name, or a null entry. All of them
        // cancel the message and log the name that was looked for.
        if (database == null || !database.TryGetValue(attribute, out boosterDefinition) || boosterDefinition == null)
        {
            base.Cancel();
            Diagnostics.LogWarning("Could not find BoosterDefinition named {0}", new object[]
            {
                attribute
            });
            return;
        }
        this.BoosterDefinition = boosterDefinition;
    }

    public EvaluableMessage_LavaboostNeeded(float globalMotivation, float localOpportunity, BoosterDefinition boosterDefinition, StaticString accountTag) : base(BlackboardLayerID.Empire, 1, accountTag)
    {
        this.Refresh(globalMotivation, localOpportunity, boosterDefinition);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        // Shows an empty name when no definition was resolved.
        return string.Format("{0,20} | Type {1,10}", "LavaboostNeeded", (this.BoosterDefinition != null) ? this.BoosterDefinition.Name : StaticString.Empty);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Reads the definition's name directly, so BoosterDefinition must be set when the message
        // is written.
        writer.WriteAttributeString<string>("BoosterDefinitionName", this.BoosterDefinition.Name);
        base.WriteXml(writer);
    }

    public void Refresh(float globalMotivation, float localOpportunity, BoosterDefinition boosterDefinition)
    {
        base.SetInterest(globalMotivation, localOpportunity);
        this.BoosterDefinition = boosterDefinition;
        base.TimeOut = 1;
    }
}
