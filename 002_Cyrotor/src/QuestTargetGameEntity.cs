/*
 * Quest target naming a game entity by its GUID. It is written as the base type attribute followed
 * by a child GameEntity element carrying the GUID. Equality compares only the GUID values.
 */
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestTargetGameEntity : QuestTarget
{
    public ulong GUID;

    public QuestTargetGameEntity()
    {
    }

    public QuestTargetGameEntity(IGameEntity gameEntity)
    {
        // The entity's GUID is kept as its ulong value, the same form that is written to and read
        // from the GUID attribute.
        this.GUID = (ulong)gameEntity.GUID;
    }

    public QuestTargetGameEntity(GameEntityGUID guid)
    {
        this.GUID = (ulong)guid;
    }

    public override bool Equals(QuestTarget other)
    {
        if (!(other is QuestTargetGameEntity))
        {
            return false;
        }
        var otherTarget = other as QuestTargetGameEntity;
        return this.GUID == otherTarget.GUID;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // The GUID attribute is on the child "GameEntity" element, which this call moves the
        // reader to.
        reader.ReadStartElement();
        this.GUID = reader.GetAttribute<ulong>("GUID");
    }

    public override void WriteXml(XmlWriter writer)
    {
        // The base type attribute must be written before the GameEntity child starts, because an
        // XmlWriter takes attributes only before element content.
        base.WriteXml(writer);
        writer.WriteStartElement("GameEntity");
        writer.WriteAttributeString<ulong>("GUID", this.GUID);
        writer.WriteEndElement();
    }
}
