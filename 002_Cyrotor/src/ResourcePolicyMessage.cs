/*
 * Empire-layer blackboard message that carries named AI scores for unit design. WriteXml writes a
 * ResourcePolicyForUnitDesign element with a Count attribute followed by Name and Value pairs.
 * ReadXml reads Count first and builds a new list only when Count is above zero. Release clears
 * and drops the list before the base release.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

#region AIBlackboardMessage

/// <summary>
///     Definition an ResourcePolicy message on the blackboard layer.
/// </summary>
public class ResourcePolicyMessage : BlackboardMessage
{
    #region Constructors and Finalizer

    /// <summary>
    ///     Initializes a new instance of the <see cref="ResourcePolicyMessage"/> class.
    /// </summary>
    public ResourcePolicyMessage()
        : base(BlackboardLayerID.Empire)
    {
    }
    #endregion Constructors and Finalizer

    #region Properties

    /// <summary>
    /// May be null; both null and empty are saved as Count 0.
    /// </summary>
    public List<AIScoring> ResourcePolicyForUnitDesign { get; set; }

    #endregion Properties

    #region Methods

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        base.ReadXml(reader);

        // Read before ReadStartElement because Count is an attribute of the element the reader is
        // positioned on.
        int count = reader.GetAttribute<int>("Count");

        reader.ReadStartElement("ResourcePolicyForUnitDesign");
        // With Count 0 the property is not assigned and keeps whatever value it had.
        if (count > 0)
        {
            this.ResourcePolicyForUnitDesign = new List<AIScoring>();
            for (int index = 0; index < count; index++)
            {
                AIScoring aiScore = new AIScoring();
                aiScore.Name = reader.ReadElementString<string>("Name");
                aiScore.Value = reader.ReadElementString<float>("Value");
                this.ResourcePolicyForUnitDesign.Add(aiScore);
            }
        }
        reader.ReadEndElement("ResourcePolicyForUnitDesign");
    }

    public override bool Release()
    {
        if (this.ResourcePolicyForUnitDesign != null)
        {
            this.ResourcePolicyForUnitDesign.Clear();
            this.ResourcePolicyForUnitDesign = null;
        }

        return base.Release();
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteStartElement("ResourcePolicyForUnitDesign");

        // A null list counts as zero entries. For example, two scores write Count="2" followed by
        // Name, Value, Name, Value.
        int count = this.ResourcePolicyForUnitDesign == null ? 0 : this.ResourcePolicyForUnitDesign.Count;
        writer.WriteAttributeString<int>("Count", count);
        for (int index = 0; index < count; index++)
        {
            Diagnostics.Assert(this.ResourcePolicyForUnitDesign != null);
            writer.WriteElementString<string>("Name", this.ResourcePolicyForUnitDesign[index].Name);
            writer.WriteElementString<float>("Value", this.ResourcePolicyForUnitDesign[index].Value);
        }
        writer.WriteEndElement();
    }

    #endregion Methods
}

#endregion AIBlackboardMessage
