/// <summary>
/// Management side of a diplomatic contract: apply a term change or set its state.
/// </summary>
public interface IDiplomaticContractManagement
{
    void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange);

    void SetDiplomaticState(DiplomaticContractState destinationState);
}
