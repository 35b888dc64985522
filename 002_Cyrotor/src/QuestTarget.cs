/*
 * Base quest target that writes an attribute holding its runtime type's assembly-qualified name
 * and, at this level, compares unequal to every target.
 */
using Cyrotor.Xml;

public class QuestTarget
{
    public QuestTarget()
    {
    }

    public virtual bool Equals(QuestTarget other)
    {
        return false;
    }

    public virtual void ReadXml(XmlReader reader)
    {
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
    }
}
