/*
 * Holds a fixed diplomatic cost, loaded from XML or a binary stream, and computes what it charges
 * a given empire for a term. GetValueFor charges only the empire in the Responsible role. It takes
 * the base amount from the overridable GetValue, scales it by that empire's reduction property
 * toward the counterpart, and clamps the result at zero. Serialize and Deserialize must keep the
 * same field order.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;

public class DiplomaticCost : IBinarySerializable, IDiplomaticCost
{
    [XmlAttribute]
    public bool CanBeConvertedToPeacePoint { get; set; }

    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    [XmlAttribute("Responsible")]
    public DiplomaticCostResponsible Responsible { get; set; }

    [XmlText]
    public float Value { get; set; }

    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName
    {
        get
        {
            return (string)this.ResourceName;
        }
        set
        {
            this.ResourceName = (StaticString)value;
        }
    }

    public DiplomaticCost()
    {
        // XmlSerializer needs this parameterless constructor, so loaded costs default to
        // convertible unless the attribute says otherwise.
        this.CanBeConvertedToPeacePoint = true;
    }

    private DiplomaticCost(DiplomaticCostResponsible responsible, StaticString resourceName, float value)
    {
        this.Responsible = responsible;
        this.ResourceName = resourceName;
        this.Value = value;
        this.CanBeConvertedToPeacePoint = true;
    }

    public IDiplomaticCost Clone()
    {
        // The private constructor resets the conversion flag to true, so the initializer copies
        // the source's flag afterward.
        return new DiplomaticCost(this.Responsible, this.ResourceName, this.Value) { CanBeConvertedToPeacePoint = this.CanBeConvertedToPeacePoint };
    }

    public void Deserialize(BinaryReader reader)
    {
        // Reads in the order Serialize writes: responsible as one byte, then resource name, value
        // and conversion flag.
        this.Responsible = (DiplomaticCostResponsible)reader.ReadByte();
        this.XmlSerializableResourceName = reader.ReadString();
        this.Value = reader.ReadSingle();
        this.CanBeConvertedToPeacePoint = reader.ReadBoolean();
    }

    public virtual float GetValue(DiplomaticRelation diplomaticRelation)
    {
        return this.Value;
    }

    public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
    {
        if (referenceEmpire == null)
        {
            throw new ArgumentNullException("referenceEmpire");
        }
        if (diplomaticTerm == null)
        {
            throw new ArgumentNullException("diplomaticTerm");
        }
        Diagnostics.Assert(diplomaticTerm.EmpireWhichProposes != null && diplomaticTerm.EmpireWhichProvides != null && diplomaticTerm.EmpireWhichReceives != null);
        DepartmentOfForeignAffairs departmentOfForeignAffairs = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Diagnostics.Assert(departmentOfForeignAffairs != null);
        // The counterpart is the receiver when the reference empire provides, and otherwise the
        // provider, including when the reference empire only proposes.
        Empire counterpart = (referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index) ? diplomaticTerm.EmpireWhichReceives : diplomaticTerm.EmpireWhichProvides;
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(counterpart);
        float cost = 0f;
        // Only the empire in the Responsible role pays; for any other empire the cost stays 0 and
        // the method returns 0.
        if ((this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes && referenceEmpire.Index == diplomaticTerm.EmpireWhichProposes.Index) || (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides && referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index) || (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives && referenceEmpire.Index == diplomaticTerm.EmpireWhichReceives.Index))
        {
            cost = this.GetValue(diplomaticRelation);
        }
        if (cost > 0f)
        {
            StaticString reductionPropertyName = DepartmentOfForeignAffairs.DiplomaticCostReductionFromEmpirePropertyNames[counterpart.Index];
            // The property holds a factor added on top of the cost. A cost of 10 with factor -0.2
            // gives 10 + -2 = 8, while factor -1.5 gives -5, which Math.Max raises to 0.
            float reduction = cost * referenceEmpire.GetPropertyValue(reductionPropertyName);
            cost += reduction;
        }
        return Math.Max(0f, cost);
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((byte)this.Responsible);
        Diagnostics.Assert(!string.IsNullOrEmpty(this.XmlSerializableResourceName));
        writer.Write(this.XmlSerializableResourceName);
        writer.Write(this.Value);
        writer.Write(this.CanBeConvertedToPeacePoint);
    }
}
