/*
 * Base blackboard message for AI feedback, tagged with a FeedbackMessageType that is saved as an
 * integer attribute before the base data.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class FeedbackMessage : BlackboardMessage
{
    public FeedbackMessage(BlackboardLayerID layerId)
        : base(layerId)
    { }

    public FeedbackMessageType MessageType { get; set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.MessageType = (FeedbackMessageType)reader.GetAttribute<int>("MessageType");
        base.ReadXml(reader);
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<int>("MessageType", (int)this.MessageType);
        base.WriteXml(writer);
    }


    /// <summary>
    /// The type is stored as an int, so member order fixes the saved values: None is 0 and Battle
    /// is 1.
    /// </summary>
    public enum FeedbackMessageType
    {
        None,
        Battle
    }
}
