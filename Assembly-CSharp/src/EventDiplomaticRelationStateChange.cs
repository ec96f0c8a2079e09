/*
 * Tells one empire that its relation with another empire has moved from one named state to
 * another, with both states given as StaticString names.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventDiplomaticRelationStateChange : GameEvent
{
	public static StaticString Name = "EventDiplomaticRelationStateChange";

	/// <summary>
	/// This uses the unqualified Empire type, unlike the framework-qualified empire passed to the
	/// base constructor.
	/// </summary>
	public Empire EmpireWithWhichTheStatusChange { get; private set; }

	public StaticString DiplomaticRelationStateName { get; private set; }

	/// <summary>
	/// Stored as given; nothing checks that it differs from the new state name.
	/// </summary>
	public StaticString PreviousDiplomaticRelationStateName { get; private set; }

	public EventDiplomaticRelationStateChange(Cyrotor.Unity.Game.Empire empire, Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, StaticString previousDiplomaticRelationStateName) : base(empire, Name)
	{
		EmpireWithWhichTheStatusChange = empireWithWhichTheStatusChange;
		DiplomaticRelationStateName = diplomaticRelationStateName;
		PreviousDiplomaticRelationStateName = previousDiplomaticRelationStateName;
	}
}
