/*
 * Empire-layer blackboard message that states the diplomatic relation state wanted towards one
 * opponent empire, with the current war status and a criticity value. All four values are saved as
 * attributes, with the war status enum stored as an int. ReadXml reads its attributes before
 * base.ReadXml, while WriteXml writes them after base.WriteXml.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

#region AIBlackboardMessage

public class WantedDiplomaticRelationStateMessage : BlackboardMessage
{
    #region Constructors and Finalizer

    /// <summary>
    ///     Initializes a new instance of the <see cref="WantedDiplomaticRelationStateMessage"/> class.
    /// </summary>
    public WantedDiplomaticRelationStateMessage()
        : base(BlackboardLayerID.Empire)
    {
    }
    #endregion Constructors and Finalizer

    #region Properties

    public float Criticity { get; set; }

    public AILayer_War.WarStatusType CurrentWarStatusType { get; set; }

    /// <summary>
    /// Index of the opponent empire this message is about.
    /// </summary>
    public int OpponentEmpireIndex { get; set; }

    /// <summary>
    /// Held as a StaticString; it is saved and read back as a string attribute.
    /// </summary>
    public StaticString WantedDiplomaticRelationStateName { get; set; }

    #endregion Properties

    #region Methods

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.OpponentEmpireIndex = reader.GetAttribute<int>("OpponentEmpireIndex");
        this.WantedDiplomaticRelationStateName = reader.GetAttribute<string>("WantedDiplomaticRelationStateName");
        // The stored int is cast straight back to the enum without a range check.
        this.CurrentWarStatusType = (AILayer_War.WarStatusType)reader.GetAttribute<int>("CurrentWarStatusType");
        this.Criticity = reader.GetAttribute<float>("Criticity");

        base.ReadXml(reader);
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.WriteAttributeString<int>("OpponentEmpireIndex", this.OpponentEmpireIndex);
        writer.WriteAttributeString<string>("WantedDiplomaticRelationStateName", this.WantedDiplomaticRelationStateName);
        writer.WriteAttributeString<int>("CurrentWarStatusType", (int)this.CurrentWarStatusType);
        writer.WriteAttributeString<float>("Criticity", this.Criticity);
    }

    #endregion Methods
}

#endregion AIBlackboardMessage
