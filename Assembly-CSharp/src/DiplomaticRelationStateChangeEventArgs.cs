/*
 * Carries a change in diplomatic state between two empires, with both the new and the previous
 * state. Every value is set only by the constructor.
 */
using System;

public class DiplomaticRelationStateChangeEventArgs : EventArgs
{
	public Empire Empire {
		get;
		private set;
	}
	public Empire EmpireWithWhichTheStatusChange {
		get;
		private set;
	}
	public DiplomaticRelationState DiplomaticRelationState {
		get;
		private set;
	}
	public DiplomaticRelationState PreviousDiplomaticRelationState {
		get;
		private set;
	}
	public DiplomaticRelationStateChangeEventArgs(Empire empire, Empire empireWithWhichTheStatusChange, DiplomaticRelationState diplomaticRelationState, DiplomaticRelationState previousDiplomaticRelationState)
	{
		this.Empire = empire;
		this.EmpireWithWhichTheStatusChange = empireWithWhichTheStatusChange;
		this.DiplomaticRelationState = diplomaticRelationState;
		this.PreviousDiplomaticRelationState = previousDiplomaticRelationState;
	}
}
