/*
 * Acts as a diplomatic prerequisite that passes when a contract has at least one term whose
 * definition name equals DiplomaticTermName, with Inverted flipping the outcome.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticContractContainsTermPrerequisite : DiplomaticPrerequisite
{
    [XmlIgnore]
    public virtual StaticString DiplomaticTermName { get; protected set; }

    [XmlText]
    public string XmlSerializableDiplomaticTermName
    {
        get
        {
            return (string)this.DiplomaticTermName;
        }
        set
        {
            this.DiplomaticTermName = (StaticString)value;
        }
    }

    public override bool Check(IDiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
    {
        if (diplomaticContract == null)
        {
            // With no contract there is no matching term, so the unflipped result is false and
            // Inverted alone decides the outcome.
            return Inverted;
        }
        Diagnostics.Assert(diplomaticContract.Terms != null);
        return Inverted ^ diplomaticContract.Terms.Any((DiplomaticTerm term) => term.Definition.Name == this.DiplomaticTermName);
    }
}
