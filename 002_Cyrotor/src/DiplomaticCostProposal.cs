/*
 * Wraps another empire's cost so that a term proposed on behalf of a third party charges the
 * proposing empire. Only the proposer pays. The wrapped cost is evaluated from the provider's side
 * on the proposed inner term, then scaled by the proposer's reduction property toward the
 * receiver. Binary serialization is not supported.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;
using UnityEngine;

public class DiplomaticCostProposal : IBinarySerializable, IDiplomaticCost
{
    private IDiplomaticCost thirdEmpireCost;

    public DiplomaticCostProposal(IDiplomaticCost thirdEmpireCost)
    {
        this.thirdEmpireCost = thirdEmpireCost;
    }

    public StaticString ResourceName
    {
        get
        {
            if (this.thirdEmpireCost == null)
            {
                return StaticString.Empty;
            }
            return this.thirdEmpireCost.ResourceName;
        }
    }

    public bool CanBeConvertedToPeacePoint
    {
        get
        {
            if (this.thirdEmpireCost == null)
            {
                return false;
            }
            return this.thirdEmpireCost.CanBeConvertedToPeacePoint;
        }
    }

    public IDiplomaticCost Clone()
    {
        // The clone shares the same wrapped cost object rather than copying it.
        return new DiplomaticCostProposal(this.thirdEmpireCost);
    }

    public float GetValue(DiplomaticRelation diplomaticRelation)
    {
        return this.thirdEmpireCost.GetValue(diplomaticRelation);
    }

    public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
    {
        // The term must be a DiplomaticTermProposal; any other type leaves the cast null, and the
        // next line throws.
        DiplomaticTermProposal diplomaticTermProposal = diplomaticTerm as DiplomaticTermProposal;
        if (diplomaticTermProposal.EmpireWhichProposes != referenceEmpire)
        {
            return 0f;
        }
        float cost = this.thirdEmpireCost.GetValueFor(diplomaticTerm.EmpireWhichProvides, diplomaticTermProposal.ProposedTerm);
        if (cost > 0f)
        {
            // The reduction is keyed on the receiver's index, and the result is returned with no
            // clamp at zero.
            StaticString reductionPropertyName = DepartmentOfForeignAffairs.DiplomaticCostReductionFromEmpirePropertyNames[diplomaticTermProposal.EmpireWhichReceives.Index];
            float reduction = cost * referenceEmpire.GetPropertyValue(reductionPropertyName);
            cost += reduction;
        }
        return cost;
    }

    public void Deserialize(BinaryReader reader)
    {
        throw new NotSupportedException();
    }

    public void Serialize(BinaryWriter writer)
    {
        throw new NotSupportedException();
    }
}
