/*
 * Event data for a change to the diplomatic contract repository, giving the kind of change and the
 * affected contract's GUID.
 */
using System;

public class DiplomaticContractRepositoryChangeEventArgs : EventArgs
{
    public DiplomaticContractRepositoryChangeEventArgs(DiplomaticContractRepositoryChangeAction action, ulong contractGUID)
    {
        this.Action = action;
        // The contract GUID is exposed through the EncounterGUID property.
        this.EncounterGUID = contractGUID;
    }

    public DiplomaticContractRepositoryChangeAction Action { get; private set; }

    public ulong EncounterGUID { get; private set; }
}
