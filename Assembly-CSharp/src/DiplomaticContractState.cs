/// <summary>
/// States of a diplomatic contract: Negotiation, Proposed, Signed, Refused and Ignored.
/// </summary>
public enum DiplomaticContractState
{
    Negotiation,
    Proposed,
    Signed,
    Refused,
    Ignored
}
