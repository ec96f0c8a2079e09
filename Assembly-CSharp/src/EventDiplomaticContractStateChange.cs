/*
 * Reports a diplomatic contract's state change as an event not scoped to any empire; LastState
 * holds the state before the change, so handlers can tell which transition happened.
 */
using Cyrotor;
using Cyrotor.Unity.Event;


public class EventDiplomaticContractStateChange : Event
{
	public static StaticString Name = "EventDiplomaticContractStateChange";

	public DiplomaticContract DiplomaticContract { get; private set; }

	public DiplomaticContractState LastState { get; private set; }

	public EventDiplomaticContractStateChange(DiplomaticContract diplomaticContract, DiplomaticContractState lastState) : base(Name)
	{
		DiplomaticContract = diplomaticContract;
		LastState = lastState;
	}
}
