/*
 * Cloneable, binary-serializable diplomatic cost for one resource, valued per relation or per
 * empire and term, with a flag for peace-point conversion.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public interface IDiplomaticCost : IBinarySerializable
{
	// Methods
	IDiplomaticCost Clone();
	float GetValue(DiplomaticRelation diplomaticRelation);
	float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm);

	// Properties
	StaticString ResourceName { get; }
	bool CanBeConvertedToPeacePoint { get; }
}
