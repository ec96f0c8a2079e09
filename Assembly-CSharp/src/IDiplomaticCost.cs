/*
 * Binary-serializable diplomatic cost for one resource, valued per relation or per empire and
 * term, and cloneable.
 */
using Cyrotor.IO;

public interface IDiplomaticCost : IBinarySerializable
{
    Cyrotor.StaticString ResourceName { get; }

    IDiplomaticCost Clone();

    float GetValue(DiplomaticRelation diplomaticRelation);

    float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm);
}
