/*
 * Carries a blackboard message's state and sender alongside the base message, resets both on
 * construction and release, and persists the state as an integer XML attribute.
 */
using System;
using Cyrotor.Xml;

public class BlackboardMessage : Cyrotor.Unity.AI.BlackboardMessage<BlackboardLayerID>
{
    private string sender;
    private BlackboardMessage.StateValue state;

    public BlackboardMessage(BlackboardLayerID id)
      : base(id, 1)
    {
        this.State = BlackboardMessage.StateValue.Message_None;
        this.sender = string.Empty;
    }

    ~BlackboardMessage()
    {
    }

    public BlackboardMessage.StateValue State
    {
        get
        {
            return this.state;
        }
        set
        {
            this.state = value;
        }
    }

    /// <summary>
    /// Drops what the message holds once it leaves the blackboard; subclasses clear their own
    /// references and then call the base. True when the message is released.
    /// </summary>
    public virtual bool Release()
    {
        this.State = BlackboardMessage.StateValue.Message_None;
        this.sender = string.Empty;
        return true;
    }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        // Reads the state before the base reads the rest, mirroring WriteXml, which writes it
        // after the base; the int is cast straight to the enum, so any integer loads.
        this.State = (BlackboardMessage.StateValue)reader.GetAttribute<int>(nameof(State));
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteAttributeString<int>(nameof(State), (int)this.State);
    }

    /// <summary>
    /// The Flags attribute lets values be combined bitwise; Message_None is zero, so a new or
    /// released message has no flag set.
    /// </summary>
    [Flags]
    public enum StateValue
    {
        Message_None = 0,
        Message_Success = 16777216,
        Message_Failed = 33554432,
        Message_Canceled = 50331648,
        Message_InProgress = 67108864,
    }
}
